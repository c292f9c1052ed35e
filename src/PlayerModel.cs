/*
 * Holds the player's economy and combat state as one singleton: gold, diamonds, relics, skill
 * points, mana and mana potions, tap level and damage, crit values, improvement tiers and sprite
 * layouts. Each currency is kept as obscured received and spent counters, and its balance is
 * worked out as received minus spent. Server syncs overwrite those counters, while local actions
 * add to them. Awake hooks handlers onto other singleton models, starts repeating loops for
 * currency broadcasts and DPS, and parses layout and improvement data. That parsing must finish
 * before a save is loaded, because loading replays UpgradeToLevel against the improvement table.
 * Changes reach other code through the public Action delegates, several of which fire only once
 * the game is loaded.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Implements the local save-dictionary interface and the server save interface. The local save
/// round-trips almost every counter, while SaveToServer writes only four player-history fields.
/// </summary>
public class PlayerModel: Singleton<PlayerModel>, ISavable<ISavableGlobal>, ISavableGlobal, IServerSave {
	
	///////////Gold///////////
	public ObscuredDouble gold {get; private set;}
	/// <summary>
	/// Mana potion stock is never stored directly. It is derived from these three counters in
	/// GetNumManaPotionsAvailable.
	/// </summary>
	public ObscuredInt manaPotionSpent {get; private set;}
	public ObscuredInt manaPotionRecievedServer {get; private set;}
	public ObscuredInt manaPotionRecievedLocal {get; private set;}
	public ObscuredInt manaPotion;

	public ObscuredInt level {get; private set;}
	public ObscuredDouble currentDamage {get; private set;}
	/// <summary>
	/// A smoothed taps-per-second damage estimate that CalculateDPSLoop rewrites once a second.
	/// </summary>
	public double currentDPS {get; private set;}
	/// <summary>
	/// Dirty flags read by CheckCurrencyLoop, so that many changes in a short time produce a single
	/// broadcast.
	/// </summary>
	private bool goldChangedThisFrame, relicsChangedThisFrame;
	/// <summary>
	/// Subscribers get the new value after each change. Callers should check which of these are
	/// gated on GameController.isGameLoaded before relying on them during loading.
	/// </summary>
	public System.Action<double> GoldChangedDelegate;
	public System.Action<int> DiamondChangedDelegate;
	public System.Action<double> RelicChangedDelegate;
	public System.Action<double> TapDamageChangedDelegate;
	public System.Action<int> LevelChangedDelegate;
	public System.Action<int> ManaPotionChangedDelegate;
	public System.Action<double> ManaChangedDelegate;
	public System.Action<double> ManaCapChangedDelegate;
	public System.Action<double> ManaRegenChangedDelegate;
	public System.Action ManaPotionAvailableDelegate;
	public System.Action<int> SkillPointChangedDelegate;
	public System.Action<double> ImprovementChangedDelegate;
    public double dpsLostToPrestige;
    public double goldLostToPrestige;
    /// <summary>
    /// AddGold increases this on every call, and it is saved and loaded locally.
    /// </summary>
    public double goldSincePrestige;

	//LocalCurrency
	public ObscuredInt diamondSpentLocal{get; private set;}
	/// <summary>
	/// The diamond balance is the sum of the four received counters minus the two spent counters,
	/// floored at zero by Diamonds.
	/// </summary>
	public ObscuredInt diamondSpentServer{get; private set;}
	public ObscuredInt diamondReceivedLocal{get; private set;}
	public ObscuredInt diamondReceivedAchievement{get; private set;}
	public ObscuredInt diamondReceivedServer{get; private set;}
	public ObscuredInt diamondReceivedFairy{get; private set;}
	//
	//ServerCurrency
	public ObscuredDouble relicsSpentServer{get; private set;}
	/// <summary>
	/// Relics and skill points are also received-minus-spent pairs. Adding to either one is done by
	/// lowering its spent counter.
	/// </summary>
	public ObscuredDouble relicsReceivedServer{get; private set;}
	public ObscuredInt skillPointsSpentServer{get; private set;}
	public ObscuredInt skillPointsReceivedServer{get; private set;}
	//

	public int Diamonds => Mathf.Max(0,
		(int)diamondReceivedLocal + diamondReceivedAchievement + diamondReceivedFairy + diamondReceivedServer
                                     -((int)diamondSpentLocal + diamondSpentServer));
	
	/// <summary>
	/// Starts at 50 and is replaced by "fairy_diamonds_max" whenever LoadFromServer finds that key.
	/// </summary>
	public ObscuredInt diamondMaxFairy = 50;

	public double relics => (double)relicsReceivedServer - (double)relicsSpentServer;
	public int skillPoints => skillPointsReceivedServer - skillPointsSpentServer;
	/// <summary>
	/// The stage at which skill points were last collected; GetUncollectedSkillPoints counts
	/// forward from it.
	/// </summary>
	public ObscuredInt lastSkillPointsCollectedStage {get; private set;}

	public int GetNumManaPotionsAvailable()
	{
		// Not clamped, so it is whatever the counters give. Example: 3 local plus 2 server minus 4
		// spent leaves 1 potion.
		return ((int)manaPotionRecievedLocal + (int)manaPotionRecievedServer - (int)manaPotionSpent);
	}

	
	/// <summary>
	/// These three values are filled by RefreshUpgradeUIAmounts. They describe the next upgrade as
	/// the UI offers it: how many levels, its gold cost and the damage gained.
	/// </summary>
	public int upgradeLevel { get; private set; }
	public double upgradeCost { get; private set; }
	public double upgradeDamage { get; private set; }
	/// <summary>
	/// Scaled by the level ratio in UpgradeToLevel and by ModifyBaseDamage, then saved and loaded.
	/// </summary>
	private ObscuredDouble baseDamage;
	
	//*****Mana system
	public float currentMana;
	public float currentManaCap;
	public float currentManaRegen;
	/// <summary>
	/// Seconds of regeneration that happened while mana was already full. Once it reaches
	/// ServerVarsModel.manaPotionTime, a free potion can be collected.
	/// </summary>
	public float manaPotionTimer;
	/// <summary>
	/// The Time.time value at the last mana tick. GameLoadedHandler resets it so the first tick
	/// does not count time from before the load.
	/// </summary>
	private float lastManaUpdateTime;
	private float manaTimerUpdateTime = 1.0f;
	/// <summary>
	/// Makes ManaPotionAvailableDelegate fire only once per filled potion timer.
	/// CollectManaPotionLocal clears it again.
	/// </summary>
	private bool manaPotionAvailableDelegateCalled = false;
	
	//Critical Section
	public float critChance { get; private set; }
	/// <summary>
	/// Crit multipliers start at 1 in Awake and are rebuilt by RefreshCriticalChance from server
	/// values and the CritDamage bonus.
	/// </summary>
	public double critMinMult { get; private set; }
	public double critMaxMult { get; private set; }

	//player history
	public float currentDialogueProgressIndex;
	/// <summary>
	/// default(DateTime) until a save or the server supplies a value.
	/// </summary>
	public DateTime lastViewedDialogue = default(DateTime);
	public bool shopDialogueTournamentWin;
	public bool shopDialogueClanBossDefeat;

	//player newday
	public bool isNewDay { get; private set; }
	
	//Player pixel improvement
	public List<int> improvementLevels { get; private set; }
	/// <summary>
	/// Parallel lists from the improvements sheet: entry i gives a level threshold and the damage
	/// factor applied when that level is reached.
	/// </summary>
	public List<float> improvementAmounts { get; private set; }
	/// <summary>
	/// The index of the next threshold not yet reached, and the product of all factors already
	/// applied. PrestigeHandler and LoadFromSaveDict reset both to 0 and 1.
	/// </summary>
	public int improvementIndex { get; private set; }
	public double improvementBonus { get; private set; }
	/// <summary>
	/// Layout frames grouped by equipment category, then keyed by frame name. ParsePlayerLayout
	/// builds it in Awake.
	/// </summary>
	private Dictionary<EquipmentCategory, Dictionary<string, PlayerLayout>> allPlayerLayout;
	
    DateTime lastTapDamageAccumulatedUpdateTime = DateTime.UtcNow; // last time the tap damage accumulation is reset;
    double tapDamageAccumulated; // damage from taps since last update;
    
    /// <summary>
    /// Every key written here must match a key read in LoadFromSaveDict. The diamond counters use
    /// the short keys dsLo, dsSe, drLo, drAc, drFa and drSe.
    /// </summary>
    public void SaveToSaveDict(SaveDict<ISavableGlobal> saveDict) {
        saveDict.Add("gold", (double)gold);
        saveDict.Add("manaPotionSpent", (int)manaPotionSpent);
        saveDict.Add("manaPotionRecievedLocal", (int)manaPotionRecievedLocal);
        saveDict.Add("manaPotionRecievedServer", (int)manaPotionRecievedServer);
        saveDict.Add("relicsSpentServer", (double)relicsSpentServer);
        saveDict.Add("relicsReceivedServer", (double)relicsReceivedServer);
        saveDict.Add("level", (int)level);
        saveDict.Add("baseDamage", (double)baseDamage);
        saveDict.Add("currentMana", (double)currentMana);
        saveDict.Add("manaPotionTimer", manaPotionTimer);

        saveDict.Add("dsLo", (int)diamondSpentLocal);
        saveDict.Add("dsSe", (int)diamondSpentServer);
        saveDict.Add("drLo", (int)diamondReceivedLocal);
        saveDict.Add("drAc", (int)diamondReceivedAchievement);
        saveDict.Add("drFa", (int)diamondReceivedFairy);
        saveDict.Add("drSe", (int)diamondReceivedServer);
        saveDict.Add("skillPointsReceivedServer", (int)skillPointsReceivedServer);
        saveDict.Add("skillPointsSpentServer", (int)skillPointsSpentServer);
        saveDict.Add("lastSkillPointsCollectedStage", (int)lastSkillPointsCollectedStage);

        // The field is a float but is cast to int here, so any fractional part is lost on save.
        saveDict.Add("currentDialogueProgressIndex", (int)currentDialogueProgressIndex);
        saveDict.Add("lastViewedDialogue", lastViewedDialogue);
        saveDict.Add("dpsLostToPrestige", dpsLostToPrestige);
        saveDict.Add("goldLostToPrestige", goldLostToPrestige);
        saveDict.Add("goldSincePrestige", goldSincePrestige);
    }

    public void LoadFromSaveDict(SaveDict<ISavableGlobal> saveDict) {
        // These resets must come before UpgradeToLevel below. CheckImprovements then rebuilds the
        // improvement bonus from the first threshold up to the loaded level instead of stacking
        // onto old values.
        improvementBonus = 1;
        improvementIndex = 0;
        gold = saveDict.GetValueOrDefault("gold", 0.0);
        manaPotionRecievedLocal = saveDict.GetValueOrDefault("manaPotionRecievedLocal", 0);
        manaPotionRecievedServer = saveDict.GetValueOrDefault("manaPotionRecievedServer", 0);
        manaPotionSpent = saveDict.GetValueOrDefault("manaPotionSpent", 0);
        relicsSpentServer = saveDict.GetValueOrDefault("relicsSpentServer", 0.0);
        relicsReceivedServer = saveDict.GetValueOrDefault("relicsReceivedServer", 0.0);

        baseDamage = saveDict.GetValueOrDefault("baseDamage", 1.0);
        level = saveDict.GetValueOrDefault("level", 1);
        // level already holds the loaded value, so the newLevel/level ratio is 1 and baseDamage
        // keeps its loaded value. The call is made for its side effects: improvements, upgrade UI
        // amounts and current damage.
        UpgradeToLevel(level);
        currentMana = saveDict.GetValueOrDefault("currentMana", 0.0f);
        manaPotionTimer = saveDict.GetValueOrDefault("manaPotionTimer", 0.0f);
        lastSkillPointsCollectedStage = saveDict.GetValueOrDefault("lastSkillPointsCollectedStage", 0);

        diamondSpentLocal = saveDict.GetValueOrDefault("dsLo", 0);
        diamondSpentServer = saveDict.GetValueOrDefault("dsSe", 0);
        diamondReceivedLocal = saveDict.GetValueOrDefault("drLo", 0);
        diamondReceivedAchievement = saveDict.GetValueOrDefault("drAc", 0);
        diamondReceivedFairy = saveDict.GetValueOrDefault("drFa", 0);
        diamondReceivedServer = saveDict.GetValueOrDefault("drSe", 0);

        skillPointsReceivedServer = saveDict.GetValueOrDefault("skillPointsReceivedServer", 0);
        skillPointsSpentServer = saveDict.GetValueOrDefault("skillPointsSpentServer", 0);

        currentDialogueProgressIndex = saveDict.GetValueOrDefault("currentDialogueProgressIndex", 0);
        lastViewedDialogue = saveDict.GetValueOrDefault("lastViewedDialogue", DateTime.Now);
        dpsLostToPrestige = saveDict.GetValueOrDefault("dpsLostToPrestige", 0.0);
        goldLostToPrestige = saveDict.GetValueOrDefault("goldLostToPrestige", 0.0);
        goldSincePrestige = saveDict.GetValueOrDefault("goldSincePrestige", 0.0);
    }

    /// <summary>
    /// Only player-history fields are sent here. LoadFromServer reads currencies from separate
    /// server keys such as "mana_potion_spent" and "relics_spent".
    /// </summary>
    public void SaveToServer(Dictionary<string, object> saveDict) {
        saveDict.Add("currentDialogueProgressIndex", (int)currentDialogueProgressIndex);
        saveDict.Add("lastViewedDialogue", lastViewedDialogue);
        saveDict.Add("dpsLostToPrestige", dpsLostToPrestige);
        saveDict.Add("goldLostToPrestige", goldLostToPrestige);
    }

    /// <summary>
    /// Values missing from the dictionary fall back to the current field values, so a partial
    /// response leaves those fields untouched. The one exception is "mana_potion_received_server",
    /// which falls back to 0 and is then rejected by SetManaPotionsRecievedServer if that would
    /// lower the counter.
    /// </summary>
    public void LoadFromServer(Dictionary<string, object> saveDict) {
        var sd = new ServerResponse(saveDict);

        // Currency
        SyncDiamondsToServer(sd);
        manaPotionRecievedLocal = GHTool.GetValueOrDefault("mana_potion_received_client", saveDict, (int)manaPotionRecievedLocal);
        manaPotionSpent = GHTool.GetValueOrDefault("mana_potion_spent", saveDict, (int)manaPotionSpent);
        // Goes through the setter so a lower server value than the one already held is rejected
        // rather than shrinking the potion count.
        SetManaPotionsRecievedServer(sd.GetValueOrDefault("mana_potion_received_server", 0));

        lastSkillPointsCollectedStage = GHTool.GetValueOrDefault("max_skill_point_stage", saveDict, (int)lastSkillPointsCollectedStage);
        // Don't sync skill points here because player might be in the middle of using them.

        diamondMaxFairy = sd.GetValueOrDefault("fairy_diamonds_max", (int)diamondMaxFairy);

        // Player history stuff
        currentDialogueProgressIndex = sd.GetValueOrDefault("currentDialogueProgressIndex", (int)currentDialogueProgressIndex);
        lastViewedDialogue = sd.GetValueOrDefault("lastViewedDialogue", lastViewedDialogue);
        dpsLostToPrestige = sd.GetValueOrDefault("dpsLostToPrestige", dpsLostToPrestige);
        goldLostToPrestige = sd.GetValueOrDefault("goldLostToPrestige", goldLostToPrestige);

        // Relics are read last and with the same keys as SyncRelics, so calling both gives the
        // same result.
        relicsReceivedServer = GHTool.GetValueOrDefault("relics_received_server", saveDict, (double)relicsReceivedServer);
        relicsSpentServer = GHTool.GetValueOrDefault("relics_spent", saveDict, (double)relicsSpentServer);
    }

    /// <summary>
    /// SyncRelics runs first so it can compare the old relic spend against the new one before
    /// LoadFromServer overwrites it. Reversing the order would hide the change from the artifact
    /// list refresh.
    /// </summary>
    public void SyncToServer(Dictionary<string, object> data) {
        SyncRelics(data, true);
        LoadFromServer(data);
    }

	/// <summary>
	/// Subscribes to the GameController, BonusModel, OptionsController, ActiveSkillModel,
	/// PrestigeModel and HelperModel singletons. Their instances must exist before this Awake runs.
	/// </summary>
	void Awake ()
	{
		GameController.instance.GameLoadedDelegate += GameLoadedHandler;
		GameController.instance.GameResumeDelegate += GameResumeHandler;
		GameController.instance.BonusModelLoadedDelegate += BonusModelLoadedHandler;
		BonusModel.instance.bonusUpdatedDelegate += BonusUpdatedHandler;
		OptionsController.instance.UpgradeAmountChangedDelegate += UpgradeAmountChangedHandler;
		ActiveSkillModel.instance.skillLevelChangedDelegate += SkillLevelChangedHandler;
		PrestigeModel.instance.prestigeDelegate += PrestigeHandler;
        HelperModel.instance.AllHelperDPSChangedDelegate += HelperDPSChangedHandler;
		improvementBonus = 1;
		critMinMult = 1;
		critMaxMult = 1;
        isNewDay = false;
		// CheckCurrencyLoop runs every 0.5 seconds and CalculateDPSLoop every second, both
		// starting at once. The mana timer only starts after GameLoadedHandler.
		InvokeRepeating("CheckCurrencyLoop", 0, 0.5f);
		InvokeRepeating("CalculateDPSLoop", 0, 1f);
		ParsePlayerLayout();
		// The improvement table must be parsed before any UpgradeToLevel call, because
		// CheckImprovements indexes into these lists.
		ParseImprovementsInfo();
	}

	/// <summary>
	/// Removes exactly the handlers added in Awake, so destroyed instances receive no further
	/// callbacks.
	/// </summary>
	void OnDestroy()
	{
		GameController.instance.GameLoadedDelegate -= GameLoadedHandler;
		GameController.instance.GameResumeDelegate -= GameResumeHandler;
		GameController.instance.BonusModelLoadedDelegate -= BonusModelLoadedHandler;
		BonusModel.instance.bonusUpdatedDelegate -= BonusUpdatedHandler;
		OptionsController.instance.UpgradeAmountChangedDelegate -= UpgradeAmountChangedHandler;
		ActiveSkillModel.instance.skillLevelChangedDelegate -= SkillLevelChangedHandler;
		PrestigeModel.instance.prestigeDelegate -= PrestigeHandler;
		HelperModel.instance.AllHelperDPSChangedDelegate -= HelperDPSChangedHandler;
	}

	/// <summary>
	/// Rebuilds every bonus-dependent value once bonuses are available. Before that point, the
	/// values computed during load may not include bonuses.
	/// </summary>
	void BonusModelLoadedHandler()
	{
		RefreshCurrentDamage();
		RefreshCriticalChance();
		RefreshUpgradeUIAmounts();
		RefreshManaCap();
		RefreshManaRegen();
	}

	/// <summary>
	/// CancelInvoke stops a second load from starting a duplicate mana timer that would regenerate
	/// twice as fast.
	/// </summary>
	void GameLoadedHandler ()
	{
		lastManaUpdateTime = Time.time;
		CancelInvoke ("RunManaTimer");
		InvokeRepeating ("RunManaTimer", 0, manaTimerUpdateTime);
	}
	
	/// <summary>
	/// Only recomputes the values that depend on the changed bonus type. Bonus types not listed
	/// here cause no refresh.
	/// </summary>
	void BonusUpdatedHandler (BonusType bonusType, double newVal)
	{
		if (bonusType == BonusType.AllDamage ||
			bonusType == BonusType.TapDamage ||
            bonusType == BonusType.TapDamageFromHelpers)
		{
			RefreshCurrentDamage();
		}
		else if (bonusType == BonusType.CritDamage||
			bonusType == BonusType.CritChance)
		{
			RefreshCriticalChance();
		}
		else if (bonusType == BonusType.ManaPoolCap)
		{
			RefreshManaCap();
		}
		else if (bonusType == BonusType.ManaRegen)
		{
			RefreshManaRegen();
		}
	}

	void UpgradeAmountChangedHandler ()
	{
		RefreshUpgradeUIAmounts();
	}

	/// <summary>
	/// Applies the elapsed time passed by the resume event in one step, including potion timer
	/// progress for mana that overflowed the cap.
	/// </summary>
	void GameResumeHandler (float elapsedTime)
	{
		RunManaTimer (elapsedTime);
	}

	void SkillLevelChangedHandler (ActiveSkillID skillID, int level)
	{
		// A skill at level 1 has just been unlocked. The cap is raised first because AddMana
		// clamps to currentManaCap, and the grant would otherwise be cut to the old cap.
		if (level == 1)
		{
			RefreshManaCap();
			//free mana for new skills
			AddMana(ActiveSkillModel.instance.GetManaCost(skillID, ServerVarsModel.manaCapPerSkill));
		}
	}

	void HelperDPSChangedHandler()
    {
        RefreshCurrentDamage();
    }

	/// <summary>
	/// Resets run progress but leaves diamonds, relics, skill points and potion counters alone.
	/// Nothing is recomputed or broadcast here, so other prestige handlers or later calls must
	/// refresh derived values.
	/// </summary>
	void PrestigeHandler()
	{
		gold = 0;
		level = 1;
		baseDamage = 1;
		currentMana = 0;
		manaPotionTimer = 0;
		improvementIndex = 0;
		improvementBonus = 1;
	}
	
	//*************** Currency ***************
	//**** Gold
	public void AddGold (double amount)
	{
		// Negative amounts are refused so the prestige total and achievement progress only ever
		// grow.
		if (amount < 0)
		{
			GHDebug.LogError ("Call SpendGold if you want to spend!!!");
			return;
		}
		if (!ExceptionHandlerScript.instance.ValidateNumber ("AddGold", amount)) return;
		// Achievement progress is recorded before the gold is added.
		AchievementModel.instance.AddProgress(AchievementType.CollectGold, amount);

		gold += amount;
		goldSincePrestige += amount;
		// No broadcast here. CheckCurrencyLoop sees the flag within 0.5 seconds and then refreshes
		// upgrade amounts and broadcasts once, even after many small adds.
		goldChangedThisFrame = true;
	}

	/// <summary>
	/// showFundingPanel is not read in this method. The spend either fully succeeds or changes
	/// nothing, and a success broadcasts straight away.
	/// </summary>
	public bool SpendGold (double amount, bool showFundingPanel = true)
	{
		if (gold >= amount)
		{
			gold -= amount;
			ValidateGold();
			BroadCastGoldChanged ();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clamps gold to the range 0 to ServerVarsModel.maxGold. It returns false when a clamp
	/// happened, for example gold of -5 becomes 0 and returns false.
	/// </summary>
	public bool ValidateGold ()
	{
		bool result = true;
		if (gold < 0)
		{
			gold = 0;
			result = false;
		}
		else if (gold > ServerVarsModel.maxGold)
		{
			gold = ServerVarsModel.maxGold;
			result = false;
		}
		return result;
	}
	//**** ManaPotion
	public void AddManaPotionLocal (int amount)
	{
		if (amount < 0)
		{
			GHDebug.LogError ("Call SpendManaPotion if you want to spend!!!");
			return;
		}
		if (!ExceptionHandlerScript.instance.ValidateNumber ("AddManaPotion", amount)) return;

        manaPotionRecievedLocal += amount;
		// Listeners hear about the change only after game load, but the counter still rises before
		// that.
		if (ManaPotionChangedDelegate != null && GameController.isGameLoaded) ManaPotionChangedDelegate (GetNumManaPotionsAvailable());
		
	}

	/// <summary>
	/// Only the spent counter grows, so a purchase is never undone by changing the received
	/// counters.
	/// </summary>
	public bool SpendManaPotion (int amount = 1)
	{
		if (GetNumManaPotionsAvailable() >= amount)
		{
            manaPotionSpent += amount;

			if (ManaPotionChangedDelegate != null) ManaPotionChangedDelegate (GetNumManaPotionsAvailable());
			return true;
		}

		return false;
	}

	
	//**** Relics
	public void AddRelics (double amount)
	{
		if (amount<0)
		{
			GHDebug.LogError ("Call SpendRelics if you want to spend!!!");
			return;
		}
		if (!ExceptionHandlerScript.instance.ValidateNumber ("AddRelics", amount)) return;
		// Adding relics lowers the spent counter rather than raising received. For example,
		// received 100 and spent 40 with an add of 10 gives spent 30 and relics 70. Spent can go
		// below zero this way.
		relicsSpentServer -= amount;

		BroadCastRelicsChanged ();

	}

	public bool SpendRelics (double amount)
	{
		if (relics >= amount)
		{
			relicsSpentServer+= amount;
			BroadCastRelicsChanged ();
			return true;
		}
		return false;
	}

    /// <summary>
    /// Missing keys keep the current values. The relic broadcast is always attempted, though it
    /// only reaches listeners after game load.
    /// </summary>
    public void SyncRelics(Dictionary<string, object> saveDict, bool syncArtifactList = false) {
        var currentVal = (double)relicsSpentServer;

		relicsReceivedServer = GHTool.GetValueOrDefault("relics_received_server", saveDict, (double)relicsReceivedServer);
		relicsSpentServer = GHTool.GetValueOrDefault("relics_spent", saveDict, (double)relicsSpentServer);
		BroadCastRelicsChanged();

		//This makes sure artifact screen has accurate data
        if (syncArtifactList && Math.Floor(currentVal) != Math.Floor((double)relicsSpentServer)) ArtifactModel.instance.SyncArtifactList(); 
    }

	//**** Skill Points
	public void AddSkillPoints (int amount)
	{
		if (amount < 0)
		{
			GHDebug.LogError ("Call SpendSkillPoints if you want to spend!!!");
			return;
		}
		if (!ExceptionHandlerScript.instance.ValidateNumber ("AddSkillPoints", amount)) return;
		// Same approach as AddRelics: lowering spent raises skillPoints by amount while received
		// stays as the server set it.
		skillPointsSpentServer -= amount;

		if (SkillPointChangedDelegate != null)
			SkillPointChangedDelegate (skillPoints);
	}

	public bool SpendSkillPoints (int amount)
	{
		if (skillPoints >= amount)
		{
			skillPointsSpentServer+= amount;

			if (SkillPointChangedDelegate != null)
				SkillPointChangedDelegate (skillPoints);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Counts the milestone stages, spaced skillPointsStageDelta apart from skillPointsStageMin,
	/// that were reached since the last collection. Example with min 10 and delta 5: with nothing
	/// collected and max stage 27, (27-10)/5+1 = 4 (stages 10, 15, 20, 25). With last 22, (27-22 +
	/// (22-10)%5)/5 = (5+2)/5 = 1.
	/// </summary>
	public int GetUncollectedSkillPoints()
	{
		int maxStageReached = GetMaxStageReached();
		if (maxStageReached < ServerVarsModel.skillPointsStageMin) return 0;
		int uncollectedStage = 0;
		
		if(lastSkillPointsCollectedStage <= 0){
			uncollectedStage = (maxStageReached - ServerVarsModel.skillPointsStageMin) / ServerVarsModel.skillPointsStageDelta + 1;
		}else{
			uncollectedStage = (maxStageReached - lastSkillPointsCollectedStage + (lastSkillPointsCollectedStage - ServerVarsModel.skillPointsStageMin) % ServerVarsModel.skillPointsStageDelta)/ServerVarsModel.skillPointsStageDelta;
		}
		return uncollectedStage;
	}

	/// <summary>
	/// maxStage is taken before the request and stored on success, so the saved stage matches the
	/// stage sent to the server even if the player advances while waiting.
	/// </summary>
	public void CollectSkillPoints(Action onSuccess = null, Action<string> onFail = null)
	{
        var maxStage = GetMaxStageReached();
        ServerAPI.CollectSkillPoint(maxStage, (result) => {
            if (result.IsSuccess) {
                lastSkillPointsCollectedStage = maxStage;
                var startPoint = skillPoints;
                SyncSkillPoints(result.GetData());
                // The reward animation shows only the net gain produced by the server sync; it
                // does not show a count computed on the client.
                var gainedPoints = skillPoints - startPoint;
                if (gainedPoints > 0) {
                    var aniInfo = new RewardAnimationInfo(RewardAnimationType.SkillPoint,
                        gainedPoints + " " + LocalizationModel.GetLocalizedString("SKILL_POINT"), null, null);
                    RewardAnimationController.instance.DoRewardAnimation(aniInfo);
                }
                if (onSuccess != null) onSuccess();
            }
            else {
                if (onFail != null) onFail(result.ErrorCode);
            }
        });
    }

    public void SyncSkillPoints(Dictionary<string, object> response ){
		// Both keys must be present, otherwise nothing changes. The delegate fires only when the
		// balance actually moved.
		if (response.ContainsKey("skill_points_received") && response.ContainsKey("skill_points_spent"))
		{
			var beforeSkillPoints = this.skillPoints;

			skillPointsReceivedServer = GHTool.GetValueOrDefault("skill_points_received", response, 0);
			skillPointsSpentServer = GHTool.GetValueOrDefault("skill_points_spent", response, 0);
			// The achievement tracks total skill points ever received, not the current balance.
			AchievementModel.instance.SetProgress(AchievementType.TotalSkillPoints, skillPointsReceivedServer, false);
			// If the value changed from collecting skill point

			if (SkillPointChangedDelegate != null && skillPoints != beforeSkillPoints ){
				SkillPointChangedDelegate(skillPoints);
			}
		}
	}

	//**** To be called by checkCurrencyLoop
	void CheckCurrencyLoop ()
	{
		if (goldChangedThisFrame)
		{
			goldChangedThisFrame = false;
			RefreshUpgradeUIAmounts();
			BroadCastGoldChanged ();
		}

		if (relicsChangedThisFrame)
		{
			relicsChangedThisFrame = false;
			BroadCastRelicsChanged();
		}
	}

	void BroadCastGoldChanged ()
	{
		if (GoldChangedDelegate != null && GameController.isGameLoaded)
			GoldChangedDelegate ((double)gold);
	}

	void BroadCastRelicsChanged ()
	{
		if (RelicChangedDelegate != null && GameController.isGameLoaded)
			RelicChangedDelegate (relics);
	}

	/// <summary>
	/// Starts from the ReachStage achievement progress. If the player is standing on that stage
	/// with its boss beaten, the next stage counts as reached.
	/// </summary>
	public int GetMaxStageReached ()
	{
		int maxStageReached = (int)(double)AchievementModel.instance.GetAchievmentInfo(AchievementType.ReachStage).progress;
		
		var stageLogic = StageLogicController.instance.mainStageLogic;
		if (maxStageReached == stageLogic.currentStage && stageLogic.bossDefeated) {
			maxStageReached = stageLogic.GetNextStage();
		}
		
		return maxStageReached;
	}
	
	public void RefreshManaCap()
	{
		double oldManaCap = currentManaCap;
		// Cap = skill mana cap + ManaPoolCap bonus. Current mana is not reduced here if the cap
		// drops.
		currentManaCap = ActiveSkillModel.instance.GetSkillManaCapAmount() + (float)BonusModel.instance.GetBonus(BonusType.ManaPoolCap);

		if (ManaCapChangedDelegate != null && currentManaCap != oldManaCap)
		{
			ManaCapChangedDelegate(currentManaCap);
		}
	}
	
	public void RefreshManaRegen()
	{
		double oldManaRegen = currentManaRegen;
		// Both server base and bonus are per minute and are turned into per second. Example: a
		// base of 3 and a bonus of 0.6 give 0.05 + 0.01 = 0.06 mana per second.
		currentManaRegen = (float)(ServerVarsModel.manaRegenBaseInMinutes/60.0f + BonusModel.instance.GetBonus(BonusType.ManaRegen)/60.0);
		
		if (ManaRegenChangedDelegate != null && currentManaRegen != oldManaRegen)
		{
			ManaRegenChangedDelegate(currentManaRegen);
		}
	}
	
	public void RefillMana()
	{
		AudioController.instance.PlaySound(SoundEnum.ManaRegen, AudioGroupEnum.SoundEffects);
		// Passes the gap between cap and current mana to the HUD strip effect; currentMana itself
		// is not changed here.
		HUD.instance.SpawnManaStrips (HUD.instance.transform.position, PlayerModel.instance.currentManaCap - PlayerModel.instance.currentMana);
	}

	/// <summary>
	/// Sets mana without clamping to the cap.
	/// </summary>
	public void SetCurrentMana(float manaAmount)
	{
		currentMana = manaAmount;
		if (ManaChangedDelegate != null) 
		{
			ManaChangedDelegate(currentMana);
		}
	}
	
	public void AddMana(float amount)
	{
		if (amount < 0)
		{
			GHDebug.LogError ("can't add -amount to mana, write a spend mana method instead");
			return;
		}
		
		currentMana += amount;
		
		// Clamped to the cap, so any amount beyond the free space is lost.
		if (currentMana > currentManaCap)
		{
			currentMana = currentManaCap;
		}
		
		
		if (ManaChangedDelegate != null) 
		{
			ManaChangedDelegate(currentMana);
		}
	}
	
	/// <summary>
	/// Driven by InvokeRepeating every manaTimerUpdateTime seconds after load. It measures real
	/// Time.time since the previous tick rather than assuming exactly one second.
	/// </summary>
	public void RunManaTimer ()
	{
		float timeElapsed = Time.time - lastManaUpdateTime;
		lastManaUpdateTime = Time.time;
		RunManaTimer(timeElapsed);
	}
	
	
	/// <summary>
	/// When regeneration would pass the cap, the time left after filling goes to the potion timer.
	/// Example: mana 8, cap 10, regen 0.5/s, 10 s elapsed gives new mana 10, and the potion timer
	/// gains 10 - (10-8)/0.5 = 6 seconds.
	/// </summary>
	public void RunManaTimer(float timeElapsed)
	{
		float manaRegenValue = currentManaRegen;
		float manaGenerated = timeElapsed * manaRegenValue;
		float newMana = currentMana + manaGenerated;
		if (newMana > currentManaCap)
		{
			newMana = currentManaCap;
			// Overflow time counts toward a free potion only while the server allows free potions;
			// otherwise it is discarded.
			if (ServerVarsModel.canGetFreeManaPotion)
				manaPotionTimer += timeElapsed - (currentManaCap - currentMana)/manaRegenValue;
		}
		
		if (currentMana != newMana)
		{
			currentMana = newMana;
			if (ManaChangedDelegate != null) 
			{
				ManaChangedDelegate(currentMana);
			}
		}
		
		// Fires once when the timer first reaches manaPotionTime. It stays quiet until
		// CollectManaPotionLocal resets both the timer and the flag.
		if (!manaPotionAvailableDelegateCalled)
		{
			if (manaPotionTimer >= ServerVarsModel.manaPotionTime)
			{
				manaPotionAvailableDelegateCalled = true;
				if (ManaPotionAvailableDelegate != null) ManaPotionAvailableDelegate();
			}
		}
	}

	/// <summary>
	/// The server counter may only grow. For example, holding 5 and setting 4 logs an error and is
	/// ignored, while setting 5 again is accepted.
	/// </summary>
	public void SetManaPotionsRecievedServer(int amount)
	{
		if (amount < 0 || amount < manaPotionRecievedServer)
		{
			GHDebug.LogError ("Cannot Set manaPotionRecievedServer to " + amount + "as it is either less than 0 or less than previous manaPotionRecievedServer amount of " + manaPotionRecievedServer);
			return;
		}
		if (!ExceptionHandlerScript.instance.ValidateNumber ("SetManaPotionsRecievedServer", amount)) return;
		manaPotionRecievedServer = amount;
		if (ManaPotionChangedDelegate != null && GameController.isGameLoaded) ManaPotionChangedDelegate (GetNumManaPotionsAvailable());
	}
	public void SetManaPotionsRecievedLocal(int amount)
	{
		if (amount < 0 || amount < manaPotionRecievedLocal)
		{
			GHDebug.LogError ("Cannot Set manaPotionRecievedLocal to " + amount + "as it is either less than 0 or less than previous manaPotionRecievedLocal amount of " + manaPotionRecievedLocal);
			return;
		}
		// The validation is applied to the current counter rather than to the new amount.
		if (!ExceptionHandlerScript.instance.ValidateNumber ("SetManaPotionsRecievedLocal", manaPotionRecievedLocal)) return;
		manaPotionRecievedLocal = amount;
		if (ManaPotionChangedDelegate != null && GameController.isGameLoaded) 
			ManaPotionChangedDelegate (GetNumManaPotionsAvailable());
	}

    /// <summary>
    /// Zero or negative amounts are ignored silently here, unlike AddManaPotionLocal, which logs
    /// them.
    /// </summary>
    public void AddServerManaPotion(int amount)
    {
        if (amount > 0 && ExceptionHandlerScript.instance.ValidateNumber("AddManaPotion", amount))
        {
            manaPotionRecievedServer += amount;
            // Broadcast mana changed if the game was loaded. Use could buy when game was not loaded (when doing overnight purchases).
            // We still save and ExceptionHandler still check this later.
            if (ManaPotionChangedDelegate != null && GameController.isGameLoaded) ManaPotionChangedDelegate(GetNumManaPotionsAvailable());
        }
    }

	public void SetManaPotionsSpent(int amount)
	{
		if (amount < 0 || amount < manaPotionSpent)
		{
			GHDebug.LogError ("Cannot Set manaPotionSpent to " + amount + "as it is either less than 0 or less than previous manaPotionSpent amount of " + manaPotionSpent);
			return;
		}
		// As in the local setter, the current spent counter is the value validated.
		if (!ExceptionHandlerScript.instance.ValidateNumber ("SetManaPotionsSpent", manaPotionSpent)) return;
		manaPotionSpent = amount;
		if (ManaPotionChangedDelegate != null && GameController.isGameLoaded) 
			ManaPotionChangedDelegate (GetNumManaPotionsAvailable());
	}

	/// <summary>
	/// Spends all or nothing: with 3 mana, asking for 5 returns false and leaves mana at 3.
	/// </summary>
	public bool UseMana(float manaAmount)
	{
		if (currentMana >= manaAmount)
		{
			currentMana -= manaAmount;
			if (ManaChangedDelegate != null) 
			{
				ManaChangedDelegate(currentMana);
			}
			return true;
		}
		return false;
	}
	
	public bool CheckEnoughMana(double manaAmount)
	{
		return currentMana >= manaAmount;
	}
	
	/// <summary>
	/// Resetting the timer and the flag together re-arms the one-shot availability notice for the
	/// next potion.
	/// </summary>
	public bool CollectManaPotionLocal()
	{
		if (manaPotionTimer >= ServerVarsModel.manaPotionTime)
		{
			manaPotionTimer = 0;
			manaPotionAvailableDelegateCalled = false;
			
			HUD.instance.SpawnManaBottle(HUD.instance.manaPotionButton.transform.position);
			AddManaPotionLocal(1);
			
			return true;
		}
		else return false;
	}
	
	//*************** Diamond ***************	
	public int GetDiamondsReceived()
	{
		// Sums the raw counters without the zero floor used by Diamonds.
		return (int)diamondReceivedLocal + diamondReceivedAchievement + diamondReceivedFairy + diamondReceivedServer;
	}

	public int GetDiamondsSpent()
	{
		return diamondSpentLocal + diamondSpentServer;
	}

	/// <summary>
	/// Overwrites the counter and sends no broadcast, so listeners keep the old balance until the
	/// next diamond change.
	/// </summary>
	public void SetDiamondReceivedAchievement (int count)
	{
		diamondReceivedAchievement = count;
	}

	public void SetDiamondReceivedFairy (int count)
	{
		diamondReceivedFairy = count;
	}

	/// <summary>
	/// Overwrites and floors at zero without broadcasting.
	/// </summary>
	public void SetDiamondSpentServer (int iServerCount)
	{
		diamondSpentServer = iServerCount;
		if (diamondSpentServer < 0) diamondSpentServer = 0;
	}

	/// <summary>
	/// Floors the spent counter at zero, so refunding more than was spent gives no extra diamonds.
	/// </summary>
	public void RefundDiamondSpentServer (int count)
	{
		diamondSpentServer -= count;
		if (diamondSpentServer < 0) diamondSpentServer = 0;
		if (DiamondChangedDelegate != null) DiamondChangedDelegate(Diamonds);
	}

	public void RefundDiamondSpentLocal (int count)
	{
		diamondSpentLocal -= count;
		if (diamondSpentLocal < 0) diamondSpentLocal = 0;
		if (DiamondChangedDelegate != null) DiamondChangedDelegate(Diamonds);
	}

	/// <summary>
	/// valueChanged is worked out before anything is assigned. When animating an increase, this
	/// field is not assigned here; the difference is handed to AddDiamondsWithAnimation instead.
	/// </summary>
	public void SetDiamondReceivedServer (int iServerCount, bool withAnimation = false)
	{
		bool valueChanged = false;
		if (diamondReceivedServer != iServerCount)
		{
			valueChanged = true;
		}

		if (withAnimation && iServerCount > diamondReceivedServer)
			AddDiamondsWithAnimation(iServerCount - diamondReceivedServer, DiamondTransactionType.Server);
		else 
			diamondReceivedServer = iServerCount;

		if (valueChanged && DiamondChangedDelegate != null) DiamondChangedDelegate(Diamonds);
	}

	/// <summary>
	/// Zero is ignored. Negative amounts only raise an alert in test mode and are never applied.
	/// </summary>
	public void AddDiamonds (int iAmount, DiamondTransactionType iDiamondTransactionType)
	{
		if (iAmount > 0)
		{
			// Each transaction type adds to its own received counter so that server syncs can
			// replace one source without touching the others.
			switch (iDiamondTransactionType)
			{
				case DiamondTransactionType.Achievement:
					diamondReceivedAchievement += iAmount;
					break;
				case DiamondTransactionType.Local:
					diamondReceivedLocal += iAmount;
					break;
				case DiamondTransactionType.Server:
					diamondReceivedServer += iAmount;
					break;
				case DiamondTransactionType.Fairy:
					diamondReceivedFairy += iAmount;
					break;
			}

			if (DiamondChangedDelegate != null) DiamondChangedDelegate(Diamonds);
		}
		else if (iAmount < 0 && GameModel.isTestMode)
		{
			PanelModel.instance.CreateAlertPanel("Can't add negative diamond!!", string.Empty);
		}
	}

	public void AddDiamondsWithAnimation(int iAmount, DiamondTransactionType iDiamondTransactionType)
	{
		var pos = PlayerController.instance.playerSprite.transform.localPosition;
		this.AddDiamondsWithAnimation(iAmount, iDiamondTransactionType, pos);
	}
	/// <summary>
	/// Broadcasts the current balance first, then hands the amount to DiamondsQueue split across
	/// several flying diamonds.
	/// </summary>
	public void AddDiamondsWithAnimation(int iAmount, DiamondTransactionType iDiamondTransactionType, Vector3 uiPosition)
	{
		if (iAmount > 0)
		{
			if (DiamondChangedDelegate != null) DiamondChangedDelegate(Diamonds);
			
			// The number of flying diamonds grows with the magnitude of the amount and is kept
			// between 1 and 25. Example: 100 gives floor(2*5)+1 = 11 diamonds, 9 each, so 99 is
			// split across them and the remaining 1 flies on its own.
			int pfCount = (int)Mathf.Floor((int)(Math.Log10(iAmount) * 5)) + 1;
			int diamondCap = 25;
			pfCount = Mathf.Clamp(pfCount, 1, diamondCap);
			int amountPerDiamond = iAmount / pfCount;
			int splitAmount = amountPerDiamond * pfCount;
			int remainderAmount = iAmount - splitAmount;

			Vector3 worldPos = uiPosition;
			worldPos.z = -26f;
			DiamondsQueue.FlyInHUD(splitAmount, worldPos, iDiamondTransactionType, pfCount);
			DiamondsQueue.FlyInHUD(remainderAmount, worldPos, iDiamondTransactionType, 1);
		}
		else if (iAmount < 0 && GameModel.isTestMode)
		{
			PanelModel.instance.CreateAlertPanel("Can't add negative diamond!!", string.Empty);
		}
	}
	
	/// <summary>
	/// Only Local and Server spends change a counter. Other transaction types leave the balance
	/// unchanged but still broadcast.
	/// </summary>
	public void SpendDiamonds (int iAmount, DiamondTransactionType iDiamondTransactionType)
	{
		if (iAmount > 0)
		{
			switch (iDiamondTransactionType)
			{
				case DiamondTransactionType.Local:
				diamondSpentLocal += iAmount;
					break;
				case DiamondTransactionType.Server:
				diamondSpentServer += iAmount;
					break;
			}

			if (DiamondChangedDelegate != null) DiamondChangedDelegate(Diamonds);
		}
		else if (iAmount < 0 && GameModel.isTestMode)
		{
			PanelModel.instance.CreateAlertPanel("Can't spend negative diamond!!", string.Empty);
		}
	}

	public bool CheckEnoughDiamonds (int amountNeeded)
	{
		if (amountNeeded > Diamonds)
		{
			return false;
		}
		else
		{
			return true;
		}
	}

	/// <summary>
	/// Opens the funding panel with the full amount needed, not the shortfall, and returns false.
	/// </summary>
	public bool CheckEnoughDiamondsShowPanel (int amountNeeded, PurchaseType purchaseType, string itemName = "")
	{
		if (amountNeeded > Diamonds)
		{
			if (GameModel.isTestMode) GHDebug.Log("Not enough diamond. Need " + (amountNeeded - Diamonds) + " more.");

			PanelModel.instance.CreateFundingPanel(amountNeeded, purchaseType, itemName);
			return false;
		}
		else
		{
			return true;
		}
	}

	/// <summary>
	/// spent holds the result of the check; diamonds are deducted only when it is true.
	/// </summary>
	public bool CheckEnoughDiamondsThenSpend (int amountNeeded, DiamondTransactionType iDiamondTransactionType, PurchaseType purchaseType, string itemString = "", bool showFundingPanel = true)
	{
		bool spent = false;
		if (showFundingPanel)
			spent = CheckEnoughDiamondsShowPanel(amountNeeded, purchaseType, itemString);
		else
			spent = CheckEnoughDiamonds(amountNeeded);
		if (spent)
		{
			SpendDiamonds(amountNeeded, iDiamondTransactionType);
		}
		return spent;
	}


	/// <summary>
	/// Queued flying diamonds are recycled before the counters are replaced. Each local-side
	/// counter changes only if its key is present.
	/// </summary>
	public void SyncDiamondsToServer (ServerResponse result, bool showDiamondFlying = false)
	{
		DiamondsQueue.instance.RecycleAll();
		
		if (result.ContainsKey("diamond_spent_local")){
			diamondSpentLocal = result.GetValueOrDefault("diamond_spent_local", diamondSpentLocal);
		}
		
		if (result.ContainsKey("diamond_spent_server")){
			diamondSpentServer = result.GetValueOrDefault("diamond_spent_server", diamondSpentServer);
		}
		
		if (result.ContainsKey("diamond_received_local")){
			diamondReceivedLocal = result.GetValueOrDefault("diamond_received_local", diamondReceivedLocal);
		}
		
		if (result.ContainsKey("diamond_received_achievement")){
			diamondReceivedAchievement = result.GetValueOrDefault("diamond_received_achievement", diamondReceivedAchievement);
		}

		if (result.ContainsKey("diamond_received_fairy")){
			diamondReceivedFairy = result.GetValueOrDefault("diamond_received_fairy", diamondReceivedFairy);
		}

		// For the server-received counter a missing key keeps the current value. An increase may
		// instead be animated, and in that case the field is not assigned here.
		var newServerVal = result.GetValueOrDefault("diamond_received_server", diamondReceivedServer);
		if (showDiamondFlying && newServerVal > diamondReceivedServer){
			AddDiamondsWithAnimation(newServerVal - diamondReceivedServer, DiamondTransactionType.Server);
		}else {
			diamondReceivedServer = newServerVal;
		}

		if (DiamondChangedDelegate != null) DiamondChangedDelegate (Diamonds);
	}
	
	public int LocalDiamondsToCollect()
	{
		// The local diamond allowance minus what has already been received locally. Example: an
		// allowance of 16 with 12 received leaves 4.
		return GetMaxLocalDiamond() - diamondReceivedLocal;
	}
	
	/// <summary>
	/// Unregistered players get 0. Otherwise the allowance is base + increment per whole day since
	/// registration, with negative day counts treated as 0. Example: base 10, increment 2, 3.9 days
	/// gives 10 + 2*3 = 16.
	/// </summary>
	int GetMaxLocalDiamond()
	{
		var result = 0;

		if (AccountModel.instance.IsPlayerRegistered) {
			var daysSinceRegistered = (int)(GHTime.currentTimeUTC - AccountModel.instance.registeredTime).TotalDays;
			if (daysSinceRegistered < 0) daysSinceRegistered = 0;
			result = ServerVarsModel.localDiamondRewardBase + ServerVarsModel.localDiamondRewardInc * daysSinceRegistered;
		}

		return result;
	}

	//*************** Level & Damage ***************
	public void Upgrade()
	{
		// Buys the number of levels last computed by RefreshUpgradeUIAmounts. The cost is
		// recomputed without the display rounding applied there.
		Upgrade(upgradeLevel);
	}

	/// <summary>
	/// Gold is spent before the level changes, so a failed spend leaves the level untouched.
	/// </summary>
	void Upgrade(int numLevels = 1)
	{
		if (numLevels > 0)
		{
			double upgradeCost = GetUpgradeCost(numLevels);
			if (SpendGold(upgradeCost, true))
			{
				UpgradeToLevel(level + numLevels);	
			}
			else
			{
				GHDebug.LogError("not enough money");
			}
		}
	}

	/// <summary>
	/// baseDamage is kept proportional to level. Example: going from level 4 to 6 with baseDamage 2
	/// gives 3.
	/// </summary>
	void UpgradeToLevel(int newLevel)
	{
		if (level > 0)
		{
			baseDamage *= ((double)newLevel /(double) level);
		}
		level = newLevel;
		// Improvements are applied before the damage refresh, so currentDamage already includes
		// any new improvement factor.
		CheckImprovements();
		RefreshUpgradeUIAmounts();
		RefreshCurrentDamage();
		
		if (LevelChangedDelegate != null && GameController.isGameLoaded) LevelChangedDelegate(level);
	}
	
	/// <summary>
	/// Starts from the number of levels gold can buy. Non-Max settings cap that at the option's
	/// integer value. With rounding on, the count is adjusted so the target level lands on a round
	/// number.
	/// </summary>
	public void RefreshUpgradeUIAmounts()
	{
		// Under Level 1
		if (level <1)
		{
			upgradeLevel = 1;
		}
		else
		{
			var upgradeAmount = (int)OptionsController.instance.upgradeAmount;
			upgradeLevel = GetMaxNumUpgrades();

			// Round down the upgradeLevel, if that won't cost over gold
			if(OptionsController.instance.upgradeAmount !=  UpgradeAmount.UpgradeMax &&
			   upgradeLevel > upgradeAmount)
			{
				// Rounds the affordable count down to the chosen option amount when more levels
				// than that are affordable.
				upgradeLevel = upgradeAmount;
			}
			// Let us talk about 0 1 2 3 4 5 6 7 8 9 10
			// Let's assume player is on level 5678687
			// Let's perfect level = 5678690
			// =========================
			// For MAX
			// 	If 5678687 - 5678690 > 100, we assume we are doing 100 level upgrades to prevent single upgrade animation, so dif= 100 upgrade per iteration
			//	Else we are only doing 10, so dif = 10 upgrade per iteration
			// For other situation
			// 	dif = numLvlUpgrade - currentLevel % numLvlUpgrade ie upgrade 4 -> 3, upgrade 10 -> 4- ...
			if (OptionsController.instance.roundUpgrades)
			{
				if (OptionsController.instance.upgradeAmount ==  UpgradeAmount.UpgradeMax)
				{
					var floorLevel = level + upgradeLevel;
					if (floorLevel < 100)
					{
						// Rounds the target down to a multiple of 10 when below level 100.
						// Example: level 7 with 45 affordable gives 45 - (52%10) = 43, reaching
						// level 50. A result under 10 is raised to 10 even if gold cannot cover
						// it.
						upgradeLevel = upgradeLevel - (upgradeLevel + level) % 10;
						if (upgradeLevel < 10) upgradeLevel = 10;
					}
					else
					{
						// The same rounding in steps of 100 once the target reaches 100 or more.
						upgradeLevel = upgradeLevel - (upgradeLevel + level) % 100;
						if (upgradeLevel < 100) upgradeLevel = 100;
					}
				}
				else upgradeLevel = upgradeAmount  - level % upgradeAmount;
			}
		}
			
		if (upgradeLevel <1)
		{
			
			upgradeLevel = 1;
		}
		// Cost and damage are computed for the final count even when that count costs more than
		// the gold held.
		upgradeCost = GetUpgradeCost(upgradeLevel);
		if (upgradeCost < 1000)
		{
			// Rounding up applies only to costs under 1000.
			upgradeCost = Math.Ceiling(upgradeCost);
		}
		upgradeDamage = GetCurrentDamageFromLevel(level + upgradeLevel) - GetCurrentDamageFromLevel(level);
	}


	/// <summary>
	/// Same outputs as RefreshUpgradeUIAmounts, chosen by a switch on the option. Upgrade10 and
	/// Upgrade100 round to the next multiple when rounding is on. Max uses the affordable count
	/// with the same 10 or 100 rounding. Any other option keeps its integer value.
	/// </summary>
	public void RefreshUpgradeUIAmounts_OLD()
	{
		int shownUpgradeAmount = (int)OptionsController.instance.upgradeAmount;
		upgradeLevel = shownUpgradeAmount;
		switch (OptionsController.instance.upgradeAmount)
		{
		case UpgradeAmount.Upgrade10:
		case UpgradeAmount.Upgrade100:
			{
				if (OptionsController.instance.roundUpgrades)
				{
					upgradeLevel = shownUpgradeAmount - level % shownUpgradeAmount;
				}
				break;
			}
		case UpgradeAmount.UpgradeMax:
			{
				upgradeLevel = GetMaxNumUpgrades();
				if (upgradeLevel < 1)
				{
					upgradeLevel = 1;
				}
				if (OptionsController.instance.roundUpgrades)
				{
					var floorLevel = level + upgradeLevel;
					if (floorLevel < 100)
					{
						upgradeLevel = upgradeLevel - (upgradeLevel + level) % 10;
						if (upgradeLevel < 10) upgradeLevel = 10;
					}
					else
					{
						upgradeLevel = upgradeLevel - (upgradeLevel + level) % 100;
						if (upgradeLevel < 100) upgradeLevel = 100;
					}
				}
				break;
			}
		}
		if (upgradeLevel < 1)
		{
			upgradeLevel = 1;
		}
		upgradeCost = GetUpgradeCost(upgradeLevel);
		if (upgradeCost < 1000)
		{
			upgradeCost = Math.Ceiling(upgradeCost);
		}
		upgradeDamage = GetCurrentDamageFromLevel(level + upgradeLevel) - GetCurrentDamageFromLevel(level);
	}
	
	public double GetUpgradeCost(int deltaLevels)
	{
		return GetUpgradeCost((int)level, deltaLevels);
	}
	
	/// <summary>
	/// Geometric series sum: base times growth^k for each k from currentLevel to
	/// currentLevel+deltaLevels-1. Example: growth 1.1, base 10, level 1, two levels gives
	/// 10*(1.331-1.1)/0.1 = 23.1, which equals 11 + 12.1.
	/// </summary>
	public double GetUpgradeCost(int currentLevel, int deltaLevels)
	{
		var x = ServerVarsModel.playerUpgradeCostGrowth;
		var x1 = Math.Pow(x, (currentLevel + deltaLevels));
		var x0 = Math.Pow(x, currentLevel);
		var upgradeCost = ServerVarsModel.playerUpgradeCostBase * (x1 - x0) / (x - 1);
		return upgradeCost;
	}
	
	
	
	int GetMaxNumUpgrades()
	{
		return GetMaxNumUpgrades((int)level, (double)gold);
	}
	
	/// <summary>
	/// Inverts GetUpgradeCost: growth^(level+n) = gold*(growth-1)/base + growth^level, then n = log
	/// of that base growth minus level, truncated. Example: with the 23.1 gold from the cost
	/// example this gives about 2. Gold below one level's cost gives 0.
	/// </summary>
	int GetMaxNumUpgrades(int currentLevel, double gold)
	{
		var x = ServerVarsModel.playerUpgradeCostGrowth;
		//40M = x^currentLevel * x^(deltaLevel) - x^currentLevel /(x-1) * x
		//(x^x currentLevel * (x^deltaLevel - 1)/(x - 1)) * x = gold
		//(x^deltaLevel - 1) = (gold * (x - 1))/(x^currentLevel * x)
		//x^deltaLevel = (gold * (x - 1) + x^currentLevel)/(x^currentLevel)
		var logSubNum = gold * (x - 1) / ServerVarsModel.playerUpgradeCostBase + Math.Pow((float)x, currentLevel);
		var deltaLevels = (int)(Math.Log(logSubNum) / Math.Log(x) - currentLevel);
		return deltaLevels;
	}
	
	/// <summary>
	/// A multiplier of 1 still triggers a damage refresh.
	/// </summary>
	public void ModifyBaseDamage(double multiplier)
	{
		SetBaseDamage(baseDamage * multiplier);
	}

	void SetBaseDamage(double newBaseDamage)
	{
		baseDamage = newBaseDamage;
		
		RefreshCurrentDamage();
	}
	
	/// <summary>
	/// Zero or negative amounts count as currentDamage. This only feeds the DPS estimate and does
	/// not hit anything itself.
	/// </summary>
	public void DoTapDamage (double iAmount  = 0)
	{
        if (iAmount <= 0) iAmount = currentDamage;
        tapDamageAccumulated += iAmount;
	}
	
	public void DoTapMana ()
	{
		// Needs a positive ManaTapRegen bonus and a random roll at or below chanceForManaSteal.
		// The mana gained equals the bonus value and is still clamped by AddMana.
		if (BonusModel.instance.GetBonus(BonusType.ManaTapRegen) > 0 && UnityEngine.Random.value <= ServerVarsModel.chanceForManaSteal)
			AddMana((float)BonusModel.instance.GetBonus(BonusType.ManaTapRegen));
	}
	
	public bool IsTapDamageCritical()
	{
		return (UnityEngine.Random.value < critChance);
	}
	
	public double GetCriticalDamage()
	{
		// A uniform roll between the two multipliers. Example: min 2, max 4 and a roll of 0.25
		// gives 2.5 times currentDamage.
		return currentDamage * (UnityEngine.Random.value * (critMaxMult - critMinMult) + critMinMult);
	}

    // Used for displaying average hit;
    public double GetPlayerDamageWithAverageCrit() {
        // The average hit with crits included; a crit replaces the normal hit. With a 10% chance and
        // multipliers from 2 to 4, it is currentDamage * (1 + 0.1 * (3 - 1)) = 1.2 times.
        return currentDamage * (1 + (critChance * ((critMaxMult + critMinMult) / 2 - 1)));
    }

    public double GetMagicDamage()
	{
		// Returns PrestigeModel's maxPrestigeStageCount as is.
		return PrestigeModel.instance.maxPrestigeStageCount;
	}

	//*************** Critical ***************
	void RefreshCurrentDamage()
	{
		var oldDamage = currentDamage;
		
		currentDamage = GetCurrentDamageFromLevel((int)level);

		
		// Only a real change after game load notifies listeners.
		if (TapDamageChangedDelegate != null && currentDamage != oldDamage && GameController.isGameLoaded)
		{
			TapDamageChangedDelegate(currentDamage);
		}
	}
	
	/// <summary>
	/// level * improvement factor * server multiplier * tap bonus * all-damage bonus, plus a share
	/// of helper DPS. Example: 10*2*1*1.5*2 = 60, plus helper DPS 100 * 0.05 = 5, gives 65.
	/// </summary>
	double GetCurrentDamageFromLevel(int _level)
	{
		double calculatedDamage = 0;
		
		calculatedDamage = _level * improvementBonus * ServerVarsModel.playerDamageMult * BonusModel.instance.GetBonus(BonusType.TapDamage) * BonusModel.instance.GetBonus(BonusType.AllDamage) + HelperModel.instance.GetAllHelperDPS() * BonusModel.instance.GetBonus(BonusType.TapDamageFromHelpers);
		
		return calculatedDamage;
	}
	
	/// <summary>
	/// Writes out each factor of GetCurrentDamageFromLevel, logs it through the error log and shows
	/// it in an alert panel.
	/// </summary>
	public void PrintCurrentDamgage()
	{
		string debugMessage = string.Empty;
		debugMessage += "lvl:" + level + " x improv:" + GHTool.ShowDoubleInShortString(improvementBonus, true) +  " x tapBonus:" + GHTool.ShowDoubleInShortString(BonusModel.instance.GetBonus(BonusType.TapDamage), true) +  " x allDmgBonus:" + GHTool.ShowDoubleInShortString(BonusModel.instance.GetBonus(BonusType.AllDamage), true) + " + helper:" + GHTool.ShowDoubleInShortString(HelperModel.instance.GetAllHelperDPS(), true) +  " x helperBonus:" + GHTool.ShowDoubleInShortString(BonusModel.instance.GetBonus(BonusType.TapDamageFromHelpers), true) + "=" + GHTool.ShowDoubleInShortString(GetCurrentDamageFromLevel((int)level), true);
		GHDebug.LogError("current dmg:" + debugMessage);
		PanelModel.instance.CreateAlertPanel("tap dmg", debugMessage);
	}
	
	void RefreshCriticalChance()
	{
		// The chance is capped at maxCritChance. Both multipliers scale by the same CritDamage
		// bonus, so their ratio stays at the server's min-to-max ratio.
		critChance = ServerVarsModel.playerCritChance + (float)BonusModel.instance.GetBonus(BonusType.CritChance);
		if (critChance > ServerVarsModel.maxCritChance)
			critChance = ServerVarsModel.maxCritChance;
		critMinMult = ServerVarsModel.playerCritMinMult * BonusModel.instance.GetBonus(BonusType.CritDamage);
		critMaxMult = ServerVarsModel.playerCritMaxMult * BonusModel.instance.GetBonus(BonusType.CritDamage);
	}

    void CalculateDPSLoop() {
        // Damage accumulated from taps divided by the real seconds since the last run, normally
        // about one second.
        var newDPS = tapDamageAccumulated / (DateTime.UtcNow - lastTapDamageAccumulatedUpdateTime).TotalSeconds;
        // Rises are taken at once, but drops are smoothed. Example: current 100 and new 40 gives
        // 40*0.7 + 100*0.3 = 58.
        if (newDPS < currentDPS) {
            var decayRatio = 0.7f;
            newDPS = newDPS * decayRatio + currentDPS * (1 - decayRatio);
        }

        // An estimate below half of one tap's damage is shown as 0. Example: with currentDamage
        // 200, a smoothed 58 becomes 0.
        if (newDPS < currentDamage && newDPS < currentDamage / 2) {
            newDPS = 0;
        }

        currentDPS = newDPS;
        // The accumulator and timestamp are reset together, so the next run measures only taps
        // made after this point.
        tapDamageAccumulated = 0;
        lastTapDamageAccumulatedUpdateTime = DateTime.UtcNow;
    }

    //****************LAYOUT*****************
    void ParsePlayerLayout()
	{
		allPlayerLayout = new Dictionary<EquipmentCategory, Dictionary<string, PlayerLayout>>(GHComparers.EquipmentCategoryComparer);

		string jsonPath = "Documents/PlayerLayout";
		TextAsset layoutJSON = (TextAsset)Resources.Load (jsonPath, typeof(TextAsset));
		
		if(layoutJSON == null){
			// A missing asset is logged here.
			GHDebug.LogError("Can't load PlayerLayout.json");
		}
		
		var layoutDict = MiniJSON.Json.Deserialize(layoutJSON.ToString()) as Dictionary<string, object>;
		
		foreach (var kvp in layoutDict)
		{
			// Every top-level entry other than "meta" is a set of frames keyed by file name.
			if (kvp.Key != "meta")
			{
				var layoutSet = kvp.Value as Dictionary<string,object>;
					
				foreach(var frameEntry in layoutSet)
				{
					// Each frame key must contain a '.', because the name is taken as the text
					// before the first one.
					var name = frameEntry.Key.Substring(0, frameEntry.Key.IndexOf('.'));
					//Hacky and can break when new layout is introduced
					var ec = EquipmentCategory.None;
					// The checks run in order and the first match wins. A name containing both
					// "Hair" and "Arm" lands in Hat, and "Neck" or "Scarf" go to Suit before
					// anything else is tested.
					if (name.Contains("Scarf") || name.Contains("Neck"))
					{
						ec = EquipmentCategory.Suit;
					}
					else if (name.Contains("Hair") || name.Contains("Hat"))
					{
						ec = EquipmentCategory.Hat;
					}
					else if (name.Contains("Sword"))
					{
						ec = EquipmentCategory.Weapon;
					}
					else if (name.Contains("Foot") || name.Contains("Leg") || name.Contains("Pelvis") || name.Contains("Shirt") || name.Contains("Shoulder") || name.Contains("Arm"))
					{
						ec = EquipmentCategory.Suit;
					}
					else if (name.Contains("Symbol"))
					{
						continue;
					}
					if (ec == EquipmentCategory.None)
					{
						// Unmatched names are logged but still stored under
						// EquipmentCategory.None.
						GHDebug.LogError(name + " doesnt fit in any Category");
					}
              		var frameSet = frameEntry.Value as Dictionary<string,object>;
              		
              		var rotated = (bool) frameSet["rotated"];
              		var frame = frameSet["frame"] as Dictionary<string, object>;
			        var sourceSize = frameSet["sourceSize"] as Dictionary<string, object>;

			        var x = Convert.ToInt32(frame["x"]);
			        var w = Convert.ToInt32(frame["w"]);
			        var h = Convert.ToInt32(frame["h"]);
			        var y = 0;
			        if (!rotated)
			        {
			        	// Converts the frame's top-left y in a 512-pixel-high sheet to a bottom-up
			        	// position. Example: frame y 100 with source height 50 gives 512 - 100 -
			        	// 50 = 362.
			        	y = 512 - Convert.ToInt32(frame["y"]) - Convert.ToInt32(sourceSize["h"]);
			        }
			        else
			        {
			        	// Rotated frames use the source width for the flip, and their width and
			        	// height are swapped.
			        	y = 512 - Convert.ToInt32(frame["y"]) - Convert.ToInt32(sourceSize["w"]);

			        	var temp = w;
			        	w = h;
			        	h = temp;
			        }
			        var pos = new Vector2(x, y);
			        var size = new Vector2(w, h);
		        	var pl = new PlayerLayout(name, pos, size, rotated);
		        	if (!allPlayerLayout.ContainsKey(ec))
		        	{
		        		allPlayerLayout.Add(ec, new Dictionary<string, PlayerLayout>());
		        	}
		        	// Dictionary.Add throws if two frames in one category share a name.
		        	allPlayerLayout[ec].Add(name, pl);
				}
			}
		}
	}
	
	public Dictionary<string, PlayerLayout> GetPlayerLayout(EquipmentCategory iCategory)
	{
		// Returns null after logging when the category has no layouts, so callers must handle
		// null.
		if (allPlayerLayout.ContainsKey(iCategory))
		{
			return allPlayerLayout[iCategory];
		}
		else GHDebug.LogError (iCategory + " doesn't have a set of Layouts");
		return null;
	}
	
	//***Improvemnts
	void ParseImprovementsInfo()
	{
		improvementLevels = new List<int>();
		improvementAmounts = new List<float>();

		InfoDoc _doc = InfoDocs.GetInfoDoc("PlayerImprovementsInfo");
		for (int i=0;i<_doc.GetRowCount();++i)
		{
			var improvementLevel = 0;
			var improvementAmount = 0f;
			
			// A row missing either cell is skipped entirely, keeping the two lists index-aligned.
			if (!_doc.TryGetCell<int>(i, "Level", out improvementLevel)) continue;
			
			if (!_doc.TryGetCell<float>(i, "Amount", out improvementAmount)) continue;
			
			improvementLevels.Add(improvementLevel);
			improvementAmounts.Add(improvementAmount);
		}
	}
	
	/// <summary>
	/// Applies every threshold from improvementIndex onward that the level has reached, stopping at
	/// the first one not reached. The thresholds are used in sheet order. Example: levels [10, 25]
	/// and factors [2, 1.5], going from level 1 to 30, gives index 2, bonus 3 and delta 3.
	/// </summary>
	void CheckImprovements()
	{
		double delta = 1;
		for (int i = improvementIndex;i<improvementLevels.Count;++i)
		{
			if (level >= improvementLevels[i])
			{
				improvementIndex = i+1;
				improvementBonus *= improvementAmounts[i];
				delta *= improvementAmounts[i];
			}
			else
			{
				break;
			}
		}
		// Fires only after load and only when some factor above 1 was applied on this call.
		if (GameController.isGameLoaded && delta > 1 && ImprovementChangedDelegate != null) ImprovementChangedDelegate (delta);
	}
	
	/// <summary>
	/// Progress between the previous threshold (or 0) and the next one. Example: thresholds [10,
	/// 25], index 1 and level 16 give (16-10)/(25-10) = 0.4. Returns 1 once every threshold is
	/// passed.
	/// </summary>
	public float GetPercentageTilNextImprovement()
	{
		if (improvementIndex == improvementLevels.Count)
		{
			return 1;
		}
		else
		{
			float numerator = improvementIndex == 0 ? 0 : (float)improvementLevels[improvementIndex-1];
			return ((float)level - numerator)/((float)improvementLevels[improvementIndex] - numerator);
		}
	}
	
	public float NextImprovementAmount()
	{
		if (improvementAmounts.Count > 0)
		{
			if (improvementIndex == improvementAmounts.Count)
			{
				// After the last threshold this returns the last factor, and the index guard keeps
				// a single-entry list at index 0.
				return improvementAmounts[improvementIndex - 1 <= 0? 0 : improvementIndex -1];
			}
			return improvementAmounts[improvementIndex];
		}
		return 0f;
	}
	
	public int NextLevelImprovement()
	{
		if (improvementLevels.Count > 0)
		{
			if (improvementIndex == improvementLevels.Count)
			{
				// After the last threshold this returns that last threshold's level.
				return improvementLevels[improvementIndex - 1];
			}
			return improvementLevels[improvementIndex];
		}
		return 0;
	}
	
	public override string ToString()
	{
		String statStr = "Player L:"+ level + ", currentDamage:" + currentDamage +", Imp:" + improvementIndex + "/" + improvementBonus;
		
		return statStr;
	}

	//***Achievements
	public int GetPrestigeCount()
	{
		// Prestige count comes from the PrestigeCount achievement's stored progress, cast to int.
		return (int)(double)AchievementModel.instance.GetAchievmentInfo(AchievementType.PrestigeCount).progress;
	}
	
	//***Auto Tap	
	public int autoTapIndex;
	public void ToggleAutoTap()
	{
		
	}
	
}
