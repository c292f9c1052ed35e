/// <summary>
/// The run of stages the player fights through: the stage fought now and whether its boss is beaten.
/// </summary>
public class StageLogic
{
	public int currentStage = 1;
	public bool bossDefeated;

	public int GetNextStage()
	{
		return currentStage + 1;
	}
}
