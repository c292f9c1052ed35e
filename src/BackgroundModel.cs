using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Which background theme each stage shows, where backgrounds and the ground stand, and which
/// platforms are unlocked (saved with the game, locked again on prestige).
/// </summary>
public class BackgroundModel : Singleton<BackgroundModel>, ISavable<ISavableGlobal>, ISavableGlobal
{
	public int stagesPerTheme = 5;
	public Vector3 backgroundPos = new Vector3(0f, 0f, 20f);
	public Vector3 groundPos = new Vector3(0f, -3f, 0f);
	public Dictionary<PlatformPosition, bool> platformUnlockedDict = new Dictionary<PlatformPosition, bool>();

	void Awake()
	{
		foreach (PlatformPosition platformPosition in Enum.GetValues(typeof(PlatformPosition)))
			platformUnlockedDict[platformPosition] = false;
	}

	public void SaveToSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		saveDict["platformUnlockedDict"] = platformUnlockedDict;
	}

	public void LoadFromSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		Dictionary<PlatformPosition, bool> saved = saveDict.GetValueOrDefault<Dictionary<PlatformPosition, bool>>("platformUnlockedDict");
		if (saved != null)
			foreach (KeyValuePair<PlatformPosition, bool> platform in saved)
				platformUnlockedDict[platform.Key] = platform.Value;
	}

	/// <summary>
	/// The themes follow each other every stagesPerTheme stages and start over after the last.
	/// </summary>
	public BackgroundType GetBackgroundThemeByLevel(int stage, CharacterType characterType)
	{
		Array themes = Enum.GetValues(typeof(BackgroundType));
		int themeIndex = (Math.Max(stage, 1) - 1) / stagesPerTheme;
		return (BackgroundType)themes.GetValue(themeIndex % themes.Length);
	}

	public Vector3 GetBackgroundPos()
	{
		return backgroundPos;
	}

	public Vector3 GetGroundPos()
	{
		return groundPos;
	}
}
