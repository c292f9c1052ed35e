/// <summary>
/// Tournament states, with None first as the default value.
/// </summary>
public enum TournamentStatus
{
	None,
	Available,
	Active,
	Ended,
	Retired
}
