/// <summary>
/// What the player wanted to buy with diamonds, named on the funding panel when diamonds run short.
/// </summary>
public enum PurchaseType
{
	BearShop,
	ClanCreate,
	SkillTreeReset
}
