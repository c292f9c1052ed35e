// Stand-in for the game server's shop, tournaments, avatars and perks: stock, dates, scores and rewards kept in GameServer.state.
using System;
using System.Collections.Generic;
using System.Linq;

public static partial class GameServer
{
	static readonly Random worldRandom = new Random();
	static readonly string[][] equipmentByRarity = {
		new[] { "WeaponIronSword", "HatLeatherCap", "SuitTunic" },
		new[] { "WeaponFlameBlade", "HatKnightHelm", "SuitChainMail", "AuraSpark", "SlashWind" },
		new[] { "WeaponStarSabre", "HatCrown", "SuitDragonArmor", "AuraFrost", "SlashThunder" } };
	static readonly string[] petIDs = { "Dragon", "Griffin", "Phoenix", "Wolf", "Owl", "Turtle" };
	static readonly string[] helperIDs = { "Helper1", "Helper2", "Helper3", "Helper4", "Helper5", "Helper6" };
	static readonly string[] tournamentTypes = { "Standard", "Helper", "MeleeHelper", "RangeHelper", "SpellHelper", "CritChance", "DoubleFairy", "ManaPool", "ManaRegen", "TapDamage" };
	static readonly string[] perkKeys = { "make_it_rain", "make_it_rain_clan", "doom", "power_of_swipe", "double_damage" };
	// Stage brackets (from stage) and per bracket the prizes by rank: start, end, diamonds, equipment
	// rarities, premium weapons, pet levels, perks, monster gold, skill points.
	static readonly int[] bracketStartStages = { 0, 100, 300 };
	static readonly object[][][] prizeTable = {
		new[] { P(1, 1, 100, new[] { 3 }, 1, new[] { 10 }, 5, 500, 3), P(2, 3, 60, new[] { 2 }, 1, new[] { 1 }, 3, 300, 2), P(4, 10, 30, new[] { 1 }, 0, new[] { 1 }, 2, 200, 1), P(11, 100, 10, new int[0], 0, new int[0], 1, 100, 0), P(101, 1000000, 5, new int[0], 0, new int[0], 0, 50, 0) },
		new[] { P(1, 1, 150, new[] { 3, 3 }, 1, new[] { 10 }, 6, 600, 4), P(2, 3, 90, new[] { 3 }, 1, new[] { 10 }, 4, 400, 3), P(4, 10, 50, new[] { 2 }, 1, new[] { 1 }, 3, 250, 2), P(11, 100, 20, new[] { 1 }, 0, new int[0], 1, 120, 0), P(101, 1000000, 10, new int[0], 0, new int[0], 0, 60, 0) },
		new[] { P(1, 1, 200, new[] { 3, 3, 3 }, 2, new[] { 10 }, 8, 800, 5), P(2, 3, 120, new[] { 3, 3 }, 1, new[] { 10 }, 5, 500, 4), P(4, 10, 70, new[] { 2, 2 }, 1, new[] { 1 }, 3, 300, 2), P(11, 100, 30, new[] { 2 }, 0, new[] { 1 }, 2, 150, 1), P(101, 1000000, 15, new int[0], 0, new int[0], 0, 80, 0) } };
	public static double shopHours = 8;
	public static double tournamentHours = 24;

	static object[] P(params object[] values)
	{
		return values;
	}

	static string Iso(DateTime date)
	{
		return DateTime.SpecifyKind(date, DateTimeKind.Utc).ToString("o");
	}

	static bool HasDiamondDebt()
	{
		return state.player.diamondsReceived - state.player.diamondsSpent < 0;
	}

	static ServerEquipment NewEquipment(string id, int level)
	{
		ServerEquipment equipment = new ServerEquipment { slot = state.nextEquipmentSlot++, id = id, level = level };
		state.equipment.Add(equipment);
		return equipment;
	}

