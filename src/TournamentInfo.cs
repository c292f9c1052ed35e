using System;
using System.Collections.Generic;

/// <summary>
/// One tournament as the client knows it: the next one to join, or the joined one with the
/// stage reached and the last leaderboard answer.
/// </summary>
public class TournamentInfo
{
	public TournamentType tournamentType;
	public string tournamentID;
	public DateTime startTime;
	public DateTime endTime;
	public int progress;
	public int progressReported;
	[System.Text.Json.Serialization.JsonIgnore]
	public Dictionary<string, object> cachedTournamentData;

	// Negative once the end has passed.
	public TimeSpan timeLeft
	{
		get { return endTime - GHTime.currentTimeUTC; }
	}
}
