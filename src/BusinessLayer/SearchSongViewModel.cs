/*
 * Loads the current stream's playlist for an hour in the background and lets the user either play
 * a short hook preview of an item or open a buy popup for it. Playlist fetches from the
 * constructor and from OnDateSelected are serialized through a static semaphore, so only one fetch
 * writes PlayList at a time. Playing a hook stops the shared audio player, marks the item as
 * playing and subscribes to MediaFinished. When the hook ends, is tapped again or the view closes,
 * AudioPlayerOnMediaFinished clears the item and, if the stream was playing when this view model
 * was created, restarts it through the main page's stream view model.
 */
using DataLayer;
using ApplicationLayer.Helper;
using ServiceAccessLayer;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;
using Plugin.MediaManager.Abstractions.Implementations;
using UserInterfaceLayer;
using System.Threading;

namespace BusinessLayer
{
    public class SearchSongViewModel : ViewmodelBase
    {
        /// <summary>
        /// Static with one slot, so fetches from every instance of this view model, from the
        /// constructor or OnDateSelected, run one after another and never overwrite PlayList
        /// concurrently.
        /// </summary>
        static SemaphoreSlim playlistSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set only when OnPlaySong starts a preview; AudioPlayerOnMediaFinished uses it to decide
        /// whether the player must be stopped and the previewed item cleared.
        /// </summary>
        bool hookPlaying = false;
        /// <summary>
        /// Captured once at construction and read when a hook finishes or the view closes, to
        /// decide whether the stream should be restarted.
        /// </summary>
        bool streamWasPlaying = false;
        MainPage _pageRef;
        PlayListItem currentHookItem;
        /// <summary>
        /// Static lock guarding currentHookItem, since AudioPlayerOnMediaFinished can run from the
        /// player's event as well as from the commands.
        /// </summary>
        static object _currentHookItemLock = new object();

        #region properties

        bool _hasError;
        public bool HasError
        {
            get { return _hasError; }
            set
            {
                _hasError = value;
                OnPropertyChanged("HasError");
            }
        }

        public string SearchSongCaption => "Titel suchen";

        /// <summary>
        /// With a null PlayList the comparison is null &gt; 0, which is false.
        /// </summary>
        public bool HasElements { get { return PlayList?.Count > 0; } }

        /// <summary>
        /// The setter raises no change notification, so every writer calls
        /// OnPropertyChanged("ShowNoElementsMessage") itself.
        /// </summary>
        public bool ShowNoElementsMessage { get; private set; }

        public ImageSource CloseIconSource
        {
            get
            {
                return ImageSource.FromResource("close.png");
            }
        }

        public ImageSource PlaySongIconSource
        {
            get
            {
                return ImageSource.FromResource("laut.png");
            }
        }

        public ImageSource BuySongIconSource
        {
            get
            {
                return ImageSource.FromResource("einkaufswagen.png");
            }
        }

        public ImageSource ErrorSongImageSource 
        {
            get 
            {
                return ImageSource.FromResource("defaultCover.png");
            }
        }

        public List<PlayListItem> PlayList { get; set; }
        #endregion

        public ICommand CloseCommand { get; set; }
        public ICommand PlaySongCommand { get; set; }
        public ICommand BuySongCommand { get; set; }

        /// <summary>
        /// The fetch runs on an unawaited task, so the constructor returns before PlayList is
        /// filled and the view learns of it only through the PlayList notification.
        /// </summary>
        public SearchSongViewModel(bool streamIsPlaying, MainPage pageRef)
        {
            _pageRef = pageRef;
            CloseCommand = new Command((o) => OnClose());
            PlaySongCommand = new Command((o) => OnPlaySong((PlayListItem)o));
            BuySongCommand = new Command((o) => OnBuySong((PlayListItem)o));

            streamWasPlaying = streamIsPlaying;
            // Gets playlist for the selected stream
            new Task(async () =>
            {
                await playlistSemaphore.WaitAsync();  
                try
                {
                    string streamCode = StreamMetaData.Current.Stream.code;
                    var datetime = DateTime.Now;
                    var time = DateTime.Now;
                    // Fetches the playlist for the current date and current hour; both values are
                    // taken from DateTime.Now.
                    PlayList = await Json.getPlayList(streamCode, datetime, time.Hour);
                    if (PlayList != null)
                    {
                        // Default covers are filled in before PlayList is announced, so the bound
                        // list never shows items with a null cover.
                        setDefaultStreamCoverToPlaylist();
                        HasError = false;
                        OnPropertyChanged("PlayList");
                    }
                    else
                    {
                        HasError = true;
                    }
                    // Evaluated after the null check, so a null PlayList gives null == 0, i.e.
                    // false, and the empty message stays hidden while the error is shown.
                    ShowNoElementsMessage = PlayList?.Count == 0;
                    OnPropertyChanged("ShowNoElementsMessage");
                }
                catch
                {
                    // If the fetch throws, PlayList is not assigned and keeps its previous value,
                    // which is null on first load.
                    HasError = true;
                }
                finally
                {
                    playlistSemaphore.Release();
                }
            }).Start();
        }

