using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Game.Tests
{
	public class PuzzleTests
	{
		const string SKIP = "needs the Ranking scene";

		// One run shared by the tests: the idle title cycles Howto, Ranking, Howto, Ranking, Howto and
		// then the Advertise demo (CPU against CPU), whose game over returns to Logo. The screen is
		// dumped every 2500 frames.
		static readonly Lazy<string> s_Run = new Lazy<string>(() =>
			HostProcess.Run(string.Concat(Enumerable.Range(1, 40).Select(i => i * 2500 + " dump\n")), "--frames", "100001"));

		/// <summary>The output from the Advertise scene's load to the next scene load.</summary>
		static string Demo()
		{
			string output = s_Run.Value;
			int start = output.IndexOf("[scene] Advertise");
			Assert.True(start >= 0, "the idle title never ran the demo");
			int end = output.IndexOf("[scene] ", start + 1);
			Assert.True(end > start, "the demo never ended");
			return output.Substring(start, end - start);
		}

		/// <summary>Names of the board cells the demo's dumps show holding a block (lid, bottle or open block image).</summary>
		static List<string> FilledCells(string demo)
		{
			var cells = new List<string>();
			string cell = null;
			foreach (string raw in demo.Split('\n'))
			{
				string line = raw.Trim();
				if (line.StartsWith("left_cell_") || line.StartsWith("right_cell_")) cell = line;
				else if (line.StartsWith("LandingCellObj") || line.StartsWith("[dump]")) cell = null;
				else if (cell != null && (line.StartsWith("L0Image [image") || line.StartsWith("L1Image [image") || line.StartsWith("L2Image [image"))) cells.Add(cell + " " + line);
			}
			return cells;
		}

		[Fact(Skip = SKIP)]
		public void IdleTitleRunsTheDemoWhereBothCpusPlacePiecesUntilGameOverReturnsToLogo()
		{
			string demo = Demo();
			Assert.StartsWith("[scene] Logo", s_Run.Value.Substring(s_Run.Value.IndexOf("[scene] Advertise") + demo.Length));
			List<string> filled = FilledCells(demo);
			Assert.Contains(filled, c => c.StartsWith("left_cell_"));
			Assert.Contains(filled, c => c.StartsWith("right_cell_"));
			Assert.DoesNotContain("[exception]", demo);
		}

		[Fact(Skip = SKIP)]
		public void PiecesLandOnTheFloorAndMatchingBlocksClear()
		{
			string demo = Demo();
			List<string> filled = FilledCells(demo);
			// Cells are named <side>_cell_<column>_<row>_<index>; row 13 is the floor.
			Assert.Contains(filled, c => c.StartsWith("left_cell_") && c.Split('_')[3] == "13");
			Assert.Contains(filled, c => c.StartsWith("right_cell_") && c.Split('_')[3] == "13");
			Assert.Contains("se_all/Ui_Block_Put", demo);
			Assert.Contains("se_all/Ui_Block_Delete1", demo);
		}

		[Fact(Skip = SKIP)]
		public void ChainsSendAttacksThatDropCatBlocksOnTheOtherBoard()
		{
			string demo = Demo();
			Assert.Contains("se_all/Ui_Block_Combo2", demo);
			Assert.Contains("se_all/Ui_Attack", demo);
			Assert.Contains(FilledCells(demo), c => c.Contains("[image game_block_cat"));
		}
	}
}
