/*
 * Drives the splash page. The page shows either a default launch image or a cached commercial,
 * which can be a video, an image, or an image with audio. The page waits while the commercial
 * runs, then replaces itself with the main page. The constructor picks the commercial and sets the
 * bindable flags. CurrentPageOnAppearing loads init data from the network alongside the wait,
 * polls every 250 ms until the commercial ends, and then starts a background refresh of the
 * commercial cache for later launches. The fields _closing, _delay, _skipable and skipped carry
 * the timing rules from the constructor and the tap command into that wait loop. The AppState flag
 * JumpToMainPage makes later passes skip the commercial entirely.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ApplicationLayer;
using ApplicationLayer.AppState;
using ApplicationLayer.Enums;
using ApplicationLayer.Helper;
using BusinessLayer;
using DataAccessLayer;
using DataLayer;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using UserInterfaceLayer;
using Xamarin.Forms;
using Time = ApplicationLayer.Helper.Time;

namespace DraveNo.Droid 
{
    class SplashScreenViewmodel : ViewmodelBase
    {
        /// <summary>
        /// The video cells start at 1 absolute unit and the outer cells at one star. On iOS a
        /// status change swaps these so the video fills the grid.
        /// </summary>
        public GridLength VideoHeight { get; set; } = new GridLength(1, GridUnitType.Absolute);
        public GridLength VideoWidth { get; set; } = new GridLength(1, GridUnitType.Absolute);
        
        public GridLength OuterWidth { get; set; } = new GridLength(1, GridUnitType.Star);
        public GridLength OuterHeight { get; set; } = new GridLength(1, GridUnitType.Star);
        
        public ImageSource SkipImageSource => ImageSource.FromResource("x_button.png");

        /// <summary>
        /// _closing is the upper limit in seconds for showing a commercial, 90 unless the
        /// commercial gives a positive value. minTime keeps the audio and video waits running for
        /// at least 2 seconds.
        /// </summary>
        private int _closing = 90;
        private int minTime = 2;
        
        private SplashScreen pageRef;
        /// <summary>
        /// _delay is the number of seconds after which the skip button may appear. It only matters
        /// when _skipable is true.
        /// </summary>
        private int _delay;
        /// <summary>
        /// skipped is set by the "Exit" tap and ends the wait loops early, subject to minTime for
        /// audio and video.
        /// </summary>
        private bool skipped;
        private bool _skipable;
        private IMediaManager _mediaPlayer;
        private ICommand _tapCommand;
        /// <summary>
        /// While _targetUrl is empty, taps other than Exit do nothing.
        /// </summary>
        private string _targetUrl = "";
        
        private CommercialType _commercialType;

        public bool ShowSkip { get; set; }
        public string CommercialImagePlaceholder { get; set; }
        public string CommercialImageSource { get; set; }
        public bool CommercialIsImage { get; set; }
        public string CommercialVideoSource { get; set; }
        public bool CommercialIsVideo { get; set; }
        public string SplashBackground { get; set; }

        public ICommand TapCommand => _tapCommand;
        
        public SplashScreenViewmodel(SplashScreen pageRef)
        {
            if (Device.RuntimePlatform == Device.Android)
                SplashBackground = "start_screen.png";
            else
            {
                // On iOS the launch image is chosen by screen height. Heights of 812 or more get
                // the larger image.
                if (App.DisplayScreenHeight >= 812)
                    SplashBackground = "LaunchImage-1100-Portrait-2436h@3x.png";
                else
                    SplashBackground = "LaunchImage-800-Portrait-736h@3x.png";
            }
            
            // The cache folder is created on every construction, even when jumping straight to the
            // main page. LoadCommercial later deletes files from it and writes files into it.
            DependencyService.Get<IFileHandler>().CreateFolder("/commercialCache/");
            
            // With JumpToMainPage set, pageRef, the tap command and the media player stay unset.
            // CurrentPageOnAppearing checks the same flag and skips its commercial part.
            if (!AppStateProvider.Current.AppState.JumpToMainPage)
            {
                GoogleAnalyticsWrapper.Instance.SendView("Splashscreen");
                
                this.pageRef = pageRef;
                _tapCommand = new Command(OnTapped);

                // An empty user ID is treated as a first run, so the tables are created and seeded
                // before the commercial lookup reads them.
                if (DataAccess.GetSetting(SettingType.UserID) == String.Empty)
                {
                    DataAccess.CreateTables();
                    DataAccess.Seed();
                }
               
                var commercial = DataAccess.GetCommercial(Time.GetUnixTimeNow());
                _mediaPlayer = CrossMediaManager.Current;
                if (commercial == null) // show standard if no commercial is found
                {
                    // With no commercial, _skipable stays false, so the skip button is never
                    // shown.
                    _delay = 0;
                    CommercialIsImage = true;
                    if (Device.RuntimePlatform == Device.Android)
                        CommercialImageSource = "start_screen.png";
                    else
                    {
                        if (App.DisplayScreenHeight >= 812)
                            CommercialImageSource = "LaunchImage-1100-Portrait-2436h@3x.png";
                        else
                            CommercialImageSource = "LaunchImage-800-Portrait-736h@3x.png";
                    }
                    OnPropertyChanged("CommercialIsImage");
                    OnPropertyChanged("CommercialImageSource");
                }
                else
                {
                    
                    GoogleAnalyticsWrapper.Instance.SendView("Zeige Werbung: " + commercial.hash);
                    
                    // The presence of skipping makes the commercial skippable, and its value is
                    // the delay. For example, with skipping = 5 the button appears at the first
                    // 250 ms poll after 5 seconds.
                    _skipable = commercial.skipping.HasValue;

                    if (_skipable)
                        _delay = commercial.skipping.Value;

                    // A closing value that is null, zero or negative keeps the 90 second default.
                    if (commercial.closing != null && commercial.closing > 0)
                        _closing = commercial.closing.Value;

                    switch (commercial.type)
                    {
                        case CommercialType.Video:
                            PlayVideoCommercial(commercial);
                            break;
                        case CommercialType.Image:
                            PlayImageCommercial(commercial);
                            break;
                        case CommercialType.AudioImage:
                            PlayAudioImageCommercial(commercial);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// This method only prepares the bindings and subscribes to player status. Playback starts
        /// in CurrentPageOnAppearing, and the handler is removed after the video loop.
        /// </summary>
        private void PlayVideoCommercial(CommercialSQLite commercial)
        {
            CommercialIsVideo = true;
            OnPropertyChanged("CommercialIsVideo");
            _targetUrl = commercial.targetURL;
            _commercialType = commercial.type;
            
            CommercialVideoSource = commercial.CachedAssetPath;
            OnPropertyChanged("CommercialVideoSource");
            _mediaPlayer.VideoPlayer.StatusChanged += VideoPlayerOnStatusChanged;
            
            OnPropertyChanged("VideoWidth");
            OnPropertyChanged("VideoHeight");
        }

        private void VideoPlayerOnStatusChanged(object sender, Plugin.MediaManager.Abstractions.EventArguments.StatusChangedEventArgs statusChangedEventArgs)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                var _density = DependencyService.Get<IDeviceInfo>().GetScreenDensity();
                var _dimensions = DependencyService.Get<IDeviceInfo>().GetScreenBounds();
            }
            // On iOS the outer cells collapse to zero and the video cells take all the space. All
            // four properties are re-raised on every status change.
            if (Device.RuntimePlatform == Device.iOS)
            {
                OuterWidth = new GridLength(0, GridUnitType.Absolute);
                OuterHeight = new GridLength(0, GridUnitType.Absolute);
                VideoWidth = new GridLength(1, GridUnitType.Star);
                VideoHeight = new GridLength(1, GridUnitType.Star);
            } 
            
            OnPropertyChanged("VideoHeight");
            OnPropertyChanged("VideoWidth");
            OnPropertyChanged("OuterWidth");
            OnPropertyChanged("OuterHeight");
        }

        private void PlayImageCommercial(CommercialSQLite commercial)
        {
            _targetUrl = commercial.targetURL;
            _commercialType = commercial.type;
            CommercialIsImage = true;
            OnPropertyChanged("CommercialIsImage");
            CommercialImageSource = commercial.CachedAssetPath;
            OnPropertyChanged("CommercialImageSource");
        }

        /// <summary>
        /// This is an async void method, so the constructor does not wait for it. The image is
        /// bound first, and the audio then starts from the cached file.
        /// </summary>
        private async void PlayAudioImageCommercial(CommercialSQLite commercial)
        {
            PlayImageCommercial(commercial);
            var playing = false;
            // Reading Status may throw, so any failure is treated as not playing. If the player is
            // already playing, no second playback is started.
            try
            {
                playing = _mediaPlayer.Status == MediaPlayerStatus.Playing;
            }
            catch (Exception e)
            {
                
            }

            if (playing)
                return;
            await _mediaPlayer.Play("file://" + commercial.CachedAudioPath, MediaFileType.Audio);
        }

        /// <summary>
        /// LoadChannels starts before any waiting, so the network request for init data overlaps
        /// with the commercial.
        /// </summary>
        protected override async void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
        {
            var neededChannelsTask = LoadChannels();
            
            if (!AppStateProvider.Current.AppState.JumpToMainPage)
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();

                if (_commercialType == CommercialType.Image)
                {
                    // Image commercials have no minTime floor. The loop ends as soon as the user
                    // skips or _closing seconds pass.
                    while ( !skipped && stopwatch.Elapsed.TotalSeconds <= _closing)
                    {
                        ShowSkipWhenDue(stopwatch.Elapsed.TotalSeconds);
                        await Task.Delay(250);
                    }
                }
                
                if (_commercialType == CommercialType.AudioImage)
                {
                    // The loop runs while audio is still playing within _closing and not skipped,
                    // or while under minTime. For example, if the audio stops at 1 s, the loop
                    // still runs until 2 s.
                    while ((_mediaPlayer.Status != MediaPlayerStatus.Paused && (_mediaPlayer.Status != MediaPlayerStatus.Stopped) && (stopwatch.Elapsed.TotalSeconds <= _closing) && !skipped) || stopwatch.Elapsed.TotalSeconds < minTime)
                    {
                        ShowSkipWhenDue(stopwatch.Elapsed.TotalSeconds);
                        await Task.Delay(250);
                    }
                    // Audio is stopped explicitly so it does not carry over into the main page.
                    await _mediaPlayer.Stop();
                }
            
                if (_commercialType == CommercialType.Video)
                {
                    // The video check reads VideoPlayer.Status rather than the player's overall
                    // Status. A skip at 0.5 s still waits until 2 s.
                    await _mediaPlayer.Play("file://" + CommercialVideoSource, MediaFileType.Video);
                    // && binds tighter than ||. The loop continues while (not paused or stopped,
                    // within closing, source set and not skipped), or while under minTime.
                    while (_mediaPlayer.VideoPlayer.Status != MediaPlayerStatus.Paused && _mediaPlayer.VideoPlayer.Status != MediaPlayerStatus.Stopped && ((stopwatch.Elapsed.TotalSeconds <= _closing) &&
                           !string.IsNullOrEmpty(CommercialVideoSource) && !skipped) || stopwatch.Elapsed.TotalSeconds < minTime)
                    {
                        ShowSkipWhenDue(stopwatch.Elapsed.TotalSeconds);
                        await Task.Delay(250);

                    }
                    _mediaPlayer.VideoPlayer.StatusChanged -= VideoPlayerOnStatusChanged;
                }

                // Both media views are hidden before the page is replaced.
                CommercialIsVideo = false;
                OnPropertyChanged("CommercialIsVideo");
                CommercialIsImage = false;
                OnPropertyChanged("CommercialIsImage");
            
                stopwatch.Stop();
                
                // The refresh runs on a separate task and is not awaited. Because LoadCommercial
                // is async void, its errors are not observed here.
                new Task(() =>
                {
                    LoadCommercial();
                }).Start();
            }
            
            var dataToLoad = await neededChannelsTask;
            
            // Setting this flag makes any later construction or appearance go straight to the main
            // page.
            AppStateProvider.Current.AppState.JumpToMainPage = true;

            Application.Current.MainPage = new MainPage(dataToLoad);
        }

        /// <summary>
        /// Once ShowSkip is true it never goes back to false. After the delay is due, every poll
        /// raises the change again.
        /// </summary>
        private void ShowSkipWhenDue(double totalSeconds)
        {
            if (_skipable && _delay <= totalSeconds)
            {
                ShowSkip = true;
                OnPropertyChanged("ShowSkip");
            }
        }

        /// <summary>
        /// The stored station is sent to the service, and the resulting init data is passed to
        /// MainPage.
        /// </summary>
        async Task<InitData> LoadChannels()
        {
            var initStation = DataAccess.GetStation();

            return await ServiceAccessLayer.Json.getInitData(initStation);
        }

        /// <summary>
        /// After a 5 second delay, this method fetches and stores the commercial list and removes
        /// stale cache files. It then downloads any assets that are not yet cached, so the next
        /// launch can show them.
        /// </summary>
        async void LoadCommercial()
        {
            await Task.Delay(5000);
            var station = DataAccess.GetStation();
            var commercials = await ServiceAccessLayer.Json.getCommercials(station);
            DataAccess.SetCommercials(commercials);
            
            //try delete old commercials
            var cacheDir = DependencyService.Get<IFileHandler>().GetPersonalPath() + "/commercialCache/";
            var existingFiles = DependencyService.Get<IFileHandler>().GetFilesInFolder(cacheDir);
            foreach (var file in existingFiles)
            {
                // A cached file is kept if its name without extension equals the asset hash or
                // audio hash of any fetched commercial. For example, "abc.mp4" stays if some
                // assetFile.hash is "abc".
                if (commercials.All(x => x.assetFile?.hash != Path.GetFileNameWithoutExtension(file)) &&
                    commercials.All(x => x.audioFile?.hash != Path.GetFileNameWithoutExtension(file)))
                {
                    File.Delete(cacheDir + file);

                }
            }

            foreach (var commercial in commercials)
            {
                var sqlLiteCommercial = new CommercialSQLite(commercial);
                
                // Audio is downloaded only for AudioImage commercials whose audio hash has no
                // matching cached file name.
                if (!existingFiles.Any(x => Path.GetFileNameWithoutExtension(x) == commercial.audioFile?.hash)
                    && commercial.type == CommercialType.AudioImage)
                {
                    var newFile = ServiceAccessLayer.Media.GetFileAsStream(commercial.audioFile.url);
                    DependencyService.Get<IFileHandler>().SaveFile(sqlLiteCommercial.CachedAudioPath, newFile);
                }
                    
                // The asset is downloaded for every commercial type when no cached file name
                // matches its hash.
                if (!existingFiles.Any(x => Path.GetFileNameWithoutExtension(x) == commercial.assetFile?.hash))
                {
                    var newFile = ServiceAccessLayer.Media.GetFileAsStream(commercial.assetFile.url);
                    DependencyService.Get<IFileHandler>().SaveFile(sqlLiteCommercial.CachedAssetPath, newFile);
                }
            }
        }

        void OnTapped(object parameter)
        {
            // The "Exit" parameter only ends the wait. Any other tap opens the target URL when one
            // is set.
            if (parameter.ToString() == "Exit")
            {
                skipped = true;
                return;
            }

            if (!string.IsNullOrEmpty(_targetUrl))
            {
                GoogleAnalyticsWrapper.Instance.SendView("Werbung angeklickt: " + _targetUrl);
                Device.OpenUri(new Uri(_targetUrl));
            }
        }


    }
}
