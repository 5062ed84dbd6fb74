using System.Diagnostics;
using System.IO;

namespace Game.Tests
{
	// Starts the console host as its own process, as a person would, and returns what it printed.
	public static class HostProcess
	{
		public static string Run(string input, params string[] args)
		{
			return RunIn(Path.Combine(Path.GetTempPath(), "game-" + Path.GetRandomFileName()), input, args);
		}

		/// <summary>Runs with its save data, backup and server store in the given folder, so a second run reads what the first wrote.</summary>
		public static string RunIn(string dataDir, string input, params string[] args)
		{
			return RunBuild(typeof(Program).Assembly.Location, dataDir, input, args);
		}

		/// <summary>Runs the host at hostPath, such as a copy of the build whose Resources a test has changed.</summary>
		public static string RunBuild(string hostPath, string dataDir, string input, params string[] args)
		{
			Directory.CreateDirectory(dataDir);
			var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardInput = true, UseShellExecute = false };
			psi.ArgumentList.Add(hostPath);
			foreach (string a in args) psi.ArgumentList.Add(a);
			psi.Environment["APM_ROOT_PATH"] = dataDir;
			psi.Environment["ABAASGS_STORE"] = Path.Combine(dataDir, "abaasgs_store.json");
			using (Process p = Process.Start(psi))
			{
				p.StandardInput.Write(input ?? "");
				p.StandardInput.Close();
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output;
			}
		}
	}
}
