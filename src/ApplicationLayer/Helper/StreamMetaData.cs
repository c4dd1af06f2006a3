/*
 * Tracks what the selected audio stream is playing and exposes it as change-notifying properties
 * for binding. One shared instance is refreshed by a 15-second timer and right after SetStream
 * switches streams. Each Refresh either clears the song info or fetches it, from the stream's JSON
 * song-info endpoint when songInfoURL is set, or else from ICY metadata embedded in the audio
 * stream itself. Refreshes are serialized by a static semaphore and pause the timer while they
 * run. After each attempt the notification metadata is rebuilt through the platform
 * IMediaNotification service and stored on the lazily created MediaFile.
 */
using ApplicationLayer.Enums;
using DataAccessLayer;
using DataLayer;
using Newtonsoft.Json;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.Implementations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using Stream = DataLayer.Stream;

namespace ApplicationLayer.Helper
{
    public class StreamMetaData : INotifyPropertyChanged
    {
        private static StreamMetaData _instance;
        /// <summary>
        /// Static one-slot semaphore: only one Refresh runs at a time, whether it was started by
        /// the timer or by SetStream. A second caller waits until the first releases it in its
        /// finally block.
        /// </summary>
        private static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
        private System.Timers.Timer timer;
        /// <summary>
        /// Timer period in milliseconds, so song info is polled every 15 seconds while the timer
        /// runs.
        /// </summary>
        private const double INTERVAL = 15000;
        private string _streamName = "";
        private string _songArtist = "";
        private string _songTitle = "";
        /// <summary>
        /// "-1" marks no known song; EmptyInfo and GetTrackIdFromStreamUrl use the same value.
        /// </summary>
        private string _songId = "-1";
        MediaFile _mediafile;
        Stream _stream;
        Uri _coverUri;
        /// <summary>
        /// Set by the first Refresh that gets past the player-state check and never cleared, so
        /// from then on a buffering player no longer empties the info.
        /// </summary>
        bool hasFetched;
        private StreamMetaData()
        {
            timer = new System.Timers.Timer(INTERVAL);
            timer.AutoReset = true;
            // Elapsed fires on a thread-pool thread. Refresh stops the timer first and restarts it
            // at its end, so the next tick comes 15 seconds after a refresh finishes instead of
            // overlapping it.
            timer.Elapsed += async (sender, e) =>
            {
                await Refresh();
            };

        }
        public void StartTimer()
        {
            timer.Start();
        }

        public void StopTimer()
        {
            timer.Stop();
        }

        /// <summary>
        /// Created on first access; the timer is not started here, so StartTimer must be called for
        /// periodic polling.
        /// </summary>
        public static StreamMetaData Current
        {
            get { return  _instance ?? (_instance = new StreamMetaData()); }
        }

        public MediaFile MediaFile
        {
            get
            {
                // Built on demand: when no media file exists and a stream is selected,
                // GetMediaFile creates one; without a stream the getter returns null.
                if (_mediafile == null)
                {
                    if (Stream == null)
                        return null;
                    GetMediaFile();
                }
                return _mediafile;
            }
            private set
            {
                if (value != _mediafile)
                {
                    _mediafile = value;
                    OnPropertyChanged(nameof(MediaFile));
                }
            }
        }

        /// <summary>
        /// async void, so the getter does not wait for it. The new MediaFile is stored before the
        /// first await, so MediaFile returns it at once while its Metadata is filled in later, when
        /// UpdateMetaData completes.
        /// </summary>
        async void GetMediaFile()
        {
            try
            {
                var mediaFile = new MediaFile(Stream.GetRelevantStreamUri().AbsoluteUri, MediaFileType.Audio);
                _mediafile = mediaFile;
                mediaFile.MetadataExtracted = true;
                mediaFile.Metadata = await DependencyService.Get<IMediaNotification>().UpdateMetaData();
                _mediafile = mediaFile;
            }
            catch (Exception ex)
            {

            }

        }
        public Stream Stream
        {
            get { return _stream; }
            private set
            {
                if (_stream != value)
                {
                    _stream = value;
                    // Clearing the cached media file makes the next MediaFile access build one for
                    // the new stream's URI.
                    _mediafile = null;
                    OnPropertyChanged(nameof(Stream));
                }
            }
        }
        public string StreamName
        {
            get => _streamName;
            private set
            {
                if (_streamName != value)
                {
                    _streamName = value;
                    OnPropertyChanged("StreamName");
                }
            }
        }

        public string SongArtist
        {
            get => _songArtist;
            // Unlike StreamName and SongId, SongArtist and SongTitle raise PropertyChanged on
            // every assignment, even when the value is unchanged.
            private set
            {
                
                    _songArtist = value;
                    OnPropertyChanged("SongArtist");
                
            }
        }

