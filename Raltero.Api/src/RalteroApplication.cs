using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

namespace Raltero.Api {
	/// <summary>
	/// Central access point for the application's services, platform information, analytics and logging.
	/// </summary>
	public class RalteroApplication: Raltero.Utils.Services.IServiceDependency, Raltero.Utils.Services.IServiceDiscovery, System.IServiceProvider {
		/// <summary>
		/// This handles hardware back press events (currently Android only).
		/// </summary>
		public delegate void HardwareBackPressedHandler();

		/// <summary>
		/// Service discovery.
		/// </summary>
		Raltero.Utils.Services.ServiceDiscovery services;

		/// <summary>
		/// Order matters: the handlers for added services are attached before the platform provider
		/// is added, and the install check sends analytics before any analytics service exists, so
		/// those events go to the queue.
		/// </summary>
		RalteroApplication(IRalteroAppInfo ralteroAppData, IPlatformProvider platformProvider) {
			appData = ralteroAppData;
			analyticsQueue = new List<IAnalyticEvent>();
			hardwareBackHandlerStack = new List<HardwareBackPressedHandler>();

			Raltero.Utils.Audit.AuditLog.Audits += HandleAudits;
			AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;

			ServiceAdded += HandleServiceAdded;
			ServiceRemoved += HandleServiceRemoved;

			// Set up the platform provider before any services which might use it
			AddService(platformProvider);

			// Do the install check before we send an analytics event
			DoInstallCheck();

			// Create the behaviour game object.
			CreateRalteroGameObject();
		}

		public static void Create(IPlatformProvider platformProvider, IRalteroAppInfo ralteroAppData) {
			// Locking on the type serializes creation with the lazy log writer setup, which uses
			// the same lock; a second Create always throws.
			lock (typeof(RalteroApplication)) {
				if (instance != null) {
					throw new InvalidOperationException("RalteroApplication already created");
				}
				Raltero.Utils.Validation.CheckNotNull(platformProvider, "platformProvider");

				instance = new RalteroApplication(ralteroAppData, platformProvider);

				// Ensure the platform is set up
				var platform = instance.PlatformInfo.Platform;

				// Adding a StateChange listener invokes it at once with the current state, so this
				// subscription runs HandleStateChange immediately.
				instance.StateChange += instance.HandleStateChange;
			}
		}

		public static RalteroApplication Instance { get { return instance; } }

		private event HardwareBackPressedHandler OnHardwareBackPressed;

		public IRalteroAppInfo ApplicationInfo { get { return appData; } }
		public string ProductName { get { return appData.ProductName; } }
		public bool IsDebug { get { return CoreApplication.IsDebug; } }

		public bool IsModal { get { return modalRefCount > 0; } }
		public bool IsSpinner { get { return PlatformProvider.HasActivityIndicator; } }
		public bool IsModalOrSpinner { get { return IsModal || IsSpinner; } }

		/// <summary>
		///  Returns the current running state of the RALTERO Application. The current state is determined by computational
		///  rules, depending on whether modal dialogues being presented or is whether the application is in front.
		///  Use this call to control various RALTERO functions which should change behavior for each state.
		/// </summary>
		public RalteroApplicationState ApplicationState {
			get {
				return (IsModal) ? RalteroApplicationState.Modal : RalteroApplicationState.Active;
			}
			set {
				// Modal is reference counted: each Modal set must be paired with an Active set.
				// Listeners fire only on the 0 to 1 and 1 to 0 transitions, so nested dialogs
				// raise one change. Extra Active sets at zero are ignored.
				if (value == RalteroApplicationState.Modal) {
					modalRefCount++;
					if (modalRefCount == 1) {
						SendApplicationStateChange();
					}
				} else if (value == RalteroApplicationState.Active && modalRefCount > 0) {
					modalRefCount--;
					if (modalRefCount == 0) {
						SendApplicationStateChange();
					}
				}
			}
		}

		public RalteroApplicationBehaviour RalteroBehaviour { get; private set; }
		public GameObject RalteroGameObject { get { return ralteroGameObject; } }

		public IUser ActiveUser {
			get {
				if (UserService == null) {
					return null;
				}
				return UserService.ActiveUser;
			}
		}

		public IUserSession ActiveUserSession {
			get {
				if (ActiveUser == null) {
					return null;
				}
				return ActiveUser.UserSession;
			}
		}

		/// <summary>
		/// With no active game this returns "dashboard" rather than null.
		/// </summary>
		public string ActiveGameId {
			get {
				const string dashboardId = "dashboard";
				var retVal = dashboardId;
				var gameService = GameService;
				if (gameService != null && gameService.ActiveGame != null) {
					retVal = gameService.ActiveGame.GameId;
				}

				return retVal;
			}
		}

