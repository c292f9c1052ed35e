// Stand-in for the game server's clans: clans with members, roles, invite codes and a message board.
using System;
using System.Collections.Generic;
using System.Linq;

public static partial class GameServer
{
	// Roles as the client numbers them: Member 0 .. Leader 3.
	const int RoleLeader = 3;
	public static int clanBoardSize = 50;
	public static int clanLeaderboardSize = 10;

	static ServerClan FindClan(string code)
	{
		return state.clans.FirstOrDefault(c => c.code == code);
	}

	static ServerClan PlayerClan()
	{
		return state.clans.FirstOrDefault(c => c.Member(state.player.id) != null);
	}

	static Dictionary<string, object> NotInClan()
	{
		return Error("409", "Player is not in a clan");
	}

	static List<ServerClan> ClansByScore()
	{
		return state.clans.OrderByDescending(c => c.level).ThenBy(c => c.created).ToList();
	}

	static Dictionary<string, object> ClanMemberData(ServerClanMember m)
	{
		return new Dictionary<string, object> {
			{ "player_code", m.id }, { "name", m.name }, { "role", m.role }, { "score", m.score }, { "current_avatar", m.avatar },
			{ "equipment", m.looks.Select(l => (object)new Dictionary<string, object> { { "EquipmentCategory", l.category }, { "LookID", l.look } }).ToList() } };
	}

	static Dictionary<string, object> ClanData(ServerClan c)
	{
		Dictionary<string, object> data = new Dictionary<string, object> {
			{ "clan_code", c.code }, { "name", c.name }, { "description", c.description }, { "score", c.level },
			{ "rank", ClansByScore().IndexOf(c) + 1 }, { "country_code", c.countryCode }, { "private", c.isPrivate },
			{ "min_stage", c.stageRequirement }, { "members_count", c.members.Count }, { "clan_icon", c.icon },
			{ "leader_name", c.members.Where(m => m.role == RoleLeader).Select(m => m.name).FirstOrDefault() ?? string.Empty },
			{ "clanMembers", c.members.Select(m => (object)ClanMemberData(m)).ToList() } };
		// Only members learn the invite code.
		if (c.Member(state.player.id) != null)
			data["clan_password"] = c.password;
		return data;
	}

	static ServerClanMember AddMemberTo(ServerClan clan, string id, string name, int role)
	{
		ServerClanMember member = new ServerClanMember { id = id, name = name, role = role, lastPerkId = clan.messages.Count > 0 ? clan.messages.Max(m => m.id) : 0 };
		clan.members.Add(member);
		return member;
	}

	static Dictionary<string, object> ClanList(Dictionary<string, object> args)
	{
		List<object> clans = ClansByScore().Select(c => (object)new Dictionary<string, object> {
			{ "clan_code", c.code }, { "name", c.name }, { "members_count", c.members.Count }, { "score", c.level }, { "clan_icon", c.icon } }).ToList();
		return new Dictionary<string, object> { { "clans", clans } };
	}

	static Dictionary<string, object> ClanInfo(Dictionary<string, object> args)
	{
		ServerClan clan = FindClan(Get(args, "clan_code", ""));
		return clan == null ? Error("404", "No such clan") : ClanData(clan);
	}

