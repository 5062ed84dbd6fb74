// The console start: does what the Unity player does with the boot scene. It creates the boot scene's
// object holding ApmBootScene, reads the input script and runs the stand-in engine's loop.
// Usage: Host [TestMode] [--frames N] [--input FILE] [--scene NAME] [--fps N]   (without --input, a script piped to stdin is read)
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public static int Main(string[] args)
	{
		int frames = 3600;
		double fps = 0;
		string input = null, scene = null;
		for (int i = 0; i < args.Length - 1; i++)
		{
			if (args[i] == "--frames") frames = int.Parse(args[i + 1]);
			if (args[i] == "--input") input = args[i + 1];
			if (args[i] == "--scene") scene = args[i + 1];
			if (args[i] == "--fps") fps = double.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);
		}
		if (input != null) using (var r = File.OpenText(input)) Engine.LoadInput(r);
		else if (Console.IsInputRedirected) Engine.LoadInput(Console.In);

		SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("[scene] " + scene.name);
		Console.WriteLine("[boot] " + string.Join(" ", args));
		// --scene plays that scene instead of the boot scene, as the Unity editor plays the scene it has open.
		if (scene != null) SceneManager.LoadScene(scene);
		else new GameObject("ApmBootScene").AddComponent<ApmBootScene>();
		Engine.Run(frames, fps);
		Console.WriteLine("[end] frame " + Time.frameCount);
		return 0;
	}
}
