/// <summary>
/// Perks; ServerAPI sends them to the server by name, such as Doom.
/// </summary>
public enum PerkID
{
	None,
	MakeItRain,
	ClanMakeItRain,
	Doom,
	ManaPotion,
	PowerOfSwipe,
	DoubleDamage
}
