// Stand-in for the game server's fairy rewards: the fairy video diamonds (a daily limit) and the fat fairies' perks.
using System;
using System.Collections.Generic;
using System.Linq;

public static partial class GameServer
{
	public static int fairyDiamondDailyLimit = 50;

	/// <summary>
	/// Records count fairy diamonds for the player, refused (403) past the day's limit.
	/// </summary>
	static Dictionary<string, object> CollectFairyDiamond(Dictionary<string, object> args)
	{
		int count = Get(args, "count", 0);
		if (count <= 0) return Error("406", "Bad diamond count");
		string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
		if (state.fairyDiamondDay != today)
		{
			state.fairyDiamondDay = today;
			state.fairyDiamondsToday = 0;
		}
		if (state.fairyDiamondsToday + count > fairyDiamondDailyLimit) return Error("403", "Daily fairy diamond limit reached");
		state.fairyDiamondsToday += count;
		state.fairyDiamondsReceived += count;
		return new Dictionary<string, object> { { "diamond_received_fairy", state.fairyDiamondsReceived }, { "fairy_diamonds_today", state.fairyDiamondsToday } };
	}

	/// <summary>
	/// A fat fairy's perk: one credit more of perk_id (a PerkID name); answers all the player's perk credits.
	/// </summary>
	static Dictionary<string, object> CollectFairyPerk(Dictionary<string, object> args)
	{
		string key;
		switch (Get(args, "perk_id", ""))
		{
			case "MakeItRain": key = "make_it_rain"; break;
			case "ClanMakeItRain": key = "make_it_rain_clan"; break;
			case "Doom": key = "doom"; break;
			case "PowerOfSwipe": key = "power_of_swipe"; break;
			case "DoubleDamage": key = "double_damage"; break;
			default: return Error("406", "Unknown perk");
		}
		state.perks[key] = (state.perks.ContainsKey(key) ? state.perks[key] : 0) + 1;
		return new Dictionary<string, object> { { "perks", state.perks.ToDictionary(p => p.Key, p => (object)p.Value) } };
	}

	static void SyncDataFairy(ServerPlayer player, Dictionary<string, object> data)
	{
		data["diamond_received_fairy"] = state.fairyDiamondsReceived;
	}
}

public partial class ServerState
{
	public string fairyDiamondDay = "";
	public int fairyDiamondsToday;
	public int fairyDiamondsReceived;
}
