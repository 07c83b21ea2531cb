// Stand-in for the device's platform provider, which the native plug-in of each store supplies:
// it describes a device given by the host and prints the analytics handed to it.
using System;
using System.Collections.Generic;
using Raltero.Api;

namespace Raltero.Platform
{
	public class DevicePlatformProvider : IPlatformProvider, IPlatformInfo
	{
		public DevicePlatformProvider(MobilePlatform platform, SimpleDeviceType deviceType, string model, string device, int screenWidth, int screenHeight)
		{
			Platform = platform;
			DeviceType = deviceType;
			Device = device;
			RalteroDeviceInfo = new RalteroDeviceInfo(platform, new Version(1, 0), model, device, screenWidth, screenHeight);
			SystemInfo = new Dictionary<string, object> { { "system", new Dictionary<string, object> { { "manufacturer", model } } } };
			RegistrationKey = Guid.NewGuid().ToString("N");
			Referrer = "organic";
			GuestModeEnabled = true;
			ReceivedEvents = new List<IAnalyticEvent>();
		}

		public IPlatformInfo PlatformInfo { get { return this; } }

		public MobilePlatform Platform { get; private set; }

		public SimpleDeviceType DeviceType { get; private set; }

		public string Device { get; private set; }

		public RalteroDeviceInfo RalteroDeviceInfo { get; private set; }

		public string RegistrationKey { get; private set; }

		public bool HasActivityIndicator { get; set; }

		public Dictionary<string, object> SystemInfo { get; private set; }

		public string Referrer { get; private set; }

		public bool GuestModeEnabled { get; set; }

		/// <summary>
		/// The analytics this provider was handed, oldest first.
		/// </summary>
		public List<IAnalyticEvent> ReceivedEvents { get; private set; }

		public void determineInstallAttribution()
		{
		}

		public void SendAnalyticsEvent(IAnalyticEvent analyticEvent)
		{
			lock (ReceivedEvents) { ReceivedEvents.Add(analyticEvent); }
			Console.WriteLine("Platform analytic: {0}", analyticEvent.FullName);
		}
	}
}
