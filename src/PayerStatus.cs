/// <summary>
/// How much the player has spent in the store, from nothing up to Whale.
/// </summary>
public enum PayerStatus
{
	NonPayer,
	Minnow,
	Dolphin,
	Whale
}
