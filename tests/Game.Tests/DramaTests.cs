using System;
using System.IO;
using Xunit;

namespace Game.Tests
{
	public class DramaTests
	{
		// Start, no card, a credit, Hitori, the first character: the drama opens at about frame 1290.
		const string ToDrama = "400 down Return\n405 up Return\n450 down RightArrow\n455 up RightArrow\n470 down Z\n475 up Z\n"
			+ "650 coin\n700 down Z\n705 up Z\n1100 down Z\n1105 up Z\n";

		[Fact]
		public void TheStoryDramaShowsItsMessagesAndAdvancesOnInputToTheStage()
		{
			string output = HostProcess.Run(ToDrama + "1320 dump\n1325 down Z\n1328 up Z\n1345 dump\n", "--frames", "1700");
			string[] dumps = output.Split("[dump]");
			Assert.Contains("[scene] Drama", dumps[0]);
			Assert.Contains("NameImage [image adv_name_1]", dumps[1]);
			Assert.Contains("MesText [text \"...\"]", dumps[1]);
			Assert.DoesNotContain("adv_name_2", dumps[1]);
			// The decide button ends the first balloon; the opponent's balloon follows.
			Assert.Contains("NameImage [image adv_name_2]", dumps[2]);
			Assert.Contains("player [", dumps[2]);
			Assert.Contains("opponent [", dumps[2]);
			Assert.Contains("[scene] Puzzle", dumps[2]);
			Assert.DoesNotContain("[exception]", output);
		}

		/// <summary>
		/// An animation asked of a character the script has not shown yet is passed over, as the
		/// other character commands are, and the drama goes on to its messages.
		/// </summary>
		[Fact]
		public void AnAnimationForACharacterNotShownYetDoesNotStallTheDrama()
		{
			string build = Path.Combine(Path.GetTempPath(), "game-build-" + Path.GetRandomFileName());
			foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
			{
				string copy = Path.Combine(build, Path.GetRelativePath(AppContext.BaseDirectory, file));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			string script = Path.Combine(build, "Resources", "asb", "drama_01_1", "drama_01_1.txt");
			File.WriteAllText(script, File.ReadAllText(script).Replace("INIT\n", "INIT\nSPINE_ANIME,opponent,adv_happy,0,adv_wait,1,0\n"));
			string output = HostProcess.RunBuild(Path.Combine(build, Path.GetFileName(typeof(Program).Assembly.Location)),
				Path.Combine(build, "data"), ToDrama + "1320 dump\n", "--frames", "1330");
			Directory.Delete(build, true);
			Assert.Contains("NameImage [image adv_name_1]", output.Substring(output.IndexOf("[dump]")));
			Assert.DoesNotContain("[exception]", output);
		}

		/// <summary>
		/// A stage won goes through the eye-catch: it moves the story on to the next stage of the
		/// character's list (chara_1: stage 2 against chara_3 on background 3), whose drama returns to the stage.
		/// </summary>
		[Fact]
		public void TheEyeCatchPlaysTheNextStagesDramaThenItsStage()
		{
			string output = HostProcess.Run("200 dump\n", "--scene", "EyeCatch", "--frames", "500");
			int drama = output.IndexOf("[scene] Drama");
			Assert.True(output.IndexOf("[scene] EyeCatch") < drama && drama < output.IndexOf("[dump]"));
			string dump = output.Substring(output.IndexOf("[dump]"));
			Assert.Contains("[image adv_BG_3_1]", dump);
			Assert.Contains("NameImage [image adv_name_1]", dump);
			Assert.Contains("NameImage [image adv_name_3]", dump);
			Assert.Contains("[scene] Puzzle", dump);
			Assert.Contains("voice chara_voice_03/GameStart", dump);
			Assert.DoesNotContain("[exception]", output);
		}

		[Fact]
		public void TheCreditsShowBothStaffPagesAndTheGameOverThenLeave()
		{
			string output = HostProcess.Run("60 dump\n700 dump\n", "--scene", "Credit", "--frames", "900");
			string[] dumps = output.Split("[dump]");
			Assert.Contains("staff_1 [image staff_1]", dumps[1]);
			Assert.Contains("staff_2 [image staff_2]", dumps[1]);
			Assert.Contains("gameover_bg_img", dumps[2]);
			Assert.Contains("[scene] Title", dumps[2]);
			Assert.DoesNotContain("[exception]", output);
		}
	}
}
