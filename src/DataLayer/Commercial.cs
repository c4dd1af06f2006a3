/*
 * Defines the data shapes used across the app: commercials with their audio and asset files, menu,
 * player, stream and style settings, playlist entries, shop items and stored settings. Commercial
 * nests its files as FileResource objects. CommercialSQLite flattens each file into url and hash
 * columns so sqlite-net can store it, and derives the local cache paths from them. Stream picks
 * the MP3 or AAC URL from the current connection, and PlayListItem notifies bindings when its
 * playing state changes.
 */
using System;
using System.Collections.Generic;
using ApplicationLayer.Enums;
using SQLite;
using Xamarin.Forms;

namespace DataLayer
{
	public class Commercial
	{
		[PrimaryKey]
		public string hash { get; set; }
		public long startTime { get; set; }
		public long endTime { get; set; }
		public string targetURL { get; set; }
		public int? skipping { get; set; }
		public int? closing { get; set; }

		public CommercialType type { get; set; }

		public FileResource audioFile { get; set; }
		public FileResource assetFile { get; set; }
	}

	public class FileResource
	{
		public string url { get; set; }
		public string hash { get; set; }
		public string URL => url + "?h=" + hash;
	}

	public class CommercialSQLite
	{
		/// <summary>
		/// item must not be null: the file fields use null-conditionals, but endTime and the later
		/// fields read item directly. A missing audio or asset file just leaves its url and hash
		/// columns null.
		/// </summary>
		public CommercialSQLite(Commercial item)
		{
			assetHash = item?.assetFile?.hash;
			assetURL = item?.assetFile?.url;
			audioHash = item?.audioFile?.hash;
			audioURL = item?.audioFile?.url;
			endTime = item.endTime;
			hash = item?.hash;
			skipping = item.skipping;
			closing = item.closing;
			targetURL = item.targetURL;
			startTime = item.startTime;
			type = item.type;
		}

		public CommercialSQLite()
		{
		}

		[PrimaryKey]
		public string hash { get; set; }
		public long startTime { get; set; }
		public long endTime { get; set; }
		public string targetURL { get; set; }
		public int? skipping { get; set; }
		public int? closing { get; set; }

		public CommercialType type { get; set; }
		[Ignore]
		public string CachedAssetPath
		{
			get
			{
				var ext = System.IO.Path.GetExtension(assetURL);
				return DependencyService.Get<ApplicationLayer.IFileHandler>().GetPersonalPath() + "/commercialCache/" + assetHash + ext;
			}
		}

		/// <summary>
		/// Same scheme as CachedAssetPath, built from the audio hash and the audio URL's extension.
		/// </summary>
		[Ignore]
		public string CachedAudioPath
		{
			get
			{
				var ext = System.IO.Path.GetExtension(audioURL);
				return DependencyService.Get<ApplicationLayer.IFileHandler>().GetPersonalPath() + "/commercialCache/" + audioHash + ext;
			}
		}

		public string assetURL { get; set; }
		public string audioURL { get; set; }
		public string assetHash { get; set; }
		public string audioHash { get; set; }
	}

	public class InitData
	{
		public StyleSettingsDefaults defaults { get; set; }
		public PlayerSettings player { get; set; }
		public List<MenuItem> footerMenu { get; set; }
		public List<MenuItem> sliderMenu { get; set; }
	}

	public class MenuItem
	{
		public long startTime { get; set; }
		public long endTime { get; set; }
		public string type { get; set; }
		public string title { get; set; }
		public string targetURL { get; set; }
		public FileResource normalIcon { get; set; }
		public FileResource selectedIcon { get; set; }
		public FileResource sidebarIcon { get; set; }
		public StyleSettingsHeader header { get; set; }
		public StyleSettingsFooter footer { get; set; }
		public StyleSettingsBackground background { get; set; }
		public string hash { get; set; }
		public string fgColor { get; set; }

		/// <summary>
		/// Width of the sidebar icon column: 0 when there is no sidebar icon URL, otherwise 40.
		/// </summary>
		public int IconColumnWidth
		{
			get
			{
				try
				{
					return string.IsNullOrEmpty(sidebarIcon?.url) ? 0 : 40;
				}
				catch (Exception)
				{
				}

				return 40;
			}
		}
	}

	public class PlayerSettings
	{
		public List<Stream> streams { get; set; }
		public StyleSettingsHeader header { get; set; }
		public StyleSettingsBackground background { get; set; }
		public string hash { get; set; }
	}

