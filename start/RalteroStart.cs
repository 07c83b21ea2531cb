/*
 * Starts the SDK from a JSON settings file: Start creates the application, loads the proxy
 * certificate named there, has RegisterServices add each service in a fixed order, then logs. The
 * settings need proxy_certificate, configuration, debug, proxy_server_url and secret_key; a
 * missing one makes the dictionary indexer throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Raltero.Api;
using Raltero.Metrics;
using Raltero.Network;
using Raltero.NetworkPlus.Proxy;
using Raltero.Utils.Json;
using UnityEngine;

namespace Raltero.Start
{
	/// <summary>
	/// The component a game adds to its first scene. On its first frame it creates the
	/// application with the host's platform provider and app info, then registers the SDK's
	/// services from the settings file that ships beside it.
	/// </summary>
	public class RalteroStart : MonoBehaviour
	{
		public const string SettingsFileName = "raltero.settings.json";

		public IPlatformProvider PlatformProvider;

		public IRalteroAppInfo AppInfo;

		/// <summary>
		/// Defaults to the file beside the running assembly; a host that changes it must do so
		/// before Start runs.
		/// </summary>
		public string SettingsPath = Path.Combine(AppContext.BaseDirectory, SettingsFileName);

		void Start()
		{
			RalteroApplication.Create(PlatformProvider, AppInfo);
			var settings = JsonEncoder.ParseFile(SettingsPath);
			// A relative certificate name resolves against the settings file's folder, e.g.
			// /app/raltero.settings.json with proxy.pem gives /app/proxy.pem; an absolute name is
			// kept as it is by Path.Combine.
			CryptoUtility.LoadCertificate(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(SettingsPath)), (string)settings["proxy_certificate"]));
			RegisterServices(RalteroApplication.Instance, settings);
			RalteroApplication.LogInfo("{0} {1} started", AppInfo.ProductName, AppInfo.AppVersion);
		}

		private static void RegisterServices(RalteroApplication application, Dictionary<string, object> settings)
		{
			application.AddService<ICoroutineService>(application.RalteroBehaviour);
			application.AddService<IRalteroConfiguration>(new RalteroConfiguration((Dictionary<string, object>)settings["configuration"]));
			application.AddService<ICoreApplication>(new CoreApplication(Convert.ToBoolean(settings["debug"])));
			application.AddService<IGameService>(new GameService());
			application.AddService<IUserSettings>(new UserSettings(RalteroApplication.UserFolder));
			var userService = new UserService();
			application.AddService<IUserService>(userService);
			// One context serves both proxy clients, and the proxy client gets the same user
			// service instance that was registered just above.
			var clientContext = new ClientContext((string)settings["proxy_server_url"], (string)settings["secret_key"]);
			application.AddService<IProxyClient>(new ProxyClient(clientContext, userService));
			// The flag is read only after the configuration built from settings["configuration"]
			// has been added.
			if (application.RalteroConfiguration.UseProxyClientPlus)
			{
				application.AddService<IProxyClientPlus>(new ProxyClientPlus(clientContext));
			}
			application.AddService<IAnalyticEventService>(new AnalyticEventService());
			application.AddService<IGameEventService>(new GameEventService());
			application.AddService<IMetricSystemService>(new MetricSystemService(Path.Combine(RalteroApplication.UserFolder, "metrics")));
		}
	}
}
