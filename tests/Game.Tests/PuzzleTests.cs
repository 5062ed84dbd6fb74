using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Game.Tests
{
	public class PuzzleTests
	{
		/// <summary>The output from the Advertise scene's load to the next scene load.</summary>
		static string Demo()
		{
			string output = BootTests.IdleRun.Value;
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

		[Fact]
		public void IdleTitleRunsTheDemoWhereBothCpusPlacePiecesUntilGameOverReturnsToLogo()
		{
			string demo = Demo();
			Assert.StartsWith("[scene] Logo", BootTests.IdleRun.Value.Substring(BootTests.IdleRun.Value.IndexOf("[scene] Advertise") + demo.Length));
			List<string> filled = FilledCells(demo);
			Assert.Contains(filled, c => c.StartsWith("left_cell_"));
			Assert.Contains(filled, c => c.StartsWith("right_cell_"));
			Assert.DoesNotContain("[exception]", demo);
		}

		[Fact]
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

		[Fact]
		public void ChainsSendAttacksThatDropCatBlocksOnTheOtherBoard()
		{
			string demo = Demo();
			Assert.Contains("se_all/Ui_Block_Combo2", demo);
			Assert.Contains("se_all/Ui_Attack", demo);
			Assert.Contains(FilledCells(demo), c => c.Contains("[image game_block_cat"));
		}

		[Fact]
		public void PlayerKeysMoveAndRotateTheFallingPieceAgainstTheCpu()
		{
			// The puzzle scene played on its own (as the editor plays it) is a stage against the CPU on the
			// right; Start hands the pad to the game, Left is held and Z (button 1) turns the piece.
			string output = HostProcess.Run("100 down Return\n105 up Return\n200 down LeftArrow\n400 down Z\n405 up Z\n1000 dump\n", "--scene", "Puzzle", "--frames", "1001");
			Assert.Contains("se_all/Ui_Block_Roll", output);
			List<string> filled = FilledCells(output);
			List<string> left = filled.Where(c => c.StartsWith("left_cell_")).ToList();
			Assert.NotEmpty(left);
			Assert.All(left, c => Assert.True(int.Parse(c.Split('_')[2]) <= 1, c));
			Assert.Contains(filled, c => c.StartsWith("right_cell_"));
		}

		[Fact]
		public void StartDuringTheDemoGoesToTheTitle()
		{
			string output = HostProcess.Run("600 down Return\n605 up Return\n", "--scene", "Advertise", "--frames", "900");
			Assert.Contains("[scene] Title", output.Substring(output.IndexOf("[scene] Advertise")));
			Assert.DoesNotContain("[scene] Logo", output);
		}
	}
}