	/// <summary>
	/// The client has already counted the cost in its spent diamonds; a refused create takes it back.
	/// </summary>
	static Dictionary<string, object> ClanCreate(Dictionary<string, object> args)
	{
		string name = Get(args, "name", "").Trim();
		int cost = Get(args, "cost", 0);
		Dictionary<string, object> refusal = null;
		if (PlayerClan() != null)
			refusal = Error("403", "Player is already in a clan");
		else if (name.Length == 0 || state.clans.Any(c => string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase)))
			refusal = Error("406", "Clan name is taken");
		if (refusal != null)
		{
			state.player.diamondsSpent = Math.Max(0, state.player.diamondsSpent - cost);
			return refusal;
		}
		ServerClan clan = new ServerClan {
			code = NewCode(), name = name, description = Get(args, "description", ""), isPrivate = Get(args, "is_private", false),
			password = NewCode().Substring(0, 6), stageRequirement = Get(args, "stage_requirement", 0), icon = Get(args, "clan_icon", 1),
			countryCode = Get(args, "is_local", false) ? Get(args, "country_code", state.player.countryCode) : null, created = DateTime.UtcNow };
		state.clans.Add(clan);
		AddMemberTo(clan, state.player.id, Get(args, "player_name", state.player.name), RoleLeader).avatar = state.player.avatar;
		Dictionary<string, object> data = ClanData(clan);
		data["diamond_received_server"] = state.player.diamondsReceived;
		data["diamond_spent_server"] = state.player.diamondsSpent;
		return data;
	}

	/// <summary>
	/// A leaving leader hands the clan to the highest ranked member left; the last one out closes the clan.
	/// </summary>
	static Dictionary<string, object> ClanLeave(Dictionary<string, object> args)
	{
		ServerClan clan = PlayerClan();
		if (clan == null)
			return NotInClan();
		ServerClanMember me = clan.Member(state.player.id);
		clan.members.Remove(me);
		if (clan.members.Count == 0)
			state.clans.Remove(clan);
		else if (me.role == RoleLeader)
			clan.members.OrderByDescending(m => m.role).First().role = RoleLeader;
		return new Dictionary<string, object>();
	}

	static Dictionary<string, object> ClanJoin(Dictionary<string, object> args)
	{
		if (PlayerClan() != null)
			return Error("403", "Player is already in a clan");
		ServerClan clan = FindClan(Get(args, "clan_code", ""));
		if (clan == null)
			return Error("404", "No such clan");
		if (clan.isPrivate && Get(args, "password", "") != clan.password)
			return Error("401", "Wrong clan password");
		AddMemberTo(clan, state.player.id, Get(args, "player_name", state.player.name), 0).avatar = state.player.avatar;
		return ClanData(clan);
	}

	static Dictionary<string, object> ClanMembers(Dictionary<string, object> args)
	{
		ServerClan clan = PlayerClan();
		if (clan == null)
			return NotInClan();
		return new Dictionary<string, object> { { "members", clan.members.Select(m => (object)ClanMemberData(m)).ToList() } };
	}

	static Dictionary<string, object> ClanMembersByCode(Dictionary<string, object> args)
	{
		ServerClan clan = FindClan(Get(args, "clan_code", ""));
		if (clan == null)
			return Error("404", "No such clan");
		return new Dictionary<string, object> { { "members", clan.members.Select(m => (object)ClanMemberData(m)).ToList() } };
	}

	static Dictionary<string, object> ClanEquipmentList(Dictionary<string, object> args)
	{
		ServerClan clan = PlayerClan();
		if (clan == null)
			return NotInClan();
		List<object> players = clan.members.Select(m => (object)new Dictionary<string, object> {
			{ "player_code", m.id }, { "equipment", ClanMemberData(m)["equipment"] } }).ToList();
		return new Dictionary<string, object> { { "players", players } };
	}

	static Dictionary<string, object> ClanUpdateEquipment(Dictionary<string, object> args)
	{
		ServerClan clan = PlayerClan();
		if (clan == null)
			return NotInClan();
		ServerClanMember me = clan.Member(state.player.id);
		me.looks.Clear();
		foreach (Dictionary<string, object> look in Get<List<object>>(args, "equipment", new List<object>()).OfType<Dictionary<string, object>>())
			me.looks.Add(new ServerClanLook { category = Get(look, "EquipmentCategory", ""), look = Get(look, "LookID", "") });
		return new Dictionary<string, object>();
	}

	static Dictionary<string, object> ClanPostMessage(Dictionary<string, object> args)
	{
		ServerClan clan = PlayerClan();
		if (clan == null)
			return NotInClan();
		string text = Get(args, "message", "");
		if (text.Trim().Length == 0)
			return Error("406", "Empty message");
		ServerClanMember me = clan.Member(state.player.id);
		me.avatar = state.player.avatar;
		return new Dictionary<string, object> { { "id", PostClanMessage(clan, me, "Message", text).id } };
	}

	static ServerClanMessage PostClanMessage(ServerClan clan, ServerClanMember from, string type, string text)
	{
		ServerClanMessage message = new ServerClanMessage {
			id = ++state.lastClanMessageId, type = type, text = text, from = from.id, name = from.name, role = from.role,
			avatar = from.avatar, timestamp = DateTime.UtcNow.ToString("o") };
		clan.messages.Add(message);
		if (clan.messages.Count > clanBoardSize)
			clan.messages.RemoveAt(0);
		return message;
	}

	/// <summary>
	/// The messages after last_id (the newest clanBoardSize), the clan's level and icon, and the make-it-rain
	/// perks other members sent since the player's last look.
	/// </summary>
	static Dictionary<string, object> ClanBoard(Dictionary<string, object> args)
	{
		ServerClan clan = PlayerClan();
		if (clan == null)
			return NotInClan();
		long lastId = Get(args, "last_id", 0L);
		ServerClanMember me = clan.Member(state.player.id);
		List<object> messages = clan.messages.Where(m => m.id > lastId).Select(m => (object)new Dictionary<string, object> {
			{ "id", m.id }, { "message_type", m.type }, { "message", m.text }, { "player_from", m.from }, { "name", m.name },
			{ "timestamp", m.timestamp }, { "role", m.role }, { "current_avatar", m.avatar } }).ToList();
		List<object> perks = clan.messages.Where(m => m.id > me.lastPerkId && m.type == "MakeItRain" && m.from != me.id).Select(m => (object)new Dictionary<string, object> {
			{ "message_type", m.type }, { "player_from", m.from }, { "name", m.name } }).ToList();
		if (clan.messages.Count > 0)
			me.lastPerkId = Math.Max(me.lastPerkId, clan.messages.Max(m => m.id));
		return new Dictionary<string, object> { { "messages", messages }, { "level", clan.level }, { "clan_icon", clan.icon }, { "perks", perks } };
	}

	static Dictionary<string, object> ClanLeaderboardEntry(ServerClan c)
	{
		if (c == null)
			return new Dictionary<string, object>();
		return new Dictionary<string, object> {
			{ "clan_code", c.code }, { "rank", ClansByScore().IndexOf(c) + 1 }, { "name", c.name }, { "score", c.level }, { "icon", c.icon } };
	}

	static Dictionary<string, object> ClanLeaderboard(Dictionary<string, object> args)
	{
		List<ServerClan> ranked = ClansByScore();
		Dictionary<string, object> data = new Dictionary<string, object> {
			{ "leaderboard", ranked.Take(clanLeaderboardSize).Select(c => (object)ClanLeaderboardEntry(c)).ToList() } };
		ServerClan mine = PlayerClan();
		if (mine != null)
		{
			int index = ranked.IndexOf(mine);
			data["clan_info"] = ClanLeaderboardEntry(mine);
			data["clan_above_info"] = ClanLeaderboardEntry(index > 0 ? ranked[index - 1] : null);
			data["clan_below_info"] = ClanLeaderboardEntry(index + 1 < ranked.Count ? ranked[index + 1] : null);
		}
		return data;
	}

	/// <summary>
	/// Checks that the player is in a clan and outranks the member named by member_id.
	/// </summary>
	static Dictionary<string, object> CheckClanRankOver(Dictionary<string, object> args, out ServerClan clan, out ServerClanMember me, out ServerClanMember target)
	{
		clan = PlayerClan();
		me = null;
		target = null;
		if (clan == null)
			return NotInClan();
		me = clan.Member(state.player.id);
		target = clan.Member(Get(args, "member_id", ""));
		if (target == null)
			return Error("404", "No such member");
		if (target.role >= me.role || me.role < RoleLeader - 1)
			return Error("403", "Not allowed");
		return null;
	}

	/// <summary>
	/// One role up, only below the promoter's own role; the leader may hand over leadership and steps one down.
	/// </summary>
	static Dictionary<string, object> ClanPromoteMember(Dictionary<string, object> args)
	{
		ServerClan clan;
		ServerClanMember me, target;
		Dictionary<string, object> refusal = CheckClanRankOver(args, out clan, out me, out target);
		if (refusal != null)
			return refusal;
		if (target.role + 1 >= me.role && me.role != RoleLeader)
			return Error("403", "Not allowed");
		target.role++;
		if (target.role == RoleLeader)
			me.role--;
		return new Dictionary<string, object> { { "role", target.role } };
	}

	static Dictionary<string, object> ClanDemoteMember(Dictionary<string, object> args)
	{
		ServerClan clan;
		ServerClanMember me, target;
		Dictionary<string, object> refusal = CheckClanRankOver(args, out clan, out me, out target);
		if (refusal != null)
			return refusal;
		if (target.role == 0)
			return Error("406", "Member has the lowest role");
		target.role--;
		return new Dictionary<string, object> { { "role", target.role } };
	}

	static Dictionary<string, object> ClanKickMember(Dictionary<string, object> args)
	{
		ServerClan clan;
		ServerClanMember me, target;
		Dictionary<string, object> refusal = CheckClanRankOver(args, out clan, out me, out target);
		if (refusal != null)
			return refusal;
		clan.members.Remove(target);
		return new Dictionary<string, object>();
	}

	/// <summary>
	/// The leader's settings; with refresh_password only a new invite code is made. Answers the code of a
	/// private clan (and any refreshed one).
	/// </summary>
	static Dictionary<string, object> ClanConfigure(Dictionary<string, object> args)
	{
		ServerClan clan = PlayerClan();
		if (clan == null)
			return NotInClan();
		if (clan.Member(state.player.id).role != RoleLeader)
			return Error("403", "Only the leader changes the settings");
		bool refresh = Get(args, "refresh_password", false);
		if (refresh)
		{
			clan.password = NewCode().Substring(0, 6);
		}
		else
		{
			clan.description = Get(args, "description", clan.description);
			clan.stageRequirement = Get(args, "stage_requirement", clan.stageRequirement);
			clan.isPrivate = Get(args, "is_private", clan.isPrivate);
			clan.icon = Get(args, "clan_icon", clan.icon);
			clan.countryCode = Get(args, "is_local", false) ? Get(args, "country_code", state.player.countryCode) : null;
		}
		Dictionary<string, object> data = new Dictionary<string, object>();
		if (clan.isPrivate || refresh)
			data["password"] = clan.password;
		return data;
	}

	static Dictionary<string, object> ClanMemberInfo(Dictionary<string, object> args)
	{
		string id = Get(args, "member_id", "");
		ServerClanMember member = state.clans.SelectMany(c => c.members).FirstOrDefault(m => m.id == id);
		if (member == null)
			return Error("404", "No such member");
		return ClanMemberData(member);
	}

	static void SyncDataClans(ServerPlayer player, Dictionary<string, object> data)
	{
		ServerClan clan = PlayerClan();
		if (clan != null)
			data["clan_code"] = clan.code;
		else
			data.Remove("clan_code");
	}

	/// <summary>Adds a clan led by another player (tests, set-up); gives its code.</summary>
	public static string AddClan(string name, string leaderId, string leaderName, bool isPrivate = false, int level = 1)
	{
		ServerClan clan = new ServerClan { code = NewCode(), name = name, description = string.Empty, isPrivate = isPrivate, password = NewCode().Substring(0, 6), icon = 1, level = level, created = DateTime.UtcNow };
		state.clans.Add(clan);
		AddMemberTo(clan, leaderId, leaderName, RoleLeader);
		Save();
		return clan.code;
	}

	/// <summary>Adds another player to a clan with a role (0 Member .. 3 Leader).</summary>
	public static void AddClanMember(string clanCode, string playerId, string playerName, int role = 0)
	{
		AddMemberTo(FindClan(clanCode), playerId, playerName, role);
		Save();
	}

	/// <summary>Posts a message on a clan's board from one of its members; type "Message" or "MakeItRain".</summary>
	public static long AddClanMessage(string clanCode, string playerId, string type, string text)
	{
		ServerClan clan = FindClan(clanCode);
		long id = PostClanMessage(clan, clan.Member(playerId), type, text).id;
		Save();
		return id;
	}
}

public partial class ServerState
{
	public List<ServerClan> clans = new List<ServerClan>();
	public long lastClanMessageId;
}

public class ServerClan
{
	public string code;
	public string name;
	public string description;
	public bool isPrivate;
	public string password;
	public string countryCode;
	public int stageRequirement;
	public int icon;
	public int level = 1;
	public DateTime created;
	public List<ServerClanMember> members = new List<ServerClanMember>();
	public List<ServerClanMessage> messages = new List<ServerClanMessage>();

	public ServerClanMember Member(string id)
	{
		return members.FirstOrDefault(m => m.id == id);
	}
}

public class ServerClanMember
{
	public string id;
	public string name;
	public int role;
	public double score;
	public string avatar;
	public long lastPerkId;
	public List<ServerClanLook> looks = new List<ServerClanLook>();
}

public class ServerClanLook
{
	public string category;
	public string look;
}

public class ServerClanMessage
{
	public long id;
	public string type;
	public string text;
	public string from;
	public string name;
	public int role;
	public string avatar;
	public string timestamp;
}