        public string SongTitle
        {
            get => _songTitle;
            private set
            {
                
                    _songTitle = value;
                    OnPropertyChanged("SongTitle");
                
            }
        }
        public Uri CoverUri
        {
            get
            {
                // Falls back to the stream's default cover when no cover is set. If that fails,
                // for example with no stream selected or an unparsable URL, the result is null.
                if (string.IsNullOrEmpty(_coverUri?.AbsoluteUri))
                {
                    try
                    {
                        return new Uri(Stream.defaultCoverImage.URL);
                    }
                    catch (Exception e)
                    {
                        return null;
                    }
                }
                else
                    return _coverUri;
            }
            private set
            {
                _coverUri = value;
                OnPropertyChanged(nameof(CoverUri));
            }
        }

        public string SongId
        {
            get => _songId;
            private set
            {
                if (_songId != value)
                {
                    _songId = value;
                    OnPropertyChanged("SongId");
                }
            }
        }

        public async Task SetStream(Stream stream)
        {
            // Streams are compared by code, so selecting the already active stream does nothing.
            // The argument must not be null, since its code is read.
            if (Stream?.code == stream.code)
                return;
            // The choice is stored as the LastStream setting before the switch and the refresh.
            DataAccess.SetSetting(SettingType.LastStream, stream.code);
            Stream = stream;
            await Refresh();
        }

