/*
 * Shows modal dialogs by loading a prefab from Resources under a shared object named
 * GameDialoguePanel, and routes the chosen button back to callers. The Launch overloads store
 * texts, handlers and the prefab choice on the panel's component and end in ShowDialog, which
 * marks the application Modal and replaces any dialog already shown. OpenDialoguePanel and
 * ShowDialoguePrefab then instantiate the prefab, give it its texts or a custom setup, and place
 * it under the panel's _dialogPosition child. Button methods invoke the GameObject receivers and
 * every client handler that is set. Then close destroys the whole panel and sets the application
 * back to Active. The static Show helpers all go through Instance, which finds the panel by name
 * or creates it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Raltero.Api
{
	public class RalteroDialogue : MonoBehaviour 
	{		
		/// <summary>
		/// When true, IsMobile reports true whatever RalteroApplication says.
		/// </summary>
		public bool mockMobile = false;
	    /// <summary>
	    /// Each receiver is sent its function name with BroadcastMessage. The close receiver gets
	    /// it on every close, the confirm receiver only for Ok and the cancel receiver only for
	    /// Cancel. A receiver that is unset or destroyed is skipped.
	    /// </summary>
	    public GameObject receiverOnClose;
        public string receiverOnCloseTriggerFunctionName;
	    public GameObject receiverOnConfirm;
        public string receiverOnConfirmTriggerFunctionName;
	    public GameObject receiverOnCancel;
        public string receiverOnCancelTriggerFunctionName;

        /// <summary>
        /// Resources path used only when the dialogue type is customPrefab.
        /// </summary>
        public string customPrefabToLoad;
        public static string CustomBuyTokensPrefabToLoad;
        public string prefabPathToOpenOnConfirm;

        /// <summary>
        /// Three result callbacks of different shapes. The core Launch sets ClientHandler and
        /// clears the other two, so overloads that need ClientHandlerEx or ClientHandlerUserData
        /// must assign them after launching. callClientHandler calls each one that is set and then
        /// clears it.
        /// </summary>
        private Raltero.Utils.AsyncResultHandler<DialogueResult> ClientHandler { get; set; }
        private Raltero.Utils.AsyncResultHandler<DialogueResult, GameObject> ClientHandlerEx { get; set; }
        private Raltero.Utils.AsyncResultHandler<DialogueResult, System.Object> ClientHandlerUserData { get; set; }
        /// <summary>
        /// When set, ShowDialoguePrefab hands it the new prefab instead of sending texts and
        /// texture to a DialogueController.
        /// </summary>
        public CustomDialogueSetup customDialogueSetup;
        public DialogueType dialogueType;

        /// <summary>
        /// Passed to the view's OnCreate. Overloads without a createParams argument leave whatever
        /// dictionary is already here.
        /// </summary>
        Dictionary<string, object> dialogueCreateParams = new Dictionary<string, object>();
		/// <summary>
		/// Found by name in OpenDialoguePanel, and destroyed as a whole by close.
		/// </summary>
		private GameObject gameDialoguePanel;
		/// <summary>
		/// The dialog prefab instance currently shown. ShowDialog destroys it when another dialog
		/// replaces it.
		/// </summary>
		private GameObject currentDialoguePrefab = null;
		/// <summary>
		/// The first IRalteroDialogueView on the current prefab, or null when it has none. It is
		/// called at creation, at placement and at closing.
		/// </summary>
		private IRalteroDialogueView currentDialogueView = null;

		/// <summary>
		/// Refreshed from the scene on every read of Instance.
		/// </summary>
		private static RalteroDialogue instance = null;
		/// <summary>
		/// Maps each non-custom type to its Resources path. SetupDefaultDialoguePrefabs builds it
		/// lazily.
		/// </summary>
		private static Dictionary<DialogueType, string> dialoguePrefabs = null;

	    public string Title { get; private set; }
	    public string Message { get; private set; }
        public System.Object userData { get; private set; }
        public Texture2D Texture { get; private set; }
        public string ConfirmText { get; private set; }
        public string CancelText { get; private set; }
        public string WarningCopy { get; private set; }

		public enum DialogueType
		{
			notification = 0,
			confirmation,
			prompt,
			warning,
			launcher,
			buyTokensInGame,
			customPrefab
		}

		/// <summary>
		/// Confirm shares Ok's value, so the Ok checks in callClientHandler also match Confirm.
		/// Cancel is 0, Ok and Confirm are 1, and Button1 is 2.
		/// </summary>
		public enum DialogueResult
		{
			Cancel,
			Ok,
			Confirm = Ok,
			Button1,
			Button2,
			Button3
		}

	    /// <summary>
	    /// Every overload that takes texts and a type ends here. Texture, WarningCopy, userData and
	    /// customPrefabToLoad are not reset, so they keep what earlier calls set on this component.
	    /// </summary>
	    public void Launch(String title, String message, String confirmText, String cancelText, DialogueType type, Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler)
        {
	        this.ClientHandler = clientHandler;
	        this.ClientHandlerEx = null;
	        this.ClientHandlerUserData = null;
	        this.Title = title;
	        this.ConfirmText = confirmText;
	        this.CancelText = cancelText;
	        this.Message = message;
	        this.ShowDialog(type);
	    }

	    public void Launch(String title, String message, String confirmText, String cancelText, DialogueType type, string prefabResourcesPathToOpenOnConfirm, Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler)
        {
	        this.prefabPathToOpenOnConfirm = prefabResourcesPathToOpenOnConfirm;
	        this.Launch(title, message, confirmText, cancelText, type, clientHandler);
	    }

        /// <summary>
        /// Also replaces the parameters given to the view's OnCreate.
        /// </summary>
        public void Launch(String title, String message, String confirmText, String cancelText, DialogueType type, string prefabResourcesPathToOpenOnConfirm, Dictionary<string, object> createParams, Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler)
        {
	        this.prefabPathToOpenOnConfirm = prefabResourcesPathToOpenOnConfirm;
	        this.dialogueCreateParams = createParams;
	        this.Launch(title, message, confirmText, cancelText, type, clientHandler);
	    }

	    /// <summary>
	    /// Shows a custom prefab with all texts cleared. The prefab is whatever customPrefabToLoad
	    /// already holds.
	    /// </summary>
	    public void Launch(Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler)
        {
	        this.ClientHandler = clientHandler;
	        this.ClientHandlerEx = null;
	        this.ClientHandlerUserData = null;
	        this.Title = null;
	        this.ConfirmText = null;
	        this.CancelText = null;
	        this.Message = null;
	        this.ShowDialog(DialogueType.customPrefab);
	    }
		
	    /// <summary>
	    /// Without a handler, the result goes to HandleGenericDialogue, which only logs errors.
	    /// </summary>
	    public void Launch(String title, String message, String confirmText, String cancelText, DialogueType type, string prefabResourcesPathToOpenOnConfirm)
        {
	        this.prefabPathToOpenOnConfirm = prefabResourcesPathToOpenOnConfirm;
	        this.Launch(title, message, confirmText, cancelText, type, HandleGenericDialogue);
	    }
	
	    /// <summary>
	    /// The prefab path is written to Instance before launching on this component. Instance is
	    /// the component on the panel found or created by name.
	    /// </summary>
	    public void Launch(String title, String message, String confirmText, String cancelText, String customPrefab, Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler)
        {
	        Instance.customPrefabToLoad = customPrefab;
	        this.Launch(title, message, confirmText, cancelText, DialogueType.customPrefab, clientHandler);
	    }

	    public void Launch(String title, String message, String confirmText, String cancelText, String customPrefab, Dictionary<string, object> createParams, Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler)
        {
	        Instance.customPrefabToLoad = customPrefab;
	        dialogueCreateParams = createParams;
	        Launch(title, message, confirmText, cancelText, DialogueType.customPrefab, clientHandler);
	    }

	    /// <summary>
	    /// The warning copy is stored first. It later travels as the fifth text passed to
	    /// SetDialogueText.
	    /// </summary>
	    public void Launch(String title, String message, Texture2D texture, String confirmText, String cancelText, String customPrefab, Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler, string warning_copy)
        {
	        this.WarningCopy = warning_copy;
	        this.Launch(title, message, texture, confirmText, cancelText, customPrefab, clientHandler);
	    }

	    public void Launch(String title, String message, Texture2D texture, String confirmText, String cancelText, String customPrefab, Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler)
        {
	        this.Texture = texture;
	        this.customPrefabToLoad = customPrefab;
	        this.Launch(title, message, confirmText, cancelText, DialogueType.customPrefab, clientHandler);
	    }
	
	    public void Launch(String title, String message, String confirmText, String cancelText, DialogueType type)
        {
	        this.Launch(title, message, confirmText, cancelText, type, HandleGenericDialogue);
	    }


	    /// <summary>
	    /// Warnings, launchers and notifications pass no cancel text.
	    /// </summary>
	    public static void ShowWarning(string title, string message, string confirmText, Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler)
        {
			RalteroDialogue.Instance.Launch(title, message, confirmText, null, DialogueType.warning, clientHandler);
		}

	    public static void ShowWarning(string title, string message, Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler)
        {
	        ShowWarning(title, message, "OK", clientHandler);
	    }

	    public static void ShowLauncher(string title, string message, string confirmText, Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler)
        {
			RalteroDialogue.Instance.Launch(title, message, confirmText, null, DialogueType.launcher, clientHandler);
		}

	    public static void ShowLauncher(string title, string message, Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler)
        {
	        ShowLauncher(title, message, "OK", clientHandler);
	    }

	    public static void ShowNotification(string title, string message, string confirmText, Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler)
        {
	        RalteroDialogue.Instance.Launch(title, message, confirmText, null, DialogueType.notification, clientHandler);
	    }

	    public static void ShowNotification(string title, string message, Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler)
        {
	        ShowNotification(title, message, "OK", clientHandler);
	    }

	    public static void ShowPrompt(string title, string message, string confirmText, string cancelText, Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler)
        {
	        RalteroDialogue.Instance.Launch(title, message, confirmText, cancelText, DialogueType.prompt, clientHandler);
	    }

	    /// <summary>
	    /// The defaults for prompts and confirmations are OK and Cancel.
	    /// </summary>
	    public static void ShowPrompt(string title, string message, Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler)
        {
	        ShowPrompt(title, message, "OK", "Cancel", clientHandler);
	    }

	    public static void ShowConfirmation(string title, string message, string confirmText, string cancelText, Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler)
        {
			RalteroDialogue.Instance.Launch(title, message, confirmText, cancelText, DialogueType.confirmation, clientHandler);
		}

	    public static void ShowConfirmation(string title, string message, Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler)
        {
	        ShowConfirmation(title, message, "OK", "Cancel", clientHandler);
	    }

	    public static void ShowCustom(string title, string message, string confirmText, string cancelText, string prefabName, Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler)
        {
	        Instance.customPrefabToLoad = prefabName;
	        RalteroDialogue.Instance.Launch(title, message, confirmText, cancelText, prefabName, clientHandler);
	    }
	    
	    public static void ShowCustom(string title, string message, string confirmText, string cancelText, string prefabName, System.Object userData, Raltero.Utils.AsyncResultHandler<DialogueResult, System.Object> clientHandler)
        {
	        Instance.customPrefabToLoad = prefabName;
	        // A null ClientHandler is passed here, so only ClientHandlerUserData receives the
	        // result. It is set after the launch, which clears the handlers of a replaced dialog.
	        RalteroDialogue.Instance.Launch(title, message, confirmText, cancelText, prefabName, null);
	        Instance.userData = userData;
	        Instance.ClientHandlerUserData = clientHandler;
	    }

	    public static void ShowCustom(string title, string message, string prefabName, Raltero.Utils.AsyncResultHandler<DialogueResult> clientHandler)
        {
	        RalteroDialogue.ShowCustom(title, message, "OK", "Cancel", prefabName, clientHandler);
	    }

	    /// <summary>
	    /// The setup is stored before launching so ShowDialoguePrefab uses it. ClientHandlerEx is
	    /// set afterwards because the launch clears it, and it also receives the sender of the
	    /// button press.
	    /// </summary>
	    public static void ShowCustom(string prefabName, CustomDialogueSetup customDialogueSetup, Raltero.Utils.AsyncResultHandler<DialogueResult, GameObject> clientHandler)
        {
	        Instance.customDialogueSetup = customDialogueSetup;
	        RalteroDialogue.ShowCustom(null, null, null, null, prefabName, null);
	        Instance.ClientHandlerEx = clientHandler;
	    }

	    /// <summary>
	    /// Builds the default map first, so an override set now stays in place. An entry for
	    /// customPrefab is never read, because that type uses customPrefabToLoad.
	    /// </summary>
	    public static void SetDialoguePrefab(DialogueType type, string prefab)
		{
			SetupDefaultDialoguePrefabs();
			dialoguePrefabs[type] = prefab;
		}

		/// <summary>
		/// Looks the panel up by name on each read. When it is absent, this instantiates
		/// Dialogs/GameDialoguePanel and renames the copy, which Unity gives a (Clone) suffix, so
		/// later lookups by name find it.
		/// </summary>
		public static RalteroDialogue Instance 
		{
			get
			{
				var instanceGO = GameObject.Find("GameDialoguePanel");
				if (instanceGO != null)
				{
					instance = instanceGO.GetComponent<RalteroDialogue>();
				}
				else
				{
					instanceGO = Instantiate(Resources.Load("Dialogs/GameDialoguePanel")) as GameObject;
					instanceGO.name = "GameDialoguePanel";
					instance = instanceGO.GetComponent<RalteroDialogue>();
				}
				return instance;
			}
		}
		/// <summary>
		/// Unlike Instance, this never creates the panel and returns null when none is in the
		/// scene.
		/// </summary>
		public static RalteroDialogue InstanceIfOpen 
		{
			get
			{
				var instanceGO = GameObject.Find("GameDialoguePanel");
				if (instanceGO != null)
				{
					return instanceGO.GetComponent<RalteroDialogue>();
				}
				return null;
			}
		}

        /// <summary>
        /// This runs only once. customPrefab has no entry, so ShowDialoguePrefab reads
        /// customPrefabToLoad for it instead.
        /// </summary>
        static void SetupDefaultDialoguePrefabs()
		{
			if (dialoguePrefabs != null)
			{
				return;
			}
			
			dialoguePrefabs = new Dictionary<DialogueType, string>();
			dialoguePrefabs.Add(DialogueType.buyTokensInGame, "Dialogs/BuyDialog");
			dialoguePrefabs.Add(DialogueType.confirmation, "Dialogs/ConfirmationDialog");
			dialoguePrefabs.Add(DialogueType.launcher, "Dialogs/LauncherDialog");
			dialoguePrefabs.Add(DialogueType.notification, "Dialogs/NotificationDialog");
			dialoguePrefabs.Add(DialogueType.prompt, "Dialogs/PromptDialog");
			dialoguePrefabs.Add(DialogueType.warning, "Dialogs/WarningDialog");
		}
		
		/// <summary>
		/// GameObject.Find returns only active objects, so an inactive panel counts as closed.
		/// </summary>
		bool IsPanelOpen()
		{
			return GameObject.Find("GameDialoguePanel") != null;
		}

		bool IsMobile
		{
			get
			{
				return mockMobile || (RalteroApplication.Instance != null && RalteroApplication.Instance.IsPhone);
			}
		}

		/// <summary>
		/// Records the type, leaves a breadcrumb and marks the application Modal before any prefab
		/// is loaded.
		/// </summary>
		void ShowDialog(DialogueType type)
		{		
			dialogueType = type;

			string msg = string.Format ("Launching dialogue: {0}", dialogueType);
			RalteroApplication.Instance.LeaveBreadcrumb (msg);
			RalteroApplication.Instance.ApplicationState = RalteroApplicationState.Modal;

			// Opening a dialog while another is shown destroys the old prefab. Its client handlers
			// are not called; the launch has already replaced them.
			if (IsPanelOpen () && currentDialoguePrefab != null)
			{
				Destroy (currentDialoguePrefab);
				currentDialoguePrefab = null;
				RalteroApplication.Instance.ApplicationState = RalteroApplicationState.Active;
			}
            OpenDialoguePanel();
		}

		/// <summary>
		/// GameObject.Find sees only active objects, so the panel and the Camera - InGameDialogue
		/// object must both be active in the scene. If either is missing, the calls on them throw.
		/// </summary>
		private void OpenDialoguePanel()
		{
			gameDialoguePanel = GameObject.Find ("GameDialoguePanel");
			gameDialoguePanel.SetActive (true); //its disabled by default, this basically renders the overlay on the current camera.

			GameObject inGameDialogueCamera = GameObject.Find ("Camera - InGameDialogue");

			SetupDefaultDialoguePrefabs ();
			
			ShowDialoguePrefab ();

			// The camera is enabled only after the prefab is placed, so an exception in
			// ShowDialoguePrefab leaves it off.
			inGameDialogueCamera.GetComponent<Camera>().enabled = true;  //Camera must be disabled by default.
		}
		
		/// <summary>
		/// Picks the Resources path: customPrefabToLoad for the customPrefab type, otherwise the
		/// map entry, which exists for every other type.
		/// </summary>
		private void ShowDialoguePrefab()
		{
			string dialoguePrefab;
			if (dialogueType == DialogueType.customPrefab)
			{
				dialoguePrefab = customPrefabToLoad;
			}
			else
			{
				dialoguePrefab = dialoguePrefabs[dialogueType];
			}
			// Resources.Load returns null for an unknown path. That case and a failed
			// instantiation are both logged and raised as ArgumentException.
			UnityEngine.Object resource = Resources.Load(dialoguePrefab);
			
			if (resource != null)
			{
				currentDialoguePrefab = Instantiate(resource) as GameObject;
				if (currentDialoguePrefab == null)
				{
					RalteroApplication.LogError(string.Format("Prefab not instantiated: '{0}'", dialoguePrefab));
					throw new System.ArgumentException(string.Format("Prefab cannot be instantiated: '{0}'", dialoguePrefab));
				}
				// support two ways of defining custom logic: using standard one or injected one
				currentDialogueView = null;
				// The first component that implements IRalteroDialogueView is used. Exceptions
				// from its OnCreate are logged and do not stop the dialog.
				foreach (Component component in currentDialoguePrefab.GetComponents(typeof(IRalteroDialogueView)))
				{
					var dialogueView = component as IRalteroDialogueView;
					if (dialogueView != null)
					{
						currentDialogueView = dialogueView;
						break;
					}
				}
				if (currentDialogueView != null)
				{
					try
					{
						currentDialogueView.OnCreate(dialogueCreateParams);
					}
					catch(System.Exception e)
					{
						RalteroApplication.LogError(e);
					}
				}
			}
			else
			{
				RalteroApplication.LogError(string.Format("Prefab not found: '{0}'", dialoguePrefab));
				throw new System.ArgumentException(string.Format("Prefab not found: '{0}'", dialoguePrefab));
			}
			
			// Notification is always modal. Notification can't be canceled.
			BoxCollider modalCollider = currentDialoguePrefab.AddComponent<BoxCollider>();
			modalCollider.center = new Vector3(0, 0, 0);
			modalCollider.size = new Vector3(5000, 5000, 0);  // current prefab height and width

			if (customDialogueSetup == null)
			{
				// The order title, message, confirm, cancel, warning is the layout SetDialogueText
				// receives. If there is no component named DialogueController, no text or texture
				// is set.
				string[] args = {Title, Message, ConfirmText, CancelText, WarningCopy};

				Component dialogueController = currentDialoguePrefab.GetComponent("DialogueController");

				if(dialogueController != null)
				{
					dialogueController.SendMessage("SetDialogueText", args);
					dialogueController.SendMessage ("SetDialogueTexture", Texture);
				}
			}
			else
			{
				// In this branch the setup alone fills the prefab, and no texts, texture or
				// warning copy are sent.
				customDialogueSetup.Invoke(currentDialoguePrefab);
			}

			// FindChild looks for a child of the panel named _dialogPosition. The dialog is placed
			// at its origin.
			Transform dialoguePosition = gameDialoguePanel.transform.FindChild ("_dialogPosition");

			// Setting transform.parent keeps the world scale. Saving and restoring the local scale
			// keeps the prefab's own size relative to the new parent.
			var scale = currentDialoguePrefab.transform.localScale;
            currentDialoguePrefab.transform.parent = dialoguePosition;
            currentDialoguePrefab.transform.localPosition = new Vector3(0, 0, 0);
            currentDialoguePrefab.transform.localScale = scale;
			// OnPosition runs last, once the prefab has its final parent and position.
			if (currentDialogueView != null)
			{
				try
				{
					currentDialogueView.OnPosition();
				}
				catch(System.Exception e)
				{
					RalteroApplication.LogError(e);
				}
			}
		}
		
		/// <summary>
		/// Runs the close receiver and the view's OnClose. The finally block then calls OnDestroy,
		/// destroys the whole panel, unloads unused assets and sets the application Active, even if
		/// a receiver throws.
		/// </summary>
		public void close(GameObject sender)
		{
			RalteroApplication.Instance.LeaveBreadcrumb ("Closing dialogue");
			try
			{
				if (receiverOnClose)
				{
					receiverOnClose.BroadcastMessage(receiverOnCloseTriggerFunctionName);
				}

				if (currentDialogueView != null)
				{
					try
					{
						currentDialogueView.OnClose();
					}
					catch (System.Exception e)
					{
						RalteroApplication.LogError(e);
					}
				}
			}
			finally 
			{
				if (currentDialogueView != null)
				{
					try
					{
						currentDialogueView.OnDestroy();
					}
					catch (System.Exception e)
					{
						RalteroApplication.LogError(e);
					}
					finally
					{
						currentDialogueView = null;
					}
				}

				Destroy (gameDialoguePanel);
				
				// Releases assets that the destroyed dialog no longer references.
				Resources.UnloadUnusedAssets ();
				
				RalteroApplication.Instance.ApplicationState = RalteroApplicationState.Active;
			}
		}

		public void close()
		{
			this.close(null);
		}

		/// <summary>
		/// Each handler is cleared after its call, so it fires at most once per launch. The finally
		/// block closes the dialog even when a receiver or handler throws, and the exception then
		/// still propagates. Button results reach only the handlers, not the receivers.
		/// </summary>
		private void callClientHandler(DialogueResult dialogueResult, GameObject sender)
		{
			try
			{
				if (receiverOnConfirm && dialogueResult == DialogueResult.Ok)
				{
					receiverOnConfirm.BroadcastMessage(receiverOnConfirmTriggerFunctionName);
				}
				if (receiverOnCancel && dialogueResult == DialogueResult.Cancel)
				{
					receiverOnCancel.BroadcastMessage(receiverOnCancelTriggerFunctionName);
				}
				if (this.ClientHandler != null)
				{
					this.ClientHandler.Invoke(new Raltero.Utils.AsyncCallResult<DialogueResult>(dialogueResult));
					this.ClientHandler = null;
				}
				if (ClientHandlerEx != null)
				{
					ClientHandlerEx(new Raltero.Utils.AsyncCallResult<DialogueResult>(dialogueResult), sender);
					ClientHandlerEx = null;
				}
				if (ClientHandlerUserData != null)
				{
					ClientHandlerUserData(new Raltero.Utils.AsyncCallResult<DialogueResult>(dialogueResult), this.userData);
					ClientHandlerUserData = null;
				}
			}
			finally
			{
				this.close(sender);
			}
		}
		/// <summary>
		/// Entry points for the shown dialog. Each maps to one DialogueResult and ends by closing
		/// the dialog.
		/// </summary>
		public void confirm(GameObject sender)
		{
			callClientHandler(DialogueResult.Ok, sender);
		}
		
		public void cancel(GameObject sender)
		{
			callClientHandler(DialogueResult.Cancel, sender);
		}
		
		public void pressButton1(GameObject sender)
		{
			callClientHandler(DialogueResult.Button1, sender);
		}
		
		public void pressButton2(GameObject sender)
		{
			callClientHandler(DialogueResult.Button2, sender);
		}
		public void pressButton3(GameObject sender)
		{
			callClientHandler(DialogueResult.Button3, sender);
		}

		#region "Handlers for launching dialogs that doesn't care about button press callbacks"

	    /// <summary>
	    /// Logs only a failed result, and the chosen button is otherwise ignored.
	    /// </summary>
	    public static void HandleDialogue(Raltero.Utils.AsyncCallResult<DialogueResult> result)
        {
	        if (result.HasException)
            {
				RalteroApplication.LogError("Dialog Error", result.Exception);
			}
	    }

	    /// <summary>
	    /// Default handler for overloads that take none. Like HandleDialogue, it only logs a failed
	    /// result.
	    /// </summary>
	    public static void HandleGenericDialogue(Raltero.Utils.AsyncCallResult<DialogueResult> result)
        {
	        if (result.HasException)
            {
				RalteroApplication.LogError("Dialog Error", result.Exception);
			}
	    }
		#endregion
	}
}
