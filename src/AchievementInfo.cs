using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The progress of one achievement (gold collected, stage reached, prestiges...).
/// </summary>
public class AchievementInfo
{
	public AchievementType type;
	public ObscuredDouble progress;

	public AchievementInfo(AchievementType type)
	{
		this.type = type;
	}
}