        public async Task Refresh(bool forceUpdateRegardlessOfState = false)
        {
            // Stopping first keeps timer ticks from starting more refreshes while this one waits
            // for the semaphore or fetches.
            timer.Stop();
            await semaphoreSlim.WaitAsync();
            try
            {
                var mediaManager = CrossMediaManager.Current;
                var state = mediaManager.AudioPlayer.Status;
                // While stopped, or while buffering before the first fetch, the info is cleared
                // instead of fetched unless the caller forces it. Once a fetch has run,
                // buffering fetches too.
                if (state == MediaPlayerStatus.Stopped || (!hasFetched && state == MediaPlayerStatus.Buffering))
                {
                    // A forced call skips the clearing and goes on to fetch even while the player
                    // is stopped.
                    if (!forceUpdateRegardlessOfState)
                    {
                        EmptyInfo();
                        timer.Start();
                        return;
                    }

                }
                try
                {
                    // From now on, buffering no longer clears the info in the check above.
                    hasFetched = true;
                    // A non-empty songInfoURL selects the JSON endpoint; otherwise the ICY
                    // metadata of the audio stream is read.
                    if (Stream.songInfoURL != "")
                    {
                        GetSongInfo();
                    }
                    else
                    {
                        // GetStreamMetaData returns null on any failure; ContainsKey then throws,
                        // and the catch below clears the info.
                        var data = GetStreamMetaData();
                        if (data.ContainsKey("icy-name"))
                        {
                            StreamName = data["icy-name"];
                        }
                        if (data.ContainsKey("StreamTitle"))
                        {
                            // Example: the ICY value 'Artist - Song' (quotes included) splits into
                            // "'Artist" and "Song'", and the trims give Artist and Song. A title
                            // without " - " is split on every '-' instead, and only the first two
                            // pieces are used. A title with no '-' at all throws here and ends in
                            // EmptyInfo.
                            string[] splitter = { " - " };
                            var datasplit = data["StreamTitle"].Split(splitter, StringSplitOptions.None);
                            if (datasplit.Count() < 2)
                            {
                                datasplit = data["StreamTitle"].Split('-');

                            }
                            SongArtist = datasplit[0].TrimEnd(' ').TrimStart('\'');
                            SongTitle = datasplit[1].TrimStart(' ').TrimEnd('\'');
                        }
                        if (data.ContainsKey("StreamUrl"))
                        {
                            // Quotes and all spaces are removed; the file name of this URL becomes
                            // SongId, and the URL itself becomes the cover.
                            var streamUrl = data["StreamUrl"].TrimEnd('\'').TrimStart('\'').Replace(" ", "");
                            SongId = GetTrackIdFromStreamUrl(streamUrl);
                            CoverUri = new Uri(streamUrl);
                        }
                    }

                }
                catch (System.Exception e)
                {
                    EmptyInfo();
                }
                try
                {
                    // Runs whether or not the fetch succeeded, so the notification follows the
                    // current property values; MediaFile may build the media file here on first
                    // use.
                    MediaFile.Metadata = await DependencyService.Get<IMediaNotification>().UpdateMetaData();
                }
                catch (Exception e)
                {

                }
                // The timer is restarted here and on the early return above.
                timer.Start();
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Resets the song fields to their no-song values and shows the stream's default cover, or
        /// no cover when the stream has none.
        /// </summary>
        private void EmptyInfo()
        {
            SongArtist = "";
            SongTitle = "";
            SongId = "-1";
            if (string.IsNullOrEmpty(Stream?.defaultCoverImage?.url))
            {
                CoverUri = null;
                return;
            }
            CoverUri = new Uri(Stream?.defaultCoverImage.URL);

        }

        private void GetSongInfo()
        {
            try
            {
                StreamName = Stream.title;
                // Dividing Unix seconds by 10 and flooring changes the v query value once every
                // ten seconds; for example, 1005 and 1009 both give 100.
                var timestamp = Math.Floor((double)DateTimeOffset.Now.ToUnixTimeSeconds() / 10);
                using WebClient webClient = new WebClient();
                // The response is parsed as untyped JSON. A false success flag leaves all fields
                // unchanged; otherwise song data is taken from result or, if that is absent, from
                // data.
                dynamic parsedData = JsonConvert.DeserializeObject(webClient.DownloadString(Stream.songInfoURL + "?v=" + timestamp));
                bool success = parsedData["success"];
                dynamic data = null;
                if (success)
                {
                    if (parsedData["result"] != null)
                    {
                        data = parsedData["result"];
                    }
                    else if (parsedData["data"] != null)
                    {
                        data = parsedData["data"];
                    }
                    if (data != null)
                    {
                        SongArtist = data["interpret"];
                        SongTitle = data["title"];
                        SongId = data["autoID"];
                        string coverUri = data["cover_url"];
                        // Only covers whose URL starts with http (any case) are used; others
                        // become null, so CoverUri falls back to the default cover.
                        if (coverUri.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                        {
                            CoverUri = new Uri(coverUri);
                        }
                        else
                        {
                            CoverUri = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any download, parse or missing-field error clears the info.
                EmptyInfo();
            }
        }


        private Dictionary<string, string> GetStreamMetaData()
        {
            var dict = new Dictionary<string, string>();
            try
            {
                // Reads the start of the audio stream with ICY metadata requested; the server then
                // places a metadata block after every icy-metaint bytes of audio.
                Uri lnk = new Uri(Stream.mp3URL);
                WebRequest request = WebRequest.Create(lnk);
                request.Headers.Clear();
                request.Headers.Add("GET", lnk.AbsoluteUri + " HTTP/1.0");
                request.Headers.Add("icy-MetaData", "1");
                byte[] buffer;
                int metaint;
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    // All response headers, such as icy-name and icy-metaint, go into the result
                    // alongside the parsed metadata.
                    foreach (string key in response.Headers.AllKeys)
                    {
                        dict.Add(key, response.GetResponseHeader(key));

                    }
                    // A missing icy-metaint header throws here, and the method returns null.
                    metaint = Convert.ToInt32(dict["icy-metaint"]);
                    // 4080 is 255 × 16, the largest block a one-byte length can describe, so the
                    // buffer spans the first audio block plus a full metadata block.
                    buffer = new byte[4080 + metaint];
                    int dataread = 0;
                    int n;
                    using (var reader = response.GetResponseStream())
                    {
                        // Keeps reading until the buffer is full or the stream ends.
                        while ((n = (buffer.Length - dataread)) > 0)
                        {
                            int size = reader.Read(buffer, dataread, n);
                            if (size <= 0)
                                break;
                            { dataread += size; }

                        }
                    }
                }
                //lets get the 16s byte that contains the track details
                byte[] metadata = new byte[buffer[metaint] * 16];
                // Example: with icy-metaint 16000 and a length byte of 2 at buffer[16000], the 32
                // bytes from offset 16001 hold the metadata text. Zero-byte padding is removed by
                // the TrimEnd below.
                Array.Copy(buffer, metaint + 1, metadata, 0, metadata.Length);
                string[] channel_info = Encoding.Default.GetString(metadata).TrimEnd('\0').Split(';');
                foreach (string channel_infoline in channel_info)
                {
                    if (!string.IsNullOrEmpty(channel_infoline))
                    {
                        // Splitting at the first '=' only keeps any '=' inside the value. A line
                        // without '=', or a key already added from the headers, throws, and the
                        // method returns null.
                        string[] info = channel_infoline.Split(new[] { '=' }, 2);
                        dict.Add(info[0], info[1]);

                    }
                }
                return dict;
            }
            catch (Exception e)
            {
                return null;
            }


        }

        /// <summary>
        /// Returns the last path segment without its extension, so a URL ending in /covers/1234.jpg
        /// gives "1234"; an unparsable URL gives "-1".
        /// </summary>
        public static string GetTrackIdFromStreamUrl(string streamUrl)
        {
            try
            {
                var uri = new Uri(streamUrl);
                var filename = Path.GetFileNameWithoutExtension(uri.AbsoluteUri);



                return filename;
            }
            catch (Exception ex)
            {
                return "-1";
            }

        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
