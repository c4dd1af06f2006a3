/*
 * Builds the app's main screen from the server's start-up data: a footer button bar, a content
 * area that shows either the stream player or a web view, and a slide-in side menu. The
 * constructor checks the data, creates the two view models, then builds the footer, side menu and
 * player in that order, because each of those reads the view models. If the data is missing or any
 * step throws, an error label is shown instead, and tapping it fetches the data again and replaces
 * the whole page. Footer taps, side-menu taps, pan gestures, the back key and push messages all
 * end in ShowStreamPlayer or ShowWebContent. Those two switch the content area under a shared
 * lock, while three slide methods move the side menu on or off screen under a shared semaphore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ApplicationLayer.Helper;
using DraveNo.Droid;
using BusinessLayer;
using DataAccessLayer;
using DataLayer;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions.Enums;
using Rg.Plugins.Popup.Services;
using ServiceAccessLayer;
using UserInterfaceLayer.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MenuItem = DataLayer.MenuItem;

namespace UserInterfaceLayer
{
    /// <summary>
    /// MainPage of App, contains Header, Content- and Footer Area, Content is changed according to selected Menuitem
    /// </summary>
    public partial class MainPage : GradientContentPage
    {
        /// <summary>
        /// true while the buy-song page is being opened
        /// </summary>
        private bool _isLoadingBuySongPage;
        
        /// <summary>
        /// initial App-configuration data
        /// </summary>
        public DataLayer.InitData initData { get; set; }

        /// <summary>
        /// ViewModel used for MainPage, handling main functionalities
        /// </summary>
        private MainPageViewModel mainPageViewModel;

        /// <summary>
        /// ViewModel used for StreamPlayer, handling player- and webcontent-functionalities
        /// </summary>
        public BusinessLayer.StreamPlayerViewModel streamPlayerViewModel;

        /// <summary>
        /// WebView used if StreamPlayer should be hidden and web-content should be shown
        /// </summary>
        private XWebView browser;
        
        /// <summary>
        /// Content-View of StreamPlayer
        /// </summary>
        private StreamPlayer streamPlayer;
        
        /// <summary>
        /// semaphore to handle slider menu slide-Events
        /// </summary>
        static SemaphoreSlim _sliderSemaphore = new SemaphoreSlim(1, 1);
        
        /// <summary>
        /// lock-object to handle showing or close Menu-Item Content
        /// </summary>
        static object _showMenuItemLock = new object();

        /// <summary>
        /// indicates whether loading or applying init data has failed
        /// </summary>
        public bool InitDataFailed { get; set; }

        /// <summary>
        /// indicates whether slider menu is currently shown
        /// </summary>
        private bool isSliderMenuShown = false;
        /// <summary>
        /// indicates whether slider menu is currently slided in or out
        /// </summary>
        private bool isSliderMenuSliding = false;
        
        /// <summary>
        /// Background colours from the start-up data; a single configured colour is stored twice,
        /// so this holds two equal entries.
        /// </summary>
        public string[] HexColors;

        /// <summary>
        /// Latest pan offsets, written on each Running update and read when the gesture completes.
        /// Both pan handlers share these fields.
        /// </summary>
        double lastPanX = 0;
        double lastPanY = 0;

        /// <summary>
        /// MainPage initialization, used to initially create App-GUI
        /// </summary>
        /// <param name="initData">server initial config data</param>
        public MainPage(DataLayer.InitData initData)
        {
            // Assigned before the try block, so the property is set even when building the page
            // fails.
            this.initData = initData;

            try
            {
                // Any exception here or below falls to the catch and then to the error label; a
                // missing player or an empty stream list also leads there without an exception.
                InitializeComponent();
                
                if (initData != null && initData.player?.streams?.Count > 0)
                {
                    // Width in density-independent units, for example 1080 px at density 3.0 gives
                    // 360.
                    double displayWidth = CalculateDisplayWidth();

                    // A one-entry colour list is padded with a copy of its only entry, for example
                    // ["#102030"] becomes ["#102030", "#102030"].
                    if (initData.player.background.bgColor?.Count == 1)
                        initData.player.background.bgColor.Add(initData.player.background.bgColor.First());
                    
                    HexColors = initData.player.background.bgColor?.ToArray();

                    if (initData.player.background?.bgImage != null)
                        this.BackgroundImage.Source = initData.player.background.bgImage.URL;

                    // Must run before the footer, side-menu and player setup below, since those
                    // read mainPageViewModel.InitData and bind to streamPlayerViewModel.
                    InitModels(initData, displayWidth);

                    // The header row scales with screen width, for example 360 / 6.75 ≈ 53.3
                    // units.
                    if (container.RowDefinitions.Count > 1)
                        container.RowDefinitions[1].Height = displayWidth / 6.75;

                    InitFooterMenu();
                    InitSliderMenu();
                    InitStreamPlayer();
                    
                    // Each "Push" message from MainApplication carries a URL that is opened in the
                    // web view without location parameters.
                    MessagingCenter.Subscribe<MainApplication, string>(this, "Push", (sender, arg) => this.ShowPushURL(arg));
                    
                    // A successful build ends here, so the error label below is only created on
                    // failure.
                    return;
                }
            }
            catch (Exception e)
            {
                //Ignore
            }
            
            // Reached after an exception or when the data holds no streams. The side menu is
            // hidden and the label becomes the only content.
            InitDataFailed = true;
            var errorLabel = new Label
            {
                FontSize = 17,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(10,0,10,0),
                Text = "Es konnte keine Verbindung zum Server hergestellt werden. Bitte überprüfen Sie Ihre Internetverbindung. Tippen Sie diesen Text an, um es erneut zu probieren."
            };
            // ReSharper disable once AssignNullToNotNullAttribute
            errorLabel.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => OnErrorTapped(errorLabel) )
            });

            this.sliderMenuContainer.IsVisible = false;
            this.mainContentContainer.Children.Add(errorLabel);
        }

        /// <summary>
        /// Creates ViewModels with initData and displayWidth if necessary and assigns them to current page
        /// </summary>
        /// <param name="initData"></param>
        /// <param name="displayWidth"></param>
        private void InitModels(InitData initData, double displayWidth)
        {
            // pageRef is set on both view models before either Initialize call runs.
            mainPageViewModel = new MainPageViewModel(initData);
            mainPageViewModel.pageRef = this;

            streamPlayerViewModel = new StreamPlayerViewModel(initData.player.streams, displayWidth);
            streamPlayerViewModel.pageRef = this;
            
            mainPageViewModel.Initialize(this);
            streamPlayerViewModel.Initialize(this);
        }

        /// <summary>
        /// Derterminates devices width in density independent units
        /// </summary>
        /// <returns></returns>
        private double CalculateDisplayWidth()
        {
            // The screen's X bound is read in pixels and divided by the density to give units.
            double density = DependencyService.Get<ApplicationLayer.IDeviceInfo>().GetScreenDensity();

            return DependencyService.Get<ApplicationLayer.IDeviceInfo>().GetScreenBounds().X / density;
        }

        /// <summary>
        /// Callback on error label, if clicked App tries to get initData and builds UI again with this data if successfully loaded
        /// </summary>
        /// <param name="errorLabel"></param>
        private async void OnErrorTapped(Label errorLabel)
        {
            // The label is hidden at once so the user sees the tap take effect during the fetch.
            // If the new data is null, the new page shows its own error label again.
            errorLabel.IsVisible = false;

            // Replaces the application's whole main page rather than rebuilding this one; this
            // page's fields are not reused.
            Application.Current.MainPage = new MainPage(await Json.getInitData(DataAccessLayer.DataAccess.GetStation()));
        }
         
        /// <summary>
        /// Initializes footer menu, assigns colors and initial selected footer item
        /// </summary>
        private void InitFooterMenu()
        {
            (footerMenu.Content.FindByName("seperator") as Grid).BackgroundColor = Color.FromHex(this.mainPageViewModel.InitData.defaults.footer.lineColor);
            
            // Every footer button is a Grid with two icons: child 0 is the normal icon and child 1
            // the selected icon, hidden by default. Selection works by showing or hiding child 1
            // on top of child 0. SelectFooterMenuItem, DeselectFooterMenuItems and
            // SetFooterSettingIconHighlight all depend on that layout.
            var buttonBar = (footerMenu.Content.FindByName("buttonBar") as StackLayout);
            // ReSharper disable once PossibleNullReferenceException
            buttonBar.BackgroundColor = Color.FromHex(this.mainPageViewModel.InitData.defaults.footer.bgColor);
            
            // The player button is always added first, so it is buttonBar child 0, which
            // OnBackButtonPressed relies on.
            Image normalPlayerIcon = new Image();
            normalPlayerIcon.Source = ImageSource.FromResource("radio.png");
            normalPlayerIcon.Aspect = Aspect.AspectFit;
            normalPlayerIcon.Margin = new Thickness(5);
            Image selectedPlayerIcon = new Image();
            selectedPlayerIcon.Source = ImageSource.FromResource("radio_strich.png");
            selectedPlayerIcon.Aspect = Aspect.AspectFit;
            selectedPlayerIcon.Margin = new Thickness(5);
            Grid playerButtonGrid = new Grid();
            playerButtonGrid.Children.Add(normalPlayerIcon);
            playerButtonGrid.Children.Add(selectedPlayerIcon);
            playerButtonGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            
            selectedPlayerIcon.IsVisible = false;
            
            // Tapping the player button tells the view model first and then moves the highlight to
            // this button.
            playerButtonGrid.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(o =>
                {
                    this.mainPageViewModel.FooterMenuItemActivated("player", null);
                    SelectFooterMenuItem(playerButtonGrid);
                })
            });
            
            // ReSharper disable once PossibleNullReferenceException
            buttonBar.Children.Add(playerButtonGrid);

            // One button per footer menu entry, added in list order after the player button. Each
            // icon URL must be a valid absolute URI, because new Uri throws otherwise, and that
            // exception would abort the page build.
            foreach (MenuItem item in this.mainPageViewModel.InitData.footerMenu)
            {
                Image normalIcon = new Image();
                // Downloaded icons are cached for 30 hours (TimeSpan of 30 h, 0 min, 0 s).
                normalIcon.Source = new UriImageSource()
                {
                    Uri = new Uri(item.normalIcon.URL),
                    CachingEnabled = true,
                    CacheValidity = new TimeSpan(30, 0, 0)
                };
                normalIcon.Aspect = Aspect.AspectFit;
                normalIcon.Margin = new Thickness(5);
                
                Image selectedIcon = new Image();
                selectedIcon.Source = new UriImageSource()
                {
                    Uri = new Uri(item.selectedIcon.URL),
                    CachingEnabled = true,
                    CacheValidity = new TimeSpan(30, 0, 0)
                };
                selectedIcon.Aspect = Aspect.AspectFit;
                selectedIcon.Margin = new Thickness(5);
                
                Grid buttonGrid = new Grid();
                buttonGrid.Children.Add(normalIcon);
                buttonGrid.Children.Add(selectedIcon);
                buttonGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            
                selectedIcon.IsVisible = false;

                buttonGrid.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(o =>
                    {
                        // The loop variable item is captured per iteration, so each button opens
                        // its own menu entry.
                        this.mainPageViewModel.FooterMenuItemActivated("web", item);
                        SelectFooterMenuItem(buttonGrid);
                    })
                });

                // ReSharper disable once PossibleNullReferenceException
                buttonBar.Children.Add(buttonGrid);
            }

            // The side-menu button is added last and only when the side menu has entries, so with
            // entries it is always the last child of the bar.
            if (this.mainPageViewModel.InitData.sliderMenu?.Count > 0)
            {
                // ReSharper disable once PossibleNullReferenceException
                var sliderIcon = new Image();
                sliderIcon.Source = ImageSource.FromResource("menu.png");
                sliderIcon.Aspect = Aspect.AspectFit;
                sliderIcon.Margin = new Thickness(5);
                var sliderSelectedIcon = new Image();
                sliderSelectedIcon.Source = ImageSource.FromResource("menu_strich.png");
                sliderSelectedIcon.Aspect = Aspect.AspectFit;
                sliderSelectedIcon.Margin = new Thickness(5);
                var buttonGrid = new Grid();
                buttonGrid.Children.Add(sliderIcon);
                buttonGrid.Children.Add(sliderSelectedIcon );
                buttonGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
                
                sliderSelectedIcon.IsVisible = false;
                
                buttonGrid.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(o =>
                    {
                        // This button never calls SelectFooterMenuItem. Its highlight comes from
                        // the slide methods through SetFooterSettingIconHighlight, so the
                        // currently selected content button keeps its highlight.
                        this.mainPageViewModel.FooterMenuItemActivated("sliderMenu", null);
                    })
                });

                // ReSharper disable once PossibleNullReferenceException
                buttonBar.Children.Add(buttonGrid);
            }
            
            // The player is the initial content, so its button starts selected.
            SelectFooterMenuItem(playerButtonGrid);
        }
        
        /// <summary>
        /// Initializes slider menu with parent and menu item data
        /// </summary>
        private void InitSliderMenu()
        {
            // HideSliderMenu at the end moves the menu off screen, so it starts closed whether or
            // not it has entries.
            sliderMenu.Parent = this;
            
            if (this.mainPageViewModel.InitData.sliderMenu?.Count > 0)
                this.sliderMenu.MenuItems = this.mainPageViewModel.InitData.sliderMenu;
            
            this.sliderMenu.BackgroundColor = Color.FromHex(this.mainPageViewModel.InitData.defaults.slider.bgColor);

            HideSliderMenu();
        }
        
        /// <summary>
        /// Initializes stream player component, if operating system is android also adds volume change callback
        /// </summary>
        private void InitStreamPlayer()
        {
            // The player view is created once and reused, so its bindings and the Android volume
            // handler are attached only once.
            if (streamPlayer == null)
            {
                streamPlayer = new StreamPlayer();
                var container = streamPlayer.FindByName<Grid>("container");
                container.BindingContext = this.streamPlayerViewModel;
                
                // Only on Android is the volume slider's ValueChanged wired to the view model.
                if (Device.RuntimePlatform == Device.Android)
                    streamPlayer.FindByName<Slider>("volumeSliderAndroid").ValueChanged += OnVolumeChanged;
                
            }
            
            // Added as the first child of the content area. The scroll methods expect it at
            // Children[0], and ShowWebContent treats a single child as meaning only the player is
            // present.
            this.mainContentContainer.Children.Add(streamPlayer);
            
            StreamMetaData.Current.Refresh(false);
        }

        /// <summary>
        /// Marks the view model's current stream in the player's stream list and scrolls to it. On
        /// iOS it scrolls a second time after one second. Any failure, such as the list not being
        /// found, is swallowed.
        /// </summary>
        public async void ScrollToCurrentItem()
        {
            try
            {
                Stream currentStream = streamPlayerViewModel.GetCurrentStream();
                
                (((this.mainContentContainer.Children[0] as StreamPlayer).Content.FindByName("streamList")) as XScrollView).SetCurrentItem(currentStream,true);
                (((this.mainContentContainer.Children[0] as StreamPlayer).Content.FindByName("streamList")) as XScrollView).ScrollToCurrentItem();
                
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await Task.Delay(1000);
                    (((this.mainContentContainer.Children[0] as StreamPlayer).Content.FindByName("streamList")) as XScrollView).ScrollToCurrentItem();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Scrolls the stream list one step with the flag true. Errors are swallowed, so a missing
        /// player or list makes this do nothing.
        /// </summary>
        internal void ScrollRight()
        {
            try
            {
                (((this.mainContentContainer.Children[0] as StreamPlayer).Content.FindByName("streamList")) as XScrollView).Scroll(true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same as ScrollRight with the flag false.
        /// </summary>
        internal void ScrollLeft()
        {
            try
            {
                        (((this.mainContentContainer.Children[0] as StreamPlayer).Content.FindByName("streamList")) as XScrollView).Scroll(false);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Updates the list's current item and scroll position first, then tells the view model. If
        /// the list lookup throws, OnSelectStream is not called.
        /// </summary>
        internal void SetCurrentStream(Stream stream, bool right)
        {
            try
            {
                (((this.mainContentContainer.Children[0] as StreamPlayer).Content.FindByName("streamList")) as XScrollView).SetCurrentItem(stream, right);
                (((this.mainContentContainer.Children[0] as StreamPlayer).Content.FindByName("streamList")) as XScrollView).ScrollToCurrentItem();
                // Reached only after both list calls succeed.
                streamPlayerViewModel.OnSelectStream(stream);
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Makes current menu item selected
        /// </summary>
        /// <param name="selectedItem">current selected item</param>
        public void SelectFooterMenuItem(Grid selectedItem)
        {
            // Clears every highlight first, so at most one button is shown selected after this
            // call. Passing null or a Grid without a second child just leaves all buttons cleared.
            DeselectFooterMenuItems();

            // ReSharper disable once PossibleNullReferenceException
            if (selectedItem != null && selectedItem.Children.Count > 1)
                selectedItem.Children[1].IsVisible = true;
        }
        
        /// <summary>
        /// Makes all menu items deselected
        /// </summary>
        private void DeselectFooterMenuItems()
        {
            // ReSharper disable once PossibleNullReferenceException
            foreach (var buttonGrid in (footerMenu.Content.FindByName("buttonBar") as StackLayout).Children)
            {
                // Casts every bar child to Grid, relying on InitFooterMenu adding only Grids.
                if ((buttonGrid as Grid).Children.Count > 1)
                    (buttonGrid as Grid).Children[1].IsVisible = false;
            }
        }
        
        /// <summary>
        /// Makes Slider Menu icon highlighted
        /// </summary>
        /// <param name="highlightIconVisible">highlighted if true, else normal mode </param>
        private void SetFooterSettingIconHighlight(bool highlightIconVisible)
        {
            // The last button is taken to be the side-menu button, which holds only when the side
            // menu has entries. The sliderMenu check enforces this.
            var buttonBar = (footerMenu.Content.FindByName("buttonBar") as StackLayout);

            // ReSharper disable once PossibleNullReferenceException
            if (buttonBar.Children.Count > 0 && this.mainPageViewModel.InitData.sliderMenu?.Count > 0)
            {
                var grid = buttonBar.Children.Last();

                // ReSharper disable once PossibleNullReferenceException
                if ((grid as Grid).Children.Count > 1)
                    (grid as Grid).Children[1].IsVisible = highlightIconVisible;
            }
        }
        
        /// <summary>
        /// Callback for back-keys pressed or player selected
        /// </summary>
        public void ShowStreamPlayer()
        {
            // Shares the lock with ShowWebContent so the two never change the content area at the
            // same time.
            lock (_showMenuItemLock)
            {
                // The web view is removed and discarded, so the next ShowWebContent builds a fresh
                // XWebView.
                if (browser != null)
                {
                    mainContentContainer.Children.Remove(browser);
                    browser = null;
                }

                // ReSharper disable once PossibleNullReferenceException
                streamPlayer.IsVisible = true;
            }

            // Called after the lock is released. HideSliderMenu takes the slider semaphore on its
            // own.
            HideSliderMenu();
        }
        
        /// <summary>
        /// Callback for push notifications, shows the given URL in the content area
        /// </summary>
        /// <param name="url">URL of the push notification</param>
        public void ShowPushURL(string url)
        {
            // Wraps the pushed URL in a temporary menu item with an empty header style so the web
            // view can build its header.
            MenuItem newMenuItem = new MenuItem();
            newMenuItem.title = "Top-News";
            newMenuItem.targetURL = url;
            newMenuItem.header = new StyleSettingsHeader();

            // addLocation is false, so the pushed URL is loaded unchanged.
            ShowWebContent(newMenuItem, false);
        }
        
        /// <summary>
        /// Callback for menuitem invocation to set current menuitem as selected and to fill content area with the associated targetURL
        /// </summary>
        /// <param name="item">MenuItem containing targetURL</param>
        /// <param name="addLocation">true if the location should be added to the targetURL</param>
        public void ShowWebContent(MenuItem item, bool addLocation = true)
        {
            lock (_showMenuItemLock)
            {
                // With addLocation false the raw targetURL is used; otherwise the view model
                // appends location data.
                string targetURL = item?.targetURL;

                if (addLocation)
                    targetURL = this.mainPageViewModel.addLocationToURL(item?.targetURL);

                // The first web request creates the browser; later ones reuse it and only swap its
                // header.
                if (browser == null)
                {
                    browser = new XWebView(item);
                }
                else
                {
                    // Replaces the browser's header (child 0 of its Grid) and, when the header has
                    // a colour, applies it to both browser and page. Failures are ignored so the
                    // URL below is still loaded.
                    try
                    {
                        (browser.Content as Grid).Children[0] = browser.GetHeader(item);

                        if (item.header.bgColor != null && item.header.bgColor != "")
                        {
                            browser.BackgroundColor = Color.FromHex(item.header.bgColor);
                            this.BackgroundColor = Color.FromHex(item.header.bgColor);
                        }
                    }
                    catch (Exception e)
                    {
                        //Ignore
                    }
                }

                // Setting Url loads the new page in both the new and the reused browser.
                browser.Url = targetURL;
                
                // A count of 1 means only the player is in the content area. The browser is added
                // and the player hidden only then, so a reused browser is never added twice.
                if (mainContentContainer.Children.Count == 1)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    streamPlayer.IsVisible = false;
                    mainContentContainer.Children.Add(browser);
                }
            }

            // Opening web content always closes the side menu.
            HideSliderMenu();
        }

        /// <summary>
        /// Callback for songbuy-menuitem invocation
        /// </summary>
        public async void ShowBuySongView()
        {
                // The flag ignores repeated taps while a popup push is still pending and is
                // cleared once the push completes.
                if (!_isLoadingBuySongPage)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    _isLoadingBuySongPage = true;
                    // Artist, title, cover, song id and stream code come from the shared current
                    // stream metadata.
                    await PopupNavigation.PushAsync(new BuySongPage(StreamMetaData.Current.SongArtist, StreamMetaData.Current.SongTitle,
                        StreamMetaData.Current.CoverUri, StreamMetaData.Current.SongId, StreamMetaData.Current.Stream.code));
                    
                    _isLoadingBuySongPage = false;
                }
        }
        
        /// <summary>
        /// Callback for song search menuitem invocation
        /// </summary>
        public async void ShowSearchSongView()
        {
            // The popup is told whether audio is currently playing.
            var isPlaying = CrossMediaManager.Current.AudioPlayer.Status == MediaPlayerStatus.Playing;

            await PopupNavigation.PushAsync(new SearchSongPage(isPlaying, this));
        }

        /// <summary>
        ///  Either slides slider menu in or out
        /// </summary>
        public void ToggleSliderMenu()
        {
            // Requests made during an animation are dropped rather than queued.
            if (!isSliderMenuSliding)
            {
                if (isSliderMenuShown)
                    SlideOutSliderMenu();
                else
                    SlideInSliderMenu();
            }
        }
        
        /// <summary>
        /// Slides slider menu in
        /// </summary>
        private async void SlideInSliderMenu()
        {
            // The semaphore is static, so slide-in, slide-out and hide run one at a time across
            // all MainPage instances.
            await _sliderSemaphore.WaitAsync();

            try
            {
                // With no side-menu entries nothing happens and the menu stays hidden.
                if (this.mainPageViewModel.InitData.sliderMenu?.Count > 0)
                {
                    // isSliderMenuShown is set before the animation, while isSliderMenuSliding
                    // blocks ToggleSliderMenu until the animation finishes.
                    isSliderMenuShown = true;
                    isSliderMenuSliding = true;

                    // The container is hidden while its off-screen margin is cleared and the menu
                    // is placed just past the right edge, so the jump does not show.
                    this.sliderMenuContainer.IsVisible = false;
                    // ReSharper disable once PossibleNullReferenceException
                    sliderMenuContainer.Margin = new Thickness(0, 0, 0, 0);

                    // Width the menu's entries need, used as the visible part of the slide.
                    var sizeNeeded = sliderMenu.getNeededSize();

                    // An instant move (0 ms) to a translation equal to its own width puts the menu
                    // fully off the right edge.
                    await sliderMenu.TranslateTo(sliderMenu.Width, sliderMenu.Y, 0);
                    sliderMenuContainer.IsVisible = true;
                    // Slides in over 250 ms. For example, a width of 300 and a needed size of 250
                    // moves the translation from 300 to 50, showing 250 units.
                    await sliderMenu.TranslateTo(sliderMenu.Width - sizeNeeded, sliderMenu.Y, 250);

                    isSliderMenuSliding = false;
                    
                    this.SetFooterSettingIconHighlight(true);
                }
            }
            catch (Exception e)
            {
               //Ignore
            }
            finally
            {
                _sliderSemaphore.Release();
            }
        }
        
        /// <summary>
        /// Slides slider menu out
        /// </summary>
        private async void SlideOutSliderMenu()
        {
            // Waits for any running slide-in or hide to finish first.
            await _sliderSemaphore.WaitAsync();

            try
            {
                this.isSliderMenuShown = false;
                this.isSliderMenuSliding = true;

                var sizeNeeded = sliderMenu.getNeededSize();
                
                // ReSharper disable once PossibleNullReferenceException
                sliderMenuContainer.Margin = new Thickness(0, 0, 0, 0);
                // Snaps to the open position before animating, so closing starts from a known
                // place even if the menu was moved.
                await sliderMenu.TranslateTo(sliderMenu.Width - sizeNeeded, sliderMenu.Y, 0);
                await sliderMenu.TranslateTo(sliderMenu.Width, sliderMenu.Y, 250);

                // The large left margin and matching negative right margin shift the container far
                // off screen while it stays visible, so it cannot take touches.
                sliderMenuContainer.Margin = new Thickness(1000000, 0, -1000000, 0);
                isSliderMenuSliding = false;
                
                this.SetFooterSettingIconHighlight(false);
            }
            catch (Exception e)
            {
                //Ignore
            }
            finally
            {
                _sliderSemaphore.Release();
            }

        }
        
        /// <summary>
        ///  Hides Slider Menu
        /// </summary>
        private async void HideSliderMenu()
        {
            // Hides at once with no animation. It leaves isSliderMenuSliding and the menu's
            // translation untouched.
            await _sliderSemaphore.WaitAsync();

            try
            {
                this.isSliderMenuShown = false;

                // Same off-screen margin that SlideOutSliderMenu ends with.
                sliderMenuContainer.Margin = new Thickness(1000000, 0, -1000000, 0);
                
                this.SetFooterSettingIconHighlight(false);
            }
            catch (Exception e)
            {
                //Ignore
            }
            finally
            {
                _sliderSemaphore.Release();
            }
        }

        /// <summary>
        /// Callback for OnAppearing-Event
        /// </summary>
        protected override void OnAppearing() 
        {
            base.OnAppearing ();

            // A push URL stored before this page appeared is opened once.
            if (App.pushURL != null)
            {
                // Copied to a local first, because the field is cleared below before the
                // main-thread callback runs.
                var url = App.pushURL;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    this.ShowPushURL(url);
                });
                
                App.pushURL = null;
            }
        }

        /// <summary>
        /// Callback for volume change events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnVolumeChanged(object sender, ValueChangedEventArgs e)
        {
            // A null event argument is ignored; otherwise the new slider value goes to the view
            // model.
            if (e != null)
                this.streamPlayerViewModel.OnVolumeChanged(e.NewValue);
        }

        /// <summary>
        /// Callback for Back-Key pressed
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed() {
            // The back key first closes an open side menu, then leaves the player to default
            // handling, and otherwise returns from web content to the player. Returning true
            // consumes the key.
            try
            {
                if (isSliderMenuShown)
                {
                    SlideOutSliderMenu();
                    return true;
                }
                
                // With the player showing, the platform's default back behaviour applies.
                if (streamPlayer.IsVisible)
                    return base.OnBackButtonPressed();
                
                // buttonBar child 0 is the player button added first in InitFooterMenu.
                var selectedFooterMenuItem = (footerMenu.Content.FindByName("buttonBar") as StackLayout).
                    Children[0];
                
                SelectFooterMenuItem(selectedFooterMenuItem as Grid);
                ShowStreamPlayer();

                return true;
            }
            catch (Exception e)
            {
                //ignored
            }

            // Also reached when any step above throws, so the key then falls back to default
            // handling.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        ///  Pan callback for slider menu out
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void PanHandler(object sender, PanUpdatedEventArgs e)
        {
            // Totals are kept from the last Running update because the Completed event is used
            // only as the trigger.
            if (e.StatusType == GestureStatus.Running)
            {
                lastPanX = e.TotalX;
                lastPanY = e.TotalY;
            }

            if (e.StatusType == GestureStatus.Completed)
            {
                // A mostly horizontal swipe to the right closes the menu, for example TotalX 45
                // with TotalY 10. TotalX 45 with TotalY 50 does not.
                if (lastPanX > 30 && System.Math.Abs(lastPanY) < 40 && isSliderMenuShown) {
                    SlideOutSliderMenu();
                }
            }
        }
        
        /// <summary>
        /// Tap callback for slider menu items
        /// </summary>
        /// <param name="item"></param>
        /// <param name="e"></param>
        public void TapHandler(object item, EventArgs e)
        {
            // A side-menu entry is not a footer button, so every footer highlight is cleared
            // instead of one being selected.
            this.DeselectFooterMenuItems();

            // The sender is cast straight to MenuItem and opened with location data added.
            ShowWebContent((MenuItem)item);
        }

        /// <summary>
        /// Pan callback for slider menu out and in
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PanGestureRecognizerMenuOpen_OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // Same recording as PanHandler, sharing the same fields.
            if (e.StatusType == GestureStatus.Running)
            {
                lastPanX = e.TotalX;
                lastPanY = e.TotalY;
            }

            if (e.StatusType == GestureStatus.Completed)
            {
                // A leftward swipe past 30 units with under 40 units of vertical movement opens a
                // closed menu, for example TotalX -40 with TotalY 5.
                if (lastPanX < -30 && System.Math.Abs(lastPanY) < 40 && !isSliderMenuShown) {
                    SlideInSliderMenu();
                }

                // The mirrored rightward swipe closes an open menu. A single swipe meets at most
                // one of the two conditions.
                if (lastPanX > 30 && System.Math.Abs(lastPanY) < 40 && isSliderMenuShown) {
                    SlideOutSliderMenu();
                }
                
            }
        }
    }
}
