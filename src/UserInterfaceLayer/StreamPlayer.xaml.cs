/*
 * Code-behind for a view that passes the stream behind a selected list item to the list's
 * StreamPlayerViewModel and shows a CachedImage's error placeholder when its image fails to load.
 */
using System;
using ApplicationLayer.Helper;
using BusinessLayer;
using DataLayer;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UserInterfaceLayer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StreamPlayer : ContentView
    {
        public StreamPlayer()
        {
            InitializeComponent();
        }

        void StreamListItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // If the selected item is not a View, or the list has no StreamPlayerViewModel, the
            // exception is swallowed and the selection does nothing.
            try
            {
                var vm = this.streamList.BindingContext as StreamPlayerViewModel;
                var currentStream = ((View)e.SelectedItem).BindingContext as Stream;
                vm.OnSelectStream(currentStream);
            }
            catch (Exception) { }
        }

        void CachedImage_Error(object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e)
        {
            var cachedImage = (CachedImage)sender;
            cachedImage.Source = cachedImage.ErrorPlaceholder;
        }
    }
}