		/// <summary>
		/// Returns null when there is no active game.
		/// </summary>
		public string ActiveMetricPath {
			get {
				string retVal = null;
				var gameService = GameService;
				if (gameService != null && gameService.ActiveGame != null) {
					retVal = gameService.ActiveMetricPath;
				}

				return retVal;
			}
		}

		/// <summary>
		/// Object queues and dispatches callbacks for async calls in sync with game-loop
		/// </summary>
		public AsyncMessageDispatcher AsyncDispatch { get { return asyncDispatcher; } }

		public static string DataPath { get { return Application.dataPath; } }
		public static string PersistentDataPath { get { return Application.persistentDataPath; } }
		public static string StreamingAssetsPath { get { return Application.streamingAssetsPath; } }

		public static string CacheFolder { get { return Path.Combine(PersistentDataPath, "cache"); } }
		public static string UserFolder { get { return Path.Combine(PersistentDataPath, "user"); } }
		public static string LogFolder { get { return Path.Combine(PersistentDataPath, "logs"); } }

		/// <summary>
		/// Checks if the current platform and device match the given types
		/// </summary>
		/// <returns><c>true</c>, if device was checked, <c>false</c> otherwise.</returns>
		/// <param name="platform">Platform.</param>
		/// <param name="deviceType">Device type.</param>
		/// <remarks>
		/// Note: for EXPLICIT checking: Kindle devices will return 'SimpleDeviceType.Tablet'.
		/// Also, to get an exact device, use CoreApplication.PlatformInfo.DeviceType
		/// </remarks>
		public bool CheckDevice(MobilePlatform platform, SimpleDeviceType deviceType) {
			return PlatformInfo.Platform == platform && PlatformInfo.DeviceType == deviceType;
		}
		public bool IsTablet {
			get {
				return PlatformInfo.DeviceType == SimpleDeviceType.Tablet;
			}
		}
		public bool IsKindle {
			get {
				// Reading the manufacturer throws if the "system" entry is not a string-keyed
				// dictionary or the value is not a string. Kindle is detected by an "amazon"
				// manufacturer, falling back to "kindle" in the device name.
				if(PlatformProvider.SystemInfo.ContainsKey("system"))
				{
					Dictionary<string, object> dict = PlatformProvider.SystemInfo["system"] as Dictionary<string, object>;
					if(dict.ContainsKey("manufacturer"))
					{
						var manufacturer = dict["manufacturer"] as string;

						if(manufacturer.ToLower().Contains("amazon"))
						{
							return true;
						}
					}
				}

				return PlatformInfo.Device.ToLower().Contains("kindle");
			}
		}
		public bool IsPhone {
			get {
				return PlatformInfo.DeviceType == SimpleDeviceType.Phone;
			}
		}
		public bool IsIos {
			get {
				return PlatformInfo.Platform == MobilePlatform.Ios;
			}
		}
		public bool IsIosPhone {
			get {
				return CheckDevice(MobilePlatform.Ios, SimpleDeviceType.Phone);
			}
		}
		public bool IsIosTablet {
			get {
				return CheckDevice(MobilePlatform.Ios, SimpleDeviceType.Tablet);
			}
		}
		public bool IsAndroid {
			get {
				return PlatformInfo.Platform == MobilePlatform.Android;

			}
		}
		public bool IsAndroidPhone {
			get {
				return CheckDevice(MobilePlatform.Android, SimpleDeviceType.Phone);
			}
		}
		public bool IsAndroidTablet {
			get {
				return CheckDevice(MobilePlatform.Android, SimpleDeviceType.Tablet);
			}
		}

		public int AspectRatio {
			get {
				return PlatformInfo.RalteroDeviceInfo.AspectRatio;
			}
		}

		public IPlatformInfo PlatformInfo {
			get {
				return PlatformProvider.PlatformInfo;
			}
		}

		/// <summary>
		/// Shows a dialog for users b/c their tokens are depleted.
		/// </summary>
		/// <remarks>This method has been moved out to the core library.</remarks>
		[Obsolete]
		public void ShowUserTokensDepleted() {
			// Use a 0 wager amount.
			ShowPurchaseTokenBundle(0, "TokensDepleted");
		}

