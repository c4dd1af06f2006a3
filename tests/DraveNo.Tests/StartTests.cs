using Xunit;

namespace DraveNo.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartShowsMainPageWithTheStationsStreams()
		{
			var output = Phone.Run(Phone.NewData(), "until screen: MainPage; screen");
			Assert.Contains("activity started: Splash", output);
			Assert.Contains("activity finished: Splash", output);
			Assert.Contains("station: GET /init/HRRTL?listenerid=", output);
			Assert.Contains("select_hits.png", output);
			Assert.Contains("header_rtl.png", output);
			Assert.DoesNotContain("EXCEPTION", output);
		}
	}
}