	// ---- Shop ----
	static void EnsureShop()
	{
		if (state.shopItems != null && state.shopItems.Count == 3 && DateTime.UtcNow < state.shopExpireTime) return;
		state.shopItems = new[] { "equipment", "pet", "premium_weapon", "skill_point", "relics" }.OrderBy(t => worldRandom.Next()).Take(3).Select(RollShopItem).ToList();
		state.shopExpireTime = DateTime.UtcNow.AddHours(shopHours);
	}

	static ServerShopItem RollShopItem(string type)
	{
		switch (type)
		{
			case "equipment":
				int rarity = worldRandom.Next(3);
				string[] ids = equipmentByRarity[rarity];
				return new ServerShopItem { type = type, item = ids[worldRandom.Next(ids.Length)], level = 1 + worldRandom.Next(3), cost = 100 * (rarity + 1), countLeft = 1 };
			case "pet":
				int levels = 1 + worldRandom.Next(3);
				return new ServerShopItem { type = type, item = petIDs[worldRandom.Next(petIDs.Length)], level = levels, cost = 50 * levels, countLeft = 3 };
			case "premium_weapon":
				return new ServerShopItem { type = type, item = helperIDs[worldRandom.Next(helperIDs.Length)], level = 1, cost = 200, countLeft = 1 };
			case "skill_point":
				return new ServerShopItem { type = type, item = type, level = 2, cost = 100, countLeft = 3 };
			default:
				return new ServerShopItem { type = type, item = type, level = 500, cost = 150, countLeft = 2 };
		}
	}

	static Dictionary<string, object> ShopList()
	{
		Dictionary<string, object> list = new Dictionary<string, object>();
		for (int i = 0; i < state.shopItems.Count; i++)
		{
			ServerShopItem item = state.shopItems[i];
			list["item:" + i] = item.item;
			list["item_type:" + i] = item.type;
			list["item_level:" + i] = item.level;
			list["shop_cost:" + i] = item.cost;
			list["shop_count_left:" + i] = item.countLeft;
		}
		list["shop_expire_time"] = Iso(state.shopExpireTime);
		return list;
	}

	static Dictionary<string, object> ShopGetList(Dictionary<string, object> args)
	{
		EnsureShop();
		return new Dictionary<string, object> { { "list", ShopList() } };
	}

	static Dictionary<string, object> ShopPurchaseItem(Dictionary<string, object> args)
	{
		EnsureShop();
		ServerShopItem item = state.shopItems.FirstOrDefault(i => i.item == Get(args, "item", ""));
		if (item == null) return Error("404", "This offer is gone");
		if (item.cost != Get(args, "cost", -1)) return Error("406", "The price has changed");
		if (HasDiamondDebt()) return Error("403", "Not enough diamonds");
		Dictionary<string, object> answer = new Dictionary<string, object> { { "did_purchase", item.countLeft > 0 } };
		if (item.countLeft > 0)
		{
			item.countLeft--;
			if (item.type == "equipment")
			{
				ServerEquipment equipment = NewEquipment(item.item, (int)item.level);
				answer["reward"] = new Dictionary<string, object> { { "slot", equipment.slot }, { "id", equipment.id }, { "level", equipment.level } };
			}
			else if (item.type == "premium_weapon")
				answer["reward"] = new List<object> { item.item };
			else if (item.type == "skill_point")
				state.player.skillPointsReceived += (int)item.level;
		}
		answer["list"] = ShopList();
		return answer;
	}

	static Dictionary<string, object> ShopPurchaseGoldenEgg(Dictionary<string, object> args)
	{
		if (HasDiamondDebt()) return Error("403", "Not enough diamonds");
		return new Dictionary<string, object> { { "id", petIDs[worldRandom.Next(petIDs.Length)] }, { "level", 1 + worldRandom.Next(3) } };
	}

	// ---- Avatars ----
	static Dictionary<string, object> ChangeAvatar(Dictionary<string, object> args)
	{
		string avatar = Get(args, "avatar", "");
		if (avatar == "") return Error("406", "No avatar given");
		state.player.avatar = avatar;
		return new Dictionary<string, object> { { "current_avatar", avatar } };
	}

