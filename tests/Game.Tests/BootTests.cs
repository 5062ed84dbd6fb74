using Xunit;

namespace Game.Tests
{
	public class BootTests
	{
		[Fact]
		public void BootLoadsLogoAndTestModeLoadsGameTest()
		{
			Assert.Contains("[scene] Logo", HostProcess.Run("", "--frames", "30"));
			string test = HostProcess.Run("", "TestMode", "--frames", "30");
			Assert.Contains("[scene] GameTest", test);
			Assert.DoesNotContain("[scene] Logo", test);
		}
	}
}
