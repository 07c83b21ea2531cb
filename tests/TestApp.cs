using System;
using System.IO;
using System.Reflection;
using Raltero.Api;
using Raltero.Platform;
using Raltero.ProxyServer;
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

		static StandInProxyServer server;
		static string serverSettings;

		/// <summary>
		/// The stand-in game server, started once on a free port with a content folder.
		/// </summary>
		public static StandInProxyServer Server
		{
			get
			{
				if (server == null)
				{
					ContentFolder = NewFolder();
					server = new StandInProxyServer(TestHttpServer.FreePort(), "test-secret", ContentFolder, Path.Combine(AppContext.BaseDirectory, "proxy-key.pem"));
					server.Start();
					// server is assigned before this call, so the read of Server.Port inside
					// WriteSettings returns it without starting a second server.
					serverSettings = WriteSettings(configuration => { });
				}
				return server;
			}
		}

		public static string ContentFolder { get; private set; }

		/// <summary>
		/// The shipped settings file, pointed at the stand-in server, with changes to its
		/// configuration.
		/// </summary>
		public static string WriteSettings(Action<System.Collections.Generic.Dictionary<string, object>> change, bool debug = true)
		{
			var settings = Raltero.Utils.Json.JsonEncoder.ParseFile(Path.Combine(AppContext.BaseDirectory, "raltero.settings.json"));
			settings["debug"] = debug;
			settings["proxy_server_url"] = string.Format("http://127.0.0.1:{0}/proxy", Server.Port);
			settings["secret_key"] = "test-secret";
			settings["proxy_certificate"] = Path.Combine(AppContext.BaseDirectory, "proxy.cer");
			// The shipped file's "configuration" entry must be a Dictionary<string, object>, or
			// this cast throws.
			change((System.Collections.Generic.Dictionary<string, object>)settings["configuration"]);
			// Each call writes to its own new folder, so settings files written earlier stay
			// unchanged.
			string path = Path.Combine(NewFolder(), "raltero.settings.json");
			Raltero.Utils.Json.JsonEncoder.SerializeToFile(settings, path);
			return path;
		}

		public static RalteroApplication Start(string version = "1.0", string dataFolder = null, string settingsPath = null,
			DevicePlatformProvider device = null)
		{
			// Sends OnApplicationQuit and destroys every object, so the previous RalteroStart gets
			// no further frames.
			Engine.Quit();
			typeof(RalteroApplication).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			Application.persistentDataPath = dataFolder ?? NewFolder();
			Device = device ?? new DevicePlatformProvider(MobilePlatform.Android, SimpleDeviceType.Phone, "Pixel", "pixel-7", 1080, 2400);
			var start = new GameObject("Raltero").AddComponent<RalteroStart>();
			start.PlatformProvider = Device;
			start.AppInfo = new AppInfo(version);
			// Reading Server starts the server on first use and sets serverSettings before it is
			// read here.
			start.SettingsPath = settingsPath ?? (Server != null ? serverSettings : null);
			// Engine.Step sends Start to the new component during this frame.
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
