/// <summary>
/// Prestige starts the run again from stage 1 (PlayerModel, the stages and the backgrounds listen to
/// prestigeDelegate). maxPrestigeStageCount is the furthest stage the player had reached when prestiging.
/// </summary>
public class PrestigeModel : Singleton<PrestigeModel>, ISavable<ISavableGlobal>, ISavableGlobal
{
	public System.Action prestigeDelegate;
	public int maxPrestigeStageCount { get; private set; }
	public bool isPrestiging { get; private set; }

	public void SaveToSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		saveDict.Add("maxPrestigeStageCount", maxPrestigeStageCount);
	}

	public void LoadFromSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		maxPrestigeStageCount = saveDict.GetValueOrDefault("maxPrestigeStageCount", 0);
	}

	public void Prestige()
	{
		DoPrestige();
		Singleton<AchievementModel>.instance.AddProgress(AchievementType.PrestigeCount, 1);
	}

	/// <summary>
	/// Joining a tournament starts the run again at the tournament's start stage.
	/// </summary>
	public void TournamentPrestige(ServerResponse response)
	{
		DoPrestige();
		int startStage = response.GetValueOrDefault("start_stage", 1);
		if (startStage > 1) Singleton<StageLogicController>.instance.SetStage(startStage);
	}

	void DoPrestige()
	{
		int stage = Singleton<PlayerModel>.instance.GetMaxStageReached();
		if (stage > maxPrestigeStageCount) maxPrestigeStageCount = stage;
		isPrestiging = true;
		if (prestigeDelegate != null) prestigeDelegate();
		isPrestiging = false;
	}
}
