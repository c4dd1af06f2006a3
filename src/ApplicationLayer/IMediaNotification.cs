/*
 * Declares one asynchronous call that yields a MediaFileMetadata record.
 */
using System.Threading.Tasks;
using Plugin.MediaManager.Abstractions.Implementations;

namespace ApplicationLayer
{
	public interface IMediaNotification
	{
		Task<MediaFileMetadata> UpdateMetaData();
	}
}
