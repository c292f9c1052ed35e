using System;
using System.Collections.Generic;

/// <summary>
/// The skill tree: each talent's level and data (the TalentInfo doc), turned into bonuses. The levels are kept
/// by the server (the panel sends upgrades, the sync brings them) and saved with the game.
/// </summary>
public class SkillTreeModel : Singleton<SkillTreeModel>, ISavable<ISavableGlobal>, ISavableGlobal, IServerSave
{
	public const string BonusSource = "SkillTree";
	public int resetCostBase = 50;
	public int resetCostPerLevel = 10;

	public Dictionary<TalentID, int> idToLevelDict = new Dictionary<TalentID, int>(GHComparers.TalentIDComparer);
	public Dictionary<TalentID, Talent> idToSkillDict;
	public Action<TalentID> SkillTreeSkillChangedDelegate;

	// The levels the bonuses were last applied for.
	private Dictionary<TalentID, int> appliedLevels = new Dictionary<TalentID, int>(GHComparers.TalentIDComparer);

	void Awake()
	{
		Init();
	}

	/// <summary>
	/// Reads the talent data once; every talent gets a level (0 when locked).
	/// </summary>
	public void Init()
	{
		if (idToSkillDict != null) return;
		idToSkillDict = new Dictionary<TalentID, Talent>(GHComparers.TalentIDComparer);
		InfoDoc doc = InfoDocs.GetInfoDoc("TalentInfo");
		for (int i = 0; i < doc.GetRowCount(); i++)
		{
			TalentID id;
			if (!doc.TryGetCell(i, "TalentID", out id, true) || id == TalentID.None) continue;
			Talent talent;
			if (!idToSkillDict.TryGetValue(id, out talent))
			{
				talent = new Talent();
				talent.id = id;
				doc.TryGetCell(i, "BonusType", out talent.bonusType);
				doc.TryGetCell(i, "Requirement", out talent.requirement);
				doc.TryGetCell(i, "StageRequirement", out talent.stageRequirement);
				idToSkillDict.Add(id, talent);
			}
			TalentInfoItem item = new TalentInfoItem();
			doc.TryGetCell(i, "UnlockCost", out item.unlockCost);
			doc.TryGetCell(i, "Amount", out item.amount);
			talent.upgradeInfoList.Add(item);
		}
		foreach (TalentID id in idToSkillDict.Keys)
		{
			if (!idToLevelDict.ContainsKey(id)) idToLevelDict[id] = 0;
		}
	}

	public void SaveToSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		foreach (KeyValuePair<TalentID, int> kvp in idToLevelDict)
		{
			saveDict.Add("talent_" + kvp.Key, kvp.Value);
		}
	}

	public void LoadFromSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		Init();
		foreach (TalentID id in idToSkillDict.Keys)
		{
			idToLevelDict[id] = saveDict.GetValueOrDefault("talent_" + id, 0);
		}
		ApplyAllBonuses();
	}

	public void SaveToServer(Dictionary<string, object> saveDict)
	{
	}

	/// <summary>
	/// Takes the server's talent levels ("skills": skill_id, level).
	/// </summary>
	public void LoadFromServer(Dictionary<string, object> saveDict)
	{
		if (!saveDict.ContainsKey("skills")) return;
		Init();
		foreach (object entry in GHTool.GetValueOrEmpty<List<object>>("skills", saveDict))
		{
			Dictionary<string, object> skill = entry as Dictionary<string, object>;
			TalentID id;
			if (skill == null || !GHTool.GetValueOrDefault("skill_id", skill, string.Empty).TryConvert(out id)) continue;
			if (idToLevelDict.ContainsKey(id)) idToLevelDict[id] = GHTool.GetValueOrDefault("level", skill, 0);
		}
		ApplyAllBonuses();
	}

	public void SyncToServer(Dictionary<string, object> saveDict)
	{
		LoadFromServer(saveDict);
	}

	public int GetTalentLevel(TalentID id)
	{
		int level;
		idToLevelDict.TryGetValue(id, out level);
		return level;
	}

	/// <summary>
	/// Skill points for the talent's next level, -1 at the top level.
	/// </summary>
	public int GetCurrentUnlockCost(TalentID id)
	{
		Talent talent = idToSkillDict[id];
		int level = GetTalentLevel(id);
		return level < talent.upgradeInfoList.Count ? talent.upgradeInfoList[level].unlockCost : -1;
	}

	public bool GetSkillCapped(TalentID id)
	{
		return GetTalentLevel(id) >= idToSkillDict[id].upgradeInfoList.Count - 1;
	}

	public bool GetStageReqMet(TalentID id)
	{
		return Singleton<PlayerModel>.instance.GetMaxStageReached() >= idToSkillDict[id].stageRequirement;
	}

	/// <summary>
	/// Diamonds to reset the tree: a base plus a price per talent level bought.
	/// </summary>
	public int GetCurrentResetCost()
	{
		int levels = 0;
		foreach (int level in idToLevelDict.Values) levels += level;
		return resetCostBase + resetCostPerLevel * levels;
	}

	public void ResetSkills()
	{
		foreach (TalentID id in new List<TalentID>(idToLevelDict.Keys))
		{
			idToLevelDict[id] = 0;
		}
		ApplyAllBonuses();
	}

	/// <summary>
	/// Sets the skill tree's bonuses from the talent levels, and tells the listeners of each talent whose level
	/// changed since the last time.
	/// </summary>
	public void ApplyAllBonuses()
	{
		Dictionary<BonusType, double> totals = new Dictionary<BonusType, double>();
		foreach (Talent talent in idToSkillDict.Values)
		{
			double total;
			totals.TryGetValue(talent.bonusType, out total);
			int level = GetTalentLevel(talent.id);
			if (level > 0 && level < talent.upgradeInfoList.Count) total += talent.upgradeInfoList[level].amount;
			totals[talent.bonusType] = total;
		}
		foreach (KeyValuePair<BonusType, double> kvp in totals)
		{
			BonusModel.instance.SetBonus(BonusSource, kvp.Key, kvp.Value);
		}
		foreach (TalentID id in new List<TalentID>(idToLevelDict.Keys))
		{
			int applied;
			appliedLevels.TryGetValue(id, out applied);
			if (applied == idToLevelDict[id]) continue;
			appliedLevels[id] = idToLevelDict[id];
			if (SkillTreeSkillChangedDelegate != null) SkillTreeSkillChangedDelegate(id);
		}
	}
}
