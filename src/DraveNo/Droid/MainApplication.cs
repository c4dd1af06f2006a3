/*
 * Application subclass with no members; MainActivity casts to it as the Push message sender.
 */
namespace DraveNo.Droid
{
	public class MainApplication : Android.App.Application
	{
	}
}