		/// <summary>
		/// Show the token purchase menu.
		/// </summary>
		/// <param name="wagerAmount">Wager amount.</param>
		/// <param name="context">Context.</param>
		public void ShowPurchaseTokenBundle(long wagerAmount, string context) {
			// A custom buy-tokens prefab, when set, replaces the standard dialog, and the wager
			// amount and context are then not used.
			if (RalteroDialogue.CustomBuyTokensPrefabToLoad != null) {
				RalteroDialogue.Instance.customPrefabToLoad = RalteroDialogue.CustomBuyTokensPrefabToLoad;
				RalteroDialogue.Instance.Launch((result) => {
					if (result.HasException) {
						LogError("Buy Token Dialog", result.Exception);
					}
				});
			} else {
				var dialogueContext = new Dictionary<string, object>();
				dialogueContext.Add("context", context);
				RalteroDialogue.Instance.Launch(
					"Need More Tokens?",
					"Select from the following options:",
					"More Token Options",
					"No Thanks",
					RalteroDialogue.DialogueType.buyTokensInGame,
					"TokenBundleMoreOptionsDialogue",
					dialogueContext,
					(result) => {
						if (result.HasException) {
							LogError("Buy Token Dialog", result.Exception);
						}
					});
			}
		}

		/// <summary>
		/// Adjust the user's token balance by adding or subtracting the given amount. This method has been moved to the core library.
		/// </summary>
		/// <param name="amount">Amount to adjust the balance by (positive or negative).</param>
		[Obsolete]
		public void AdjustTokenBalance(long amount) {
			// Requires a registered user service with an active user.
			UserService.ActiveUser.AdjustTokenBalance(amount);
		}

		/// <summary>
		/// Gets the token balance. This method has been moved to the core library.
		/// </summary>
		/// <returns>The token balance.</returns>
		public long GetTokenBalance() {
			return CoreApplication.GetTokenBalance();
		}

		/// <summary>
		/// Adjusts the user balance for wager. Wager amount should be positive.
		/// </summary>
		public void AdjustForWager(long amount) {
			CoreApplication.AdjustForWager(amount);
		}

		/// <summary>
		/// Adjusts the user balance for winnings. Winnings should always be positive.
		/// </summary>
		public void AdjustForWinnings(long amount){
			CoreApplication.AdjustForWinnings(amount);
		}
		
		public void AdjustForWinnings(long amount, string gameId){
			CoreApplication.AdjustForWinnings(amount, gameId);
		}

		/// <summary>
		/// Determines wether the user can wager the specified amount. If the amount is too low a low token balance message
		/// will be displayed.
		/// IPC messages do not use this method.
		/// </summary>
		public bool UserCanWager(long amount) {
			return CoreApplication.UserCanWager(amount);
		}

		public bool ToggleAudio() {
			bool newAudioState = false;

			// if we aren't using services yet, fall back to globals
			if (UserSettings != null) {
				// Toggle global user settings
				newAudioState = UserSettings.AudioState = !UserSettings.AudioState;
			} else {
				// Without user settings, the new state is the inverse of the current listener
				// volume: volume 0 turns audio on, and any volume above 0 turns it off.
				newAudioState = !(AudioListener.volume > 0f);
			}

			// modify the current state of the global audio listener
			EnableAudio(newAudioState);

			// send event
			SendAnalyticsEvent(newAudioState ? SoundAnalytic.SoundOn() : SoundAnalytic.SoundOff());

			return newAudioState;
		}

		/// <summary>
		/// Sends an analytics event to the analytic event service.
		/// </summary>
		/// <remarks>
		/// Method will queue event if the AnalyticsService is not registered.
		/// </remarks>
		/// <param name="analyticEvent">Analytic event.</param>
		public void SendAnalyticsEvent(IAnalyticEvent analyticEvent) {
			Raltero.Utils.Validation.CheckNotNull(analyticEvent, "analyticEvent");

			var analyticsService = AnalyticsService;
			if (analyticsService != null)
				analyticsService.Publish(analyticEvent);
			else if (analyticsQueue != null) {
				// While no analytics service is registered, events are buffered here; once the
				// count passes 100 the oldest is dropped before adding, so the queue holds at most
				// 101 events, and the earliest launch events may be lost if the service arrives
				// late.
				if (analyticsQueue.Count > 100)
					analyticsQueue.RemoveAt(0);
				analyticsQueue.Add(analyticEvent);
			}
		}



		/// <summary>
		/// Sends the hardware back event.
		/// </summary>
		/// <remarks>
		/// Currently this event gets sent when the hardware back button
		/// is pressed on Android and Windows Phone devices.
		///
		/// Please note that assumes the hardware back event will be consumed by the caller
		/// and will not do or event call the device default action.
		/// </remarks>
		public void SendHardwareBackEvent() {
			// Back presses are ignored while the activity indicator is showing.
			if (!IsSpinner) {
				if (OnHardwareBackPressed != null)
					OnHardwareBackPressed();
			}
		}

