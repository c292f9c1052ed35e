/// <summary>
/// Kinds of monster, with None first as the default value.
/// </summary>
public enum MonsterType
{
	None,
	Slime,
	Bat,
	Goblin,
	Skeleton,
	Golem
}
