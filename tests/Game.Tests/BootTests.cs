using System.Linq;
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

		/// <summary>
		/// One run shared with the puzzle tests: the idle title's whole attract cycle (Howto, Ranking, Howto,
		/// Ranking, Howto, then the Advertise demo of CPU against CPU), dumped every 1500 frames of the demo,
		/// whose game over returns to Logo. The ranking board, whose download the unauthenticated cabinet
		/// cannot make, goes back to the title at once.
		/// </summary>
		internal static readonly System.Lazy<string> IdleRun = new System.Lazy<string>(() => HostProcess.Run(
			string.Concat(System.Linq.Enumerable.Range(0, 11).Select(i => (46500 + i * 1500) + " dump\n")), "--frames", "62000"));

		[Fact]
		public void IdleTitleCyclesHowtoTheRankingBoardAndTheDemo()
		{
			string output = IdleRun.Value;
			int at = -1;
			foreach (string scene in new[] { "Logo", "Title", "Howto", "Title", "Ranking", "Title", "Howto", "Title", "Ranking", "Title", "Howto", "Title", "Advertise" })
			{
				int next = output.IndexOf("[scene] ", at + 1);
				Assert.Equal("[scene] " + scene, output.Substring(next, ("[scene] " + scene).Length));
				at = next;
			}
			Assert.Contains("接続にしっぱい", output);
			Assert.DoesNotContain("[exception]", output);
		}
	}
}
