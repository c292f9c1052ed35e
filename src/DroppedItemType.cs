/// <summary>
/// The two dropped item kinds, coin and diamond, in lower case.
/// </summary>
public enum DroppedItemType
{
	coin,
	diamond
}
