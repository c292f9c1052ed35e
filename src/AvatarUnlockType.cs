/// <summary>
/// Ways an avatar unlocks, with None first as the zero value.
/// </summary>
public enum AvatarUnlockType
{
	None,
	Auto,
	Stage,
	TT1,
	Beta
}
