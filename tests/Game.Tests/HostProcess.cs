using System.Diagnostics;
using System.IO;

namespace Game.Tests
{
	// Starts the console host as its own process, as a person would, and returns what it printed.
	public static class HostProcess
	{
		public static string Run(string input, params string[] args)
		{
			var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardInput = true, UseShellExecute = false };
			psi.ArgumentList.Add(typeof(Program).Assembly.Location);
			foreach (string a in args) psi.ArgumentList.Add(a);
			psi.Environment["PLAYERPREFS_PATH"] = Path.Combine(Path.GetTempPath(), "prefs-" + Path.GetRandomFileName());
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
