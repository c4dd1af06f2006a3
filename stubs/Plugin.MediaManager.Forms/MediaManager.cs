// Stand-in for the Plugin.MediaManager(.Forms) package (no registry serves it; audio and video output are the
// phone's): players that really read their file or HTTP source in the background at 128 kbit/s, to no speaker,
// and report their status; the media volume is the phone's (Android.Host). Plays and stops go to the host log.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;
using Plugin.MediaManager.Abstractions.Implementations;

namespace Plugin.MediaManager
{
	public static class CrossMediaManager
	{
		public static IMediaManager Current { get; } = new MediaManagerImplementation();
	}

	class MediaManagerImplementation : IMediaManager
	{
		public MediaPlayer AudioPlayer { get; } = new MediaPlayer("audio");
		public MediaPlayer VideoPlayer { get; } = new MediaPlayer("video");
		public VolumeManager VolumeManager { get; } = new VolumeManager();
		public MediaPlayerStatus Status => AudioPlayer.Status;
		public Task Play(MediaFile file) => (file.Type == MediaFileType.Video ? VideoPlayer : AudioPlayer).Play(file);
		public Task Play(string url, MediaFileType type) => Play(new MediaFile(url, type));
		public Task Stop() => Task.WhenAll(AudioPlayer.Stop(), VideoPlayer.Stop());
	}

	public class MediaPlayer
	{
		static readonly HttpClient http = new HttpClient();
		const int BytesPerSecond = 16000;
		readonly string kind;
		CancellationTokenSource playing;

		internal MediaPlayer(string kind) { this.kind = kind; }

		public MediaPlayerStatus Status { get; private set; } = MediaPlayerStatus.Stopped;
		public event EventHandler<StatusChangedEventArgs> StatusChanged;
		public event EventHandler<MediaFinishedEventArgs> MediaFinished;

		public Task Play(MediaFile file)
		{
			var run = new CancellationTokenSource();
			Interlocked.Exchange(ref playing, run)?.Cancel();
			Host.Log("media " + kind + " play: " + file.Url);
			SetStatus(MediaPlayerStatus.Buffering);
			Task.Run(() => Read(file, run));
			return Task.CompletedTask;
		}

		public Task Stop()
		{
			var run = Interlocked.Exchange(ref playing, null);
			if (run != null)
			{
				run.Cancel();
				Host.Log("media " + kind + " stop");
			}
			SetStatus(MediaPlayerStatus.Stopped);
			return Task.CompletedTask;
		}

		async Task Read(MediaFile file, CancellationTokenSource run)
		{
			var token = run.Token;
			try
			{
				var uri = new Uri(file.Url);
				using var source = uri.IsFile ? File.OpenRead(uri.LocalPath)
					: await http.GetStreamAsync(uri, token);
				var buffer = new byte[4096];
				long total = 0;
				var clock = Stopwatch.StartNew();
				int read;
				while ((read = await source.ReadAsync(buffer, token)) > 0)
				{
					if (total == 0) SetStatus(MediaPlayerStatus.Playing);
					total += read;
					var ahead = TimeSpan.FromSeconds(total / (double)BytesPerSecond) - clock.Elapsed;
					if (ahead > TimeSpan.Zero) await Task.Delay(ahead, token);
				}
				if (total == 0) throw new IOException("empty source");
				if (Interlocked.CompareExchange(ref playing, null, run) != run) return;
				Host.Log("media " + kind + " finished: " + file.Url);
				SetStatus(MediaPlayerStatus.Stopped);
				MediaFinished?.Invoke(this, new MediaFinishedEventArgs(file));
			}
			catch (Exception e) when (Interlocked.CompareExchange(ref playing, null, run) == run)
			{
				Host.Log("media " + kind + " failed: " + file.Url + " (" + e.Message + ")");
				SetStatus(MediaPlayerStatus.Failed);
			}
			catch (Exception)
			{
			}
		}

		void SetStatus(MediaPlayerStatus status)
		{
			if (Status == status) return;
			Status = status;
			StatusChanged?.Invoke(this, new StatusChangedEventArgs(status));
		}
	}

	public class VolumeManager
	{
		public VolumeManager()
		{
			Host.MediaVolumeChanged += () => VolumeChanged?.Invoke(this, new VolumeChangedEventArgs(Host.MediaVolume));
		}

		public int CurrentVolume { get => Host.MediaVolume; set => Host.SetMediaVolume(value); }
		public int MaxVolume => Host.MaxMediaVolume;
		public event EventHandler<VolumeChangedEventArgs> VolumeChanged;
	}
}

namespace Plugin.MediaManager.Abstractions
{
	public interface IMediaManager
	{
		MediaPlayer AudioPlayer { get; }
		MediaPlayer VideoPlayer { get; }
		VolumeManager VolumeManager { get; }
		MediaPlayerStatus Status { get; }
		Task Play(MediaFile file);
		Task Play(string url, MediaFileType type);
		Task Stop();
	}
}

namespace Plugin.MediaManager.Abstractions.Enums
{
	public enum MediaPlayerStatus { Stopped, Paused, Playing, Loading, Buffering, Failed }
	public enum MediaFileType { Audio, Video }
}

namespace Plugin.MediaManager.Abstractions.EventArguments
{
	public class StatusChangedEventArgs : EventArgs
	{
		public StatusChangedEventArgs(MediaPlayerStatus status) { Status = status; }
		public MediaPlayerStatus Status { get; }
	}

	public class MediaFinishedEventArgs : EventArgs
	{
		public MediaFinishedEventArgs(MediaFile file) { File = file; }
		public MediaFile File { get; }
	}

	public class VolumeChangedEventArgs : EventArgs
	{
		public VolumeChangedEventArgs(float newVolume) { NewVolume = newVolume; }
		public float NewVolume { get; }
	}
}

namespace Plugin.MediaManager.Abstractions.Implementations
{
	public class MediaFile
	{
		MediaFileMetadata metadata;

		public MediaFile(string url, MediaFileType type)
		{
			Url = url;
			Type = type;
		}

		public string Url { get; }
		public MediaFileType Type { get; }
		public bool MetadataExtracted { get; set; }

		/// <summary>What the player's media notification shows.</summary>
		public MediaFileMetadata Metadata
		{
			get => metadata;
			set
			{
				metadata = value;
				Host.Log("media metadata: " + value?.Artist + " - " + value?.Title + " (" + value?.AlbumArtUri + ")");
			}
		}
	}

	public class MediaFileMetadata
	{
		public string Artist { get; set; }
		public string Title { get; set; }
		public string AlbumArtUri { get; set; }
	}
}

namespace Plugin.MediaManager.Forms
{
	/// <summary>
	/// This view is empty in this stub and draws nothing, unlike the package's VideoView, which
	/// shows the video player's picture.
	/// </summary>
	public class VideoView : Xamarin.Forms.View
	{
	}
}
