using System;
using System.IO;
using System.Reflection;
using Raltero.Api;
using Raltero.Platform;
using Raltero.Start;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Raltero.Tests
{
	/// <summary>
	/// Starts the application the way a game does: a fresh scene, the device stand-in and the
	/// start component on a game object, then one frame.
	/// </summary>
	public static class TestApp
	{
		public class AppInfo : IRalteroAppInfo
		{
			public AppInfo(string version) { AppVersion = new Version(version); }
			public string ProductName { get { return "Raltero Tests"; } }
			public Version AppVersion { get; private set; }
		}

		public static DevicePlatformProvider Device { get; private set; }

		public static RalteroApplication Start(string version = "1.0", string dataFolder = null, string settingsPath = null,
			DevicePlatformProvider device = null)
		{
			Engine.Quit();
			typeof(RalteroApplication).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			Application.persistentDataPath = dataFolder ?? NewFolder();
			Device = device ?? new DevicePlatformProvider(MobilePlatform.Android, SimpleDeviceType.Phone, "Pixel", "pixel-7", 1080, 2400);
			var start = new GameObject("Raltero").AddComponent<RalteroStart>();
			start.PlatformProvider = Device;
			start.AppInfo = new AppInfo(version);
			if (settingsPath != null) { start.SettingsPath = settingsPath; }
			Engine.Step(0.016f);
			return RalteroApplication.Instance;
		}

		public static string NewFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "raltero-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}
	}
}
