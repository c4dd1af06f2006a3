/*
 * Drives the main page. On each appearance it resets the player volume, scrolls to the current
 * item and then tries for a device position within ten seconds, which addLocationToURL later
 * appends to URLs. Footer and slider menu taps are routed back to the page through pageRef, which
 * must be set before the page appears.
 */
using System;
using System.Globalization;
using ApplicationLayer.Enums;
using ApplicationLayer.Helper;
using DataLayer;
using Plugin.Geolocator;
using UserInterfaceLayer;

namespace BusinessLayer
{
	class MainPageViewModel : ViewmodelBase
	{
		private double PositionLatitude = 0;
		private double PositionLongitude = 0;
		public MainPage pageRef = null;
		
		public InitData InitData { get; set; }

		public MainPageViewModel(InitData initData)
		{
			InitData = initData;
			PositionLatitude = 0;
			PositionLongitude = 0;
		}

		private DateTime lastFooterAction = DateTime.Now;

		/// <summary>
		/// pageRef is used before the try, so a null pageRef throws here. Any location failure is
		/// swallowed and leaves the last known coordinates, which are zero at start.
		/// </summary>
		protected override async void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
		{
			pageRef.streamPlayerViewModel.InitVolume();
			pageRef.ScrollToCurrentItem();
			try
			{
				var locator = CrossGeolocator.Current;
				locator.DesiredAccuracy = 100.0;
				var position = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(10000));
				PositionLatitude = position.Latitude;
				PositionLongitude = position.Longitude;
			}
			catch (Exception)
			{
				// ignored
			}
		}

		public string addLocationToURL(string url)
		{
			try
			{
				if (PositionLongitude != 0 && PositionLatitude != 0)
				{
					if (url.Contains("?"))
					{
						url += string.Format(CultureInfo.InvariantCulture, "&Latitude={0}&Longitude={1}", PositionLatitude, PositionLongitude);
					}
					else
					{
						url += string.Format(CultureInfo.InvariantCulture, "?Latitude={0}&Longitude={1}", PositionLatitude, PositionLongitude);
					}
				}
			}
			catch (Exception)
			{
				// ignored
			}
			return url;
		}

		/// <summary>
		/// Taps within 500 ms of the last handled tap are dropped. The timestamp is refreshed even
		/// when the action throws, but not for dropped taps, so a burst of fast taps handles only
		/// the first.
		/// </summary>
		public void FooterMenuItemActivated(string itemType, MenuItem item)
		{
			if (DateTime.Now.Subtract(lastFooterAction).TotalMilliseconds < 500)
			{
				return;
			}

			try
			{
				if (itemType == "player")
				{
					pageRef.ShowStreamPlayer();
					GoogleAnalyticsWrapper.Instance.SendView("FooterMenu: Player");
				}
				else if (itemType == "web")
				{
					if (item != null && !string.IsNullOrEmpty(item.targetURL))
					{
						pageRef.ShowWebContent(item, true);
						GoogleAnalyticsWrapper.Instance.SendView("FooterMenu: WebView " + item.title);
					}
				}
				else if (itemType == "sliderMenu")
				{
					pageRef.ToggleSliderMenu();
				}
			}
			catch (Exception)
			{
				// ignored
			}

			lastFooterAction = DateTime.Now;
		}

		/// <summary>
		/// Items without a target URL do nothing. After showing the content, null is passed to
		/// SelectFooterMenuItem.
		/// </summary>
		public void SliderMenuItemActivated(MenuItem item)
		{
			if (item != null && !string.IsNullOrEmpty(item.targetURL))
			{
				pageRef.ShowWebContent(item, true);
				pageRef.SelectFooterMenuItem(null);
				GoogleAnalyticsWrapper.Instance.SendView("SliderMenu: " + item.title);
			}
		}
	}
}
