/*
 * Checks the audio player end to end. Each test gets a fresh data directory from Phone.NewData,
 * drives a scripted session with Phone.Run, and asserts on the text it returns, which holds log
 * lines and screen dumps marked "--- screen". A second Run on the same directory checks what
 * survives a restart. Songs is loaded once from the test output folder, so now-playing checks can
 * accept any song listed for a stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace DraveNo.Tests
{
	/// <summary>Play/pause, mobile-data warning, stream switch, now playing, volume, media metadata.</summary>
	public class PlayerTests
	{
		/// <summary>
		/// Keyed by stream code, each entry an array of songs with artist, title and titleID, as
		/// the lookups below use them.
		/// </summary>
		static readonly JsonNode Songs = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "station-data/songs.json")));

		/// <summary>
		/// True when one song of that stream shows both its artist and its title as text lines in
		/// the output; matching the whole "text: " line prefix keeps a title inside other text from
		/// counting.
		/// </summary>
		static bool ShowsASongOf(string output, string code) =>
			Songs[code].AsArray().Any(song => output.Contains("text: " + song["artist"]) && output.Contains("text: " + song["title"]));

		[Fact]
		public void PlayPlaysTheMp3StreamPauseStopsItAndAFailedOneRestarts_PlayingIsResumedAtTheNextStart()
		{
			var data = Phone.NewData();
			// The second half cuts the connection before tapping play, so playback fails and an
			// x_button appears; restoring WiFi before tapping it lets the retry succeed.
			var output = Phone.Run(data, "until screen: MainPage; tap play.png; until media audio play; until pause.png; screen; tap pause.png; until play.png; screen; tap play.png; until pause.png; "
				+ "tap pause.png; until play.png; connection none; tap play.png; until media audio failed; until x_button; connection WiFi; tap x_button; until pause.png");
			Assert.Contains("media audio play: http://app.stationservice.example/stream/rtl.mp3", output);
			// Index 0 is the log before the first dump, so index 1 is the screen after play and
			// index 2 the one after pause.
			var screens = output.Split("--- screen");
			Assert.Contains("image: pause.png", screens[1]);
			Assert.Contains("image: play.png", screens[2]);
			Assert.Contains("media audio stop", output);
			// "(.|\n)*" spans line breaks, which "." alone does not, so this only checks that a
			// play follows the failure somewhere later.
			Assert.Matches("media audio failed(.|\n)*media audio play: http://app.stationservice.example/stream/rtl.mp3", output);
			// A new run on the same data reaches play without any tap, showing the playing state
			// was kept.
			Assert.Contains("media audio play: http://app.stationservice.example/stream/rtl.mp3", Phone.Run(data, "until media audio play"));
		}

		[Fact]
		public void OnCellularTheWarningComesFirst_BackCancels_OkWithNeverAgainPlaysTheAacStream()
		{
			var data = Phone.NewData();
			// Back on the warning closes it without playing. The second attempt turns on the
			// never-again switch before OK.
			var output = Phone.Run(data, "until screen: MainPage; tap play.png; until popup: MobileWarning; screen; back; until popup closed; wait 1; tap play.png; until switch: off; tap switch; tap OK; until media audio play; wait 1; tap pause.png; wait 1", "--connection", "Cellular");
			Assert.Contains("60MB pro Stunde", output);
			// Split yields one more part than there are matches, so this asserts exactly one play:
			// the cancelled attempt started nothing.
			Assert.Equal(1, output.Split("log: media audio play").Length - 1);
			Assert.Contains("media audio play: http://app.stationservice.example/stream/rtl.aac", output);
			Assert.DoesNotContain("EXCEPTION", output);
			// Same data and still cellular, yet no warning, because the switch was stored.
			output = Phone.Run(data, "until screen: MainPage; tap play.png; until media audio play", "--connection", "Cellular");
			Assert.DoesNotContain("popup: MobileWarning", output);
		}

		[Fact]
		public void ChoosingAnotherStreamPlaysItAndItIsRestoredAtTheNextStart()
		{
			var data = Phone.NewData();
			// select_xmas is only tapped after channel_rechts.png has been tapped.
			var output = Phone.Run(data, "until screen: MainPage; tap channel_rechts.png; wait 1; tap select_xmas; until media audio play; wait 1; screen");
			Assert.Contains("media audio play: http://app.stationservice.example/stream/xmas.mp3", output);
			Assert.Contains("image: http://app.stationservice.example/files/header_xmas.png", output);
			// A plain restart without playing still shows the chosen stream's header, so the
			// choice is stored.
			Assert.Contains("header_xmas.png", Phone.Run(data, "until screen: MainPage; screen"));
		}

		[Fact]
		public void NowPlayingComesFromSongInfoOrIcyMetadataAndIsClearedOnStop()
		{
			// The hits covers carry a query; the rtl stream has no default cover of its own, so the app's shows.
			var station = Phone.StationData("songs.json", songs => songs["hits"].AsArray().ToList().ForEach(song =>
				song["cover"] = $"http://app.stationservice.example/cover/{song["titleID"]}.png?size=300"));
			// Passing the songs directory as the last argument stacks this change on the same
			// station data.
			Phone.StationData("init/HRRTL.json", init => init["player"]["streams"][0].AsObject().Remove("defaultCoverImage"), station);
			var output = Phone.Run(Phone.NewData(), "until screen: MainPage; tap play.png; until station: GET /songinfo/rtl; wait 2; screen; tap pause.png; wait 1; screen; "
				+ "tap select_hits; until station: GET /stream/hits.mp3; wait 3; screen; tap pause.png; wait 1; screen", "--station-data", station);
			// Each dump is cut at the next "\n---" marker so log lines after it cannot satisfy the
			// checks.
			var screens = output.Split("--- screen").Select(screen => screen.Split("\n---")[0]).ToArray();
			Assert.True(ShowsASongOf(screens[1], "rtl"), screens[1]);
			Assert.False(ShowsASongOf(screens[2], "rtl"));
			Assert.DoesNotContain("/cover/", screens[2]);
			// After pause the song cover and a second image both fall back to defaultCover.png.
			Assert.Equal(2, screens[2].Split("image: defaultCover.png").Length - 1);
			Assert.True(ShowsASongOf(screens[3], "hits"), screens[3]);
			// The cover URL with the query added above must appear unchanged as an image line.
			Assert.Matches("image: http://app.stationservice.example/cover/11\\d\\d.png\\?size=300\n", screens[3]);
			Assert.False(ShowsASongOf(screens[4], "hits"));
			// After pausing the hits stream its own cover file replaces the song cover.
			Assert.Contains("image: http://app.stationservice.example/files/cover_hits.png", screens[4]);
		}

		[Fact]
		public void VolumeKeysMoveTheSliderAndTheSliderSetsTheMediaVolume()
		{
			var output = Phone.Run(Phone.NewData(), "until screen: MainPage; key volume_up; wait 1; screen; set slider 0.2; wait 1; screen");
			// One volume_up gives 11 of 15 steps; the slider shows 11/15 = 0.733, so "0.73".
			Assert.Contains("media volume: 11/15", output);
			Assert.Contains("slider: 0.73", output);
			// The slider set to 0.2 maps back to 0.2 × 15 = 3 steps.
			Assert.Contains("media volume: 3/15", output);
			Assert.Contains("slider: 0.20", output.Split("--- screen")[2]);
		}

		[Fact]
		public void TheMediaNotificationGetsTheSongOnAir()
		{
			// Waits for two metadata lines, so at least one carries song data.
			var output = Phone.Run(Phone.NewData(), "until screen: MainPage; tap play.png; until media metadata: ; until media metadata: ");
			// First throws when no rtl song matches the artist, title and cover format, which
			// fails the test.
			var song = Songs["rtl"].AsArray().First(s => output.Contains($"media metadata: {s["artist"]} - {s["title"]} (http://app.stationservice.example/cover/{s["titleID"]}.png)"));
			Assert.NotNull(song);
		}
	}
}
