/*
 * Binding converter that formats a Unix timestamp as hours and minutes, using the Time helper to
 * build the date.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using ApplicationLayer.Helper;
using System.Threading;

namespace UserInterfaceLayer
{
	class UnixTimeToLocalTime : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture){
			// Sets German culture on the calling thread, so it stays in effect for later
			// formatting on that thread.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");

			long unixTime = 0;
			try{
				// Unboxing works only for a boxed long; an int, null or other type throws, and
				// zero is used instead.
				unixTime = (long)value;	
			}catch (Exception){
				unixTime = 0;
			}

			// "H:mm" gives 24-hour time with no leading zero on the hour, e.g. 9:05 or 14:30.
			return Time.getDateFromUnix(unixTime).ToString("H:mm");
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
