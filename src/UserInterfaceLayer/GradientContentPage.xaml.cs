/*
 * Declares an empty ContentPage subclass whose constructor adds no behaviour.
 */
using ApplicationLayer.Helper;
using Xamarin.Forms;

namespace UserInterfaceLayer
{
    public class GradientContentPage : ContentPage
    {
        public GradientContentPage()
        {
        }
    }
}
