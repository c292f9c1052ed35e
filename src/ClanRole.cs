/// <summary>
/// A member's rank in the clan: consecutive values, the higher the more rights.
/// </summary>
public enum ClanRole
{
	Member = 0,
	Elder = 1,
	CoLeader = 2,
	Leader = 3
}
