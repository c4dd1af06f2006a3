using Android.Content;
using BusinessLayer;

namespace DraveNo.Droid.ApplicationLayer
{
	/// <summary>
	/// Moves the player's volume slider when the media volume changes, e.g. by the hardware keys.
	/// </summary>
	public class VolumeBroadcastReceiver : BroadcastReceiver
	{
		private readonly StreamPlayerViewModel _viewModel;

		public VolumeBroadcastReceiver(StreamPlayerViewModel viewModel)
		{
			_viewModel = viewModel;
		}

		public override void OnReceive(Context context, Intent intent)
		{
			_viewModel.InitVolume();
		}
	}
}
