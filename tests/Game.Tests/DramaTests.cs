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
	}
}
