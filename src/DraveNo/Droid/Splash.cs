/*
 * Splash is the launcher activity, shown in portrait with the splash layout. It copies every extra
 * it was started with onto a new intent for MainActivity and logs each extra as a string. It then
 * starts MainActivity. Because NoHistory is set, Android drops it from the back stack once it is
 * left.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace DraveNo.Droid
{
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true
        )]
    public class Splash : Activity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.splash);
            var intent = new Intent(this, typeof(MainActivity));
            // Forwarding the extras keeps launch data, such as notification payloads, visible to
            // MainActivity.
            intent.PutExtras(Intent);
            
            System.Console.WriteLine("OnCreate Splash");
            if (Intent.Extras != null)
            {
                // Only the string form of each value is logged.
                foreach (var key in Intent.Extras.KeySet())
                {
                    var value = Intent.Extras.GetString(key);
                    Console.WriteLine("Key: {0} Value: {1}", key, value);
                } 
            }
            StartActivity(intent);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }    
    }
}
