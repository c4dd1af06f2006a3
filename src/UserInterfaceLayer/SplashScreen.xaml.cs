/*
 * Builds the splash page, binding it to a view model that also receives the page.
 */
using DraveNo.Droid;
using BusinessLayer;
using Plugin.MediaManager.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace UserInterfaceLayer
{
    public partial class SplashScreen : ContentPage
    {
        public SplashScreen()
        {
            InitializeComponent();

            var vm = new SplashScreenViewmodel(this);
            BindingContext = vm;
            // Runs after BindingContext is set, so bindings already target vm.
            vm.Initialize(this);
        }
    }
}
