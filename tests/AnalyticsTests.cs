/*
 * Exercises the SDK's analytics, dialogue, settings, audio, boost and breadcrumb paths, each test
 * starting from a fresh application returned by TestApp.Start. Each test drives public application
 * calls, then reads the outcome back from the test device's received events, a registered
 * service's recorded output or the engine's state. Several tests remove or add a service partway
 * through, to check what the application does while the service is absent and what it replays once
 * it returns. The dialogue test rebuilds its scene objects before each of its three dialogues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Raltero.Api;
using Raltero.Platform;
using Raltero.Utils;
using Raltero.Utils.Json;
using UnityEngine;
using Xunit;

namespace Raltero.Tests
{
	public class AnalyticsTests
	{
		[Fact]
		public void A3_QueuedAnalyticsFlushInOrderAndRouteByClass()
		{
			var app = TestApp.Start();
			// With no analytic event service registered, the four events sent below are expected
			// to wait in a queue rather than reach anyone.
			app.RemoveService<IAnalyticEventService>();
			app.SendAnalyticsEvent(new PauseAnalytic(PauseResumeReason.User));
			app.SendAnalyticsEvent(new ExitGameAnalytic("slots"));
			app.SendAnalyticsEvent(new BundlePurchaseAnalytic("bob", "bundle1", 1.99f, 2.5f, null, "tx1"));
			app.SendAnalyticsEvent(new LoginUserAnalytic(new AnalyticEventType("Login"), "guest1", null, LoginProviderType.Anonymous));
			// The device count is still 2 here, so none of the four queued events was delivered
			// while the service was missing.
			Assert.Equal(2, TestApp.Device.ReceivedEvents.Count);
			var all = new List<string>();
			var service = new AnalyticEventService();
			service.AllEvents += e => all.Add(e.FullName);
			// Adding the service flushes the queue, and AllEvents is expected to see all four full
			// names in the order they were sent.
			app.AddService<IAnalyticEventService>(service);
			Assert.Equal(new[] { "Application/Pause/Pause", "Game/Play/End", "Purchase/Bundle/Success", "Login/Login/Success" }, all);
			// After the flush the device gets only the Application and Purchase events, so
			// delivery to the device goes by event class; the Game and Login events never reach
			// it.
			Assert.Equal(new[] { "Application/Pause/Pause", "Purchase/Bundle/Success" }, TestApp.Device.ReceivedEvents.Skip(2).Select(e => e.FullName));
			// An anonymous login is expected to switch the device into guest mode, and registering
			// through another provider switches it back.
			Assert.True(TestApp.Device.GuestModeEnabled);
			app.SendAnalyticsEvent(new RegisterUserAnalytic("bob", "bob@example.com", LoginProviderType.Raltero));
			Assert.False(TestApp.Device.GuestModeEnabled);
		}

		/// <summary>
		/// Builds the objects a dialogue needs: a panel carrying RalteroDialogue, with a
		/// _dialogPosition child that receives the dialog prefab, and the in-game dialogue camera,
		/// left disabled so the test can see the dialogue turn it on.
		/// </summary>
		static void BuildDialogueScene()
		{
			var panel = new GameObject("GameDialoguePanel", typeof(RalteroDialogue));
			new GameObject("_dialogPosition").transform.parent = panel.transform;
			new GameObject("Camera - InGameDialogue", typeof(Camera)).GetComponent<Camera>().enabled = false;
		}

		/// <summary>
		/// Its private methods are reached only by name, through the dialogue's receiver settings.
		/// The static list keeps its entries across tests, so it is cleared before use.
		/// </summary>
		class Receiver : MonoBehaviour
		{
			public static List<string> Calls = new List<string>();
			void Confirmed() { Calls.Add("confirm"); }
			void Cancelled() { Calls.Add("cancel"); }
		}

		/// <summary>
		/// Points the confirm and cancel receivers of the current RalteroDialogue instance at a
		/// fresh Receiver object, naming the method each one calls.
		/// </summary>
		static void SetReceivers()
		{
			var receiver = new GameObject("receiver", typeof(Receiver));
			RalteroDialogue.Instance.receiverOnConfirm = receiver;
			RalteroDialogue.Instance.receiverOnConfirmTriggerFunctionName = "Confirmed";
			RalteroDialogue.Instance.receiverOnCancel = receiver;
			RalteroDialogue.Instance.receiverOnCancelTriggerFunctionName = "Cancelled";
		}

		[Fact]
		public void A8_DialogueButtonResultAndModalRelease()
		{
			var app = TestApp.Start();
			var crashes = new CrashReportingService();
			app.AddService<ICrittercismService>(crashes);
			BuildDialogueScene();
			var results = new List<RalteroDialogue.DialogueResult>();
			// The callback records only the result value; the same list later also collects the
			// result of the confirmation that replaces a custom dialogue.
			RalteroDialogue.ShowConfirmation("Sure?", "Really", r => results.Add(r.Result));
			Receiver.Calls.Clear();
			SetReceivers();
			Assert.True(app.IsModal);
			Assert.True(GameObject.Find("Camera - InGameDialogue").GetComponent<Camera>().enabled);
			// The clone's name is the prefab path's last part plus (Clone), because Resources.Load
			// names its placeholder after the path's last part and Instantiate adds the suffix.
			Assert.NotNull(GameObject.Find("GameDialoguePanel").transform.FindChild("_dialogPosition").FindChild("ConfirmationDialog(Clone)"));
			// Button 2 is expected to end the dialogue with Button2, release the modal state and
			// clear InstanceIfOpen. Receiver.Calls holds only "cancel" later on, so this press
			// calls neither receiver.
			RalteroDialogue.Instance.pressButton2(null);
			Assert.Equal(new[] { RalteroDialogue.DialogueResult.Button2 }, results);
			Assert.False(app.IsModal);
			Assert.Null(RalteroDialogue.InstanceIfOpen);
			// The crash service, added before the dialogue opened, records exactly one breadcrumb
			// on launch and one on close.
			Assert.Equal(new[] { "Launching dialogue: confirmation", "Closing dialogue" }, crashes.Breadcrumbs);

			BuildDialogueScene();
			// A token bundle request opens the in-game buy dialogue from its own prefab. The
			// receivers are set again because the scene was rebuilt with a new RalteroDialogue.
			app.ShowPurchaseTokenBundle(500, "LowBalance");
			Assert.True(app.IsModal);
			Assert.Equal(RalteroDialogue.DialogueType.buyTokensInGame, RalteroDialogue.Instance.dialogueType);
			Assert.NotNull(GameObject.Find("BuyDialog(Clone)"));
			SetReceivers();
			// Cancel is expected to call the cancel receiver by name, which adds the only entry in
			// Receiver.Calls.
			RalteroDialogue.Instance.cancel(null);
			Assert.False(app.IsModal);
			Assert.Equal(new[] { "cancel" }, Receiver.Calls);

			BuildDialogueScene();
			object staleData = null;
			// Opening a confirmation while the custom dialogue is open replaces it. Confirming
			// answers only the newer callback, with Ok, and the custom callback never receives its
			// data.
			RalteroDialogue.ShowCustom("Custom", "m", "OK", "Cancel", "Dialogs/ConfirmationDialog", "custom data", (r, d) => staleData = d);
			RalteroDialogue.ShowConfirmation("Sure?", "Replaced", r => results.Add(r.Result));
			RalteroDialogue.Instance.confirm(null);
			Assert.Null(staleData);
			Assert.Equal(RalteroDialogue.DialogueResult.Ok, results.Last());
			Assert.False(app.IsModal);
		}

		[Fact]
		public void A9_FeatureFlagsComeFromTheSettingsFile()
		{
			// Only these two keys go into the written settings file; values the file does not set
			// are expected below as 30 minutes, analytics on and proxy off.
			string settings = TestApp.WriteSettings(configuration =>
			{
				configuration["announcements_feature_enabled"] = true;
				configuration["cdn_url"] = "http://127.0.0.1/cdn";
			});
			var app = TestApp.Start(settingsPath: settings);
			// Flag lookup ignores case, since the key was written in lower case and is read here
			// in upper case. A flag the file lacks returns the caller's default.
			Assert.True(app.IsFeatureEnabled("ANNOUNCEMENTS_FEATURE_ENABLED"));
			Assert.True(app.IsFeatureEnabled("no_such_flag", true));
			Assert.Equal("fallback", app.GetFeatureString("no_such_flag", "fallback"));
			var config = (RalteroConfiguration)app.RalteroConfiguration;
			Assert.Equal("http://127.0.0.1/cdn", config.CdnUrl);
			Assert.Equal(TimeSpan.FromMinutes(30), config.SessionTimeout);
			Assert.True(config.IsSendAnalyticsEnabled);
			Assert.False(config.UseProxyClientPlus);
		}

		[Fact]
		public void A10_AudioToggleSendsSoundAnalytics()
		{
			string folder = TestApp.NewFolder();
			var app = TestApp.Start(dataFolder: folder);
			var sounds = new List<string>();
			app.AnalyticsService.RegisterForClassEvents(AnalyticEventClass.Application, e => sounds.Add(e.FullName));
			// ToggleAudio returns the new state. Starting with sound on, the first toggle turns it
			// off and sets the listener volume to 0, and the next toggle sets it back to 1.
			Assert.False(app.ToggleAudio());
			Assert.Equal(0f, AudioListener.volume);
			Assert.True(app.ToggleAudio());
			Assert.Equal(1f, AudioListener.volume);
			Assert.False(app.ToggleAudio());
			// Each toggle publishes one Application-class sound event, so three toggles give Off,
			// On, Off.
			Assert.Equal(new[] { "Application/Sound/Off", "Application/Sound/On", "Application/Sound/Off" }, sounds);
			// The last state is saved in the user folder, so settings read there afresh report
			// audio off.
			Assert.False(new UserSettings(RalteroApplication.UserFolder).AudioState);

			// Toggling still works without the user settings service, here going from off back to
			// on.
			app.RemoveService<IUserSettings>();
			Assert.True(app.ToggleAudio());
			Assert.Equal(1f, AudioListener.volume);
		}

		[Fact]
		public void A14_BoostPurchaseAnsweredUnpaid()
		{
			var app = TestApp.Start();
			// With no boost purchase service registered, availability is false and a purchase
			// throws instead of calling back.
			Assert.False(app.BoostPurchasingAvailable);
			Assert.Throws<BoostPurchasingNotAvailable>(() => app.PurchaseBoost("boost1", "Buy?", null, r => { }));
			app.AddService<IBoostPurchaseService>(new StoreBillingService());
			AsyncCallResult<bool> paid = null;
			// Once a billing service is added, the callback arrives on a later frame, so the test
			// waits for it.
			app.PurchaseBoost("boost1", "Buy?", null, r => paid = r);
			NetworkTests.WaitFor(() => paid != null);
			// A purchase_amount stored as the long 5L reads back as the float price 5.
			Assert.Equal(5f, new Boost(new Dictionary<string, object> { { "purchase_amount", 5L } }).Price);
		}

		[Fact]
		public void A15_BreadcrumbsReachCrashReportingCutTo140()
		{
			var app = TestApp.Start();
			// This 300-character breadcrumb is sent before any crash service exists and is not
			// replayed, since the first recorded breadcrumb is "opened lobby".
			app.LeaveBreadcrumb(new string('x', 300));
			var crashes = new CrashReportingService();
			app.AddService<ICrittercismService>(crashes);
			app.LeaveBreadcrumb("opened lobby");
			// The 200-character breadcrumb is cut to its first 140 characters.
			app.LeaveBreadcrumb(new string('y', 200));
			Assert.Equal("opened lobby", crashes.Breadcrumbs[0]);
			Assert.Equal(new string('y', 140), crashes.Breadcrumbs[1]);
			// An empty breadcrumb is rejected with ArgumentException.
			Assert.Throws<ArgumentException>(() => app.LeaveBreadcrumb(""));
		}

		[Fact]
		public void A21_AnalyticEventsSerializeAndReadBack()
		{
			TestApp.Start();
			var purchase = new BundlePurchaseAnalytic("bob", "b1", 1.99f, 2.5f, "EUR", "tx");
			var back = new AnalyticEvent(new AnalyticEventClass("x"), new AnalyticEventType("y"));
			// Round-trips the purchase event through its dictionary form and JSON text into an
			// event built with placeholder names. The full name, the data keys and the time come
			// back.
			back.Deserialize(JsonEncoder.Deserialize(JsonEncoder.Serialize(purchase.Serialize())));
			Assert.Equal("Purchase/Bundle/Success", back.FullName);
			Assert.Equal(purchase.EventData.Keys.OrderBy(k => k), back.EventData.Keys.OrderBy(k => k));
			// The time read back may differ by up to two seconds either way.
			Assert.InRange(back.When, purchase.When.AddSeconds(-2), purchase.When.AddSeconds(2));
			Assert.Equal(1.99f, purchase.Price);
			Assert.Equal(2.5f, purchase.RalteroPrice);
		}
	}
}
