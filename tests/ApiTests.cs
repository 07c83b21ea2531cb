/*
 * Drives the application core through TestApp.Start and the engine's frame loop, covering install
 * and upgrade detection, service lookup, modal counting, back-button handling, pause and quit,
 * logging, deferred results, bundle unloading, device info, play-time reports, dummy behaviours
 * and version expressions. Time-based behaviour is tested by stepping the engine a fixed number of
 * frames, mostly 0.1 s each, so elapsed time is the frame count times the step. Events sent to the
 * test device are read back by full name through Names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Raltero.Api;
using Raltero.Platform;
using Raltero.Utils;
using Raltero.Utils.Events;
using Raltero.Utils.Services;
using UnityEngine;
using Xunit;

namespace Raltero.Tests
{
	public class ApiTests
	{
		/// <summary>
		/// Full names of the events the test device has received, in list order.
		/// </summary>
		static string[] Names(DevicePlatformProvider device)
		{
			return device.ReceivedEvents.Select(e => e.FullName).ToArray();
		}

		[Fact]
		public void A1_CreateChecksInstallThenUpgrade()
		{
			string folder = TestApp.NewFolder();
			// A first start in a fresh folder reports both Launch and Install.
			var app = TestApp.Start("1.0", folder);
			Assert.Equal(new[] { "Application/Launch/Complete", "Application/Install/Complete" }, Names(TestApp.Device));
			Assert.NotNull(app.RalteroGameObject.GetComponent<RalteroApplicationBehaviour>());
			// Creating a second application while one is running is expected to throw.
			Assert.Throws<InvalidOperationException>(() => RalteroApplication.Create(TestApp.Device, new TestApp.AppInfo("1.0")));

			// Restarting in the same folder with the same version finds the earlier install, so
			// only Launch is sent.
			TestApp.Start("1.0", folder);
			Assert.Equal(new[] { "Application/Launch/Complete" }, Names(TestApp.Device));

			// Starting a new version in that folder makes the second event an upgrade, carrying
			// the prior version 1.0 and the new version 2.1.
			TestApp.Start("2.1", folder);
			var upgrade = (UpgradeAnalytic)TestApp.Device.ReceivedEvents[1];
			Assert.Equal(new Version("1.0"), upgrade.PriorVersion);
			Assert.Equal(new Version("2.1"), upgrade.AppVersion);
		}

		[Fact]
		public void A2_ServicesAnswerAfterStart()
		{
			var app = TestApp.Start();
			Assert.Same(TestApp.Device, app.PlatformProvider);
			Assert.NotNull(app.CoreApplication);
			Assert.NotNull(app.RalteroConfiguration);
			Assert.NotNull(app.GameService);
			// The behaviour object itself serves as the coroutine service.
			Assert.Same(app.RalteroBehaviour, app.CoroutineService);
			Assert.NotNull(app.AnalyticsService);
			Assert.NotNull(app.AsyncDispatch);
			Assert.True(app.HasService(typeof(IAnalyticEventService)));
			Assert.NotNull(app.UserSettings);
			// No in-game services are registered at start, so asking for them as required throws.
			Assert.Throws<ServiceNotAvailableException>(() => app.GetRequiredService<IInGameServices>());
		}

		[Fact]
		public void A4_ModalCountingRaisesOneChangeEachWay()
		{
			var app = TestApp.Start();
			var states = new List<RalteroApplicationState>();
			app.StateChange += (s, e) => states.Add(e.Value);
			// Modal requests are counted. Two Modal sets need two Active sets before the app
			// leaves modal, and the third Active set changes nothing.
			app.ApplicationState = RalteroApplicationState.Modal;
			app.ApplicationState = RalteroApplicationState.Modal;
			app.ApplicationState = RalteroApplicationState.Active;
			Assert.True(app.IsModal);
			app.ApplicationState = RalteroApplicationState.Active;
			app.ApplicationState = RalteroApplicationState.Active;
			Assert.False(app.IsModal);
			// The listener receives only these three values, which shows that repeated requests in
			// either direction raise no further changes.
			Assert.Equal(new[] { RalteroApplicationState.Active, RalteroApplicationState.Modal, RalteroApplicationState.Active }, states);
		}

		[Fact]
		public void A5_BackCallbacksFollowTheNewest()
		{
			var app = TestApp.Start();
			var calls = new List<string>();
			RalteroApplication.HardwareBackPressedHandler a = () => calls.Add("a"), b = () => calls.Add("b"), c = () => calls.Add("c");
			app.AddHardwareBackEventCallback(a);
			app.AddHardwareBackEventCallback(b);
			app.AddHardwareBackEventCallback(c);
			// An Escape press seen on the next frame calls only the newest callback, c.
			Engine.PressKey(KeyCode.Escape);
			Engine.Step(0.016f);
			app.RemoveHardwareBackEventCallback(c);
			// With c removed, b is now the newest callback, so b runs.
			app.SendHardwareBackEvent();
			// While the device shows an activity indicator, the back event calls nothing.
			TestApp.Device.HasActivityIndicator = true;
			app.SendHardwareBackEvent();
			TestApp.Device.HasActivityIndicator = false;
			app.RemoveHardwareBackEventCallback(b);
			app.RemoveHardwareBackEventCallback(a);
			// With every callback removed nothing runs, so the full record is c, then b.
			app.SendHardwareBackEvent();
			Assert.Equal(new[] { "c", "b" }, calls);
		}

		[Fact]
		public void A6_PauseResumeAndQuitFromFrames()
		{
			var app = TestApp.Start();
			var states = new List<ApplicationState>();
			// The first listener throws, yet the second must still see both changes, so one
			// failing listener does not stop the others.
			app.RalteroBehaviour.ApplicationStateChanged += (s, e) => { throw new Exception("listener fails"); };
			app.RalteroBehaviour.ApplicationStateChanged += (s, e) => states.Add(e.ApplicationState);
			Engine.Pause(true);
			Engine.Pause(false);
			Assert.Equal(new[] { ApplicationState.Paused, ApplicationState.Active }, states);
			// Skip(2) passes over the startup events; pause and resume also reach the device as
			// analytics.
			Assert.Equal(new[] { "Application/Pause/Pause", "Application/Resume/Resume" }, Names(TestApp.Device).Skip(2));
			Engine.Quit();
			// Quitting destroys the SDK's game object, which the bool conversion then reports as
			// gone.
			Assert.False(app.RalteroGameObject);
		}

		[Fact]
		public void A11_LogLinesReachTheConsoleAndErrorsBecomeAnalytics()
		{
			var app = TestApp.Start();
			var published = new List<IAnalyticEvent>();
			app.AnalyticsService.AllEvents += published.Add;
			var output = new StringWriter();
			var error = new StringWriter();
			// The console writers are swapped only around the logging calls and restored in
			// finally, so a failing call cannot leave later output captured.
			TextWriter oldOut = Console.Out, oldError = Console.Error;
			Console.SetOut(output);
			Console.SetError(error);
			try
			{
				RalteroApplication.LogInfo("info {0}", 1);
				RalteroApplication.LogWarning("warn {0}", 2);
				// An error with an exception is written to standard error and published as exactly
				// one ExceptionAnalytic carrying the message.
				RalteroApplication.LogError("broken", new InvalidOperationException("bad"));
			}
			finally
			{
				Console.SetOut(oldOut);
				Console.SetError(oldError);
			}
			Assert.Contains("info 1", output.ToString());
			// Warnings go to standard output with the same "Warning: " prefix that
			// Debug.LogWarning writes.
			Assert.Contains("Warning: ", output.ToString());
			Assert.Contains("warn 2", output.ToString());
			Assert.Contains("broken: ", error.ToString());
			var exception = Assert.IsType<ExceptionAnalytic>(Assert.Single(published));
			Assert.Equal("broken", exception.Message);
		}

		[Fact]
		public void A12_AsyncResultsArriveOnALaterFrame()
		{
			var app = TestApp.Start();
			var got = new List<object>();
			// Three dispatch overloads are used: a plain result, a typed result, and a result
			// whose caller data arrives as the callback's second argument.
			app.DispatchAsyncResult(r => got.Add(r.Result), new AsyncCallResult("one"));
			app.DispatchAsyncResult<int>(r => got.Add(r.Result), new AsyncCallResult<int>(2));
			app.DispatchAsyncResult((r, data) => got.Add(data), new AsyncCallResult(null), "three");
			// Nothing is delivered during the dispatch calls themselves; the results arrive on
			// later frames, in dispatch order.
			Assert.Empty(got);
			NetworkTests.WaitFor(() => got.Count == 3);
			Assert.Equal(new object[] { "one", 2, "three" }, got);
		}

		[Fact]
		public void A13_BundlesUnloadAfterOneSecondOfFrames()
		{
			var app = TestApp.Start();
			var bundles = new Dictionary<string, AssetBundle> { { "a", new AssetBundle() }, { "b", new AssetBundle() } };
			// Unloading waits about a second. Nine frames of 0.1 s (0.9 s) leave the bundles
			// loaded, and two more frames (1.1 s in all) unload both.
			app.UnloadAssetBundles(bundles);
			Engine.RunFrames(9, 0.1f);
			Assert.False(bundles["a"].IsUnloaded);
			Engine.RunFrames(2, 0.1f);
			Assert.True(bundles.Values.All(b => b.IsUnloaded));
		}

		[Fact]
		public void A16_DeviceChecksAndDeviceInfoBuckets()
		{
			// A tablet 800 by 1280 pixels in size, whose maker and model strings are expected to
			// satisfy the tablet checks below.
			var app = TestApp.Start(device: new DevicePlatformProvider(MobilePlatform.Android, SimpleDeviceType.Tablet, "Amazon", "KFTT", 800, 1280));
			Assert.True(app.IsTablet);
			Assert.True(app.IsKindle);
			Assert.True(app.IsAndroidTablet);
			Assert.False(app.IsIos);
			Assert.Equal(150, app.AspectRatio);

			var phone = new RalteroDeviceInfo(MobilePlatform.Ios, new Version(17, 0), "iPhone", "iphone", 1170, 2532);
			// The phone is expected in the High resolution bucket, and the older iPad in Standard.
			Assert.Equal(177, phone.AspectRatio);
			Assert.Equal(MobileResolution.High, phone.Resolution);
			var old = new RalteroDeviceInfo(MobilePlatform.Ios, new Version(9, 0), "iPad", "ipad", 1024, 768);
			// For 1024 by 768 the ratio is about 1.33, which gives 133.
			Assert.Equal(133, old.AspectRatio);
			Assert.Equal(MobileResolution.Standard, old.Resolution);
			Assert.Equal(125, new RalteroDeviceInfo(MobilePlatform.Android, new Version(4, 0), "m", "d", 100, 100).AspectRatio);
			// A zero width is out of range.
			Assert.Throws<ArgumentOutOfRangeException>(() => new RalteroDeviceInfo(MobilePlatform.Android, new Version(4, 0), "m", "d", 0, 100));

			// With these arguments QualityRank stays null, and a first argument of 1.5 is out of
			// range.
			Assert.Null(new QualitySettingsState(2, "High", null, AntiAliasingFilter.FourSamples, 3, 60).QualityRank);
			Assert.Throws<ArgumentOutOfRangeException>(() => new QualitySettingsState(1.5f, null, null));
		}

		[Fact]
		public void A18_PlayTimeReportedEachMinute()
		{
			var app = TestApp.Start();
			var published = new List<IAnalyticEvent>();
			app.AnalyticsService.AllEvents += published.Add;
			// Calling Activate again returns the monitor already on the object.
			GameTimeMonitor monitor = GameTimeMonitor.Activate(app.RalteroGameObject);
			Assert.Same(monitor, GameTimeMonitor.Activate(app.RalteroGameObject));
			// 1210 frames of 0.1 s make 121 s, which gives two minute reports, 1 and 2, each
			// tagged with the game id dashboard.
			Engine.RunFrames(1210, 0.1f);
			var times = published.OfType<PlayTimeGameAnalytic>().ToList();
			Assert.Equal(new[] { 1f, 2f }, times.Select(t => t.Minutes));
			Assert.Equal("dashboard", times[0].GameId);
			// After Cancel, 70 more seconds add no report.
			monitor.Cancel();
			Engine.RunFrames(700, 0.1f);
			Assert.Equal(2, published.OfType<PlayTimeGameAnalytic>().Count());
		}

		[Fact]
		public void A19_DummyBehaviorExpiresWhenItsObjectGoes()
		{
			TestApp.Start();
			int expired = 0;
			// The expiry handler fires when the dummy is destroyed, even while the dummy is
			// disabled.
			var dummy = DummyBehavior.CreateGameObject("dummy", (s, e) => expired++);
			dummy.enabled = false;
			dummy.Destroy();
			Assert.Equal(1, expired);
			var hidden = DummyBehavior.CreateGameObject("hidden", (s, e) => expired++);
			// Deactivating the object also fires expiry.
			hidden.gameObject.SetActive(false);
			Assert.Equal(2, expired);
			hidden.Destroy();
			// Destroying this dummy leaves its game object alive.
			Assert.True(hidden.gameObject);
		}

		[Fact]
		public void A20_VersionExpressions()
		{
			// An expression is an operator followed by a version. Leading space is allowed, > is
			// strict, and 2.0 counts as below 2.0.1.
			Assert.True(VersionExpression.Parse(" >= 1.2").MeetsVersion(new Version(1, 2)));
			Assert.False(VersionExpression.Parse(">1.2").MeetsVersion(new Version(1, 2)));
			Assert.True(VersionExpression.Parse("<2.0.1").MeetsVersion(new Version(2, 0)));
			Assert.True(VersionExpression.Parse("=3.1").MeetsVersion(new Version(3, 1)));
			Assert.Equal("<=1.5", VersionExpression.Parse("<=1.5").ToString());
			// A bare version with no operator throws ArgumentException.
			Assert.Throws<ArgumentException>(() => VersionExpression.Parse("1.0"));
		}
	}
}
