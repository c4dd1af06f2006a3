/*
 * Popup bound to a StreamPlayerViewModel: its button passes the switch state to the view model and
 * then raises Popped, while a back press only raises Popped.
 */
using System;
using BusinessLayer;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace UserInterfaceLayer
{
    public partial class MobileWarning : PopupPage
    {
        public event EventHandler Popped;

        public MobileWarning(StreamPlayerViewModel vm)
        {
            InitializeComponent();
            BindingContext = vm;

            if (Device.RuntimePlatform == Device.iOS)
            {
                WarningLabel.FontSize = 12;
                NeverAgainLabel.FontSize = 10;
            }
        }

        private void Button_OnClicked(object sender, EventArgs e)
        {
            ((StreamPlayerViewModel)BindingContext).OnMobileWarningContinue(NeverAgainSwitch.IsToggled);
            // Raised after the view model call, so listeners see the switch choice already passed
            // on.
            Popped?.Invoke(this, new EventArgs());
        }

        protected override bool OnBackButtonPressed()
        {
            Popped?.Invoke(this, new EventArgs());
            // Returning true marks the back press as handled, so the default back behaviour does
            // not run.
            return true;
        }
    }
}
