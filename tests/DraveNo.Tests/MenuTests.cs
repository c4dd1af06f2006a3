/*
 * Each test starts the device as a child process through Phone.Run with a fresh data folder, feeds
 * it a command script (commands split at "; "), and checks the text it prints. A "screen" command
 * prints a block that starts with "--- screen", so splitting the output on that marker gives the
 * text before the first dump at index 0. Index n holds everything after the n-th dump, including
 * later log lines.
 */
using Xunit;

namespace DraveNo.Tests
{
	/// <summary>Footer menu and web content, slider menu, back key, push, background.</summary>
	public class MenuTests
	{
		[Fact]
		public void FooterWebItemShowsItsUrlWithTheLocation_PullReloads_PlayerButtonReturns()
		{
			// No default header: the traffic item has no header at all.
			var station = Phone.StationData("init/HRRTL.json", init => { init["defaults"].AsObject().Remove("header"); init["sliderMenu"][0].AsObject().Remove("header"); });
			// The news page loads once on the tap and again after the swipe down. The --location
			// option is what puts Latitude and Longitude into its URL.
			var output = Phone.Run(Phone.NewData(), "until screen: MainPage; wait 1; tap news.png; until web view loads; screen; swipe down; until web view loads; wait 1; tap radio.png; wait 1; screen; "
				+ "tap traffic.png; until web view loads: https://traffic", "--location", "51.48,11.97", "--locale", "de-DE", "--station-data", station);
			var web = output.Split("--- screen")[1];
			Assert.Contains("web: https://news.example/hrrtl?Latitude=51.48&Longitude=11.97", web);
			Assert.Contains("image: http://app.stationservice.example/files/header_news.png", web);
			Assert.Contains("news_selected.png", web);
			// Two matches split the output into three parts, so a length of 3 shows that the pull
			// reload loaded the page a second time.
			Assert.Equal(3, output.Split("web view loads: https://news.example/hrrtl").Length);
			// The second dump is taken after tapping radio.png, so the play image there shows that
			// the player view is back.
			Assert.Contains("image: play.png", output.Split("--- screen")[2]);
			Assert.Contains("web view loads: https://traffic.example/map?region=halle", output);
		}

		[Fact]
		public void SliderMenuSlidesInWithItsCurrentItemsWhichOpenWebContentOrMail()
		{
			var output = Phone.Run(Phone.NewData(), "until screen: MainPage; swipe left; wait 1; screen; tap Wetter; until web view loads; wait 1; tap menu.png; until E-Mail; tap E-Mail; wait 1; tap menu.png; wait 1; swipe right; wait 1; screen");
			var menu = output.Split("--- screen")[1];
			Assert.Contains("text: Wetter", menu);
			Assert.Contains("text: E-Mail ans Studio", menu);
			Assert.DoesNotContain("Sommerfest", output);
			Assert.Contains("web view loads: https://weather.example/halle", output);
			Assert.Contains("browser opens: mailto:studio@hrrtl.example", output);
			// The second dump comes after the swipe right, so the menu item's text being absent
			// shows that the menu has slid out again.
			Assert.DoesNotContain("text: Wetter", output.Split("--- screen")[2]);
		}

		[Fact]
		public void BackClosesTheMenuThenWebContentThenLeavesTheApp()
		{
			var output = Phone.Run(Phone.NewData(), "until screen: MainPage; wait 1; tap traffic.png; until web view loads; wait 1; tap menu.png; wait 1; back; wait 1; screen; back; wait 1; screen; tap playlist.png; wait 1; back; wait 1; back; wait 1");
			var screens = output.Split("--- screen");
			Assert.Contains("web: https://traffic.example/map?region=halle", screens[1]);
			Assert.DoesNotContain("text: Wetter", screens[1]);
			Assert.Contains("image: play.png", screens[2]);
			// screens[2] runs to the end of the output, so it also holds the log lines of the
			// later steps: the popup closed by the first back after the playlist tap, and the
			// activity finished by the last back.
			Assert.Contains("popup closed: SearchSongPage", screens[2]);
			Assert.Contains("activity finished: MainActivity", screens[2]);
		}

		[Fact]
		public void PushUrlsShowAsTopNewsWhileRunningAndAtTheStart()
		{
			var output = Phone.Run(Phone.NewData(), "until screen: MainPage; push https://news.example/top; until web view loads; screen", "--location", "51.48,11.97");
			Assert.Contains("text: Top-News", output);
			// The newline right after the URL shows that it ends there: no location query is added
			// to a pushed URL, even though --location is given.
			Assert.Contains("web: https://news.example/top\n", output);
			// The second run has no "until screen: MainPage" step. The URL comes as a start extra,
			// so the top news must open right at the start.
			output = Phone.Run(Phone.NewData(), "until web view loads; screen", "--extra", "url=https://news.example/breaking");
			Assert.Contains("Key: url Value: https://news.example/breaking", output);
			Assert.Contains("web: https://news.example/breaking", output);
		}

		[Fact]
		public void MainPageBackgroundIsTheInitDatasGradientAndImage()
		{
			var output = Phone.Run(Phone.NewData(), "until screen: MainPage; screen");
			Assert.Contains("page MainPage background gradient TopBottom #FFC8102E #FF300010", output);
			Assert.Contains("image: http://app.stationservice.example/files/background.png?h=background", output);
		}
	}
}
