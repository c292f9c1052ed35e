/*
 * Builds each request's arguments and adds the player's support code when the player is
 * registered, plus four currency counters from PlayerModel. The arguments are flattened to plain
 * values and passed to GameServer.Handle in the same call; when GameServer is offline, Send builds
 * a failure answer with code 0 instead. The answer is wrapped in a ServerResponse and goes to
 * failedCallback when it failed and one was given, otherwise to callback. Delivery waits one frame
 * in a coroutine on GameController, so the answer arrives after the caller's call returns, or at
 * once when GameController is absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns each call into a server command with its parameters and hands the answer to the callback on a later
/// frame. Every request names the player and carries the client's currency counters, which the server keeps
/// in step with.
/// </summary>
public static class ServerAPI
{
	/// <summary>
	/// The error code Send puts in its own answer when GameServer.online is false; ServerResponse
	/// treats any error_code as failure.
	/// </summary>
	public const string NoConnectionErrorCode = "0";

	static void Send(string command, Dictionary<string, object> args, RequestFinishedDelegate callback, object sender = null, RequestFinishedDelegate failedCallback = null)
	{
		// Commands without parameters pass null, which becomes an empty dictionary so the player
		// and counter fields can still be added. A dictionary the caller passes is changed in
		// place.
		args = args ?? new Dictionary<string, object>();
		if (Singleton<AccountModel>.instance != null && Singleton<AccountModel>.instance.IsPlayerRegistered)
			args["player_id"] = Singleton<AccountModel>.instance.supportCode;
		PlayerModel player = Singleton<PlayerModel>.instance;
		if (player != null)
		{
			// Diamond counters go as int and relic counters as double. The last key has no _server
			// suffix, unlike the others, and the server reads these exact names.
			args["diamond_received_server"] = (int)player.diamondReceivedServer;
			args["diamond_spent_server"] = (int)player.diamondSpentServer;
			args["relics_received_server"] = (double)player.relicsReceivedServer;
			args["relics_spent"] = (double)player.relicsSpentServer;
		}
		Dictionary<string, object> answer;
		if (GameServer.online)
		{
			// ToServerValue returns a new Dictionary<string, object> for a dictionary, so the cast
			// holds; enum arguments such as PerkID arrive as names.
			answer = GameServer.Handle(command, ToServerValue(args) as Dictionary<string, object>);
		}
		else
		{
			answer = new Dictionary<string, object> { { "error_code", NoConnectionErrorCode }, { "error_message", "No internet connection" } };
		}
		ServerResponse response = new ServerResponse(answer, sender);
		// Without failedCallback, failures go to callback too, so such callers must check
		// IsSuccess.
		RequestFinishedDelegate receiver = !response.IsSuccess && failedCallback != null ? failedCallback : callback;
		// With no receiver the answer is dropped, though the server has already handled the
		// command.
		if (receiver == null) return;
		if (Singleton<GameController>.instance != null)
			Singleton<GameController>.instance.StartCoroutine(Deliver(receiver, response));
		else
			receiver(response);
	}

	static IEnumerator Deliver(RequestFinishedDelegate receiver, ServerResponse response)
	{
		// Waits one frame before handing over the answer.
		yield return null;
		receiver(response);
	}

	/// <summary>
	/// Plain values for the server: enums as names, dictionaries with string keys, lists of objects.
	/// </summary>
	static object ToServerValue(object value)
	{
		// Strings are returned before the IEnumerable check; a string is enumerable and would
		// otherwise become a list of characters.
		if (value == null || value is string) return value;
		if (value is Enum) return value.ToString();
		// Checked before IEnumerable because a dictionary is enumerable too. Keys become strings
		// and values are flattened in turn, so a Dictionary<PetID, int> becomes names mapped to
		// ints.
		IDictionary dictionary = value as IDictionary;
		if (dictionary != null)
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			foreach (DictionaryEntry entry in dictionary) result[entry.Key.ToString()] = ToServerValue(entry.Value);
			return result;
		}
		IEnumerable list = value as IEnumerable;
		if (list != null)
		{
			List<object> result = new List<object>();
			foreach (object item in list) result.Add(ToServerValue(item));
			return result;
		}
		// Numbers, bools and any other object pass through unchanged.
		return value;
	}

	static Dictionary<string, object> Args(params object[] keyValues)
	{
		Dictionary<string, object> args = new Dictionary<string, object>();
		// Items are read as key, value pairs: Args("stage", 5) gives stage = 5. An odd last item
		// is ignored, a later duplicate key replaces an earlier one, and a non-string key throws
		// InvalidCastException.
		for (int i = 0; i + 1 < keyValues.Length; i += 2) args[(string)keyValues[i]] = keyValues[i + 1];
		return args;
	}

	// Account
	public static void Register(string name, string countryCode, RequestFinishedDelegate callback)
	{
		Send("Register", Args("name", name, "country_code", countryCode), callback);
	}

	public static void Sync(RequestFinishedDelegate callback, Dictionary<string, object> clientData = null)
	{
		// A null clientData still sends client_data, with a null value.
		Send("Sync", Args("client_data", clientData), callback);
	}

	public static void GetServerTime(RequestFinishedDelegate callback, RequestFinishedDelegate failedCallback = null)
	{
		Send("GetServerTime", null, callback, null, failedCallback);
	}

	public static void ChangeAvatar(string spriteName, RequestFinishedDelegate callback)
	{
		Send("ChangeAvatar", Args("avatar", spriteName), callback);
	}

	// Player
	public static void CollectSkillPoint(int stage, RequestFinishedDelegate callback)
	{
		Send("CollectSkillPoint", Args("stage", stage), callback);
	}

	public static void UpdateSkillTree(object upgradeCounts, RequestFinishedDelegate callback, object sender)
	{
		// sender is carried into ServerResponse.Sender, so the callback can tell which caller made
		// the request.
		Send("UpdateSkillTree", Args("skills", upgradeCounts), callback, sender);
	}

	public static void ResetSkillTree(RequestFinishedDelegate callback)
	{
		Send("ResetSkillTree", null, callback);
	}

	public static void CollectFairyDiamond(int count, RequestFinishedDelegate callback, object sender = null)
	{
		Send("CollectFairyDiamond", Args("count", count), callback, sender);
	}

	public static void CollectFairyPerk(PerkID perk, RequestFinishedDelegate callback, object sender = null)
	{
		Send("CollectFairyPerk", Args("perk_id", perk), callback, sender);
	}

	// Shop
	public static void ShopGetList(RequestFinishedDelegate callback)
	{
		Send("ShopGetList", null, callback);
	}

	public static void ShopPurchaseGoldenEgg(RequestFinishedDelegate callback)
	{
		Send("ShopPurchaseGoldenEgg", null, callback);
	}

	public static void ShopPurchaseItem(string itemID, int cost, RequestFinishedDelegate callback)
	{
		Send("ShopPurchaseItem", Args("item", itemID, "cost", cost), callback);
	}

	// Tournaments
	public static void TournamentGetNext(RequestFinishedDelegate callback, object sender = null)
	{
		Send("TournamentGetNext", null, callback, sender);
	}

	public static void TournamentJoin(int stage, RequestFinishedDelegate callback, object sender = null)
	{
		Send("TournamentJoin", Args("stage", stage), callback, sender);
	}

	public static void TournamentSaveScore(int stage, RequestFinishedDelegate callback, object sender = null)
	{
		Send("TournamentSaveScore", Args("stage", stage), callback, sender);
	}

	public static void TournamentLeaderboard(RequestFinishedDelegate callback, object sender = null)
	{
		Send("TournamentLeaderboard", null, callback, sender);
	}

	public static void TournamentClaimRewards(List<int> equipmentTokens, RequestFinishedDelegate callback, object sender = null)
	{
		// The token list is flattened to a list of objects before it is sent.
		Send("TournamentClaimRewards", Args("tokens", equipmentTokens), callback, sender);
	}

	// Clans
	public static void ClanList(RequestFinishedDelegate callback, RequestFinishedDelegate failedCallback = null, bool isAsyncCall = true)
	{
		Send("ClanList", null, callback, null, failedCallback);
	}

	public static void ClanInfo(string clanCode, RequestFinishedDelegate callback, RequestFinishedDelegate failedCallback = null)
	{
		Send("ClanInfo", Args("clan_code", clanCode), callback, null, failedCallback);
	}

	public static void ClanCreate(string name, string description, int stageRequirement, bool isLocalClan, bool isPrivateClan, int clanIcon, RequestFinishedDelegate callback)
	{
		// Besides the caller's settings, this adds the country code and display name from
		// AccountModel and the cost from ServerVarsModel.createClanCost.
		Send("ClanCreate", Args("name", name, "description", description, "stage_requirement", stageRequirement,
			"is_local", isLocalClan, "is_private", isPrivateClan, "clan_icon", clanIcon,
			"country_code", Singleton<AccountModel>.instance.countryCode, "player_name", Singleton<AccountModel>.instance.displayName,
			"cost", ServerVarsModel.createClanCost), callback);
	}

	public static void ClanLeave(RequestFinishedDelegate callback)
	{
		Send("ClanLeave", null, callback);
	}

	public static void ClanJoin(string clanCode, string password, RequestFinishedDelegate callback)
	{
		// The display name goes with the join request, so the server can list the new member by
		// name.
		Send("ClanJoin", Args("clan_code", clanCode, "password", password, "player_name", Singleton<AccountModel>.instance.displayName), callback);
	}

	public static void ClanMembers(RequestFinishedDelegate callback, object sender = null)
	{
		Send("ClanMembers", null, callback, sender);
	}

	public static void ClanMembersByCode(string clanCode, RequestFinishedDelegate callback, object sender = null)
	{
		Send("ClanMembersByCode", Args("clan_code", clanCode), callback, sender);
	}

	public static void ClanEquipmentList(RequestFinishedDelegate callback)
	{
		Send("ClanEquipmentList", null, callback);
	}

	public static void ClanUpdateEquipment(object equipment, RequestFinishedDelegate callback, object sender)
	{
		Send("ClanUpdateEquipment", Args("equipment", equipment), callback, sender);
	}

	public static void ClanPostMessage(string message, RequestFinishedDelegate callback)
	{
		Send("ClanPostMessage", Args("message", message), callback);
	}

	public static void ClanBoard(long lastMessageId, RequestFinishedDelegate callback)
	{
		// Sends the last message id as a long.
		Send("ClanBoard", Args("last_id", lastMessageId), callback);
	}

	public static void ClanLeaderboard(RequestFinishedDelegate callback)
	{
		Send("ClanLeaderboard", null, callback);
	}

	public static void ClanPromoteMember(string playerID, RequestFinishedDelegate callback)
	{
		Send("ClanPromoteMember", Args("member_id", playerID), callback);
	}

	public static void ClanDemoteMember(string playerID, RequestFinishedDelegate callback)
	{
		Send("ClanDemoteMember", Args("member_id", playerID), callback);
	}

	public static void ClanKickMember(string playerID, RequestFinishedDelegate callback)
	{
		Send("ClanKickMember", Args("member_id", playerID), callback);
	}

	public static void ClanConfigure(string description, int stageRequirement, bool isLocalClan, bool isPrivateClan, bool refreshPassword, int clanIcon, RequestFinishedDelegate callback)
	{
		// Unlike ClanCreate, this sends the country code but no name or cost.
		Send("ClanConfigure", Args("description", description, "stage_requirement", stageRequirement, "is_local", isLocalClan,
			"is_private", isPrivateClan, "refresh_password", refreshPassword, "clan_icon", clanIcon,
			"country_code", Singleton<AccountModel>.instance.countryCode), callback);
	}

	public static void ClanMemberInfo(string memberID, RequestFinishedDelegate callback)
	{
		Send("ClanMemberInfo", Args("member_id", memberID), callback);
	}
}