		/// <summary>
		/// Adds the hardware back event callback for Android and Windows Phone devices.
		/// </summary>
		/// <param name="callback">Callback to add.</param>
		public void AddHardwareBackEventCallback(HardwareBackPressedHandler callback) {
			Raltero.Utils.Validation.CheckNotNull(callback, "callback");
			hardwareBackHandlerStack.Add(callback);
			// The newest callback replaces the current handler, and the list keeps every
			// registered callback.
			OnHardwareBackPressed = callback;
		}

		/// <summary>
		/// Removes the hardware back event callback for Android and Windows Phone devices.
		/// </summary>
		/// <param name="callback">Callback to remove.</param>
		public void RemoveHardwareBackEventCallback(HardwareBackPressedHandler callback) {
			Raltero.Utils.Validation.CheckNotNull(callback, "callback");
			// After a removal, the newest callback still in the list becomes the handler; with none
			// left, back presses are dropped.
			hardwareBackHandlerStack.Remove(callback);
			if (hardwareBackHandlerStack.Count > 0) {
				OnHardwareBackPressed = hardwareBackHandlerStack[hardwareBackHandlerStack.Count - 1];
			} else {
				OnHardwareBackPressed = null;
			}
		}

		public bool BoostPurchasingAvailable {
			get {
				var service = Instance.GetService<IBoostPurchaseService>();
				return (service == null) ? false : service.BoostPurchasingAvailable;
			}
		}

		public void PurchaseBoost(string productId, string confirmTitle, Texture2D confirmTexture, Raltero.Utils.AsyncResultHandler<bool> clientHandler) {
			var service = Instance.GetService<IBoostPurchaseService>();
			if (service == null) {
				// Throws when no boost purchase service is registered; check
				// BoostPurchasingAvailable first.
				throw new BoostPurchasingNotAvailable();
			} else {
				service.PurchaseBoost(productId, confirmTitle, confirmTexture, clientHandler);
			}
		}

		/// <summary>
		/// Unloads the given asset bundles.
		/// </summary>
		/// <remarks>
		/// The method is designed to ease transitions from one swf to another by waiting, 1 sec, before
		/// unloading the current AssetBundles.
		/// </remarks>
		/// <param name="assetBundles">Asset bundles to be unloaded.</param>
		public void UnloadAssetBundles(Dictionary<string, AssetBundle> assetBundles) {
			Raltero.Utils.Validation.CheckNotNull(assetBundles, "assetBundles");
			RalteroBehaviour.StartCoroutine(DoUnloadAssetBundles(assetBundles));
		}

		/// <summary>
		/// Starts the behaviour coroutine.
		/// </summary>
		/// <param name="coroutine">Coroutine.</param>
		public void StartCoroutine(IEnumerator coroutine) {
			Raltero.Utils.Validation.CheckNotNull(coroutine, "coroutine");
			RalteroBehaviour.StartCoroutine(coroutine);
		}

		public void LeaveBreadcrumb(string breadcrumb) {
			ICrittercismService crittercismService = this.GetService<ICrittercismService>();
			if (crittercismService != null) {
				Raltero.Utils.Validation.CheckString(breadcrumb, "breadcrumb");
				// Breadcrumbs longer than 140 characters are cut to their first 140 characters.
				// Nothing is checked or sent when no crash reporting service is registered.
				if (breadcrumb.Length > 140) {
					LogWarning(string.Format("Breadcrumb cannot exceed 140 characters: {0}", breadcrumb));
					breadcrumb = breadcrumb.Substring(0, 140);
				}

				crittercismService.LeaveBreadcrumb(breadcrumb);
			}
		}

		public bool IsFeatureEnabled(string featureKey) {
			return IsFeatureEnabled(featureKey, false);
		}

		public bool IsFeatureEnabled(string featureKey, bool defaultValue) {
			return RalteroConfiguration.GetConfigurationEnabled(featureKey, defaultValue);
		}

		public string GetFeatureString(string featureKey, string defaultValue) {
			return RalteroConfiguration.GetConfigurationString(featureKey, defaultValue);
		}

		public void DispatchAsyncResult(Raltero.Utils.AsyncResultHandler resultHandler, Raltero.Utils.AsyncCallResult result)
		{
			AsyncDispatch.Dispatch(resultHandler, result);
		}

		public void DispatchAsyncResult<T>(Raltero.Utils.AsyncResultHandler<T> resultHandler, Raltero.Utils.AsyncCallResult<T> result)
		{
			AsyncDispatch.Dispatch(resultHandler, result);
		}

		public void DispatchAsyncMessage(IAsyncMessage asyncMessage)
		{
			AsyncDispatch.Dispatch(asyncMessage);
		}

