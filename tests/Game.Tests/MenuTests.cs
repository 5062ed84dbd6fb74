/*
 * Runs the console host as separate processes to check the menu scenes: option and test-mode
 * settings kept across runs, the controller screen's blinking prompt, the idle title's Howto page
 * and the drama test. Each test feeds a frame-stamped input script and searches the printed scene
 * loads and tree dumps. Tests that check saved settings call RunIn twice with one folder from Dir,
 * so the second process reads what the first wrote.
 */
using System.IO;
using Xunit;

namespace Game.Tests
{
	public class MenuTests
	{
		/// <summary>
		/// Gives a new temporary folder on each call; RunIn creates it.
		/// </summary>
		static string Dir() { return Path.Combine(Path.GetTempPath(), "game-" + Path.GetRandomFileName()); }

		/// <summary>
		/// Builds one key press that is released two frames later; for example, Press(60, "A")
		/// gives "60 down A\n62 up A\n".
		/// </summary>
		static string Press(int frame, string key) { return frame + " down " + key + "\n" + (frame + 2) + " up " + key + "\n"; }

		[Fact]
		public void OptionChangesAreSavedOnLeavingAndReadBackInTheNextRun()
		{
			string dir = Dir();
			// BGM one step down, three rows down to the language, right to EN, B back to the title.
			string first = HostProcess.RunIn(dir, Press(60, "LeftArrow") + Press(70, "DownArrow") + Press(76, "DownArrow") + Press(82, "DownArrow") + Press(90, "RightArrow") + Press(110, "A"), "--scene", "Option", "--frames", "200");
			Assert.Contains("[scene] Title", first);
			// This run uses the same folder, so the dump at frame 30 shows the settings the first
			// run saved.
			string second = HostProcess.RunIn(dir, "30 dump\n", "--scene", "Option", "--frames", "40");
			Assert.Contains("language_en [image language_en]", second);
			Assert.Contains("option_gauge [image option_gauge filled 0.625]", second);
			Assert.DoesNotContain("[exception]", first + second);
		}

		[Fact]
		public void ControllerSettingWaitsForStartThenBlinksAndGoesToLogo()
		{
			string output = HostProcess.Run("60 dump\n" + Press(100, "Return") + "106 dump\n109 dump\n", "--scene", "ControllerSetting", "--frames", "200");
			// dumps[0] holds the output before the first dump, so dumps[1] to dumps[3] are the
			// dumps at frames 60, 106 and 109.
			string[] dumps = output.Split("[dump]");
			Assert.Contains("lr_press [image lr_press]", dumps[1]);
			// At frame 106, after Start, the prompt is hidden; by frame 109 it shows again.
			Assert.DoesNotContain("lr_press [image", dumps[2]);
			Assert.Contains("lr_press [image lr_press]", dumps[3]);
			Assert.Contains("[scene] Logo", dumps[3]);
		}

		[Fact]
		public void IdleTitleShowsHowtoFirstPageAndStartReturns()
		{
			string output = HostProcess.Run("7500 dump\n" + Press(7550, "Return"), "--frames", "7590");
			Assert.True(output.IndexOf("[scene] Title") < output.IndexOf("[scene] Howto"));
			Assert.Contains("page_1 [image page_1]", output);
			Assert.DoesNotContain("page_2", output);
			Assert.Contains("[scene] Title", output.Substring(output.IndexOf("[scene] Howto")));
		}

		[Fact]
		public void DramaTestPlaysTheChosenMotionAndBReturnsToTitle()
		{
			string output = HostProcess.Run("210 click ComboButton\n240 dump\n" + Press(300, "A"), "--scene", "DramaTest", "--frames", "360");
			Assert.Contains("test_spine_sub_chara_10 [spine chara_10", output);
			Assert.Contains("test_spine_chara_1 [spine chara_1 skin clothes_2 game_1@", output);
			Assert.Contains("[scene] Title", output);
		}

		[Fact]
		public void TestModeChangesGameSettingsKeepsThemAndExitEndsTheProgram()
		{
			string dir = Dir();
			// Right to GameSetting, open, up three rows to speed, right; down, left on attack; down twice to save.
			string script = Press(100, "RightArrow") + Press(104, "RightArrow") + Press(110, "Z") + Press(150, "UpArrow") + Press(156, "UpArrow")
				+ Press(162, "UpArrow") + Press(168, "RightArrow") + Press(174, "DownArrow") + Press(180, "LeftArrow") + Press(186, "DownArrow")
				+ Press(192, "DownArrow") + Press(198, "Z") + "220 dump\n" + Press(230, "LeftArrow") + Press(234, "LeftArrow") + Press(240, "Z") + "260 dump\n400 dump\n";
			string first = HostProcess.RunIn(dir, script, "TestMode", "--frames", "500");
			Assert.Contains("[scene] GameTest", first);
			Assert.Contains("EXITButton [image test_btn_EXIT]", first);
			Assert.Contains("DetailTitleText [text \"EXIT\"]", first);
			// The Z at frame 240 on EXIT ends the process before frame 400, so this dump never
			// prints.
			Assert.DoesNotContain("[dump] frame 400", first);
			// Opens GameSetting again in the same folder to read back the two difficulties set to
			// Hard.
			string second = HostProcess.RunIn(dir, Press(60, "RightArrow") + Press(64, "RightArrow") + Press(70, "Z") + "80 dump\n", "TestMode", "--frames", "90");
			Assert.Contains("GAME ASSIGNMENTS", second);
			// Carriage returns are removed so the newline and indent match whatever line endings
			// the host prints.
			Assert.Contains("SpeedDifficultyGroup\n                  Text [text \"Hard\"]", second.Replace("\r", ""));
			Assert.Contains("AttackDifficultyGroup\n                  Text [text \"Hard\"]", second.Replace("\r", ""));
		}
	}
}
