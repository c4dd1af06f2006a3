/*
 * Backs a popup that lists shops selling one song. The constructor records an analytics view and
 * event, stores the song data and picks a cover image. Each time the page appears, LoadData asks
 * ServiceAccessLayer.Json.getShopItem for the shop list using streamCode and TitleID, and sets the
 * loading, error and empty-list flags the popup binds to. Closing pops only this popup, while
 * choosing a shop opens its track link outside the app and then pops every popup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using ApplicationLayer.Helper;
using Rg.Plugins.Popup.Services;
using ServiceAccessLayer;
using Xamarin.Forms;

namespace BusinessLayer
{
	public class BuySongViewModel : ViewmodelBase
	{
		private string TitleID;
		private bool _isLoading = true;
		private bool _hasError;
		private string streamCode;
		public bool ShowNoElementsMessage { get; private set; }
		
		public bool HasError
		{
			get => _hasError;
			set
			{
				_hasError = value;
				OnPropertyChanged("HasError");
			}
		}

		public bool IsLoading
		{
			get => _isLoading;
			set
			{
				_isLoading = value;
				OnPropertyChanged("IsLoading");
			}
		}

		public string BuySongCaption => "Titel kaufen";
		public string SongArtist { get; set; }
		public string SongTitle { get; set; }
		public ImageSource CloseIconSource => ImageSource.FromResource("close.png");
		public ImageSource SongImageSource { get; set; }
		public ImageSource ErrorSongImageSource { get; set; } = ImageSource.FromResource("defaultCover.png");
		public List<DataLayer.ShopItem> ShopList { get; set; }
		public ICommand CloseCommand { get; set; }

		public BuySongViewModel(string title, string artist, Uri coverArt, string titleId, string streamCode)
		{
			GoogleAnalyticsWrapper.Instance.SendView("Titel kaufen geöffnet");
			GoogleAnalyticsWrapper.Instance.SendEvent("BuySong", "opened", "Stream: " + StreamMetaData.Current.StreamName + " (" + StreamMetaData.Current.Stream.code + ") - Title: '" + artist + " - " + title + "'");
			TitleID = titleId;
			CloseCommand = new Command(o => OnClose());
			SongArtist = title;
			SongTitle = artist;
			this.streamCode = streamCode;
			// A null coverArt also lands in this branch, since the null-conditional yields null. A
			// real cover is fetched by URI and cached for 30 hours.
			if (string.IsNullOrEmpty(coverArt?.AbsoluteUri))
			{
				SongImageSource = ImageSource.FromResource("defaultCover.png");
			}
			else
			{
				SongImageSource = new UriImageSource()
				{
					Uri = coverArt,
					CachingEnabled = true,
					CacheValidity = new TimeSpan(30, 0, 0)
				};
			}

			// Raised by hand because these auto-properties do not notify on their own.
			OnPropertyChanged("SongImageSource");
			OnPropertyChanged("SongTitle");
			OnPropertyChanged("SongArtist");
		}

		protected override async void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
		{
			await LoadData();
		}

		/// <summary>
		/// Runs on every appearance, so reopening the page fetches again. A null result keeps the
		/// earlier ShopList, which starts out null.
		/// </summary>
		private async Task LoadData()
		{
			var data = await ServiceAccessLayer.Json.getShopItem(streamCode, TitleID);
			if (data != null)
			{
				HasError = false;
				ShopList = data;
			}
			else
			{
				HasError = true;
			}

			IsLoading = false;

			// True both after a failed first fetch and for an empty list. ShowNoElementsMessage
			// and ShopList have no notifying setters, hence the two explicit calls below.
			ShowNoElementsMessage = this.ShopList is null || this.ShopList.Count <= 0;
			OnPropertyChanged("ShowNoElementsMessage");
			OnPropertyChanged("ShopList");
		}

		private async void OnClose()
		{
			try
			{
				await PopupNavigation.PopAsync();
			}
			catch
			{
				// ignored
			}
		}

		/// <summary>
		/// trackLink must hold an absolute URI. The Uri is built before the try, so a bad link
		/// throws before the popups are closed.
		/// </summary>
		public async void OnSelectShop(DataLayer.ShopItem item)
		{
			GoogleAnalyticsWrapper.Instance.SendView("Titel kaufen geklickt");
			GoogleAnalyticsWrapper.Instance.SendEvent("BuySong", "clicked", $"Shop: {item.shop} - Title: '{item.artist} - {item.title}'");
			Device.OpenUri(new Uri(item.trackLink));
			try
			{
				await PopupNavigation.PopAllAsync();
			}
			catch
			{
				// ignored
			}
		}
	}
}
