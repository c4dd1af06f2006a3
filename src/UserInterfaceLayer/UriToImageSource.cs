/*
 * Binding converter that turns a URI string into a cached image source, or a bundled default cover
 * when no string is given.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace UserInterfaceLayer
{
	class UriToImageSource : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture){
			string uri = null;
			try{
				// A non-string value throws on the cast and is treated like null.
				uri = (string)value;
			}catch (Exception){
				uri = null;
			}
			if(uri != null){
				// Downloaded images stay valid in the cache for 30 hours; new Uri throws on a
				// relative or malformed string.
				return new UriImageSource(){Uri = new Uri(uri), CachingEnabled = true, CacheValidity = new TimeSpan(30, 0, 0)};
			}
			return ImageSource.FromResource("defaultCover.png");
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
