using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Metrics;
using Raltero.Platform;
using Raltero.Start;
using UnityEngine;

namespace Raltero.Example
{
	/// <summary>
	/// Plays the part of a Unity game: hands the start its app info and device, runs a few
	/// seconds of frames with a pause and resume, then quits.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// The game's own event: a spin that won some tokens.
		/// </summary>
		class SpinEvent : IGameEvent
		{
			public SpinEvent(ulong won)
			{
				Properties = new Dictionary<string, IGameEventProperty> { { "spins", new AccumulativeGameEventProperty(1) }, { "won", new AccumulativeGameEventProperty(won) } };
			}

			public string GameEventMetricPath { get { return "example/slots"; } }

			public string EventName { get { return "Spin"; } }

			public Dictionary<string, IGameEventProperty> Properties { get; private set; }
		}

		class AppInfo : IRalteroAppInfo
		{
			public string ProductName { get { return "Raltero Example"; } }

			public Version AppVersion { get { return new Version(1, 0, 0); } }
		}

		/// <summary>
		/// Frames of a tenth of a second, in real time, so that replies from the server arrive.
		/// </summary>
		static void RunFrames(int frames)
		{
			for (int i = 0; i < frames; i++)
			{
				Engine.Step(0.1f);
				Thread.Sleep(100);
			}
		}

		public static void Main(string[] args)
		{
			Application.persistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "example-data");
			var device = new DevicePlatformProvider(MobilePlatform.Android, SimpleDeviceType.Phone, "Pixel", "pixel-7", 1080, 2400);

			var start = new GameObject("Raltero").AddComponent<RalteroStart>();
			start.PlatformProvider = device;
			start.AppInfo = new AppInfo();

			Engine.Step(0.1f);
			RalteroApplication.Instance.AddService<IBoostPurchaseService>(new StoreBillingService());
			RalteroApplication.Instance.AddService<ICrittercismService>(new CrashReportingService());
			RunFrames(30);
			var metrics = RalteroApplication.Instance.GetService<IMetricSystemService>();
			Console.WriteLine("Metrics loaded: {0}", string.Join(", ", metrics.GetAllCurrentMetricValues()));
			RalteroApplication.Instance.GetService<IGameEventService>().HandleGameEvent(new SpinEvent(250));
			RalteroApplication.Instance.GetService<IGameEventService>().HandleGameEvent(new SpinEvent(0));
			RalteroApplication.Instance.LeaveBreadcrumb("Example frames ran");
			RalteroApplication.LogWarning("Example running on {0}", device.Device);
			Engine.Pause(true);
			Engine.Pause(false);
			RunFrames(30);
			Console.WriteLine("Metrics now: {0}", string.Join(", ", metrics.GetAllCurrentMetricValues()));
			Engine.Quit();
			Console.WriteLine("Platform received {0} analytics", device.ReceivedEvents.Count);
		}
	}
}
