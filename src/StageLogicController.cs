using UnityEngine;

/// <summary>
/// Runs the stages: the current stage, its boss, moving on once the boss is beaten, and back to stage 1 on
/// prestige. The stage reached counts for the ReachStage achievement. Saved with the game.
/// </summary>
public class StageLogicController : Singleton<StageLogicController>, ISavable<ISavableGlobal>, ISavableGlobal
{
	public StageLogic mainStageLogic = new StageLogic();
	public System.Action<StageType> StageChangedDelegate;
	// Seconds between the boss's defeat and the next stage.
	public float nextStageDelay = 1f;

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
		saveDict.Add("bossDefeated", mainStageLogic.bossDefeated);
	}

	public void LoadFromSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		mainStageLogic.currentStage = saveDict.GetValueOrDefault("currentStage", 1);
		mainStageLogic.bossDefeated = saveDict.GetValueOrDefault("bossDefeated", false);
		// A boss beaten just before quitting still leads on to the next stage.
		if (mainStageLogic.bossDefeated) Invoke("GoToNextStage", nextStageDelay);
	}

	/// <summary>
	/// The boss of the current stage is beaten: the next stage counts as reached, and starts after a moment.
	/// </summary>
	public void DefeatBoss()
	{
		if (mainStageLogic.bossDefeated) return;
		mainStageLogic.bossDefeated = true;
		Invoke("GoToNextStage", nextStageDelay);
	}

	void GoToNextStage()
	{
		if (mainStageLogic.bossDefeated) SetStage(mainStageLogic.GetNextStage());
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
		CancelInvoke("GoToNextStage");
		SetStage(1);
	}
}
