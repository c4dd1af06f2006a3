/*
 * Popup page that sets German culture on the current thread, binds to a view model built from the
 * playback flag and main page reference, caps its date-time picker at the current time, and passes
 * date changes and closing to the view model.
 */
using System;
using ApplicationLayer.Helper;
using BusinessLayer;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UserInterfaceLayer
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class SearchSongPage : PopupPage
    {
        private SearchSongViewModel viewModel;
        public SearchSongPage (bool streamIsPlaying, MainPage pageRef)
        {
            // Set before InitializeComponent, so the controls are built while this culture is
            // active on the thread.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
            
            InitializeComponent ();
            viewModel = new SearchSongViewModel(streamIsPlaying, pageRef);
            BindingContext = viewModel;
            // The same current moment is both the start value and the upper bound, so no future
            // time can be picked.
            DateTime utcNow = Time.getDateFromUnix(Time.GetUnixTimeNow());
            dateTimePicker.DateTime = utcNow;
            // The default DateTime is DateTime.MinValue, which leaves the earliest date
            // effectively open.
            dateTimePicker.MinimumDate = new DateTime();
            dateTimePicker.MaximumDate = utcNow;
        }

        private void OnDateSelected(Object sender, DateChangedEventArgs e)
        {
            viewModel.OnDateSelected(e.NewDate);
        }

        private void SearchSongPage_OnDisappearing(object sender, EventArgs e)
        {
            viewModel.OnClosing();
        }

        /// <summary>
        /// Clearing the selection keeps rows from staying highlighted; the event this raises again
        /// carries null and is ignored here.
        /// </summary>
        private void PlayList_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        private void CachedImage_Error(object sender, CachedImageEvents.ErrorEventArgs e)
        {
            // A failed image load falls back to the control's ErrorPlaceholder.
            CachedImage cachedImage = (CachedImage)sender;
            cachedImage.Source = cachedImage.ErrorPlaceholder;
        }
    }

  
}
