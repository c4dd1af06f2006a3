/*
 * Drives the main player screen: the stream list, the current stream's header image, artist, title
 * and cover, the play/pause icon, the volume and the layout sizes, and it turns user commands into
 * calls on the shared media manager. The constructor computes layout sizes, wires commands,
 * subscribes to the stream metadata singleton, player status changes and volume changes, and
 * selects the last used stream from settings. Play/pause and stream switching run on background
 * tasks, and starting a stream goes through ShowGsmWarning, which can hold playback until the user
 * answers a popup. Status changes drive the icon getter, which also runs the buffering rotation
 * timer, and are saved as the auto-play setting read by CurrentPageOnAppearing.
 */
using ApplicationLayer;
using ApplicationLayer.AppState;
using ApplicationLayer.Enums;
using ApplicationLayer.Helper;
using DraveNo.Droid.ApplicationLayer;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.EventArguments;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.Implementations;
using DataAccessLayer;
using DataLayer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using System.Timers;
using UserInterfaceLayer;

namespace BusinessLayer
{
    public class StreamPlayerViewModel : ViewmodelBase
    {
        /// <summary>
        /// Not assigned here; NextChannel, PreviousChannel, OnTapped, OnBuySong and OnSearchSong
        /// all call through it.
        /// </summary>
        public MainPage pageRef; // MainPage which instantiated this instance

        System.Timers.Timer _rotateTimer; // Timer for the rotate animation of the buffer icon.
        MobileWarning _mobilePopUp; // PopUp dialog which is shown in case of mobile data channel (if turned on)
        bool? _batteryOptimizationDisabled = null; // specifies if batteryoptimization is turend off or running in background.
        /// <summary>
        /// True when the warning was switched off in settings or the user chose to continue;
        /// ShowGsmWarning shows its popup only while this is false.
        /// </summary>
        bool _enableGsmStream;

        #region Properties
        private IMediaManager _audioPlayer { get; set; }
        /// <summary>
        /// Last status seen from the player's StatusChanged event; the icon getter reads this copy
        /// rather than the live player.
        /// </summary>
        private MediaPlayerStatus _audioPlayerStatus { get; set; }

        public string StreamTitleImage { get; set; }

        /// <summary>
        /// Converts the device volume to the slider's 0..1 range, e.g. current 7 of max 15 gives
        /// about 0.47.
        /// </summary>
        internal async void InitVolume()
        {
            if (Device.RuntimePlatform == (Device.Android))
            {
                VolumeValue = CrossMediaManager.Current.VolumeManager.CurrentVolume;
                var MaxVolume = CrossMediaManager.Current.VolumeManager.MaxVolume;
                VolumeValue = VolumeValue / MaxVolume;
                OnPropertyChanged("VolumeValue");
            }
        }

        public List<Stream> StreamList { get; set; }

        public ImageSource SongImageSource { get; set; }

        public string MobileWarningPopUpText { get { return "Bei mobilen Datenverbindungen kann bei Abspielen des Streams ein Datenverbrauch von bis zu 60MB pro Stunde erreicht werden. Trotzdem fortfahren?"; } }
        public string MobileWarningPopUpContinueText { get { return "OK"; } }
        public string MobileWarningPopUpDisableWarningText { get { return "Nicht mehr anzeigen"; } }

        public ImageSource ErrorSongImageSource { get; set; }
        public ImageSource ErrorStreamImageSource { get; set; }

        public bool IsBufferingIconState { get; set; }
        public bool IsBufferingAndroid { get; set; }
        public int DegreeBuffericon { get; set; }

