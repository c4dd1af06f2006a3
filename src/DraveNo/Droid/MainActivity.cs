/*
 * Android entry activity: initializes Xamarin.Forms, stores the launch intent's url extra in
 * App.pushURL before loading App, and forwards the url extras of later intents as MessagingCenter
 * "Push" messages.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using UserInterfaceLayer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DraveNo.Droid
{
	/// <summary>
	/// With these config changes declared, rotation and resizing do not recreate the activity,
	/// which stays in portrait.
	/// </summary>
	[Activity(Label = "HRRTL", Theme = "@style/Theme.Splash",
		ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
	public class MainActivity : FormsAppCompatActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Forms.Init(this, savedInstanceState);
			// Splash forwards the extras of a push notification; its URL is shown once MainPage appears.
			App.pushURL = Intent.GetStringExtra("url");
			LoadApplication(new App());
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			var url = intent.GetStringExtra("url");
			if (!string.IsNullOrEmpty(url))
				MessagingCenter.Send((MainApplication)Application, "Push", url);
		}

		public override void OnBackPressed()
		{
			// The popup plugin closes an open popup first; base.OnBackPressed runs only when no
			// popup is open.
			Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
		}
	}
}
