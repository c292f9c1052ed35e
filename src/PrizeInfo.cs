/// <summary>
/// One row of the PrizeInfoDoc: the prize texts for the ranks startRank..endRank of a bracket.
/// </summary>
public class PrizeInfo
{
	public TournamentType tournamentType;
	public int tournamentBracket;
	public int startRank;
	public int endRank;
	// Diamonds, equipment, weapon, premium weapon, pet and perk: at most one text each.
	public string[] prizes = new string[6];
	public int equipmentCount;
}
