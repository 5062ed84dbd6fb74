using Xunit;

namespace Game.Tests
{
	public class BootTests
	{
		[Fact]
		public void BootLoadsLogoAndTestModeLoadsGameTest()
		{
			Assert.Contains("[scene] Logo", HostProcess.Run("", "--frames", "30"));
			string test = HostProcess.Run("", "TestMode", "--frames", "30");
			Assert.Contains("[scene] GameTest", test);
			Assert.DoesNotContain("[scene] Logo", test);
		}

		[Fact]
		public void LogoGoesToTitleWhichWaitsWithNoCredit()
		{
			string output = HostProcess.Run("500 dump\n", "--frames", "520");
			Assert.True(output.IndexOf("[scene] Logo") < output.IndexOf("[scene] Title"));
			Assert.Contains("title_bg [image title_bg]", output);
			Assert.Contains("[text \"CREDIT (S) 0\"]", output);
			Assert.DoesNotContain("[exception]", output);
		}

		[Fact]
		public void IdleTitleCyclesHowtoAndTheRankingBoard()
		{
			string output = HostProcess.Run("16000 dump\n", "--frames", "17000");
			int howto = output.IndexOf("[scene] Howto");
			int ranking = output.IndexOf("[scene] Ranking");
			Assert.True(howto > 0 && ranking > howto);
			Assert.Contains("[scene] Title", output.Substring(howto, ranking - howto));
			Assert.Contains("OkasiRankingBoard", output.Substring(output.IndexOf("[dump] frame 16000 scene Ranking")));
			Assert.Contains("[scene] Title", output.Substring(ranking));
			Assert.DoesNotContain("[exception]", output);
		}
	}
}
