/*
 * Popup page for buying a song: it binds to a view model built from the song's details and passes
 * tapped shops to it.
 */
using System;
using DataLayer;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using BusinessLayer;

namespace UserInterfaceLayer
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BuySongPage:PopupPage
	{
		BuySongViewModel viewModel;

		public BuySongPage(string title, string artist, Uri coverArt, string titleId, string streamCode)
		{
			InitializeComponent();

			viewModel = new BuySongViewModel(title, artist, coverArt, titleId, streamCode);
			this.BindingContext = viewModel;
			viewModel.Initialize(this);

		}

		void ShopList_OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			viewModel.OnSelectShop((ShopItem)e.Item);
		}

		/// <summary>
		/// Clearing the selection keeps rows from staying highlighted, so the same shop can be
		/// tapped again.
		/// </summary>
		void ShopList_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			((ListView)sender).SelectedItem = null;
		}

		void CachedImage_Error(object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e)
		{
			CachedImage img = (CachedImage)sender;
			// When an image fails to load, its error placeholder becomes the source instead.
			img.Source = img.ErrorPlaceholder;
			
		}
	}
}
