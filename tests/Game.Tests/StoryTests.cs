using Xunit;

namespace Game.Tests
{
	public class StoryTests
	{
		[Fact]
		public void HitoriWithACreditGoesThroughCharacterSelectToTheDrama()
		{
			string script = "400 down Return\n405 up Return\n450 down RightArrow\n455 up RightArrow\n470 down Z\n475 up Z\n"
				+ "650 coin\n700 down Z\n705 up Z\n1100 down Z\n1105 up Z\n";
			string output = HostProcess.Run(script, "--frames", "1700");
			int select = output.IndexOf("[scene] CharaSelect");
			Assert.True(select > 0);
			Assert.Contains("[scene] Drama", output.Substring(select));
			Assert.DoesNotContain("[exception]", output.Substring(0, output.IndexOf("[scene] Drama")));
		}
	}
}
