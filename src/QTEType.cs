/// <summary>
/// Quick-time events; None means that none is active.
/// </summary>
public enum QTEType
{
	None,
	ClanShip
}
