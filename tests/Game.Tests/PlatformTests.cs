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

		[Fact]
		public void TheNetworkWarningShowsOnceTheFifteenSecondStartWindowHasPassedWhileAuthenticationStaysDown()
		{
			// The start window is counted on the wall clock, so the run goes in real time.
			string output = HostProcess.Run("60 dump\n960 dump\n", "--fps", "60", "--frames", "980");
			int late = output.IndexOf("[dump] frame 960");
			const string warning = "AllDotNetText [text \"ただいまAimeを使用したプレイ、および店内対戦のマッチングができません。\"]";
			Assert.DoesNotContain(warning, output.Substring(0, late));
			Assert.Contains(warning, output.Substring(late));
		}

		[Fact]
		public void AContinueTakenSpendsACreditAndOneNotTakenRunsOutToTheLogo()
		{
			// Hitori with a credit; the drama is advanced to the stage, where the player lets the pieces pile
			// up. A coin comes in during the stage and Start is pressed now and then until frame 6000.
			string script = "400 down Return\n405 up Return\n450 down RightArrow\n455 up RightArrow\n470 down Z\n475 up Z\n"
				+ "650 coin\n700 down Z\n705 up Z\n1100 down Z\n1105 up Z\n1325 down Z\n1328 up Z\n3000 coin\n6100 dump\n";
			for (int frame = 3300; frame < 6000; frame += 100) script += frame + " down Return\n" + (frame + 5) + " up Return\n";
			string output = HostProcess.Run(script, "--frames", "10500");
			int stage = output.IndexOf("[scene] Puzzle");
			int lose = output.IndexOf("J_Lose", stage);
			int retry = output.IndexOf("[scene] Puzzle", lose);
			Assert.True(stage > 0 && lose > stage && retry > lose, "the lost stage is not played again after the continue");
			Assert.Contains("se_all/Ui_Ok", output.Substring(lose, retry - lose));
			Assert.Contains("[text \"CREDIT (S) 0\"]", output.Substring(output.IndexOf("[dump] frame 6100")));
			// The second loss, with no credit left, counts down to the game over and the logo.
			string last = output.Substring(output.IndexOf("J_Lose", retry));
			Assert.True(last.Split("se_all/Ui_Move").Length > 10, "no countdown");
			Assert.Contains("[scene] Logo", last);
			Assert.DoesNotContain("[exception]", output);
		}
	}
}
