/// <summary>
/// One row of the TournamentBucketInfo doc: the prize bracket for players whose best stage lies
/// in startStage..endStage.
/// </summary>
public class TournamentBucketInfo
{
	public int bucketID;
	public int startStage;
	public int endStage;
}
