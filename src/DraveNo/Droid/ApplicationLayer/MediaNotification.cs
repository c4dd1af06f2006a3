using System.Threading.Tasks;
using ApplicationLayer.Helper;
using DraveNo.Droid.ApplicationLayer;
using Plugin.MediaManager.Abstractions.Implementations;
using Xamarin.Forms;

[assembly: Dependency(typeof(MediaNotification))]
namespace DraveNo.Droid.ApplicationLayer
{
	/// <summary>
	/// The artist, title and cover of the song on air, for the player's media notification.
	/// </summary>
	public class MediaNotification : global::ApplicationLayer.IMediaNotification
	{
		public Task<MediaFileMetadata> UpdateMetaData()
		{
			var current = StreamMetaData.Current;
			return Task.FromResult(new MediaFileMetadata
			{
				Artist = current.SongArtist,
				Title = current.SongTitle,
				AlbumArtUri = current.CoverUri?.AbsoluteUri
			});
		}
	}
}