	public class PlayListItem : System.ComponentModel.INotifyPropertyChanged
	{
		private bool _isPlaying;

		public string title { get; set; }
		public string artist { get; set; }
		public string titleID { get; set; }
		public long airtime { get; set; }
		public bool shopable { get; set; }
		public string cover { get; set; }

		public string hook { get; set; }

		public bool HasHook
		{
			get => !string.IsNullOrEmpty(hook);
		}

		/// <summary>
		/// Raises PropertyChanged only when the value actually changes, so setting the same state
		/// twice notifies once.
		/// </summary>
		public bool IsPlaying
		{
			get { return _isPlaying; }
			set
			{
				if (value != _isPlaying)
				{
					_isPlaying = value;
					OnPropertyChanged("IsPlaying");
				}
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}
	}

	public class Setting
	{
		/// <summary>
		/// One row per setting type. DataAccess writes with InsertOrReplace, so a new value
		/// replaces the old one.
		/// </summary>
		[PrimaryKey]
		public SettingType SettingType { get; set; }
		public string Value { get; set; }
	}

	public class ShopItem
	{
		public int titleID { get; set; }
		public int shopItemID { get; set; }
		public ShopType shop { get; set; }
		public string title { get; set; }
		public string artist { get; set; }
		public string albumname { get; set; }
		public string trackLink { get; set; }
		public string albumLink { get; set; }
		public string previewURL { get; set; }
		/// <summary>
		/// Nullable, so a shop item may carry no track or album price.
		/// </summary>
		public decimal? trackPrice { get; set; }
		public decimal? albumPrice { get; set; }
		public string cover100 { get; set; }
		public string cover600 { get; set; }
		public long lastUpdated { get; set; }
	}

	public class Stream
	{
		public string title { get; set; }
		public string code { get; set; }
		public long startTime { get; set; }
		public long endTime { get; set; }
		public string mp3URL { get; set; }
		public string aacURL { get; set; }
		public string songInfoURL { get; set; }
		public FileResource streamSelectImage { get; set; }
		public FileResource streamHeaderImage { get; set; }
		public FileResource defaultCoverImage { get; set; }
		public string hash { get; set; }

		/// <summary>
		/// Falls back to the bundled default cover when streamSelectImage is null or its URL cannot
		/// form an absolute Uri, since both cases throw inside the try.
		/// </summary>
		public ImageSource StreamImage
		{
			get
			{
				try
				{
					return ImageSource.FromUri(new Uri(streamSelectImage.URL));
				}
				catch (Exception)
				{
					return ImageSource.FromResource("defaultCover.png");
				}
			}
		}

		/// <summary>
		/// Returns null when offline, which callers have to handle. The Uri constructor throws if
		/// the chosen URL is null or not absolute.
		/// </summary>
		public Uri GetRelevantStreamUri()
		{
			if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
			{
				if (Plugin.Connectivity.CrossConnectivity.Current.ConnectionTypes.Contains(Plugin.Connectivity.Abstractions.ConnectionType.WiFi) ||
					Plugin.Connectivity.CrossConnectivity.Current.ConnectionTypes.Contains(Plugin.Connectivity.Abstractions.ConnectionType.Desktop))
				{
					//Stream MP3 bei WLAN
					return new Uri(mp3URL);
				}
				// Stream AAC bei Funk (LTE / etc.)
				return new Uri(aacURL);
			}

			// Offline
			return null;
		}
	}

	public class StyleSettingsBackground
	{
		public FileResource bgImage { get; set; }
		/// <summary>
		/// A list of colour strings, unlike the single-string bgColor of the header, footer and
		/// slider settings.
		/// </summary>
		public List<string> bgColor { get; set; }
	}

	public class StyleSettingsDefaults
	{
		public StyleSettingsHeader header { get; set; }
		public StyleSettingsFooter footer { get; set; }
		public StyleSettingsBackground background { get; set; }
		public StyleSettingsSlider slider { get; set; }
		public string hash { get; set; }
	}

	public class StyleSettingsFooter
	{
		public string bgColor { get; set; }
		public string lineColor { get; set; }
	}

	public class StyleSettingsHeader
	{
		public string bgColor { get; set; }
		public FileResource image { get; set; }
	}

	public class StyleSettingsSlider
	{
		public string bgColor { get; set; }
		public string fgColor { get; set; }
	}
}
