using ApplicationLayer.Helper;
using ApplicationLayer.Resources.Factories;
using UserInterfaceLayer.Resources.Factories;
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
