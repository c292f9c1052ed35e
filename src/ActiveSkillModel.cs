using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The six active skills: unlocked and upgraded with gold, started with mana (or by a fairy), then Active for
/// their duration, OnCooldown, and Ready again; the timers run each frame. While active a skill gives its effect.
/// Levels and running timers are saved with the game. Data: the ActiveSkillInfo doc.
/// </summary>
public class ActiveSkillModel : Singleton<ActiveSkillModel>, ISavable<ISavableGlobal>, ISavableGlobal
{
	public float baseManaCap = 50;
	public System.Action<ActiveSkillID, SkillStatus> skillStatusChangedDelegate;
	public System.Action<ActiveSkillID, int> skillLevelChangedDelegate;

	private Dictionary<ActiveSkillID, ActiveSkillInfo> skills;
	private float cloneTapTimer;

	private Dictionary<ActiveSkillID, ActiveSkillInfo> Skills
	{
		get
		{
			if (skills == null) ParseSkillInfo();
			return skills;
		}
	}

	void Awake()
	{
		GameController.instance.GameResumeDelegate += GameResumeHandler;
		BonusModel.instance.bonusUpdatedDelegate += BonusUpdatedHandler;
	}

	void OnDestroy()
	{
		if (GameController.instance != null) GameController.instance.GameResumeDelegate -= GameResumeHandler;
		if (BonusModel.instance != null) BonusModel.instance.bonusUpdatedDelegate -= BonusUpdatedHandler;
	}

	void ParseSkillInfo()
	{
		skills = new Dictionary<ActiveSkillID, ActiveSkillInfo>();
		InfoDoc doc = InfoDocs.GetInfoDoc("ActiveSkillInfo");
		for (int i = 0; i < doc.GetRowCount(); i++)
		{
			ActiveSkillInfo info = new ActiveSkillInfo();
			if (!doc.TryGetCell(i, "ActiveSkillID", out info.ID, true)) continue;
			doc.TryGetCell(i, "UnlockLevel", out info.unlockLevel);
			doc.TryGetCell(i, "MaxLevel", out info.maxLevel);
			doc.TryGetCell(i, "BaseCost", out info.baseCost);
			doc.TryGetCell(i, "CostGrowth", out info.costGrowth);
			doc.TryGetCell(i, "BaseAmount", out info.baseAmount);
			doc.TryGetCell(i, "AmountPerLevel", out info.amountPerLevel);
			doc.TryGetCell(i, "BaseMana", out info.baseMana);
			doc.TryGetCell(i, "ManaPerLevel", out info.manaPerLevel);
			doc.TryGetCell(i, "Duration", out info.duration);
			doc.TryGetCell(i, "FairyDuration", out info.fairyDuration);
			doc.TryGetCell(i, "Cooldown", out info.cooldown);
			skills[info.ID] = info;
			RefreshInfo(info);
		}
	}

