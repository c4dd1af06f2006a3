/*
 * Binding converter that maps a ShopType value to a shop display name; converting back is not
 * supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using ApplicationLayer.Enums;

namespace UserInterfaceLayer
{
	class ShopTypeToShopNameConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture){
			//if available get shop name by ShopType
			string iTunes = "iTunes";
			string amazon = "Amazon";
			// Null or any non-ShopType value skips the switch and falls back to "Amazon".
			if (value is ShopType){
				ShopType shopType = (ShopType)value;
				switch(shopType){
					case ShopType.iTunes:
						return iTunes;
					// Every ShopType other than iTunes is shown as "Amazon".
					default:
						
						return amazon;
				}
			}
			return amazon;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