        /// <summary>
        /// Reading this property has side effects: it starts or stops the rotation timer, so each
        /// PlayPauseIconSource notification also drives the buffering animation.
        /// </summary>
        public ImageSource PlayPauseIconSource
        {
            get
            {
                // Enforces a small delay on iOS
                if (Device.RuntimePlatform == (Device.iOS))
                {
                    Thread.Sleep(50);
                }

                // Overrides the player status, so the buffering icon appears while a stream switch
                // or start is being prepared.
                if (IsBufferingIconState)
                {
                    rotateBufferIcon(true);
                    return ImageSource.FromResource("buffering.png");
                }

                switch (_audioPlayerStatus)
                {
                    case MediaPlayerStatus.Failed:
                        rotateBufferIcon(false);
                        return ImageSource.FromResource("x_button.png");

                    case MediaPlayerStatus.Loading:
                    case MediaPlayerStatus.Buffering:
                        rotateBufferIcon(true);
                        return ImageSource.FromResource("buffering.png");

                    case MediaPlayerStatus.Playing:
                        // Clearing this lets a later tap while buffering on Android try
                        // StartStream again.
                        IsBufferingAndroid = false;
                        rotateBufferIcon(false);
                        return ImageSource.FromResource("pause.png");

                    case MediaPlayerStatus.Stopped:
                    case MediaPlayerStatus.Paused:
                        rotateBufferIcon(false);
                        return ImageSource.FromResource("play.png");

                    // Any other status throws from inside the getter, so it surfaces where the
                    // binding reads the property.
                    default:
                        throw new Exception(String.Format("{0}: unsupported audio player status: {1}",
                            "PlayPauseIconSource", _audioPlayerStatus));
                }
            }
        }

        /// <summary>
        /// Stopping resets the angle to 0; starting only happens if the timer is idle, so repeated
        /// getter reads do not restart it.
        /// </summary>
        private void rotateBufferIcon(bool rotate)
        {
            if(rotate == false)
            {
                _rotateTimer.Stop();
                DegreeBuffericon = 0;
                OnPropertyChanged("DegreeBuffericon");
            }
            else
            {
                if(_rotateTimer.Enabled == false)
                {
                    _rotateTimer.Start();
                }
            }
        }

        /// <summary>
        /// Each tick adds 15 degrees modulo 360; with the 250 ms interval a full turn takes 24
        /// ticks, i.e. 6 seconds.
        /// </summary>
        private async Task RotateTimerTick()
        {
            await Task.Run(() =>
                {
                    DegreeBuffericon = (DegreeBuffericon + 15) % 360;
                    OnPropertyChanged("DegreeBuffericon");
                });
        }

        public ImageSource BuyIconSource { get { return ImageSource.FromResource("einkaufswagen.png"); } }

        public ImageSource SearchIconSource { get { return ImageSource.FromResource("playlist.png"); } }

        public ImageSource VolumeLowImageSource { get { return ImageSource.FromResource("leise.png"); } }

        public ImageSource VolumeImageHighSource { get { return ImageSource.FromResource("laut.png"); } }

        public ImageSource StreamLeftImageSource { get { return ImageSource.FromResource("channel_links.png"); } }

        public ImageSource StreamRightImageSource { get { return ImageSource.FromResource("channel_rechts.png"); } }

        public ImageSource WhiteImageSource { get { return ImageSource.FromResource("white_square.png"); } }

        public ICommand PlayPauseCommand { get; set; }
        public ICommand BuySongCommand { get; set; }
        public ICommand SearchSongCommand { get; set; }
        public ICommand TapCommand { get; set; }

        public GridLength HeightTitleImage { get; set; }
        public GridLength HeightControlImage { get; set; }
        public GridLength HeightControls { get; set; }
        public double StreamItemWidth { get; set; }

        public string SongArtist { get; set; } = String.Empty;
        public string SongTitle { get; set; } = String.Empty;

        /// <summary>
        /// Starts at 0.7 until InitVolume or a device volume event replaces it; the setter raises
        /// no notification.
        /// </summary>
        public double VolumeValue { get; set; } = 0.7;
        /// <summary>
        /// True only while ChangeVolumeSliderEventHandler updates the slider, so OnVolumeChanged
        /// does not write that value back to the device.
        /// </summary>
        bool onlyVisuelVolumeChange = false;

        #endregion

