/*
 * Shows one menu entry bound to its MenuItem and passes its gestures to handlers supplied by the
 * menu. Pans are passed on as they arrive, while taps send the item itself, so one shared tap
 * handler can tell which entry was chosen.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DataLayer;
using MenuItem = DataLayer.MenuItem;
namespace UserInterfaceLayer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SliderMenuElement : ContentView
    {
        private Action<object, PanUpdatedEventArgs> PanHandler;
        private Action<object, EventArgs> TapHandler;
        public MenuItem Item;
        public SliderMenuElement(MenuItem item, Action<object, PanUpdatedEventArgs> panHandler, Action<object, EventArgs> tapHandler)
        {
            InitializeComponent();
            PanHandler = panHandler;
            TapHandler = tapHandler;
            // XAML bindings in this element read their values from the item.
            this.BindingContext = item;
            this.Item = item;
        }


        void PanGestureRecognizer_OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            PanHandler(sender, e);
        }

        void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            // The item replaces the gesture sender, so the handler receives the selected MenuItem.
            TapHandler(Item, e);
        }


    }
}
