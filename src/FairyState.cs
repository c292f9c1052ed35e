/// <summary>
/// Fairy states, listed from hovering through the chest drop to flown away.
/// </summary>
public enum FairyState
{
	Hovering,
	DroppingChest,
	ChestOnGround,
	FlyingAway,
	FlownAway
}
