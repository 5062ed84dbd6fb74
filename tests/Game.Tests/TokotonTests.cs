using System.Text;
using Xunit;

namespace Game.Tests
{
	public class TokotonTests
	{
		/// <summary>Title -> no card -> coin -> Tokoton (left of Hitori) -> first character; then pieces are rotated, moved and dropped by keys until the board tops out.</summary>
		static string TokotonScript(int quit)
		{
			var s = new StringBuilder("400 down Return\n405 up Return\n450 down RightArrow\n455 up RightArrow\n470 down Z\n475 up Z\n"
				+ "650 coin\n680 down LeftArrow\n685 up LeftArrow\n700 down Z\n705 up Z\n1100 down Z\n1105 up Z\n");
			string[] keys = { "Z", "LeftArrow", "RightArrow", "X", "LeftArrow" };
			for (int i = 0, f = 1400; f < 4000; i++, f += 50)
			{
				s.Append($"{f} down {keys[i % 5]}\n{f + 3} up {keys[i % 5]}\n");
				if (i % 2 == 0) s.Append($"{f + 10} down DownArrow\n{f + 40} up DownArrow\n");
				if (f >= 2600 && f % 100 == 0) s.Append($"{f + 1} dump\n");
			}
			s.Append($"{quit} quit\n");
			return s.ToString();
		}

		[Fact]
		public void TokotonIsPlayedByKeysUntilItTopsOutThenTheResultShowsAndTheGameReturnsToLogo()
		{
			string output = HostProcess.Run(TokotonScript(4000), "--frames", "4000");
			int select = output.IndexOf("[scene] CharaSelectTokoton");
			int play = output.IndexOf("[scene] TokotonPuzzle");
			int lose = output.IndexOf("jingle_all/J_Lose");
			int logo = output.IndexOf("[scene] Logo", play);
			Assert.True(select > 0 && play > select && lose > play && logo > lose, "path: select, play, game over, logo");
			string game = output.Substring(play, lose - play);
			Assert.Contains("se_all/Ui_Block_Roll", game);
			Assert.Contains("se_all/Ui_Block_Put", game);
			// The result: the last dump between the game over and the logo shows the lose animation over the score.
			int dump = output.LastIndexOf("[dump]", logo);
			Assert.True(dump > lose);
			string result = output.Substring(dump, logo - dump);
			Assert.Contains("result_lose [spine result_lose result_lose", result);
			Assert.Contains("tscore_num [text \"", result);
			Assert.DoesNotContain("[exception]", output.Substring(0, logo));
			// The score goes to the ranking send, but the never-authenticated cabinet has no player data: no record is kept.
			Assert.Contains("ランキング送信開始", output.Substring(play, logo - play));
			Assert.Contains("ABaaSGs使わないかデータが不正のためいきなり終了", output.Substring(play, logo - play));
			Assert.DoesNotContain("ハイスコア更新", output);
		}

		[Fact]
		public void RankScoreOrdersByScoreFirstAndTheRecordPacksScoreTimeAndCombo()
		{
			// A higher score (in tens) outranks any play time; at equal score the faster play ranks higher.
			Assert.True(RankingData.CalcRankScore(130, 600000, 1, 0) > RankingData.CalcRankScore(120, 1000, 9, 0));
			Assert.True(RankingData.CalcRankScore(6000, 10000, 1, 0) > RankingData.CalcRankScore(6000, 20000, 1, 0));
			Assert.Equal(12345205u, RankingData.CalcRankScore(123450, 60000, 0, 0));
			var misc = new RankingData.MiscDetail(RankingData.CalcDetailScore(1234, 65000, 7, 0));
			Assert.Equal(1234, misc.score);
			Assert.Equal(65000.0, misc.milli_second);
			Assert.Equal(7, misc.max_combo);
			Assert.Equal("000:01:05.000", misc.StrTime);
		}
	}
}
