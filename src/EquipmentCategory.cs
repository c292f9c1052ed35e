/// <summary>
/// Equipment slots, with None for no slot.
/// </summary>
public enum EquipmentCategory
{
	None,
	Weapon,
	Hat,
	Suit,
	Aura,
	Slash
}
