/*
 * Named values for stored settings, commercial media kinds and shop types.
 */
namespace ApplicationLayer.Enums
{
	public enum SettingType
	{
		UserID,
		PlayStreamAuto,
		LastStream,
		LastCommercialHash,
		NoGsmStreamWarning
	}

	public enum CommercialType
	{
		Video,
		Image,
		AudioImage
	}

	public enum ShopType
	{
		iTunes,
		Amazon
	}
}
