/*
 * Binding converter that turns a playing flag into an embedded icon, the pause image for true;
 * converting back throws.
 */
using System;
using Xamarin.Forms;

namespace UserInterfaceLayer.Helpers
{
    public class IsPlayingToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-boolean value makes this cast throw.
            return ImageSource.FromResource((bool)value ? "pause.png" : "laut.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
