/*
 * Shared equality comparers for enum keys, passed to dictionaries such as ClanMember.equipment.
 * Each one is the default comparer for its enum type, so every dictionary that takes one compares
 * keys the same way.
 */
using System.Collections.Generic;

/// <summary>
/// Equality comparers for enum-keyed dictionaries.
/// </summary>
public static class GHComparers
{
	/// <summary>
	/// Each field holds EqualityComparer.Default for its enum, so passing one gives the same key
	/// equality as passing none.
	/// </summary>
	public static readonly IEqualityComparer<AvatarID> AvatarIDComparer = EqualityComparer<AvatarID>.Default;
	public static readonly IEqualityComparer<EquipmentCategory> EquipmentCategoryComparer = EqualityComparer<EquipmentCategory>.Default;
	public static readonly IEqualityComparer<PerkID> PerkIDComparer = EqualityComparer<PerkID>.Default;
	public static readonly IEqualityComparer<TalentID> TalentIDComparer = EqualityComparer<TalentID>.Default;
}
