/*
 * Builds a menu panel from a list of menu items, adding one SliderMenuElement per item that is
 * wired to the parent MainPage's pan and tap handlers. Its own pan gestures go to the same
 * MainPage handler. It also works out, once, the width the widest entry needs, capped at the
 * panel's width.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using DataLayer;
using MenuItem = DataLayer.MenuItem;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UserInterfaceLayer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SliderMenu : ContentView
    {

        public SliderMenu()
        {
            
            this.InitializeComponent();
        }
        /// <summary>
        /// -1 means the width has not been measured yet; after the first measurement the value
        /// stays cached.
        /// </summary>
        private double neededSize = -1;
        public ICommand SelectSliderMenuItemCommand { get; set; }

        private List<MenuItem> _menuItems = new List<MenuItem>();

        public List<MenuItem> MenuItems
        {
            get { return _menuItems; }
            set
            {
                _menuItems = value;
                // Setting the list rebuilds the view at once, so Parent must already be a MainPage
                // here or the casts below fail.
                PopulateMenu();
            }
        }

        public void PopulateMenu()
        {

            foreach (MenuItem item in _menuItems)
            {
                var sliderItemElement = new SliderMenuElement(item, ((MainPage)Parent).PanHandler, ((MainPage)Parent).TapHandler);
                // Elements are appended to whatever MenuContainer already holds.
                this.MenuContainer.Children.Add(sliderItemElement);
            }
        }

        void PanGestureRecognizer_OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            ((MainPage) Parent).PanHandler(sender, e);
        }
        internal double getNeededSize()
        {
            
            if (neededSize == -1)
            {
                foreach (Xamarin.Forms.View view in MenuContainer.Children)
                {
                    try
                    {
                        var image = view.FindByName<FFImageLoading.Forms.CachedImage>("SlideItemImage");
                        // Entry width is label plus image plus 32 fixed units, e.g. label 100 and
                        // image 24 give 156; a view without the named children throws and is
                        // skipped by the catch.
                        var size = view.FindByName<Label>("SlideItemLabel").Width + 12 + 20 + image.Width;
                        if (neededSize < size)
                        {
                            neededSize = size;
                        }
                    }
                    catch (Exception e)
                    { }
                }

                // With no measurable children neededSize stays -1, so this falls back to the full
                // Width.
                if (neededSize > Width || neededSize < 0)
                {
                    neededSize = this.Width;
                }
            }
            return neededSize;
        }
    }
}
