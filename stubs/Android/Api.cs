// Stand-in for the Android API (there is no Android here): only the members the app calls, run by Host.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
	}

	public enum Result { Canceled = 0, Ok = -1 }

	public class Application : Context
	{
		public static Context Context { get; internal set; }
		public virtual void OnCreate() { }
	}

	public class Activity : Context
	{
		public Intent Intent { get; set; }
		public Application Application => (Application)Application.Context;

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnResume() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnBackPressed() => Finish();
		/// <summary>
		/// Does nothing in this stub; Android inflates the layout and makes it the activity's
		/// content.
		/// </summary>
		public void SetContentView(int layoutResID) { }
		public void StartActivity(Intent intent) => Host.Start(this, intent);
		public void Finish() => Host.Finish(this);

		internal void Create(Bundle bundle) => OnCreate(bundle);
		internal void Resume() => OnResume();
		internal void Destroy() => OnDestroy();
		internal void NewIntent(Intent intent) => OnNewIntent(intent);
	}
}

namespace Android.Content
{
	public class Context
	{
		public Res.Resources Resources { get; } = new Res.Resources();

		public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			lock (Host.receivers) Host.receivers.Add(Tuple.Create(receiver, filter));
		}

		public void SendBroadcast(Intent intent)
		{
			List<BroadcastReceiver> targets;
			lock (Host.receivers) targets = Host.receivers.Where(r => r.Item2.Action == intent.Action).Select(r => r.Item1).ToList();
			Host.Post(() => targets.ForEach(r => r.OnReceive(this, intent)));
		}
	}

	public abstract class BroadcastReceiver
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public class IntentFilter
	{
		public IntentFilter(string action) { Action = action; }
		public string Action { get; }
	}

	public class Intent
	{
		public Intent(string action) { Action = action; }
		/// <summary>
		/// The context is ignored here; Android uses it for the component's package name.
		/// </summary>
		public Intent(Context context, Type type) { ComponentType = type; }
		public string Action { get; }
		public Type ComponentType { get; set; }
		public Bundle Extras { get; private set; }

		public Intent PutExtra(string key, string value)
		{
			(Extras ??= new Bundle()).PutString(key, value);
			return this;
		}

		public Intent PutExtras(Intent src)
		{
			foreach (var key in src?.Extras?.KeySet() ?? new string[0])
				PutExtra(key, src.Extras.GetString(key));
			return this;
		}

		public string GetStringExtra(string key) => Extras?.GetString(key);
	}
}

namespace Android.Content.Res
{
	public class Resources
	{
		public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
	}
}

namespace Android.Util
{
	public class DisplayMetrics
	{
		public int WidthPixels => Host.ScreenWidthPixels;
		public int HeightPixels => Host.ScreenHeightPixels;
		public float Density => Host.Density;
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.OS
{
	public class Bundle
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public ICollection<string> KeySet() => values.Keys;
		public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
		public void PutString(string key, string value) => values[key] = value;
	}
}

namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		/// <summary>
		/// Empty in this stub; in Xamarin.Android it updates resource id values at run time.
		/// </summary>
		public static void UpdateIdValues() { }
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;
		public Color(int argb) { this.argb = argb; }
		public int ToArgb() => argb;
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable { }

	public class GradientDrawable : Drawable
	{
		public enum Orientation { TopBottom }
		readonly Orientation orientation;
		readonly int[] colors;

		public GradientDrawable(Orientation orientation, int[] colors)
		{
			this.orientation = orientation;
			this.colors = colors;
		}

		public override string ToString() => "gradient " + orientation + " " + string.Join(" ", colors.Select(c => "#" + c.ToString("X8")));
	}
}
