/// <summary>
/// Chest animations: normal and special variants of falling and opening.
/// </summary>
public enum ChestAnimations
{
	NormalFall,
	NormalOpen,
	SpecialFall,
	SpecialOpen
}
