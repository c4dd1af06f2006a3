/*
 * Binding converter that maps a ShopType value to an embedded shop icon image, with the Amazon
 * icon as the fallback; converting back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using ApplicationLayer.Enums;

namespace UserInterfaceLayer
{
	class ShopTypeToShopIconConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture){
			//if available get shop icon by ShopType
			ImageSource iTunesSource = ImageSource.FromResource("itunes.png");
			ImageSource amazonSource = ImageSource.FromResource("amazon.png");
			// Null or any non-ShopType value skips the switch and gets the Amazon icon.
			if (value is ShopType){
				ShopType shopType = (ShopType)value;
				switch(shopType){
					case ShopType.iTunes:
						return iTunesSource;
					// Every ShopType other than iTunes maps to the Amazon icon.
					default:

						return amazonSource;
				}
			}
			return amazonSource;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