        /// <summary>
        /// Resumes the stream before popping, so playback is restored even if the pop fails.
        /// </summary>
        async void OnClose()
        {
            OnClosing();
            try
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
            }
            catch
            {
                // Since the  queue is already  empty, popping the  queue will make  the app  crash.
            }
        }

        /// <summary>
        /// Passes nulls because AudioPlayerOnMediaFinished ignores its sender and event arguments.
        /// </summary>
        public void OnClosing()
        {
            // In case playing,  resume the stream for the selected channel
            AudioPlayerOnMediaFinished(null, null);
        }

        // In case no hook is playing, playback the hook. Otherweise stop the playback and play the selected item
        void OnPlaySong(PlayListItem item)
        {
            bool alreadyRunning;
            lock(_currentHookItemLock)
            {
                // Items are compared by hook URL, so tapping the item already being previewed
                // stops the preview instead of restarting it.
                alreadyRunning = (item.hook == currentHookItem?.hook);
            }

            // Reset played hook
            if (alreadyRunning)
            {
                AudioPlayerOnMediaFinished(null, null);
                return;
            }

            // Clears the playing flag on every item so only the newly selected one is shown as
            // playing.
            foreach (var playListItem in PlayList)
            {
                playListItem.IsPlaying = false;
            }

            // Stops whatever is running, the stream or a previous hook, before starting the
            // preview.
            CrossMediaManager.Current.AudioPlayer.Stop();
            CrossMediaManager.Current.AudioPlayer.Play(new MediaFile(item.hook, MediaFileType.Audio));
            hookPlaying = true;
            lock(_currentHookItemLock)
            {
                currentHookItem = item;
                currentHookItem.IsPlaying = true;
            }

            // Removing before adding keeps exactly one subscription however often a hook is
            // started.
            CrossMediaManager.Current.AudioPlayer.MediaFinished -= AudioPlayerOnMediaFinished;
            CrossMediaManager.Current.AudioPlayer.MediaFinished += AudioPlayerOnMediaFinished;
        }

        /// <summary>
        /// Also called directly with nulls; when no hook is playing it only unsubscribes and
        /// possibly restarts the stream.
        /// </summary>
        async void AudioPlayerOnMediaFinished(object sender, MediaFinishedEventArgs mediaFinishedEventArgs)
        {
            if (hookPlaying)
            {
                hookPlaying = false;
                await CrossMediaManager.Current.AudioPlayer.Stop();
                lock (_currentHookItemLock)
                {
                    if (currentHookItem != null)
                    {
                        currentHookItem.IsPlaying = false;
                        currentHookItem = null;
                    }
                }
            }

            // Unsubscribes so the end of the restarted stream is not treated as the end of a hook.
            CrossMediaManager.Current.AudioPlayer.MediaFinished -= AudioPlayerOnMediaFinished;
            if (streamWasPlaying)
            {
                // OnPlayPause toggles on the player status, so it is only called when the player
                // is Stopped, where it starts the stream rather than stopping it.
                if (CrossMediaManager.Current.Status == Plugin.MediaManager.Abstractions.Enums.MediaPlayerStatus.Stopped)
                {
                    _pageRef.streamPlayerViewModel.OnPlayPause();
                }
            }
        }

        // Go to buy song page
        async void OnBuySong(PlayListItem item)
        {
            // Stays null when the item has no cover, and the buy page receives a null Uri.
            Uri coverUri = null;

            if (item.cover != null)
            {
                coverUri = new Uri(item.cover);
            }

            await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new BuySongPage(item.artist, item.title, coverUri, item.titleID, StreamMetaData.Current.Stream.code), true);
        }

        /// <summary>
        /// Waits on the same semaphore as the constructor's fetch, so a date chosen during the
        /// initial load is fetched after it. Unlike the constructor, ShowNoElementsMessage is only
        /// updated on a successful fetch and keeps its prior value after an error.
        /// </summary>
        public async void OnDateSelected(DateTime dateTime)
        {
            await playlistSemaphore.WaitAsync();
            try
            {
                PlayList = await Json.getPlayList(StreamMetaData.Current.Stream.code, dateTime, dateTime.Hour);
                if (PlayList != null)
                {
                    setDefaultStreamCoverToPlaylist();
                    HasError = false;
                    OnPropertyChanged("PlayList");
                    ShowNoElementsMessage = PlayList?.Count == 0;
                    OnPropertyChanged("ShowNoElementsMessage");
                }
                else
                {
                    HasError = true;
                }
            }
            catch
            {
                HasError = true;
            }
            finally
            {
                playlistSemaphore.Release();
            }
        }

        /// <summary>
        /// Items without a cover get the stream's default cover URL; if the stream, image or URL is
        /// null, the null-conditional chain leaves the cover null.
        /// </summary>
        private void setDefaultStreamCoverToPlaylist()
        {
            foreach (PlayListItem item in PlayList)
            {
                if (item.cover == null)
                {
                    item.cover = StreamMetaData.Current?.Stream?.defaultCoverImage?.URL;
                }
            }
        }
    }
}
