using Xamarin.Forms;

namespace ApplicationLayer
{
	public interface IDeviceInfo
	{
		string GetVersion();
		string GetOs();
		double GetScreenDensity();
		/// <summary>X is the screen width, Y its height, in pixels.</summary>
		Point GetScreenBounds();
	}
}
