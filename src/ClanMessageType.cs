/// <summary>
/// Clan message kinds: none, a plain message, or MakeItRain.
/// </summary>
public enum ClanMessageType
{
	None,
	Message,
	MakeItRain
}
