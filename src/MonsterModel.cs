using System;

/// <summary>
/// Monster values at the current stage.
/// </summary>
public class MonsterModel : Singleton<MonsterModel>
{
	public double monsterGoldBase = 1;
	public double monsterGoldGrowth = 1.15;

	/// <summary>
	/// The gold one monster drops at the current stage: the base at stage 1, growing each stage.
	/// </summary>
	public double GetMonsterCurrentGold()
	{
		int stage = Math.Max(1, StageLogicController.instance.currentStage);
		return Math.Ceiling(monsterGoldBase * Math.Pow(monsterGoldGrowth, stage - 1));
	}
}
