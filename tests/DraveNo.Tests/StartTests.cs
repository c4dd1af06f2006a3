/*
 * Covers start-up: the splash screen, the start-up ads by type, the ad cache, failing without a
 * connection, skipping the ad after a short sleep, and analytics. CachedAds runs the app once
 * until the ads are requested, so a later Run finds the ad files cached. OnlyAd builds station
 * data holding ads of just one type, and the same options go to both runs so the cache and the
 * shown ad agree. Test classes run on at most four threads at once.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ApplicationLayer.AppState;
using SQLite;
using Xunit;

[assembly: CollectionBehavior(MaxParallelThreads = 4)]

namespace DraveNo.Tests
{
	/// <summary>Start, start-up ad, ad cache, no connection, app state, analytics.</summary>
	public class StartTests
	{
		/// <summary>
		/// Returns the same directory so it can be passed straight into Phone.Run.
		/// </summary>
		static string CachedAds(string data, params string[] options)
		{
			Phone.Run(data, "until station: GET /ads/; wait 2", options);
			return data;
		}

		static string OnlyAd(int type, int? closing = null) => Phone.StationData("ads/HRRTL.json", ads =>
		{
			// ToList takes a snapshot first, so removing from the array does not disturb the
			// enumeration.
			ads.AsArray().Where(ad => (int)ad["type"] != type).ToList().ForEach(ad => ads.AsArray().Remove(ad));
			// Only the first remaining ad gets the closing value.
			if (closing != null) ads[0]["closing"] = closing;
		});

		[Fact]
		public void StartShowsMainPageWithTheStationsStreams()
		{
			var output = Phone.Run(Phone.NewData(), "until screen: SplashScreen; screen; until screen: MainPage; screen");
			Assert.Contains("image: start_screen.png", output);
			Assert.Contains("activity finished: Splash", output);
			Assert.Contains("select_hits.png", output);
			Assert.Contains("header_rtl.png", output);
			// Every request must carry the same listenerid.
			var ids = Regex.Matches(output, "listenerid=([0-9a-f-]+)").Select(m => m.Groups[1].Value).Distinct();
			Assert.Single(ids);
			Assert.DoesNotContain("EXCEPTION", output);
		}

		[Fact]
		public void ImageAdShowsOpensItsTargetAndCanBeSkipped()
		{
			var output = Phone.Run(CachedAds(Phone.NewData()), "until screen: SplashScreen; screen; tap adimage.png; until x_button; tap x_button; until screen: MainPage");
			Assert.Matches("image: .*/Documents/commercialCache/adimage.png", output);
			Assert.Contains("browser opens: https://sponsor.example/image", output);
			Assert.Contains("view Zeige Werbung: ad-image", output);
			Assert.Contains("until: screen: MainPage", output);
		}

		[Fact]
		public void AudioAdPlaysItsAudioAndEndsWithIt()
		{
			var audio = new[] { "--station-data", OnlyAd(2) };
			var output = Phone.Run(CachedAds(Phone.NewData(), audio), "until screen: MainPage", audio);
			Assert.Matches("media audio play: file://.*/commercialCache/adaudio.mp3", output);
			// The audio finishing must come before the main page appears.
			Assert.True(output.IndexOf("media audio finished") < output.IndexOf("screen: MainPage"));
		}

		[Fact]
		public void VideoAdPlaysTheCachedVideoUntilItEnds()
		{
			var video = new[] { "--station-data", OnlyAd(0, closing: 60) };
			var output = Phone.Run(CachedAds(Phone.NewData(), video), "until screen: SplashScreen; screen; until screen: MainPage", video);
			Assert.Matches("media video play: file://.*/commercialCache/advideo.mp4", output);
			Assert.Contains("video view", output);
			Assert.True(output.IndexOf("media video finished") < output.IndexOf("screen: MainPage"));
		}

		[Fact]
		public void AdCacheKeepsListedFilesAndDeletesOthers()
		{
			var data = Phone.NewData();
			Directory.CreateDirectory(Path.Combine(data, "Documents/commercialCache"));
			File.WriteAllText(Path.Combine(data, "Documents/commercialCache/old-ad.png"), "old");
			CachedAds(data);
			var files = Directory.GetFiles(Path.Combine(data, "Documents/commercialCache")).Select(Path.GetFileName).OrderBy(f => f);
			// The stale old-ad.png is deleted. Sorting the names makes the comparison independent
			// of directory order.
			Assert.Equal(new[] { "adaudio.mp3", "adaudioimage.png", "adimage.png", "advideo.mp4" }, files);
		}

		[Fact]
		public void WithoutConnectionTheErrorTextRetriesOnTap()
		{
			// Starts offline, then restores WiFi, so tapping the error text retries and loads the
			// streams.
			var output = Phone.Run(Phone.NewData(), "until Verbindung; connection WiFi; tap Verbindung; until select_hits", "--connection", "none");
			Assert.Contains("Es konnte keine Verbindung zum Server hergestellt werden", output);
			Assert.Contains("until: select_hits", output);
		}

		[Fact]
		public void AStartWithinFiveMinutesOfSleepSkipsTheAd()
		{
			var data = CachedAds(Phone.NewData());
			Phone.Run(data, "until screen: MainPage; home");
			// Going home and starting again right away shows no ad.
			Assert.DoesNotContain("Zeige Werbung", Phone.Run(data, "until screen: MainPage"));

			using (var db = new SQLiteConnection(Path.Combine(data, "Documents/DraveNo.db3")))
				db.Execute("UPDATE AppStateInstance SET TimeStamp = TimeStamp - 301");
			Assert.Contains("Zeige Werbung: ad-image", Phone.Run(data, "until screen: MainPage"));
		}

		[Fact]
		public void AnalyticsHitsCarryTheStationsTrackingIdAndVersion()
		{
			var output = Phone.Run(Phone.NewData(), "until screen: MainPage; tap select_hits; until Stream gestartet");
			Assert.Contains("analytics UA-00000000-1 DraveNo 2.2: view Splashscreen", output);
			// A view hit is also sent when a stream starts, with that stream's code.
			Assert.Contains("analytics UA-00000000-1 DraveNo 2.2: view Stream gestartet: hits", output);
		}
	}
}
