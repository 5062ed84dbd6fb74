using System;
using System.IO;
using Xunit;

namespace Game.Tests
{
	public class StoryTests
	{
		/// <summary>
		/// From the start: a coin, Hitori, the first character, then each stage's drama and the stage
		/// against the CPU (chara_2, 3, 4 and 5); every win goes through the eye-catch to the next
		/// drama, and after the last stage the ending drama leads to the credits and the logo.
		/// </summary>
		[Fact]
		public void WinningEveryStageGoesThroughTheEyeCatchesAndTheEndingToTheCreditsAndTheLogo()
		{
			string script = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "story_win.txt"));
			string output = HostProcess.Run(script, "--frames", "31000");
			int at = output.IndexOf("[scene] CharaSelect");
			Assert.True(at > 0, "no character select");
			for (int opponent = 2; opponent <= 5; opponent++)
			{
				at = Next(output, "[scene] Drama", at);
				at = Next(output, "[scene] Puzzle", at);
				at = Next(output, "voice chara_voice_0" + opponent + "/GameStart", at);
				at = Next(output, "J_Win", at);
				at = Next(output, "[scene] EyeCatch", at);
			}
			Assert.DoesNotContain("J_Lose", output.Substring(0, at));
			int ending = Next(output, "[scene] Drama", at);
			int credit = Next(output, "[scene] Credit", ending);
			Assert.DoesNotContain("[scene] Puzzle", output.Substring(ending, credit - ending));
			Next(output, "[scene] Logo", credit);
			Assert.DoesNotContain("[exception]", output);
		}

		static int Next(string output, string what, int from)
		{
			int i = output.IndexOf(what, from);
			Assert.True(i > from, what + " does not follow");
			return i;
		}
	}
}
