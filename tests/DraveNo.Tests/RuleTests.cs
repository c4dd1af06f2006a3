/*
 * Checks helper rules directly in this process rather than through Phone.Run. The static
 * constructor prepares shared state once before any test: HOME points to a fresh data directory,
 * the ad cache folder exists, Forms is initialised and the tables are created. All tests share
 * that database, so each one stores only the keys it later reads.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using ApplicationLayer.Enums;
using ApplicationLayer.Helper;
using DataAccessLayer;
using DataLayer;
using UserInterfaceLayer;
using Xamarin.Forms;
using Xunit;

namespace DraveNo.Tests
{
	/// <summary>Rules the jobs rest on, in-process: one phone per process, so one class with Forms initialised.</summary>
	public class RuleTests
	{
		static RuleTests()
		{
			var home = Phone.NewData();
			// Set before Forms.Init and CreateTables run, so anything they read from HOME sees the
			// fresh directory.
			Environment.SetEnvironmentVariable("HOME", home);
			Directory.CreateDirectory(Path.Combine(home, "Documents/commercialCache"));
			Forms.Init(null, null);
			DataAccess.CreateTables();
		}

		[Fact]
		public void UnixTimeRoundTripsToLocalNow()
		{
			// The round trip through Unix time must land within two seconds of the local time.
			Assert.InRange((Time.getDateFromUnix(Time.GetUnixTimeNow()) - DateTime.Now).TotalSeconds, -2, 2);
		}

		[Fact]
		public void TrackIdIsTheCoverFileNameOrMinusOne()
		{
			Assert.Equal("1004", StreamMetaData.GetTrackIdFromStreamUrl("http://app.stationservice.example/cover/1004.png"));
			Assert.Equal("-1", StreamMetaData.GetTrackIdFromStreamUrl("not a url"));
		}

		[Fact]
		public void ConvertersNameShopsAndFormatAirtimes()
		{
			var name = new ShopTypeToShopNameConverter();
			Assert.Equal("iTunes", name.Convert(ShopType.iTunes, null, null, null));
			Assert.Equal("Amazon", name.Convert(ShopType.Amazon, null, null, null));
			// A value that is not a ShopType gets the same name as ShopType.Amazon.
			Assert.Equal("Amazon", name.Convert("unknown", null, null, null));
			var airtime = Time.GetUnixTimeNow();
			// "H:mm" has no leading zero on the hour, so 8:05 prints as "8:05".
			Assert.Equal(Time.getDateFromUnix(airtime).ToString("H:mm"), new UnixTimeToLocalTime().Convert(airtime, null, null, null));
		}

		[Fact]
		public void SettingsAreStoredAndAnUnknownOneIsEmpty()
		{
			DataAccess.SetSetting(SettingType.LastStream, "hits");
			Assert.Equal("hits", DataAccess.GetSetting(SettingType.LastStream));
			// A setting never written reads as an empty string, not null.
			Assert.Equal(string.Empty, DataAccess.GetSetting(SettingType.NoGsmStreamWarning));
		}

		[Fact]
		public void ACommercialIsShownOnlyWithinItsTimesAndWithItsFileCached()
		{
			var ad = new Commercial { hash = "a1", startTime = 100, endTime = 200, type = CommercialType.Image, assetFile = new FileResource { url = "http://x/f/a1.png", hash = "a1" } };
			DataAccess.SetCommercials(new System.Collections.Generic.List<Commercial> { ad });
			// The time 150 lies within 100 to 200, but the asset file is not cached yet, so
			// nothing is returned.
			Assert.Null(DataAccess.GetCommercial(150));
			File.WriteAllText(new CommercialSQLite(ad).CachedAssetPath, "png");
			Assert.Equal("a1", DataAccess.GetCommercial(150).hash);
			Assert.Null(DataAccess.GetCommercial(99));
			// 200 equals endTime and returns null, so the end is exclusive.
			Assert.Null(DataAccess.GetCommercial(200));
		}

		[Fact]
		public void DateTimePickerReportsTheChosenDateAndTimeOnlyWhenTheUserChangesIt()
		{
			SynchronizationContext.SetSynchronizationContext(null); // the picker's delayed checks run on the pool, not behind other tests
			var picker = new XDateTimePicker();
			DateChangedEventArgs chosen = null;
			picker.DateSelected += (s, e) => chosen = e;
			// Setting the value in code must not raise DateSelected. The sleep gives the picker's
			// delayed checks time to fire if they were going to.
			picker.DateTime = new DateTime(2026, 12, 18, 10, 0, 30, 500);
			Thread.Sleep(400);
			Assert.Null(chosen);
			((TimePicker)picker.Children[1]).Time = new TimeSpan(8, 30, 0);
			SpinWait.SpinUntil(() => chosen != null, 5000);
			// Taking the date from the picker and the time from the child gives 8:30, with the old
			// 30.5 seconds dropped.
			Assert.Equal(new DateTime(2026, 12, 18, 8, 30, 0), chosen.NewDate);
		}
	}
}
