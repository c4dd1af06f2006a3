using ApplicationLayer.AppState;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions.Enums;
using Xamarin.Forms;

namespace UserInterfaceLayer
{
	public class App : Application
	{
		/// <summary>URL of the push notification that started the app, shown once MainPage appears.</summary>
		public static string pushURL;

		/// <summary>Screen height in units; only read on iOS.</summary>
		public static double DisplayScreenHeight;

		public App()
		{
			MainPage = new SplashScreen();
		}

		protected override void OnSleep()
		{
			AppStateProvider.Current.AppState.MusicIsPlaying = CrossMediaManager.Current.AudioPlayer.Status == MediaPlayerStatus.Playing;
			AppStateProvider.Current.Save();
		}
	}
}
