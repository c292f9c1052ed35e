using UnityEngine;

/// <summary>
/// Runs the stages: the stage fought now, and back to stage 1 on prestige. The stage reached counts for the
/// ReachStage achievement. Saved with the game.
/// </summary>
public class StageLogicController : Singleton<StageLogicController>, ISavable<ISavableGlobal>, ISavableGlobal
{
	public StageLogic mainStageLogic = new StageLogic();
	public System.Action<StageType> StageChangedDelegate;

	public int currentStage
	{
		get { return mainStageLogic.currentStage; }
	}

	void Awake()
	{
		PrestigeModel.instance.prestigeDelegate += PrestigeHandler;
	}

	void OnDestroy()
	{
		if (PrestigeModel.instance != null) PrestigeModel.instance.prestigeDelegate -= PrestigeHandler;
	}

	public void SaveToSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		saveDict.Add("currentStage", mainStageLogic.currentStage);
	}

	public void LoadFromSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		mainStageLogic.currentStage = saveDict.GetValueOrDefault("currentStage", 1);
	}

	public void SetStage(int stage)
	{
		mainStageLogic.currentStage = Mathf.Max(1, stage);
		mainStageLogic.bossDefeated = false;
		Singleton<AchievementModel>.instance.SetProgress(AchievementType.ReachStage, mainStageLogic.currentStage, true);
		if (StageChangedDelegate != null) StageChangedDelegate(StageType.Main);
	}

	void PrestigeHandler()
	{
		SetStage(1);
	}
}
