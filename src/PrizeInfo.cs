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

	public override string ToString()
	{
		return "Ranks " + startRank + "-" + endRank + ": " + string.Join(", ", System.Array.FindAll(prizes, (p) => p != null));
	}
}