		public void DispatchAsyncResult(Raltero.Utils.AsyncResultHandlerEx resultHandler, Raltero.Utils.AsyncCallResult callResult, object userData)
		{
			AsyncDispatch.Dispatch(resultHandler, callResult, userData);
		}

		/// <summary>
		/// Fired when the token balances changes.
		/// </summary>
		/// <remarks>
		/// This method is being moved to the core library.
		/// </remarks>
		public event EventHandler<Raltero.Utils.Events.ValueChangedEventArgs<long>> TokenBalanceChanged {
			add {
				CoreApplication.TokenBalanceChanged += value;
			}
			remove {
				CoreApplication.TokenBalanceChanged -= value;
			}
		}

		/// <summary>
		/// Fired when the help button in the global navigation bar is pressed.
		/// </summary>
		public event EventHandler<EventArgs> ShowHelpScreen {
			add {
				CoreApplication.ShowHelpScreen += value;
			}
			remove {
				CoreApplication.ShowHelpScreen -= value;
			}
		}

		/// <summary>
		/// Fired when a game is being activated.
		/// </summary>
		public event EventHandler<Raltero.Utils.Events.ValueChangedEventArgs<string>> GameActivating {
			add {
				CoreApplication.GameActivating += value;
			}
			remove {
				CoreApplication.GameActivating -= value;
			}
		}

		public event EventHandler<Raltero.Utils.Events.ValueChangedEventArgs<string>> GameDeactivating {
			add {
				CoreApplication.GameDeactivating += value;
			}
			remove {
				CoreApplication.GameDeactivating -= value;
			}
		}

		/// <summary>
		/// Occurs when the RalteroApplicationState property changes (see ApplicationState). 
		/// </summary>
		public event EventHandler<Raltero.Utils.Events.ValueChangedEventArgs<RalteroApplicationState>> StateChange {
			add {
				stateChangeListeners += value;
				// The new listener is called right away with the current state, before any real
				// change happens.
				value(this, new Raltero.Utils.Events.ValueChangedEventArgs<RalteroApplicationState>(ApplicationState));
			}
			remove {
				stateChangeListeners -= value;
			}
		}

		/// <summary>
		/// Required lookups use GetRequiredService, while optional services come from GetService
		/// and may be null, so callers must check those.
		/// </summary>
		public IPlatformProvider PlatformProvider { get { return this.GetRequiredService<IPlatformProvider>(); } }
		public ICoreApplication CoreApplication { get { return this.GetRequiredService<ICoreApplication>(); } }
		public IRalteroRatingService RalteroRatingService { get { return this.GetService<IRalteroRatingService>(); } }
		public IRalteroSettings RalteroSettings { get { return this.GetRequiredService<IRalteroSettings>(); } }
		public IUserService UserService { get { return this.GetRequiredService<IUserService>(); } }
		public IAnalyticEventService AnalyticsService { get { return this.GetService<IAnalyticEventService>(); } }
		public IUserSettings UserSettings { get { return this.GetService<IUserSettings>(); } }
		public ISceneManager SceneManager { get { return this.GetRequiredService<ISceneManager>(); } }
		public IMessageService MessageService { get { return this.GetRequiredService<IMessageService>(); } }
		public IEventService EventService { get { return this.GetService<IEventService>(); } }
		public IRalteroConfiguration RalteroConfiguration { get { return this.GetRequiredService<IRalteroConfiguration>(); } }
		public IGameService GameService { get { return this.GetRequiredService<IGameService>(); } }
		public IInGameServices InGameServices { get { return this.GetService<IInGameServices>(); } }
		public ICoroutineService CoroutineService { get { return this.GetRequiredService<ICoroutineService>(); } }

		#region IServiceDiscovery implementation
		public void AddService(Type serviceType, object service) {
			((Raltero.Utils.Services.ServiceDiscovery)ServiceDiscovery).Add(serviceType, service);
		}

		public T AddService<T>(T service) where T : class {
			return ((Raltero.Utils.Services.ServiceDiscovery)ServiceDiscovery).Add<T>(service);
		}

		public void Remove(Type serviceType) {
			((Raltero.Utils.Services.ServiceDiscovery)ServiceDiscovery).Remove(serviceType);
		}

		public void RemoveService<T>() {
			((Raltero.Utils.Services.ServiceDiscovery)ServiceDiscovery).RemoveService<T>();
		}

		public TServiceType GetService<TServiceType>() where TServiceType : class {
			return ServiceDiscovery.GetService<TServiceType>();
		}

		public TServiceType GetRequiredService<TServiceType>() where TServiceType : class {
			return ServiceDiscovery.GetRequiredService<TServiceType>();
		}

