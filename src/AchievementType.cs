/// <summary>
/// The kinds of achievement goal, from collected gold to tournament participation.
/// </summary>
public enum AchievementType
{
	CollectGold,
	ReachStage,
	PrestigeCount,
	TotalSkillPoints,
	FairyCount,
	EquipmentCollected,
	ParticipatedTournament
}
