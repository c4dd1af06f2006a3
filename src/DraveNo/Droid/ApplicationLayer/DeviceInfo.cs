/*
 * Android implementation of IDeviceInfo, registered with DependencyService by the assembly
 * attribute; screen values come from the app context's display metrics, the version from
 * DataAccess.
 */
using DataAccessLayer;
using DraveNo.Droid.ApplicationLayer;
using Xamarin.Forms;

[assembly: Dependency(typeof(DeviceInfo))]
namespace DraveNo.Droid.ApplicationLayer
{
	public class DeviceInfo : global::ApplicationLayer.IDeviceInfo
	{
		public string GetVersion() => DataAccess.GetVersion();

		public string GetOs() => "Android";

		public double GetScreenDensity() => Android.App.Application.Context.Resources.DisplayMetrics.Density;

		public Point GetScreenBounds()
		{
			var metrics = Android.App.Application.Context.Resources.DisplayMetrics;
			return new Point(metrics.WidthPixels, metrics.HeightPixels);
		}
	}
}