		public bool HasService(Type serviceType) {
			return ServiceDiscovery.HasService(serviceType);
		}

		public object this[Type serviceType] { get { return ServiceDiscovery[serviceType]; } }

		public IEnumerable<Type> Services { get { return ServiceDiscovery.Services; } }

		public event EventHandler<Raltero.Utils.Services.ServiceChangeEventArgs> ServiceAdded {
			add { ServiceDiscovery.ServiceAdded += value; }
			remove { ServiceDiscovery.ServiceAdded -= value; }
		}

		public event EventHandler<Raltero.Utils.Services.ServiceChangeEventArgs> ServiceRemoved {
			add { ServiceDiscovery.ServiceRemoved += value; }
			remove { ServiceDiscovery.ServiceRemoved -= value; }
		}
		#endregion

		#region IServiceProvider implementation

		public object GetService(Type serviceType) {
			return ((System.IServiceProvider)ServiceDiscovery).GetService(serviceType);
		}

		#endregion

		#region IServiceDependency implementation

		public void AddDependency<T>(Raltero.Utils.Services.ServiceDependencyDelegate<T> callback) {
			((Raltero.Utils.Services.IServiceDependency)ServiceDiscovery).AddDependency<T>(callback);
		}

		public void RemoveDependency<T>(Raltero.Utils.Services.ServiceDependencyDelegate<T> callback) {
			((Raltero.Utils.Services.IServiceDependency)ServiceDiscovery).RemoveDependency<T>(callback);
		}

		#endregion

		/// <summary>
		/// Created lazily because the constructor adds its handlers for service changes through
		/// this property before anything else.
		/// </summary>
		private Raltero.Utils.Services.IServiceDiscovery ServiceDiscovery {
			get {
				if (services == null) {
					services = new Raltero.Utils.Services.ServiceDiscovery();
				}
				return services;
			}
		}

		/// <summary>
		/// The launch event is always sent first. Install check failures are logged and swallowed
		/// so construction can finish.
		/// </summary>
		private void DoInstallCheck() {
			// send launch analytic
			SendAnalyticsEvent(new LaunchAnalytic(ApplicationInfo.AppVersion));

			try {
				// get current user folder
				var folder = UserFolder;
				Version priorVersion;

				// do install check. Check whether this is a new install or an upgrade.
				RalteroInstallState installState = RalteroInstallCheck.PerformRalteroInstallCheck(folder, ApplicationInfo.AppVersion, out priorVersion);

				switch (installState) {
					case RalteroInstallState.Install:
						// send install analytic
						SendAnalyticsEvent(new InstallAnalytic(ApplicationInfo.AppVersion, PlatformProvider.Referrer));

						// do additional install attribution binding for third party attribution partners
						PlatformProvider.determineInstallAttribution();
						break;

					case RalteroInstallState.Upgrade:
						// send upgrade analytic
						SendAnalyticsEvent(new UpgradeAnalytic(ApplicationInfo.AppVersion, priorVersion));
						break;
				}
			}
			catch (Exception exc) {
				// log error, but don't disrupt initialization
				LogError("Install Check Error", exc);
			}
		}

		private void DoStartAnalytics(IAnalyticEventService analyticsService) {
			if (analyticsService != null) {
				// Queued events are published in the order they were sent, then the queue is
				// cleared so a later re-registration does not replay them.
				if (analyticsQueue != null) {
					foreach (var e in analyticsQueue)
						analyticsService.Publish(e);

					analyticsQueue.Clear();
				}
			}
		}

		private void CreateRalteroGameObject() {
			if (ralteroGameObject == null) {
				// The game object carries the behaviour used for coroutines and persists across
				// scene loads; it is created only once.
				ralteroGameObject = new GameObject(GetType().Name, new Type[] { typeof(RalteroApplicationBehaviour) });
				UnityEngine.Object.DontDestroyOnLoad(ralteroGameObject);

				RalteroBehaviour = ralteroGameObject.GetComponent<RalteroApplicationBehaviour>();
			}
		}

		private void PauseAudioListener() {
			// Pauses are reference counted: only the first pause stops the listener and only the
			// last matching resume restarts it. Extra resumes at zero are ignored.
			if (audioListenerRefCount++ == 0) {
				AudioListener.pause = true;
			}
		}

		private void ResumeAudioListener() {
			if (audioListenerRefCount > 0) {
				if (--audioListenerRefCount == 0) {
					AudioListener.pause = false;
				}
			}
		}

