/// <summary>
/// Rarity tiers as plain numbers: the shop switches on these names and the tournament rewards
/// read them as ints (2 = rare, 3 = legendary).
/// </summary>
public static class EquipmentRarity
{
	public const int NORMAL = 1;
	public const int RARE = 2;
	public const int EPIC = 3;
}
