/// <summary>
/// Talents, with None first as the default value.
/// </summary>
public enum TalentID
{
	None,
	TapDamageBoost,
	CritChanceBoost,
	ManaPoolBoost,
	ManaRegenBoost,
	FireTapSkillBoost,
	CloneSkillBoost,
	CritSkillBoost,
	HelperDmgSkillBoost,
	BurstSkillBoost,
	MidasSkillBoost
}
