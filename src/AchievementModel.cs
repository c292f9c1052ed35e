using System;
using System.Collections.Generic;

/// <summary>
/// Tracks the player's progress per achievement (gold collected, stage reached, prestiges, skill points...) and
/// the social perks claimed. Saved with the game.
/// </summary>
public class AchievementModel : Singleton<AchievementModel>, ISavable<ISavableGlobal>, ISavableGlobal
{
	public bool facebookLike;
	public bool twitterFollow;

	private Dictionary<AchievementType, AchievementInfo> achievements = new Dictionary<AchievementType, AchievementInfo>();

	public void SaveToSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		foreach (AchievementInfo info in achievements.Values)
		{
			saveDict.Add("progress_" + info.type, (double)info.progress);
		}
		saveDict.Add("facebookLike", facebookLike);
		saveDict.Add("twitterFollow", twitterFollow);
	}

	public void LoadFromSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		foreach (AchievementType type in Enum.GetValues(typeof(AchievementType)))
		{
			GetAchievmentInfo(type).progress = saveDict.GetValueOrDefault("progress_" + type, 0.0);
		}
		facebookLike = saveDict.GetValueOrDefault("facebookLike", false);
		twitterFollow = saveDict.GetValueOrDefault("twitterFollow", false);
	}

	public AchievementInfo GetAchievmentInfo(AchievementType type)
	{
		AchievementInfo info;
		if (!achievements.TryGetValue(type, out info))
		{
			info = new AchievementInfo(type);
			achievements.Add(type, info);
		}
		return info;
	}

	public void AddProgress(AchievementType type, double amount)
	{
		AchievementInfo info = GetAchievmentInfo(type);
		info.progress = info.progress + amount;
	}

	/// <summary>
	/// Sets the progress; with onlyIncrease a lower value leaves it as it is.
	/// </summary>
	public void SetProgress(AchievementType type, double value, bool onlyIncrease = true)
	{
		AchievementInfo info = GetAchievmentInfo(type);
		if (onlyIncrease && value <= info.progress) return;
		info.progress = value;
	}
}
