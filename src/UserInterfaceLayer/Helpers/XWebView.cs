/*
 * Shows a header row above a pull-to-refresh web view in a two-row grid. Setting Url loads the
 * page and lays a loading overlay over the web row; when a navigation finishes, the overlay is
 * removed and refreshing stops unless the page is about:blank. Pulling down reloads the current
 * URL, shows the overlay again and, on iOS, hides the refresh layout until navigation ends. Mailto
 * links are passed to the system instead of being loaded.
 */
using DataLayer;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace UserInterfaceLayer.Helpers
{
    public class XWebView : ContentView
    {
        private string _url = "";
        public string Url
        {
            get
            {
                return this._url;
            }
            set
            {
                this._url = value;

                this.ContentWebView.Source = this._url;
                // The overlay is added only when absent, so setting Url repeatedly never stacks
                // overlays.
                if (!this.grid.Children.Contains(this.loading))
                    this.grid.Children.Add(this.loading, 0, 1);
            }
        }
        private WebView ContentWebView;
        private PullToRefreshLayout view;
        private Grid grid;

        private LoadingOverlay loading = new LoadingOverlay();

        /// <summary>
        /// Returns an empty label for a null item, a cached header image kept for 30 hours with 10
        /// retries, a large white centred title, or a blank label, in that order of preference.
        /// </summary>
        public View GetHeader(DataLayer.MenuItem item)
        {
            if (item == null)
                return new Label();
            if (item.header?.image != null)
            {
                return new FFImageLoading.Forms.CachedImage()
                {
                    Source = new UriImageSource()
                    {
                        Uri = new System.Uri(item.header.image.URL),
                        CacheValidity = new TimeSpan(30, 0, 0),
                        CachingEnabled = true,

                    },
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    RetryCount = 10,
                    DownsampleToViewSize = false,
                };
            }
            else if (!string.IsNullOrEmpty(item.title))
            {
                return new Label()
                {
                    Text = item.title,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 30
                };
            }
            return new Label()
            {
                Text = ""
            };
        }
        public XWebView(DataLayer.MenuItem item)
        {
            ContentWebView = new WebView();
            ContentWebView.Navigated += ContentWebView_Navigated;
            ContentWebView.Navigating += ContentWebView_Navigating;
            this.grid = new Grid()
            {
                RowSpacing = 0
            };
            this.grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            // With star heights 1 and 15, the header takes 1/16 of the height and the web view
            // 15/16.
            this.grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(15, GridUnitType.Star) });

            this.grid.Children.Add(this.GetHeader(item), 0, 0);

            view = new PullToRefreshLayout
            {
                IsPullToRefreshEnabled = true,
                Content = this.ContentWebView,
                RefreshCommand = new Command(o =>
                {
                    this.OnRefresh();
                })
            };
            if (Device.RuntimePlatform == Device.iOS)
            {
                view.RefreshColor = Color.White;
            }

            grid.Children.Add(view, 0, 1);

            // The null-conditional chain lets a null item or header skip the background colour.
            if (!string.IsNullOrEmpty(item?.header?.bgColor))
                this.grid.BackgroundColor = Color.FromHex(item.header.bgColor);
            Content = grid;


        }


        private void ContentWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.StartsWith("mailto", StringComparison.OrdinalIgnoreCase))
            {
                Device.OpenUri(new Uri(e.Url));
                // Cancelling stops the web view from loading the mailto address after it has been
                // handed to the system.
                e.Cancel = true;
            }
        }

        private void ContentWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (sender != null)
                try
                {
                    // An about:blank navigation returns early and leaves the overlay in place; a
                    // source that is not a URL source makes this throw, and the catch falls
                    // through to the cleanup below.
                    if ((((WebView)sender).Source as UrlWebViewSource).Url == "about:blank")
                    {
                        return;
                    }
                }
                catch { }

            this.grid.Children.Remove(this.loading);
            // Shows the layout again after OnRefresh hid it on iOS.
            view.IsVisible = true;
            this.view.IsRefreshing = false;



        }
        protected void OnRefresh()
        {
            // Assigning the same URL again reloads the page; Url must have been set first, or the
            // cast yields null and this line throws.
            this.ContentWebView.Source = (this.ContentWebView.Source as UrlWebViewSource).Url;
            if (!this.grid.Children.Contains(this.loading))
                this.grid.Children.Add(this.loading, 0, 1);
            if (Device.RuntimePlatform == Device.iOS)
            {
                this.view.IsVisible = false;
            }
        }
    }
}
