using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests
{
	public class OnlineTests
	{
		/// <summary>The output from the first online match's load to the next scene load.</summary>
		static string FirstMatch(string output)
		{
			int start = output.IndexOf("[scene] OnlinePuzzleVS");
			Assert.True(start >= 0, "no online match");
			int end = output.IndexOf("[scene] ", start + 1);
			Assert.True(end > start, "the online match never ended");
			return output.Substring(start, end - start);
		}

		[Fact]
		public void TwoHostsMatchTradeSidesAndPlayAnOnlineMatchToOneResultOnBoth()
		{
			// A free port of our own, so parallel runs do not meet each other.
			var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
			int port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
			probe.Close();
			Environment.SetEnvironmentVariable("NEXPLUGIN_PORT", port.ToString());
			// Z decides the character; the matching starts after it. Frames run at most 400 a second,
			// since the online scenes count their timeouts in frames and start on the wall clock.
			// The second player also moves pieces left in play, so the two boards (same seed, same pieces) differ.
			string script = "100 down Z\n105 up Z\n1300 dump\n";
			string mover = script + string.Concat(Enumerable.Range(0, 6).Select(i => (1700 + i * 200) + " down LeftArrow\n" + (1705 + i * 200) + " up LeftArrow\n"));
			string[] args = { "--scene", "OnlineCharaSelect", "--frames", "6000", "--fps", "400" };
			Task<string>[] hosts = new[] { script, mover }.Select(s => Task.Run(() => HostProcess.Run(s, args))).ToArray();
			Task.WaitAll(hosts);
			Environment.SetEnvironmentVariable("NEXPLUGIN_PORT", null);
			string[] outputs = hosts.Select(h => h.Result).ToArray();
			foreach (string output in outputs)
			{
				int matching = output.IndexOf("[scene] OnlineMatchingTokoton");
				Assert.True(matching > 0, "no matching scene");
				Assert.True(output.IndexOf("[scene] OnlinePuzzleVS") > matching);
				Assert.DoesNotContain("[exception]", output);
			}
			string[] matches = outputs.Select(FirstMatch).ToArray();
			// The host plays P1 (its own marker on the left), the joiner P2.
			Assert.Single(matches, m => m.Contains("game_2p [image game_you_2]"));
			// One side wins and the other loses, or both draw.
			Assert.True((matches.Count(m => m.Contains("jingle_all/J_Win")) == 1 && matches.Count(m => m.Contains("jingle_all/J_Lose")) == 1)
				|| matches.All(m => m.Contains("jingle_all/J_Draw")), "no result on both");
			Assert.All(matches, m => Assert.Contains("se_all/Ui_Block_Put", m));
		}

		[Fact]
		public void TheTitleKeepsOnlineVersusDimmedAndUnreachableWhileThePlatformIsNotAuthenticated()
		{
			// Start, no card, a coin; Right towards Hutari, then decide.
			string script = "400 down Return\n405 up Return\n450 down RightArrow\n455 up RightArrow\n470 down Z\n475 up Z\n"
				+ "650 coin\n700 down RightArrow\n705 up RightArrow\n750 dump\n800 down Z\n805 up Z\n";
			string output = HostProcess.Run(script, "--frames", "1000");
			string dump = output.Substring(output.IndexOf("[dump] frame 750"));
			Assert.Contains("HutariGroup [alpha 0.5]", dump);
			Assert.DoesNotContain("HitoriGroup [alpha", dump);
			// The cursor stayed on Hitori (its selected frame btn_2 shows), so the decide starts Hitori.
			Assert.Contains("btn_2 [image btn_2]", dump.Substring(dump.IndexOf("HitoriGroup"), dump.IndexOf("HutariGroup") - dump.IndexOf("HitoriGroup")));
			Assert.Contains("[scene] CharaSelect", output);
			Assert.DoesNotContain("[scene] OnlineCharaSelect", output);
		}
	}
}
