/*
 * Keeps one lazily created wrapper around the Plugin.GoogleAnalytics tracker. The first read of
 * Instance runs the constructor, which sets the tracking id from the data layer, the app id and
 * name, and the version from the platform device service, then initialises the tracker. SendView
 * and SendEvent each start a new task that posts to the tracker and catches and drops any
 * exception it throws, so callers return at once.
 */
using ApplicationLayer.Helper;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ApplicationLayer.Helper
{
    public class GoogleAnalyticsWrapper
    {
        private GoogleAnalyticsWrapper()
        {
            Plugin.GoogleAnalytics.GoogleAnalytics.Current.Config.TrackingId = DataAccessLayer.DataAccess.GetGAID();
            Plugin.GoogleAnalytics.GoogleAnalytics.Current.Config.AppId = "AppID";
            Plugin.GoogleAnalytics.GoogleAnalytics.Current.Config.AppName = "DraveNo";
            Plugin.GoogleAnalytics.GoogleAnalytics.Current.Config.AppVersion = DependencyService.Get<IDeviceInfo>().GetVersion();
            Plugin.GoogleAnalytics.GoogleAnalytics.Current.InitTracker();
        }

        private static GoogleAnalyticsWrapper _instance;

        /// <summary>
        /// The first read builds and configures the tracker; every later read reuses that same
        /// object.
        /// </summary>
        public static GoogleAnalyticsWrapper Instance => _instance ?? (_instance = new GoogleAnalyticsWrapper());

        public void SendView(string data)
        {
            new Task(() =>
            {
                try
                {
                    Plugin.GoogleAnalytics.GoogleAnalytics.Current.Tracker.SendView(data);
                }
                catch (Exception e)
                {

                }
            }).Start();
        }
        public void SendEvent(string category, string action, string label = null, int? value = null)
        {
            new Task(() =>
            {
                try
                {
                    // Chooses the tracker overload: a value uses the four-argument form even with
                    // a null label, a label alone uses three, otherwise two; SendEvent("ui",
                    // "tap", null, 5) takes the first branch.
                    if (value != null)
                        Plugin.GoogleAnalytics.GoogleAnalytics.Current.Tracker.SendEvent(category, action, label, value.GetValueOrDefault());
                    else if (label != null)
                        Plugin.GoogleAnalytics.GoogleAnalytics.Current.Tracker.SendEvent(category, action, label);
                    else
                        Plugin.GoogleAnalytics.GoogleAnalytics.Current.Tracker.SendEvent(category, action);
                }
                catch (Exception e)
                {

                }
            }).Start();

        }
    }
}