        public StreamPlayerViewModel(List<Stream> streams, double displayWidth)
        {
            // Example for displayWidth 360: title row 360 / 6.75 + 20 ≈ 73.3, control image ≈
            // 53.3, controls 360 / 1.8 = 200.
            HeightTitleImage = new GridLength((displayWidth / 6.75) + 20, GridUnitType.Absolute);
            HeightControlImage = new GridLength((displayWidth / 6.75), GridUnitType.Absolute);
            HeightControls = new GridLength((displayWidth / 1.8), GridUnitType.Absolute);


            // Example for 360: 360 / 10 * 8 = 288, 288 / 13 * 10 ≈ 221.5, minus 18 ≈ 203.5,
            // divided by 3.1 ≈ 65.7.
            double width = displayWidth / 10 * 8;
            width = (width / 13) * 10;
            width -= 18;
            width /= 3.1;
            StreamItemWidth = width;
            OnPropertyChanged("StreamItemWidth");
            OnPropertyChanged("HeightControls");
            OnPropertyChanged("HeightTitleImage");

            PlayPauseCommand = new Command((o) => OnPlayPause());
            BuySongCommand = new Command((o) => OnBuySong(), (o) => CanExecuteOnBuySong(o));
            SearchSongCommand = new Command((o) => OnSearchSong());
            TapCommand = new Command(OnTapped);
            ErrorSongImageSource = ImageSource.FromResource("defaultCover.png");
            ErrorStreamImageSource = ImageSource.FromResource("defaultStream.png");

            StreamList = streams;
            OnPropertyChanged("StreamList");

            _audioPlayer = CrossMediaManager.Current;
            _mobilePopUp = new MobileWarning(this);

            // Any non-empty stored value counts as "warning disabled".
            _enableGsmStream = !String.IsNullOrEmpty(DataAccess.GetSetting(SettingType.NoGsmStreamWarning));

            // Repeats every 250 ms; Elapsed runs on a thread-pool thread, not the UI thread.
            _rotateTimer = new System.Timers.Timer(250);
            _rotateTimer.AutoReset = true;
            _rotateTimer.Elapsed += async (sender, e) => await RotateTimerTick();

            StreamMetaData.Current.PropertyChanged += StreamMetaDataChangedHandler;

            // Handles playback status changes
            CrossMediaManager.Current.AudioPlayer.StatusChanged += AudioPlayerStatusChangedEventHandler;

            if (Device.RuntimePlatform == (Device.Android))
            {
                // Handle volume changes
                CrossMediaManager.Current.VolumeManager.VolumeChanged += ChangeVolumeSliderEventHandler;
            }

            VolumeBroadcastReceiver receiver = new VolumeBroadcastReceiver(this);
            Android.Content.IntentFilter filter = new Android.Content.IntentFilter("android.media.VOLUME_CHANGED_ACTION");
            Android.App.Application.Context.RegisterReceiver(receiver, filter);

            // Set last used stream as current stream
            Stream firstStream = streams.FirstOrDefault();
            if (firstStream != null)
            {
                // The setting holds a stream code. If it is empty, the first stream is stored and
                // selected; if the code matches no stream, the first stream is selected but the
                // setting is left unchanged. With an empty stream list nothing is selected.
                var lastStream = DataAccess.GetSetting(SettingType.LastStream);
                if (String.IsNullOrEmpty(lastStream))
                {
                    DataAccess.SetSetting(SettingType.LastStream, firstStream.code);
                    StreamMetaData.Current.SetStream(firstStream);
                }
                else
                {
                    var lastUsedStream = streams.FirstOrDefault(x => x.code == lastStream);
                    if (lastUsedStream != null)
                    {
                        StreamMetaData.Current.SetStream(lastUsedStream);
                    }
                    else
                    {
                        StreamMetaData.Current.SetStream(firstStream);
                    }
                }
            }

            StreamTitleImage = GetCurrentStream().streamHeaderImage.URL;

            // Set in case the music is playing
            if (AppStateProvider.Current.AppState.MusicIsPlaying)
            {
                // Synthetic events copy artist, title and cover from the metadata immediately
                // instead of waiting for their next change; nameof yields the same names as the
                // handler's case labels.
                StreamMetaDataChangedHandler(null, new PropertyChangedEventArgs(nameof(SongArtist)));
                StreamMetaDataChangedHandler(null, new PropertyChangedEventArgs(nameof(SongTitle)));
                StreamMetaDataChangedHandler(null, new PropertyChangedEventArgs("CoverUri"));
            }

            // Seeded from the player so the first icon matches its actual state.
            _audioPlayerStatus = CrossMediaManager.Current.AudioPlayer.Status;
            OnPropertyChanged("PlayPauseIconSource");
            OnPropertyChanged("StreamTitleImage");
            StreamMetaData.Current.StartTimer();
        }

