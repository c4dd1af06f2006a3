// Stand-in for the plug-in packages Xam.Plugin.Connectivity, Xam.Plugin.Geolocator (the phone's sensors) and
// Plugin.GoogleAnalytics (a service), which no registry serves. They report the phone's settings (Android.Host);
// analytics hits go to the host log.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
	public static class CrossConnectivity
	{
		public static Connectivity Current { get; } = new Connectivity();
	}

	public class Connectivity
	{
		public bool IsConnected => Host.Connection != "none";

		public IList<ConnectionType> ConnectionTypes =>
			Enum.TryParse(Host.Connection, out ConnectionType type) ? new[] { type } : new ConnectionType[0];
	}
}

namespace Plugin.Connectivity.Abstractions
{
	public enum ConnectionType { Cellular, WiFi, Desktop, Wimax }
}

namespace Plugin.Geolocator
{
	public static class CrossGeolocator
	{
		public static Geolocator Current { get; } = new Geolocator();
	}

	public class Geolocator
	{
		public double DesiredAccuracy { get; set; }

		/// <summary>Without a fix the GPS gives no position and the call fails.</summary>
		public Task<Abstractions.Position> GetPositionAsync(TimeSpan timeout)
		{
			// The timeout and DesiredAccuracy are ignored in this stub. Without a fix it fails at
			// once rather than waiting up to the timeout for one.
			var location = Host.Location ?? throw new TimeoutException("no location fix");
			return Task.FromResult(new Abstractions.Position { Latitude = location[0], Longitude = location[1] });
		}
	}
}

namespace Plugin.Geolocator.Abstractions
{
	public class Position
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}
}

namespace Plugin.GoogleAnalytics
{
	public class GoogleAnalytics
	{
		public static GoogleAnalytics Current { get; } = new GoogleAnalytics();
		public TrackerConfig Config { get; } = new TrackerConfig();
		public Tracker Tracker { get; private set; }

		public void InitTracker() => Tracker = new Tracker(Config);
	}

	public class TrackerConfig
	{
		public string TrackingId { get; set; }
		public string AppId { get; set; }
		public string AppName { get; set; }
		public string AppVersion { get; set; }
	}

	public class Tracker
	{
		readonly TrackerConfig config;
		internal Tracker(TrackerConfig config) { this.config = config; }

		void Hit(string hit) => Host.Log("analytics " + config.TrackingId + " " + config.AppName + " " + config.AppVersion + ": " + hit);
		public void SendView(string screenName) => Hit("view " + screenName);
		public void SendEvent(string category, string action, string label = null, long value = 0) =>
			Hit("event " + category + "/" + action + (label == null ? "" : "/" + label) + (value == 0 ? "" : "/" + value));
	}
}
