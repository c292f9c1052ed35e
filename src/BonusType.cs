/// <summary>
/// Kinds of bonus. TapDamage, AllDamage, CritDamage, PetDamage and HelperDamage are multipliers (1 with no bonus);
/// the others are additions (0 with no bonus). The SkillMana bonuses are the fraction taken off a skill's mana cost.
/// </summary>
public enum BonusType
{
	TapDamage,
	AllDamage,
	CritDamage,
	CritChance,
	TapDamageFromHelpers,
	HelperDamage,
	PetDamage,
	ManaPoolCap,
	ManaRegen,
	ManaTapRegen,
	HandOfMidasGold,
	TapBoostSkillMana,
	ShadowCloneSkillMana,
	CritBoostSkillMana,
	HelperBoostSkillMana,
	BurstDamageSkillMana,
	HandOfMidasSkillMana
}
