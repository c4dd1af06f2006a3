/*
 * Tests the playlist screen, hook previews and buying a song through scripted sessions.
 * OpenLastHour is a shared script prefix: it starts the stream, opens the playlist and sets the
 * picker to half past the previous hour, so rows from that hour appear. The tests then check the
 * request sent, the row order, the effect of previews on the stream and the offers popup,
 * including its error and empty cases.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace DraveNo.Tests
{
	/// <summary>Playlist ("Titel suchen") with hook previews, and buying a song ("Titel kaufen").</summary>
	public class PlaylistTests
	{
		/// <summary>
		/// Taken once when the class loads, so every test uses the same hour even if the clock
		/// turns over during the run.
		/// </summary>
		static readonly DateTime LastHour = DateTime.Now.AddHours(-1);
		/// <summary>
		/// Setting the date as well as the hour covers the case right after midnight, when the
		/// previous hour belongs to yesterday.
		/// </summary>
		static readonly string OpenLastHour = $"until screen: MainPage; tap play.png; until media audio play; wait 1; tap playlist.png; until time: ; set date {LastHour:yyyy-MM-dd}; set time {LastHour:HH}:30; until row: ; wait 1";

		[Fact]
		public void PlaylistShowsTheChosenHourNewestFirst_EmptyHoursAndErrorsSaySo()
		{
			var next = DateTime.Now.AddHours(1);
			var output = Phone.Run(Phone.NewData(), OpenLastHour + $"; screen; set time {next:HH}:00; wait 2; screen; tap close.png; wait 1");
			// The space between date and hour is sent URL-encoded as %20.
			Assert.Contains($"GET /playlist/rtl/{LastHour:yyyy-MM-dd}%20{LastHour:HH}", output);
			// Only the minutes are captured. Within one hour, newest first means minutes in
			// falling order.
			var times = Regex.Matches(output.Split("--- screen")[1], @"row: (\d+):(\d\d) \|").Select(m => int.Parse(m.Groups[2].Value)).ToList();
			Assert.True(times.Count >= 10);
			Assert.Equal(times.OrderByDescending(t => t), times);
			// Just after 23:00 the next hour is tomorrow, and this check is skipped.
			if (next.Date == DateTime.Today)
				Assert.Contains("text: Keine Elemente gefunden.", output.Split("--- screen")[2]);
			Assert.Contains("popup closed: SearchSongPage", output);

			// The connection is cut before the playlist opens, so loading fails.
			output = Phone.Run(Phone.NewData(), "until screen: MainPage; connection none; tap playlist.png; until Fehler; screen");
			Assert.Contains("Es ist ein Problem beim Laden der Playlist", output);
		}

		[Fact]
		public void HookPreviewPausesTheStreamWhichResumesWhenTheHookStopsOrEnds()
		{
			// Three taps on laut.png start three hooks. Pausing the first one brings the stream
			// back, and the last one runs until it finishes.
			var output = Phone.Run(Phone.NewData(), OpenLastHour + "; tap laut.png; until media audio play; wait 1; screen; tap pause.png; until media audio play; wait 1; tap laut.png; wait 1; tap laut.png; until media audio finished; until media audio play; wait 2");
			var hookPlays = Regex.Matches(output, @"log: media audio play: http://app.stationservice.example/hook/\d+.mp3").Count;
			Assert.Equal(3, hookPlays);
			Assert.Contains("image: pause.png", output.Split("--- screen")[1]);
			// Three stream starts: the first play, the resume after the pause, and the resume
			// after the hook ended.
			Assert.Equal(3, Regex.Matches(output, "log: media audio play: http://app.stationservice.example/stream/rtl.mp3").Count);
			// The last stream start comes after the last hook finished, so the stream resumed only
			// at the end.
			Assert.True(output.LastIndexOf("media audio finished: http://app.stationservice.example/hook/") < output.LastIndexOf("media audio play: http://app.stationservice.example/stream/rtl.mp3"));
		}

		[Fact]
		public void BuyFromThePlayerShowsTheOffersOfTheSongOnAirAndOpensTheChosenOne()
		{
			// Every rtl song gets two offers, one for shop 0 at 1.29 and one for shop 1 with a
			// null price.
			var offers = Phone.StationData("songs.json", songs => songs["rtl"].AsArray().ToList().ForEach(song =>
				song["offers"] = JsonNode.Parse("[{\"shop\":0,\"price\":1.29},{\"shop\":1,\"price\":null}]")));
			// The first cart tap comes before anything plays. Exactly one BuySongPage popup shows
			// that only the tap made while playing opened it.
			var output = Phone.Run(Phone.NewData(), "until screen: MainPage; tap einkaufswagen; wait 1; tap play.png; until media audio play; wait 1; tap einkaufswagen; until row: ; screen; tap iTunes; wait 1", "--station-data", offers);
			Assert.Single(Regex.Matches(output, "log: popup: BuySongPage"));
			Assert.Matches(@"row: iTunes \| 1[.,]29 €", output);
			Assert.Matches(@"row: Amazon \| 9[.,]99 €", output);
			Assert.Matches(@"browser opens: https://shop0.example/track/\d+", output);
			Assert.Contains("popup closed: BuySongPage", output);

			output = Phone.Run(Phone.NewData(), "until screen: MainPage; tap play.png; until media audio play; connection none; tap einkaufswagen; until Fehler; screen");
			Assert.Contains("Es ist ein Problem beim Laden der Shop-Items", output);
		}

		[Fact]
		public void BuyFromAPlaylistRowShowsThatSong_ATitleWithoutOffersSaysSo()
		{
			// Clearing each song's offers leaves the titles but nothing to buy.
			var noOffers = Phone.StationData("songs.json", songs => songs["rtl"].AsArray().ToList().ForEach(song => song["offers"].AsArray().Clear()));
			var output = Phone.Run(Phone.NewData(), OpenLastHour + "; screen; tap 12; until Keine Angebote; screen", "--station-data", noOffers);
			// Captures the two columns after the time in the marked row, which the bought screen
			// must repeat.
			var row = Regex.Match(output, @"\[6\]\* row: [\d:]+ \| (.+) \| (.+)");
			var bought = output.Split("--- screen")[2];
			Assert.Contains("text: " + row.Groups[1].Value, bought);
			Assert.Contains("text: " + row.Groups[2].Value, bought);
			Assert.Contains("text: Keine Angebote verfügbar.", bought);
			Assert.Matches(@"GET /shop/rtl/\d+", output);
		}
	}
}
