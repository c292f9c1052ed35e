// Stand-in for the game server's clock command (GHTime.SyncServerTime).
using System;
using System.Collections.Generic;

public static partial class GameServer
{
	static Dictionary<string, object> GetServerTime(Dictionary<string, object> args)
	{
		return new Dictionary<string, object> { { "server_time", DateTime.UtcNow.ToString("o") } };
	}
}
