/// <summary>
/// Kinds of shop item; Egg is first and so the default value.
/// </summary>
public enum ShopItem
{
	Egg,
	Equipment,
	Pet,
	HelperWeaponUpgrade,
	SkillPoint,
	Relics
}
