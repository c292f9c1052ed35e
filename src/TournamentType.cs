/// <summary>
/// Tournament kinds, with None first as the default value.
/// </summary>
public enum TournamentType
{
	None,
	Standard,
	Helper,
	MeleeHelper,
	RangeHelper,
	SpellHelper,
	CritChance,
	DoubleFairy,
	ManaPool,
	ManaRegen,
	TapDamage
}