		private IEnumerator DoUnloadAssetBundles(Dictionary<string, AssetBundle> assetBundles) {
			// The one second wait lets the next content load before the old bundles are released.
			// Unload(true) also destroys objects loaded from each bundle, and each failure is
			// logged so it does not stop the remaining bundles.
			yield return new WaitForSeconds(1.0f);

			foreach (var entry in assetBundles) {
				try {
					entry.Value.Unload(true);
				} catch (Exception exc) {
					LogWarning(exc);
				}
			}
		}

		void EnableAudio(bool audioEnabled) {
			AudioListener.volume = audioEnabled ? 1 : 0;
		}

		internal void ApplicationExit() {
			if (logWriter != null) {
				logWriter.Close();
			}
		}

		private void HandleUnhandledException(object sender, UnhandledExceptionEventArgs e) {
			LogError(string.Format("Unhandled Exception: {0}", e.ExceptionObject));
		}

		private void HandleAudits(object sender, Raltero.Utils.Audit.AuditEventArgs e) {
			switch (e.Severity) {
				case Raltero.Utils.Audit.AuditSeverity.Debug:
					break;

				case Raltero.Utils.Audit.AuditSeverity.Info:
					break;

				case Raltero.Utils.Audit.AuditSeverity.Warning:
					break;

				case Raltero.Utils.Audit.AuditSeverity.Error:
					break;
			}
		}

		private void HandleServiceAdded(object sender, Raltero.Utils.Services.ServiceChangeEventArgs eventArgs) {
			if (eventArgs.ServiceType == typeof(IAnalyticEventService)) {
				OnAnalyticsServiceAdded(eventArgs.GetService<IAnalyticEventService>());
			} else if (eventArgs.ServiceType == typeof(IUserSettings)) {
				EnableAudio(((IUserSettings)eventArgs.Service).AudioState);
			} else if (eventArgs.ServiceType == typeof(ICoroutineService)) {
				// The dispatcher exists only after a coroutine service is added, so AsyncDispatch
				// is null until then.
				asyncDispatcher = new AsyncMessageDispatcher(eventArgs.GetService<ICoroutineService>());
			}
		}

		private void HandleServiceRemoved(object sender, Raltero.Utils.Services.ServiceChangeEventArgs eventArgs) {
			if (eventArgs.ServiceType == typeof(IAnalyticEventService)) {
				OnAnalyticsServiceRemoved(eventArgs.GetService<IAnalyticEventService>());
			} else if (eventArgs.ServiceType == typeof(ICoroutineService)) {
				// Stopping assumes a dispatcher was created when the coroutine service was added.
				asyncDispatcher.Stop();
			}
		}

		private void HandleStateChange(object sender, Raltero.Utils.Events.ValueChangedEventArgs<RalteroApplicationState> e) {
		}

		private void HandlePlatformAnalyticEvents(IAnalyticEvent analyticEvent) {
			GetRequiredService<IPlatformProvider>().SendAnalyticsEvent(analyticEvent);
		}

		private void OnAnalyticsServiceAdded(IAnalyticEventService analyticsService) {
			analyticsService.AllEvents += HandleAllAnalyticEvents;
			proxyReporting = new ProxyReportingListener(analyticsService);
			// platform handling looks for events which may be handled by the potential mediation/attribution partners
			analyticsService.RegisterForClassEvents(AnalyticEventClass.Application, HandlePlatformAnalyticEvents);
			analyticsService.RegisterForClassEvents(AnalyticEventClass.Purchase, HandlePlatformAnalyticEvents);
			// Flushing comes after the handlers are registered, so queued events such as launch
			// and install also reach HandleAllAnalyticEvents and the platform handlers.
			DoStartAnalytics(analyticsService);
		}

		private void OnAnalyticsServiceRemoved(IAnalyticEventService analyticsService) {
			if (proxyReporting != null) {
				proxyReporting.Stop();
				proxyReporting = null;
			}

			analyticsService.AllEvents -= HandleAllAnalyticEvents;
			analyticsService.UnregisterForClassEvents(AnalyticEventClass.Application, HandlePlatformAnalyticEvents);
			analyticsService.UnregisterForClassEvents(AnalyticEventClass.Purchase, HandlePlatformAnalyticEvents);
		}

		private void HandleAllAnalyticEvents(IAnalyticEvent analyticEvent) {
			// disable guest mode if real user has logged in
			var loginUserAnalytic = analyticEvent as LoginUserAnalytic;
			// Only a non-guest login event turns off guest mode; guest logins leave it unchanged.
			if (loginUserAnalytic != null && !loginUserAnalytic.IsGuest) {
				PlatformProvider.GuestModeEnabled = false;
			}
		}

