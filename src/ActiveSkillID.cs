/// <summary>
/// The six active skills, from TapBoost to HandOfMidas.
/// </summary>
public enum ActiveSkillID
{
	TapBoost,
	ShadowClone,
	CritBoost,
	HelperBoost,
	BurstDamage,
	HandOfMidas
}
