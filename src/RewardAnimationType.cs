/// <summary>
/// Reward kinds; without an icon, the name picks the sprite.
/// </summary>
public enum RewardAnimationType
{
	Gold,
	Diamond,
	Relics,
	SkillPoint,
	Artifact,
	Equipment,
	HelperWeapon,
	Pet,
	Perk
}