	public void SaveToSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		foreach (ActiveSkillInfo info in Skills.Values)
		{
			saveDict.Add("level_" + info.ID, info.level);
			saveDict.Add("status_" + info.ID, (int)info.status);
			saveDict.Add("activeTimer_" + info.ID, info.activeTimer);
			saveDict.Add("cooldownTimer_" + info.ID, info.cooldownTimer);
			saveDict.Add("fairy_" + info.ID, info.activatedByFairy);
		}
	}

	public void LoadFromSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		foreach (ActiveSkillInfo info in Skills.Values)
		{
			info.level = saveDict.GetValueOrDefault("level_" + info.ID, 0);
			info.status = (SkillStatus)saveDict.GetValueOrDefault("status_" + info.ID, (int)SkillStatus.Ready);
			info.activeTimer = saveDict.GetValueOrDefault("activeTimer_" + info.ID, 0f);
			info.cooldownTimer = saveDict.GetValueOrDefault("cooldownTimer_" + info.ID, 0f);
			info.activatedByFairy = saveDict.GetValueOrDefault("fairy_" + info.ID, false);
			RefreshInfo(info);
			SetEffect(info, info.status == SkillStatus.Active);
		}
	}

	public ActiveSkillInfo GetSkillInfo(ActiveSkillID id)
	{
		return Skills[id];
	}

	public int GetSkillLevel(ActiveSkillID id)
	{
		return Skills[id].level;
	}

	public bool IsActiveSkillAtMaxLevel(ActiveSkillID id)
	{
		return Skills[id].level >= Skills[id].maxLevel;
	}

	/// <summary>
	/// The skill's effect at a level (0 while locked).
	/// </summary>
	public double GetSkillAmount(ActiveSkillID id, int level)
	{
		ActiveSkillInfo info = Skills[id];
		return level <= 0 ? 0 : info.baseAmount + info.amountPerLevel * (level - 1);
	}

	/// <summary>
	/// The effect the skill gives now; a locked skill started by a fairy works at level 1.
	/// </summary>
	public double GetCurrentSkillAmount(ActiveSkillID id)
	{
		return GetSkillAmount(id, Mathf.Max(1, Skills[id].level));
	}

	/// <summary>
	/// The mana cost at a level (level 1's for a locked skill), less the skill tree's mana bonus for this skill.
	/// </summary>
	public float GetManaCost(ActiveSkillID id, int level)
	{
		double discount = BonusModel.instance.GetBonus(GetManaBonusType(id));
		return Mathf.Max(0f, GetBaseManaCost(id, level) * (float)(1 - discount));
	}

	public float GetCurrentManaCost(ActiveSkillID id)
	{
		return GetManaCost(id, Skills[id].level);
	}

	float GetBaseManaCost(ActiveSkillID id, int level)
	{
		ActiveSkillInfo info = Skills[id];
		return info.baseMana + info.manaPerLevel * (Mathf.Max(1, level) - 1);
	}

	/// <summary>
	/// The mana pool the skills give: a base, and for each unlocked skill its cost at level manaCapPerSkill.
	/// </summary>
	public float GetSkillManaCapAmount()
	{
		float cap = baseManaCap;
		foreach (ActiveSkillInfo info in Skills.Values)
		{
			if (info.level >= 1) cap += GetBaseManaCost(info.ID, ServerVarsModel.manaCapPerSkill);
		}
		return cap;
	}

	public static BonusType GetManaBonusType(ActiveSkillID id)
	{
		switch (id)
		{
		case ActiveSkillID.TapBoost: return BonusType.TapBoostSkillMana;
		case ActiveSkillID.ShadowClone: return BonusType.ShadowCloneSkillMana;
		case ActiveSkillID.CritBoost: return BonusType.CritBoostSkillMana;
		case ActiveSkillID.HelperBoost: return BonusType.HelperBoostSkillMana;
		case ActiveSkillID.BurstDamage: return BonusType.BurstDamageSkillMana;
		default: return BonusType.HandOfMidasSkillMana;
		}
	}

	/// <summary>
	/// One level up (the caller pays). The first level unlocks the skill, Ready to use.
	/// </summary>
	public void UpgradeSkill(ActiveSkillID id)
	{
		ActiveSkillInfo info = Skills[id];
		if (IsActiveSkillAtMaxLevel(id)) return;
		info.level++;
		RefreshInfo(info);
		if (info.status == SkillStatus.Active) SetEffect(info, true);
		if (skillLevelChangedDelegate != null) skillLevelChangedDelegate(id, info.level);
		if (info.level == 1) SetStatus(info, info.status);
	}

	/// <summary>
	/// Starts the skill. The player starts an unlocked, Ready skill (the button has taken the mana); a fairy
	/// starts it whatever its state, for the fairy duration, and it is Ready again afterwards.
	/// </summary>
	public void ActivateSkill(ActiveSkillID id, bool isFairy)
	{
		ActiveSkillInfo info = Skills[id];
		if (!isFairy && (info.level < 1 || info.status != SkillStatus.Ready)) return;
		info.activatedByFairy = isFairy;
		info.activeTimer = info.GetDuration(isFairy);
		info.cooldownTimer = 0;
		if (id == ActiveSkillID.ShadowClone) cloneTapTimer = 0;
		SetEffect(info, true);
		if (id == ActiveSkillID.BurstDamage)
		{
			Singleton<PlayerModel>.instance.DoTapDamage(Singleton<PlayerModel>.instance.currentDamage * GetCurrentSkillAmount(id));
		}
		SetStatus(info, SkillStatus.Active);
	}

	void RefreshInfo(ActiveSkillInfo info)
	{
		info.cost = info.baseCost * Math.Pow(info.costGrowth, info.level);
		info.amount = GetSkillAmount(info.ID, info.level);
		info.manaCost = GetManaCost(info.ID, info.level);
	}

	void SetStatus(ActiveSkillInfo info, SkillStatus status)
	{
		info.status = status;
		if (skillStatusChangedDelegate != null) skillStatusChangedDelegate(info.ID, status);
	}

	/// <summary>
	/// Turns the skill's lasting effect on or off: bonuses for damage, crits, helpers and gold; the clone taps in
	/// Update.
	/// </summary>
	void SetEffect(ActiveSkillInfo info, bool on)
	{
		double amount = on ? GetCurrentSkillAmount(info.ID) : 0;
		string source = "ActiveSkill" + info.ID;
		switch (info.ID)
		{
		case ActiveSkillID.TapBoost:
			BonusModel.instance.SetBonus(source, BonusType.TapDamage, on ? amount - 1 : 0);
			break;
		case ActiveSkillID.CritBoost:
			BonusModel.instance.SetBonus(source, BonusType.CritChance, amount);
			break;
		case ActiveSkillID.HelperBoost:
			BonusModel.instance.SetBonus(source, BonusType.HelperDamage, on ? amount - 1 : 0);
			break;
		case ActiveSkillID.HandOfMidas:
			BonusModel.instance.SetBonus(source, BonusType.HandOfMidasGold, amount);
			break;
		}
	}

	void Update()
	{
		RunTimers(Time.deltaTime);
	}

	void GameResumeHandler(float elapsedTime)
	{
		RunTimers(elapsedTime);
	}

	void RunTimers(float deltaTime)
	{
		foreach (ActiveSkillInfo info in new List<ActiveSkillInfo>(Skills.Values))
		{
			float timeLeft = deltaTime;
			if (info.status == SkillStatus.Active)
			{
				if (info.ID == ActiveSkillID.ShadowClone) CloneTaps(info, Mathf.Min(timeLeft, info.activeTimer));
				info.activeTimer -= timeLeft;
				if (info.activeTimer > 0) continue;
				timeLeft = -info.activeTimer;
				info.activeTimer = 0;
				SetEffect(info, false);
				if (info.activatedByFairy)
				{
					info.activatedByFairy = false;
					SetStatus(info, SkillStatus.Ready);
					continue;
				}
				info.cooldownTimer = info.cooldown;
				SetStatus(info, SkillStatus.OnCooldown);
			}
			if (info.status == SkillStatus.OnCooldown)
			{
				info.cooldownTimer -= timeLeft;
				if (info.cooldownTimer > 0) continue;
				info.cooldownTimer = 0;
				SetStatus(info, SkillStatus.Ready);
			}
		}
	}

	void CloneTaps(ActiveSkillInfo info, float seconds)
	{
		double tapsPerSecond = GetCurrentSkillAmount(info.ID);
		if (tapsPerSecond <= 0) return;
		cloneTapTimer += seconds;
		float tapTime = (float)(1 / tapsPerSecond);
		while (cloneTapTimer >= tapTime)
		{
			cloneTapTimer -= tapTime;
			Singleton<PlayerModel>.instance.DoTapDamage();
		}
	}

	void BonusUpdatedHandler(BonusType bonusType, double amount)
	{
		foreach (ActiveSkillInfo info in Skills.Values)
		{
			if (GetManaBonusType(info.ID) == bonusType) info.manaCost = GetManaCost(info.ID, info.level);
		}
	}
}