        #region Footer interaction

        /// <summary>
        /// Any exception from the lookup, the selection or the scroll is swallowed.
        /// </summary>
        public void NextChannel()
        {
            try
            {
                var stream = GetNextStream();
                OnSelectStream(stream);
                pageRef.ScrollToCurrentItem();
            }
            catch { }
        }

        public void PreviousChannel()
        {
            try
            {
                var stream = GetPrevStream();
                OnSelectStream(stream);
                pageRef.ScrollToCurrentItem();
            }
            catch { }
        }

        /// <summary>
        /// Only the strings "Links" and "Rechts" scroll; any other parameter is ignored.
        /// </summary>
        private void OnTapped(object direction)
        {
            if (direction.ToString() == "Links")
            {
                pageRef.ScrollLeft();
            }
            else if (direction.ToString() == "Rechts")
            {
                pageRef.ScrollRight();
            }
        }

        /// <summary>
        /// Wraps around: with 5 streams and the first one current, index 0 becomes -1 and then 4.
        /// If the current stream is not in the list, IndexOf gives -1, then -2, and the indexer
        /// throws, which PreviousChannel swallows.
        /// </summary>
        private Stream GetPrevStream()
        {
            int i = StreamList.IndexOf(GetCurrentStream());
            i--;
            if (i == -1)
            {
                i = StreamList.Count - 1;
            }

            return StreamList[i];
        }

        /// <summary>
        /// Wraps from the last stream to index 0; a current stream missing from the list gives -1 +
        /// 1 = 0, the first stream.
        /// </summary>
        private Stream GetNextStream()
        {
            int i = StreamList.IndexOf(GetCurrentStream());
            i++;
            if (i == StreamList.Count)
            {
                i = 0;
            }

            return StreamList[i];
        }

        public Stream GetCurrentStream()
        {
            return StreamMetaData.Current.Stream;
        }

        #endregion

        #region Event handler

        /// <summary>
        /// Repeated identical statuses are ignored, so the icon and the setting are only touched on
        /// a real change. The setting is stored as bool.ToString(), which CurrentPageOnAppearing
        /// compares with true.ToString().
        /// </summary>
        void AudioPlayerStatusChangedEventHandler(object sender, StatusChangedEventArgs e)
        {
            if (_audioPlayerStatus == e.Status)
            {
                return;
            }

            _audioPlayerStatus = e.Status;
            OnPropertyChanged("PlayPauseIconSource");

            if (_audioPlayerStatus == MediaPlayerStatus.Playing)
            {
                DataAccess.SetSetting(SettingType.PlayStreamAuto, true.ToString());
            }
            else
            {
                DataAccess.SetSetting(SettingType.PlayStreamAuto, false.ToString());
            }
        }


