using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as GameHost does, each test with a fresh scene, a fresh server and its own save folder.
/// </summary>
public static class TestScene
{
	public static string Start(string saveFolder = null)
	{
		saveFolder = saveFolder ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		GameServer.Reset();
		GameHost.Scene.Build(saveFolder);
		Wait(0.1f);
		return saveFolder;
	}

	/// <summary>Saves and quits, then starts again from the same save folder and server data.</summary>
	public static void Restart(string saveFolder)
	{
		GameHost.Scene.Quit();
		Start(saveFolder);
	}

	public static void Wait(float seconds)
	{
		int frames = Math.Max(1, (int)Math.Round(seconds * 30));
		for (int i = 0; i < frames; i++) GameHost.Scene.Frame();
	}

	/// <summary>The newest active object whose hierarchy path ends with the given name.</summary>
	public static GameObject Find(string name)
	{
		return GameHost.Scene.Find(name);
	}

	public static void Tap(string name)
	{
		GameObject target = Find(name);
		Assert.True(target != null, "no active object " + name);
		Assert.True(target.GetComponent<tk2dUIItem>().SimulateTap(), "tap on " + name + " did nothing");
		Wait(1f / 30f);
	}
}