		void SendApplicationStateChange() {
			EventArgs args = new Raltero.Utils.Events.ValueChangedEventArgs<RalteroApplicationState>(ApplicationState);

			if (stateChangeListeners != null) {
				Raltero.Utils.Events.EventHelpers.FireEvent(stateChangeListeners, this, args);
			}

			var eventService = this.GetService<IEventService>();
			if (eventService != null) {
				eventService.Publish("ApplicationStateChange", args);
			}
		}

		public static Raltero.Utils.LogWriter.LogSeverity LogSeverity {
			get {
				return LogWriter.BaseSeverity;
			}
			set {
			}
		}

		public static Raltero.Utils.LogWriter.LogSeverity ConsoleLogSeverity {
			get {
				return Raltero.Utils.LogWriter.AbstractLogWriter.DefaultLogLevel;
			}
			set {
			}
		}

		private static Raltero.Utils.LogWriter.ILogWriter LogWriter {
			get {
				// Double-checked creation under the type lock so only one writer is installed and
				// handed to ComponentLog.
				if (logWriter == null) {
					lock (typeof(RalteroApplication)) {
						if (logWriter == null) {
							var listWriter = new Raltero.Utils.LogWriter.ListLogWriter("temp");
							var saveWriter = new UnityDebugLogWriter(typeof(RalteroApplication).Name);
							listWriter.Replay(saveWriter);
							logWriter = saveWriter;

							Raltero.Utils.LogWriter.ComponentLog.ComponentLogWriter = logWriter;
						}
					}
				}
				return logWriter;
			}
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void LogDebug(string message) {
			LogWriter.LogDebug(message);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void LogDebug(object obj) {
			if (obj != null) {
				LogDebug(obj.ToString());
			}
		}
		[System.Diagnostics.Conditional("DEBUG")]
		public static void LogDebug(string formatString, params object[] args) {
			LogDebug(string.Format(formatString, args));
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void LogInfo(string message) {
			LogWriter.Log(message, Raltero.Utils.LogWriter.LogSeverity.Info);
		}


		[System.Diagnostics.Conditional("DEBUG")]
		public static void LogInfo(object obj) {
			if (obj != null) {
				LogInfo(obj.ToString());
			}
		}
		[System.Diagnostics.Conditional("DEBUG")]
		public static void LogInfo(string formatString, params object[] args) {
			LogInfo(string.Format(formatString, args));
		}


		public static void LogWarning(string message) {
			LogWriter.LogWarning(message);
		}

		public static void LogWarning(object obj) {
			if (obj != null) {
				try {
					LogWarning(obj.ToString());
				}
				catch {
				}
			}
		}
		public static void LogWarning(string formatString, params object[] args) {
			try {
				LogWarning(string.Format(formatString, args));
			}
			catch { }
		}

		static void InternalLogError(string message) {
			LogWriter.LogError(message);
		}

		/// <summary>
		/// Error logging never throws; each failure inside is swallowed. With an instance, every
		/// error is also sent as an analytics event, and it is queued if no service is registered
		/// yet.
		/// </summary>
		public static void LogError(string message) {
			try {
				InternalLogError(message);
				if (Instance != null) {
					Instance.SendAnalyticsEvent(new ErrorMessageAnalytic(message));
				}
			}
			catch { }
		}
		public static void LogError(Exception ex) {
			try {
				// Debug builds log the full exception text including the stack trace; other builds
				// log only the message.
				if (Instance != null && Instance.IsDebug) {
					InternalLogError(ex.ToString());
				}
				else {
					InternalLogError(ex.Message);
				}
				if (Instance != null) {
					Instance.SendAnalyticsEvent(new ExceptionAnalytic(ex));
				}
			}
			catch { }
		}
		public static void LogError(string message, Exception ex) {
			try {
				if (Instance != null && Instance.IsDebug) {
					InternalLogError(string.Format("{0}: {1}", message, ex));
				}
				else {
					InternalLogError(string.Format("{0}: {1}", message, ex.Message));

				}
				if (Instance != null) {
					Instance.SendAnalyticsEvent(new ExceptionAnalytic(message, ex));
				}
			}
			catch { }
		}

		static RalteroApplication instance;

		int modalRefCount;
		EventHandler<Raltero.Utils.Events.ValueChangedEventArgs<RalteroApplicationState>> stateChangeListeners;
		IList<HardwareBackPressedHandler> hardwareBackHandlerStack;
		IRalteroAppInfo appData;
		GameObject ralteroGameObject;
		IList<IAnalyticEvent> analyticsQueue;

		ProxyReportingListener proxyReporting;

		int audioListenerRefCount;

		AsyncMessageDispatcher asyncDispatcher;

		static Raltero.Utils.LogWriter.ILogWriter logWriter;
	}
}
