using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Raltero.Api;
using Raltero.Platform;
using Raltero.Utils;
using Raltero.Utils.Diagnostics;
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
			app.RemoveService<IAnalyticEventService>();
			app.SendAnalyticsEvent(new PauseAnalytic(PauseResumeReason.User));
			app.SendAnalyticsEvent(new ExitGameAnalytic("slots"));
			app.SendAnalyticsEvent(new BundlePurchaseAnalytic("bob", "bundle1", 1.99f, 2.5f, null, "tx1"));
			app.SendAnalyticsEvent(new LoginUserAnalytic(LoginEventTypes.Login, "guest1", null, LoginProviderType.Anonymous));
			Assert.Equal(2, TestApp.Device.ReceivedEvents.Count);
			var all = new List<string>();
			var service = new AnalyticEventService();
			service.AllEvents += e => all.Add(e.FullName);
			app.AddService<IAnalyticEventService>(service);
			Assert.Equal(new[] { "Application/Pause/Pause", "Game/Play/End", "Purchase/Bundle/Success", "Login/Login/Success" }, all);
			Assert.Equal(new[] { "Application/Pause/Pause", "Purchase/Bundle/Success" }, TestApp.Device.ReceivedEvents.Skip(2).Select(e => e.FullName));
			Assert.True(TestApp.Device.GuestModeEnabled);
			app.SendAnalyticsEvent(new RegisterUserAnalytic("bob", "bob@example.com", LoginProviderType.Raltero));
			Assert.False(TestApp.Device.GuestModeEnabled);
		}

		static void BuildDialogueScene()
		{
			var panel = new GameObject("GameDialoguePanel", typeof(RalteroDialogue));
			new GameObject("_dialogPosition").transform.parent = panel.transform;
			new GameObject("Camera - InGameDialogue", typeof(Camera)).GetComponent<Camera>().enabled = false;
		}

		class Receiver : MonoBehaviour
		{
			public static List<string> Calls = new List<string>();
			void Confirmed() { Calls.Add("confirm"); }
			void Cancelled() { Calls.Add("cancel"); }
		}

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
			RalteroDialogue.ShowConfirmation("Sure?", "Really", r => results.Add(r.Result));
			Receiver.Calls.Clear();
			SetReceivers();
			Assert.True(app.IsModal);
			Assert.True(GameObject.Find("Camera - InGameDialogue").GetComponent<Camera>().enabled);
			Assert.NotNull(GameObject.Find("GameDialoguePanel").transform.FindChild("_dialogPosition").FindChild("ConfirmationDialog(Clone)"));
			RalteroDialogue.Instance.pressButton2(null);
			Assert.Equal(new[] { RalteroDialogue.DialogueResult.Button2 }, results);
			Assert.False(app.IsModal);
			Assert.Null(RalteroDialogue.InstanceIfOpen);
			Assert.Equal(new[] { "Launching dialogue: confirmation", "Closing dialogue" }, crashes.Breadcrumbs);

			BuildDialogueScene();
			app.ShowPurchaseTokenBundle(500, "LowBalance");
			Assert.True(app.IsModal);
			Assert.Equal(RalteroDialogue.DialogueType.buyTokensInGame, RalteroDialogue.Instance.dialogueType);
			Assert.NotNull(GameObject.Find("BuyDialog(Clone)"));
			SetReceivers();
			RalteroDialogue.Instance.cancel(null);
			Assert.False(app.IsModal);
			Assert.Equal(new[] { "cancel" }, Receiver.Calls);
		}

		[Fact]
		public void A9_FeatureFlagsComeFromTheSettingsFile()
		{
			string settings = TestApp.WriteSettings(configuration =>
			{
				configuration["announcements_feature_enabled"] = true;
				configuration["cdn_url"] = "http://127.0.0.1/cdn";
			});
			var app = TestApp.Start(settingsPath: settings);
			Assert.True(app.IsFeatureEnabled("ANNOUNCEMENTS_FEATURE_ENABLED"));
			Assert.False(app.IsFeatureEnabled("boost_purchasing_available", true));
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
			Assert.False(app.ToggleAudio());
			Assert.Equal(0f, AudioListener.volume);
			Assert.True(app.ToggleAudio());
			Assert.Equal(1f, AudioListener.volume);
			Assert.False(app.ToggleAudio());
			Assert.Equal(new[] { "Application/Sound/Off", "Application/Sound/On", "Application/Sound/Off" }, sounds);
			Assert.False(new UserSettings(RalteroApplication.UserFolder).AudioState);
			Assert.Equal("Dashboard/UserProfile", SoundAnalytic.SoundOn().Origin);

			app.RemoveService<IUserSettings>();
			Assert.True(app.ToggleAudio());
			Assert.Equal(1f, AudioListener.volume);
		}

		[Fact]
		public void A14_BoostPurchaseAnsweredUnpaid()
		{
			var app = TestApp.Start();
			Assert.False(app.BoostPurchasingAvailable);
			Assert.Throws<BoostPurchasingNotAvailable>(() => app.PurchaseBoost("boost1", "Buy?", null, r => { }));
			app.AddService<IBoostPurchaseService>(new StoreBillingService());
			Assert.True(app.BoostPurchasingAvailable);
			AsyncCallResult<bool> paid = null;
			app.PurchaseBoost("boost1", "Buy?", new Texture2D(2, 2), r => paid = r);
			NetworkTests.WaitFor(() => paid != null);
			Assert.False(paid.Result);
		}

		[Fact]
		public void A15_BreadcrumbsReachCrashReportingCutTo140()
		{
			var app = TestApp.Start();
			app.LeaveBreadcrumb(new string('x', 300));
			var crashes = new CrashReportingService();
			app.AddService<ICrittercismService>(crashes);
			app.LeaveBreadcrumb("opened lobby");
			app.LeaveBreadcrumb(new string('y', 200));
			Assert.Equal("opened lobby", crashes.Breadcrumbs[0]);
			Assert.Equal(new string('y', 140), crashes.Breadcrumbs[1]);
			Assert.Throws<ArgumentException>(() => app.LeaveBreadcrumb(""));
		}

		[Fact]
		public void A21_AnalyticEventsSerializeAndReadBack()
		{
			TestApp.Start();
			var stats = new StatsCollector("fps");
			stats.Add(30);
			stats.Add(60);
			var events = new AnalyticEvent[]
			{
				new LaunchAnalytic(new Version(1, 2)), new InstallAnalytic(new Version(1, 2), "ad"),
				new UpgradeAnalytic(new Version(1, 2), new Version(1, 1)), new PauseAnalytic(PauseResumeReason.User),
				new ResumeAnalytic(PauseResumeReason.User), SoundAnalytic.SoundOff(), new AppRatingAnalytic(AppRatingAction.RateNow),
				new ViewAnalytic(new ViewEventId("Lobby"), AnalyticEventVerb.Open), new CloseViewAnalytic(new ViewEventId("Lobby")),
				new BundlePurchaseAnalytic("bob", "b1", 1.99f, 2.5f, "EUR", "tx"), new BoostBundlePurchaseAnalytic("bob", "boost", 0.99f, 1f, null, "tx2"),
				new RegisterUserAnalytic("bob", "b@x", LoginProviderType.Facebook), new RegisterWithUpgradeAnalytic("bob", "b@x", "guest7", LoginProviderType.Raltero),
				new ExitGameAnalytic("slots"), new AutoSpinGameAnalytic("slots", 10), new AutoSpinGameAnalytic("slots", -1),
				new UserSpinConfigurationAnalytic("slots", 10, 20, 5, 10, 1000), new GameStatsAnalyticEvent("slots", GameEventTypes.Result, stats),
				new PlayTimeGameAnalytic("slots", 5), new ErrorMessageAnalytic("oops"), new ExceptionAnalytic(new IOException("disk")),
				new AnnouncementImpressionAnalytic("spring", "http://127.0.0.1/a"), new AnnouncementClickedAnalytic("spring", "buy", "http://127.0.0.1/a"),
				new AnnouncementClosedAnalytic("spring", "x", "http://127.0.0.1/a"),
				new StatsAnalyticEvent(AnalyticEventClass.Game, GameEventTypes.Paytable, new[] { stats }),
			};
			foreach (var e in events)
			{
				var dict = e.Serialize();
				Assert.Equal(e.FullName, string.Join("/", dict["class"], dict["type"], dict["verb"]));
				var back = new AnalyticEvent(new AnalyticEventClass("x"), new AnalyticEventType("y"));
				back.Deserialize(JsonEncoder.Deserialize(JsonEncoder.Serialize(dict)));
				Assert.Equal(e.FullName, back.FullName);
				Assert.Equal(e.EventData.Keys.OrderBy(k => k), back.EventData.Keys.OrderBy(k => k));
				Assert.InRange(back.When, e.When.AddSeconds(-2), e.When.AddSeconds(2));
			}
			var purchase = (BundlePurchaseAnalytic)events[9];
			Assert.Equal(1.99f, purchase.Price);
			Assert.Equal(2.5f, purchase.RalteroPrice);
			Assert.Equal("USD", ((PurchaseAnalytic)events[10]).CurrencyCode);
			Assert.True(((RegisterWithUpgradeAnalytic)events[12]).IsUpgrade);
			Assert.Equal("guest7", ((RegisterWithUpgradeAnalytic)events[12]).GuestUserName);
			Assert.Equal("Game/AutoSpin/Cancel", events[15].FullName);
			Assert.Equal(0.5f, ((UserSpinConfigurationAnalytic)events[16]).PaylineRatio);
			Assert.Equal(45f, ((GameStatsAnalyticEvent)events[17]).Mean);
			Assert.Equal(15.0, events[24].EventData["fps.StdDev"]);
			Assert.Contains("Analytic[Error/Message/Complete]: {\"message\":\"oops\"}", events[19].ToString());
			Assert.Throws<ArgumentNullException>(() => new ViewAnalytic(null, AnalyticEventVerb.Open));
		}
	}
}
