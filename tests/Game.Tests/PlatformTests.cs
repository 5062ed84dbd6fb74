using Xunit;

namespace Game.Tests
{
	public class PlatformTests
	{
		// Start, a try to use the card (Left), decide (Z = button 1) and a decide on Hitori without a coin, then a coin and a decide.
		const string CoinScript = "400 down Return\n405 up Return\n450 down LeftArrow\n455 up LeftArrow\n470 down Z\n475 up Z\n"
			+ "540 down Z\n545 up Z\n600 dump\n650 coin\n700 down Z\n705 up Z\n900 dump\n";

		[Fact]
		public void PlayNeedsACreditAndSpendsOneWhileCardAndNetworkStayRefused()
		{
			string output = HostProcess.Run(CoinScript, "--frames", "920");
			int coin = output.IndexOf("[cabinet] coin, credit 1");
			string beforeCoin = output.Substring(0, coin);
			Assert.DoesNotContain("[scene] CharaSelect", beforeCoin);
			Assert.Contains("HitoriGroup", beforeCoin);
			Assert.DoesNotContain("AimeLoadUI", beforeCoin);
			Assert.Contains("[text \"CREDIT (S) 0\"]", beforeCoin);
			Assert.Contains("AllDotNetIcon [image net_state_5]", beforeCoin);
			string afterCoin = output.Substring(coin);
			Assert.Contains("[scene] CharaSelect", afterCoin);
			Assert.Contains("[text \"CREDIT (S) 0\"]", afterCoin);
		}
	}
}