        /// <summary>
        /// Copies metadata changes into this view model's bound properties; StreamName, SongId and
        /// Stream changes are ignored here.
        /// </summary>
        void StreamMetaDataChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "StreamName": break;
                case "SongArtist": SongArtist = StreamMetaData.Current.SongArtist; OnPropertyChanged("SongArtist"); break;
                case "SongTitle": SongTitle = StreamMetaData.Current.SongTitle; OnPropertyChanged("SongTitle"); break;
                case "SongId":
                case "Stream": break;
                case "CoverUri":
                    Uri coverUri = StreamMetaData.Current.CoverUri;
                    if (coverUri == null)
                    {
                        SongImageSource = ImageSource.FromResource("defaultCover.png");
                        OnPropertyChanged("SongImageSource");
                    }
                    else
                    {
                        // A TimeSpan of (30, 0, 0) caches the cover for 30 hours.
                        SongImageSource = new UriImageSource()
                        {
                            Uri = coverUri,
                            CachingEnabled = true,
                            CacheValidity = new TimeSpan(30, 0, 0)
                        };
                        OnPropertyChanged("SongImageSource");
                    }
                    break;
            }
        }

        /// <summary>
        /// Enables mobile streaming for the rest of this instance's life; with neverAgain the
        /// stored setting makes the constructor enable it on later runs too.
        /// </summary>
        public void OnMobileWarningContinue(bool neverAgain)
        {
            _enableGsmStream = true;
            if (neverAgain == true)
            {
                DataAccess.SetSetting(SettingType.NoGsmStreamWarning, "true");
            }
        }

        /// <summary>
        /// Returns true at once unless the warning is still enabled and the connection is Wimax, or
        /// Cellular without WiFi. For example [Cellular, WiFi] plays without asking, while
        /// [Cellular] shows the popup and polls every 100 ms until it is dismissed, then returns
        /// _enableGsmStream.
        /// </summary>
        private async Task<bool> ShowGsmWarning()
        {
            return await Task.Run(async () =>
            {
                var connectionTypes = CrossConnectivity.Current.ConnectionTypes;
                var ct = connectionTypes as ConnectionType[] ?? connectionTypes.ToArray();

                bool popped = false;
                EventHandler handler = null;
                // Unsubscribes itself so it runs once per warning, pops the popup and then sets
                // the flag that ends the wait loop.
                handler = async (sender, e) =>
                {
                    _mobilePopUp.Popped -= handler;
                    await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
                    popped = true;
                };

                // Wifi preffered over Mobile in case both connection types are available
                if (_enableGsmStream == false && (ct.Contains(ConnectionType.Wimax) || (ct.Contains(ConnectionType.Cellular) && ct.Contains(ConnectionType.WiFi) == false)))
                {
                    try
                    {
                        // Removing before adding keeps a single subscription even if an earlier
                        // handler was never triggered.
                        _mobilePopUp.Popped -= handler;
                        _mobilePopUp.Popped += handler;
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(_mobilePopUp);
                        });
                    }
                    catch (Exception ex)
                    {
                        // Nothing happens. We play the song if the popup can't be shown (bad case. but anyway)
                    }

                    while (popped == false)
                    {
                        await Task.Delay(100);
                    }

                    return _enableGsmStream;
                }

                return true;
            });
        }

        #endregion

        #region Footer control handler

        /// <summary>
        /// Decides from the live player status rather than _audioPlayerStatus; the work runs on an
        /// unawaited task, so the call returns immediately and any exception is swallowed.
        /// </summary>
        public async void OnPlayPause()
        {
            new Task(async () =>
            {
                bool _forceMetaUpdate = false;
                try
                {
                    switch (_audioPlayer.AudioPlayer.Status)
                    {
                        case MediaPlayerStatus.Playing:
                            GoogleAnalyticsWrapper.Instance.SendView("Stream gestoppt: " + StreamMetaData.Current.Stream.code);
                            await _audioPlayer.Stop();
                            break;
                        case MediaPlayerStatus.Buffering:
                            // On Android the first tap while buffering restarts the stream and
                            // IsBufferingAndroid records whether it started, so a second tap stops
                            // it; the flag is cleared once the status becomes Playing.
                            if (Device.RuntimePlatform == (Device.Android) && IsBufferingAndroid == false)
                            {
                                try
                                {
                                    IsBufferingAndroid = await StartStream();
                                    _forceMetaUpdate = true;
                                }
                                catch (Exception ex)
                                {
                                    // GSM not enabled do nothing
                                }
                            }
                            else
                            {
                                await _audioPlayer.Stop();
                                GoogleAnalyticsWrapper.Instance.SendView("Stream gestoppt: " + StreamMetaData.Current.Stream.code);
                            }
                            break;
                        case MediaPlayerStatus.Stopped:
                        case MediaPlayerStatus.Paused:
                        case MediaPlayerStatus.Failed:
                            await StartStream();
                            _forceMetaUpdate = true;
                            break;
                    }

                    // A forced metadata update is requested only when a stream start was
                    // attempted.
                    await StreamMetaData.Current.Refresh(_forceMetaUpdate);
                }
                catch
                {
                    // No msg
                }
            }).Start();
        }

        /// <summary>
        /// Returns false without playing when the warning is declined. Otherwise it shows the
        /// buffering icon for 50 ms, clears the flag and queues playback on the main thread, so the
        /// next icon read reflects the player's own status.
        /// </summary>
        private async Task<bool> StartStream()
        {
            if (await ShowGsmWarning() == false)
            {
                return false;
            }

            IsBufferingIconState = true;
            OnPropertyChanged("PlayPauseIconSource");
            await Task.Delay(50);
            IsBufferingIconState = false;
            Device.BeginInvokeOnMainThread(() =>
                _audioPlayer.Play(StreamMetaData.Current.MediaFile));

            GoogleAnalyticsWrapper.Instance.SendView("Stream gestartet: " + StreamMetaData.Current.Stream.code);
            return true;
        }

        /// <summary>
        /// Enabled whenever the player is not stopped; an exception while reading the status
        /// disables it.
        /// </summary>
        private bool CanExecuteOnBuySong(object arg)
        {
            try
            {
                return (CrossMediaManager.Current.Status != MediaPlayerStatus.Stopped);
            }
            catch (Exception ex) { }
            return false;
        }

        private void OnBuySong()
        {
            pageRef.ShowBuySongView();
        }

        private void OnSearchSong()
        {
            pageRef.ShowSearchSongView();
            GoogleAnalyticsWrapper.Instance.SendView("Playlist geöffnet für Stream " + StreamMetaData.Current.StreamName + " (" + StreamMetaData.Current.Stream.code + ")");
        }

        /// <summary>
        /// Scales the 0..1 slider value to device steps and truncates, e.g. 0.7 with max 15 gives
        /// 10.5, set as 10.
        /// </summary>
        public void OnVolumeChanged(double volumeValue)
        {
            if (onlyVisuelVolumeChange == true)
            {
                return;
            }

            VolumeValue = volumeValue;
            try
            {
                var MaxVolume = CrossMediaManager.Current.VolumeManager.MaxVolume;
                _audioPlayer.VolumeManager.CurrentVolume = (int)(VolumeValue * MaxVolume);
            }
            catch (Exception ex)
            {
                // Ignore nothing bad happened.
            }
        }
        /// <summary>
        /// Example: NewVolume 9 with max 15 gives 0.6. The flag is raised around the notification
        /// so that a call to OnVolumeChanged caused by the slider update returns early.
        /// </summary>
        private void ChangeVolumeSliderEventHandler(object sender, VolumeChangedEventArgs e)
        {
            onlyVisuelVolumeChange = true;
            VolumeValue = Convert.ToDouble(e.NewVolume) / CrossMediaManager.Current.VolumeManager.MaxVolume;
            OnPropertyChanged("VolumeValue");
            onlyVisuelVolumeChange = false;
        }

        /// <summary>
        /// Selecting the current stream does nothing (reference comparison). Otherwise it shows the
        /// buffering icon and the new header, switches the metadata, stops a playing or buffering
        /// player and then calls OnPlayPause, which starts the new stream if the player is then
        /// Stopped, Paused or Failed.
        /// </summary>
        public void OnSelectStream(Stream stream)
        {
            // Prevent stream changes while metadata will be retrieved
            new Task(async () =>
            {
                if (StreamMetaData.Current.Stream == stream)
                {
                    return;
                }


                IsBufferingIconState = true;
                OnPropertyChanged("PlayPauseIconSource");

                StreamTitleImage = stream.streamHeaderImage.URL;
                OnPropertyChanged("StreamTitleImage");
                await StreamMetaData.Current.SetStream(stream);

                GoogleAnalyticsWrapper.Instance.SendView("Stream ausgewählt: " + StreamMetaData.Current.StreamName + " (" + StreamMetaData.Current.Stream.code + ")");

                try
                {
                    if (_audioPlayerStatus != MediaPlayerStatus.Stopped && _audioPlayerStatus != MediaPlayerStatus.Paused)
                    {
                        await _audioPlayer.Stop();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.ToString());
                }
                await Task.Delay(50);
                IsBufferingIconState = false;
                OnPlayPause();
            }).Start();
        }
        #endregion

        /// <summary>
        /// After a one-second delay, resumes playback if the last saved status was Playing and the
        /// player is not playing now.
        /// </summary>
        protected override async void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
        {
            await Task.Delay(1000);
            if (DataAccess.GetSetting(SettingType.PlayStreamAuto) == true.ToString()
                && _audioPlayer.AudioPlayer.Status != MediaPlayerStatus.Playing)
            {
                OnPlayPause();
            }
        }
    }
}