	// ---- Tournaments ----
	/// <summary>A new tournament starts (this hour) once the last one is over.</summary>
	static ServerTournament EnsureNextTournament()
	{
		DateTime now = DateTime.UtcNow;
		if (state.nextTournament == null || now >= state.nextTournament.end)
		{
			DateTime start = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Utc);
			state.nextTournament = new ServerTournament { id = NewCode(), type = tournamentTypes[worldRandom.Next(tournamentTypes.Length)], start = start, end = start.AddHours(tournamentHours) };
		}
		return state.nextTournament;
	}

	/// <summary>Sets up the next tournament: running since an hour ago, ending in the given seconds (tests, GameHost).</summary>
	public static void StartTournament(string type, double secondsLeft)
	{
		state.nextTournament = new ServerTournament { id = NewCode(), type = type, start = DateTime.UtcNow.AddHours(-1), end = DateTime.UtcNow.AddSeconds(secondsLeft) };
		Save();
	}

	static Dictionary<string, object> TournamentData(ServerTournament t)
	{
		return new Dictionary<string, object> { { "tournament_type", t.type }, { "tournament_id", t.id }, { "tournament_start", Iso(t.start) }, { "tournament_end_utc", Iso(t.end) } };
	}

	static Dictionary<string, object> TournamentGetNext(Dictionary<string, object> args)
	{
		ServerTournament next = EnsureNextTournament();
		return new Dictionary<string, object> { { "tournament_type", next.type }, { "next_tournament", Iso(next.start) }, { "next_tournament_end", Iso(next.end) } };
	}

	static Dictionary<string, object> TournamentJoin(Dictionary<string, object> args)
	{
		ServerTournament next = EnsureNextTournament();
		if (DateTime.UtcNow < next.start) return Error("404", "The tournament has not started");
		if (state.joinedTournament != null && state.joinedTournament.id == next.id) return Error("409", "Already in this tournament");
		int stage = Math.Max(1, Get(args, "stage", 1));
		// Everyone starts the tournament over from stage 1; the stage reached so far picks the prize bracket.
		state.joinedTournament = new ServerTournament { id = next.id, type = next.type, start = next.start, end = next.end, startStage = stage, score = 1 };
		Dictionary<string, object> answer = TournamentData(next);
		answer["start_stage"] = 1;
		return answer;
	}

	static Dictionary<string, object> TournamentSaveScore(Dictionary<string, object> args)
	{
		ServerTournament joined = state.joinedTournament;
		if (joined == null || DateTime.UtcNow >= joined.end) return Error("404", "No running tournament");
		joined.score = Math.Max(joined.score, Get(args, "stage", 0));
		return new Dictionary<string, object> { { "score", joined.score }, { "rank", PlayerRank() } };
	}

	/// <summary>The player and the others the stand-in holds, best score first (the player first on a tie).</summary>
	static List<ServerTournamentPlayer> Standings()
	{
		List<ServerTournamentPlayer> all = new List<ServerTournamentPlayer> { new ServerTournamentPlayer { name = state.player.name, score = state.joinedTournament.score } };
		all.AddRange(state.tournamentPlayers);
		return all.OrderByDescending(p => p.score).ToList();
	}

	static int PlayerRank()
	{
		return Standings().FindIndex(p => p.name == state.player.name) + 1;
	}

	static Dictionary<string, object> TournamentLeaderboard(Dictionary<string, object> args)
	{
		if (state.joinedTournament == null) return Error("404", "Not in a tournament");
		List<ServerTournamentPlayer> standings = Standings();
		List<object> players = standings.Select((p, i) => (object)new Dictionary<string, object> { { "name", p.name }, { "score", p.score }, { "rank", i + 1 } }).ToList();
		Dictionary<string, object> answer = TournamentData(state.joinedTournament);
		answer["players"] = players;
		answer["player_self"] = players[PlayerRank() - 1];
		return answer;
	}

	static Dictionary<string, object> TournamentClaimRewards(Dictionary<string, object> args)
	{
		ServerTournament joined = state.joinedTournament;
		if (joined == null) return Error("404", "No tournament to claim");
		if (DateTime.UtcNow < joined.end) return Error("406", "The tournament is still running");
		int rank = PlayerRank();
		int bracket = Array.FindLastIndex(bracketStartStages, s => joined.startStage >= s);
		object[] prize = prizeTable[bracket].First(row => rank >= (int)row[0] && rank <= (int)row[1]);
		state.joinedTournament = null;

		Dictionary<string, object> rewards = new Dictionary<string, object> { { "diamonds", prize[2] }, { "monster_gold", prize[7] }, { "skill_point", prize[8] } };
		state.player.skillPointsReceived += (int)prize[8];
		List<object> tokens = Get<List<object>>(args, "tokens", null) ?? new List<object>();
		int[] rarities = (int[])prize[3];
		if (rarities.Length > 0)
		{
			state.equipment.RemoveAll(e => tokens.Any(t => Convert.ToInt32(t) == e.slot));
			rewards["equipment"] = rarities.Select(r =>
			{
				ServerEquipment e = NewEquipment(equipmentByRarity[r - 1][worldRandom.Next(equipmentByRarity[r - 1].Length)], 1);
				return (object)new Dictionary<string, object> { { "id", e.id }, { "level", e.level }, { "slot", e.slot } };
			}).ToList();
		}
		rewards["helper_weapons"] = Enumerable.Range(0, (int)prize[4]).Select(i => (object)helperIDs[worldRandom.Next(helperIDs.Length)]).ToList();
		rewards["pets"] = ((int[])prize[5]).Select(l => (object)new Dictionary<string, object> { { "id", petIDs[worldRandom.Next(petIDs.Length)] }, { "level", l } }).ToList();
		Dictionary<string, object> perks = new Dictionary<string, object>();
		for (int i = 0; i < (int)prize[6]; i++)
		{
			string key = perkKeys[i % perkKeys.Length];
			perks[key] = (perks.ContainsKey(key) ? (int)perks[key] : 0) + 1;
			state.perks[key] = (state.perks.ContainsKey(key) ? state.perks[key] : 0) + 1;
		}
		rewards["perks"] = perks;
		return new Dictionary<string, object> { { "rank", rank }, { "rewards", rewards } };
	}

	// ---- The player's data at start and on sync ----
	static void SyncDataWorld(ServerPlayer player, Dictionary<string, object> data)
	{
		data["next_tournament"] = Iso(EnsureNextTournament().start);
		if (state.joinedTournament != null)
		{
			foreach (KeyValuePair<string, object> entry in TournamentData(state.joinedTournament)) data[entry.Key] = entry.Value;
		}
		data["extra_player_avatars"] = state.extraAvatars.Cast<object>().ToList();
		data["perks"] = state.perks.ToDictionary(p => p.Key, p => (object)p.Value);
	}
}

public partial class ServerState
{
	public List<ServerShopItem> shopItems;
	public DateTime shopExpireTime;
	public ServerTournament nextTournament;
	public ServerTournament joinedTournament;
	// The other players in the player's tournament (a test may add them).
	public List<ServerTournamentPlayer> tournamentPlayers = new List<ServerTournamentPlayer>();
	public List<ServerEquipment> equipment = new List<ServerEquipment>();
	public int nextEquipmentSlot = 1;
	public Dictionary<string, int> perks = new Dictionary<string, int>();
	// Avatars the server grants beyond those the game unlocks (e.g. TT1, Beta).
	public List<string> extraAvatars = new List<string>();
}

public class ServerShopItem
{
	public string item;
	public string type;
	public double level;
	public int cost;
	public int countLeft;
}

public class ServerTournament
{
	public string id;
	public string type;
	public DateTime start;
	public DateTime end;
	public int startStage;
	public int score;
}

public class ServerTournamentPlayer
{
	public string name;
	public int score;
}

public class ServerEquipment
{
	public int slot;
	public string id;
	public int level;
}
