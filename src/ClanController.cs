using System;
using System.Collections.Generic;
using UnityEngine;

public class ClanController : Singleton<ClanController>
{
	public Action<int> newMessagesReceivedDelegate;
	public System.Action leaderboardUpdatedDelegate;
	public System.Action<Dictionary<PerkID, List<string>>> clanPerkReceivedDelegate;
	private List<PanelScript> panelsToDestroy = new List<PanelScript>(); // Clan panels to destroy when the player quits or is kicked from the clan

	private void Awake()
	{
		// Equipment is only pushed and pulled once the game has loaded, and only when a clan is
		// already known.
		Singleton<GameController>.instance.GameLoadedDelegate += GetClanEquipments;
	}

	void GetClanEquipments ()
	{
		if (Singleton<ClanModel>.instance.myClan != null) {
			ServerAPI.ClanUpdateEquipment(Singleton<EquipmentModel>.instance.GetEquippedSlots(), null, null);
			Singleton<ClanController>.instance.ClanEquipmentList (null);
		}
	}

	/// <summary>
	/// Requests the clan list from the server and returns the parsed clans.
	/// </summary>
	public void ClanSearch (Action<List<Clan>> clanSearchCallback)
	{
		// The clan list call is made with isAsyncCall set to false, unlike the other requests
		// here.
		ServerAPI.ClanList((response) => clanSearchCallback(ClanSearch_Callback(response)), 
		                   failedCallback:null, 
		                   isAsyncCall:false);
	}
	/// <summary>
	/// Missing fields fall back to defaults: an empty code and name, a member count of 1, a score
	/// of 0 and ClanIcon1. An entry that is not a dictionary throws on the cast.
	/// </summary>
	List<Clan> ClanSearch_Callback(ServerResponse response)
	{
		List<Clan> clanList = new List<Clan>();
		List<object> clansServerResponse = response.GetValueOrEmpty<List<object>>("clans");
		for (int i = 0; i < clansServerResponse.Count; i++) {
			Dictionary<string, object> clanDictionary = (Dictionary<string, object>)clansServerResponse[i];
			Clan tempClan = new Clan ();
			tempClan.clanID = GHTool.GetValueOrDefault<string>("clan_code", clanDictionary, string.Empty);
			tempClan.MemberCount = GHTool.GetValueOrDefault<int>("members_count", clanDictionary, 1);
			tempClan.name = GHTool.GetValueOrDefault<string>("name", clanDictionary, string.Empty);
			tempClan.SetScore(GHTool.GetValueOrDefault<float>("score", clanDictionary, 0));
			tempClan.clanIconID = GHTool.GetValueOrDefault<ClanIconID>("clan_icon", clanDictionary, ClanIconID.ClanIcon1);
			clanList.Add (tempClan);
		}

		return clanList;
	}

	/// <summary>
	/// Requests the info of the clan with the given code from the server, returns null if the request failed.
	/// </summary>
	public void ClanFind(string code, Action<Clan> clanFindCallback)
	{
		// The callback gets null when the request fails, so callers have to check for it.
		ServerAPI.ClanInfo(code, (response) => clanFindCallback(ClanFind_Callback(response)), failedCallback:null);
	}

	Clan ClanFind_Callback(ServerResponse response)
	{
		if (response.IsSuccess) {
			return new Clan(response);
		}
		return null;

	}

	/// <summary>
	/// Creates a new clan called clanName and clanDesc, local clans is defined if this is a local or global clan.
	/// 
	/// If you are in a clan, then errors, need to LeaveClan first.
	/// </summary>
	public void ClanCreate (string clanName, string clanDesc, bool isLocalClan,bool isPrivateClan,int stageReq,ClanIconID clanIconID, Action<bool> clanCreateCallback)
	{
		// A player in a clan is stopped here, before any diamonds are spent or a request is sent.
		if (Singleton<ClanModel>.instance.myClan != null) {
			Debug.LogError ("Player already has a clan, can't create one until quit current clan!");
			return;
		}

		int maxCost = ServerVarsModel.createClanCost;
		// Diamonds are spent before the request is sent. The callback refunds them only for errors
		// 406 and 403; other failures resync the player instead.
		if (Singleton<PlayerModel>.instance.CheckEnoughDiamondsThenSpend (maxCost, DiamondTransactionType.Server, PurchaseType.ClanCreate, string.Empty, true) == true) {
			int screenBlockID = ScreenBlocker.Add (30f, true); //makes it so you can not do any actions...etc. Set long because a slow internet creates a clan and throws this call again

			ServerAPI.ClanCreate(clanName, clanDesc, stageReq,isLocalClan, isPrivateClan,(int)clanIconID, (response) => clanCreateCallback(ClanCreate_Callback(response, clanName, clanDesc, isLocalClan, isPrivateClan, stageReq, clanIconID, screenBlockID)));
		}
	}

	/// <summary>
	/// The server reply is not trusted for the name, description, settings or icon, so the values
	/// the player entered are written over it. The creator is added as the only member, with the
	/// Leader role.
	/// </summary>
	bool ClanCreate_Callback(ServerResponse response, string clanName, string clanDesc, bool isLocalClan, bool isPrivateClan, int stageReq, ClanIconID clanIconID, int blockId)
	{
		if (response.IsSuccess) {

			Singleton<PlayerModel>.instance.SyncDiamondsToServer (response, false);

			Clan tempClan = new Clan(response);

			tempClan.name = clanName;
			tempClan.description = clanDesc;
			tempClan.isPrivateClan = isPrivateClan;
			tempClan.stageRequirement = stageReq;
			tempClan.clanIconID = clanIconID;
			//serverResponse no longer contains our own country code thus the local clan check to control adding country code or not
			tempClan.countryCode = (isLocalClan == true) ? Singleton<AccountModel>.instance.countryCode : null;
			tempClan.leaderName = Singleton<AccountModel>.instance.displayName;
			ClanMember player = new ClanMember {
				playerID = Singleton<AccountModel>.instance.supportCode, 
				playerName = Singleton<AccountModel>.instance.displayName, 
				clanRole = ClanRole.Leader};
			tempClan.AddMember (player);

			Singleton<ClanModel>.instance.SetMyClan (tempClan);
		}
		else if(!string.IsNullOrEmpty(response.ErrorCode)){
			if(response.ErrorCode.Equals("406")){ //Unique name error
				Singleton<PlayerModel>.instance.RefundDiamondSpentServer(ServerVarsModel.createClanCost);
				Singleton<PanelModel>.instance.CreateAlertPanel("ERROR", "CLAN_CREATE_ERROR_UNIQUE_NAME"); 
			}
			//Already in a clan error
			else if(response.ErrorCode.Equals("403")){
				Singleton<PlayerModel>.instance.RefundDiamondSpentServer(ServerVarsModel.createClanCost);
				ClanConflictSync ();
			}
			else{
				Singleton<AccountModel>.instance.SyncPlayer(true);
				Singleton<PanelModel>.instance.CreateAlertPanel("ERROR_HEADER", "ERROR_PROCESSING_REQUEST");
			}
		}
		// This runs on every path, including failures without an error code, so the blocker never
		// outlives the request.
		ScreenBlocker.Remove (blockId); //removes the screen block since create was either success or failed, stops other clan calls
		return response.IsSuccess;
	}

	/// <summary>
	/// Leave the current clan.
	/// </summary>
	public void ClanLeave(Action<bool> clanLeaveCallback)
	{
		if (Singleton<ClanModel>.instance.myClan == null) {
			Debug.LogError ("Player is not in a clan!");
			return;
		}

		// Local clan state is only cleared once the server confirms the leave.
		ServerAPI.ClanLeave ((response) => clanLeaveCallback (ClanLeave_Callback (response)));
	}

	bool ClanLeave_Callback(ServerResponse response)
	{
		if (response.IsSuccess) {
			Singleton<ClanModel>.instance.ClearClanFully (false);
		} 
		else {
			Debug.LogError (response.ErrorMessage);
			Singleton<PanelModel>.instance.CreateAlertPanel ("ERROR_HEADER", "ERROR_PROCESSING_REQUEST");
		}

		return response.IsSuccess;
	}

	/// <summary>
	/// Joins a clan by code.
	/// </summary>
	public void ClanJoin(string code, Action<bool> clanJoinCallback, Clan clanData, string password = "")
	{
		ServerAPI.ClanJoin(code, password, (response) => clanJoinCallback(ClanJoin_Callback(response, clanData)));
	}

	/// <summary>
	/// The clan data passed in by the caller becomes myClan as it is; nothing from the server reply
	/// is merged in.
	/// </summary>
	bool ClanJoin_Callback(ServerResponse serverResponse, Clan clanData)
	{
		if (serverResponse.IsSuccess) {
			Singleton<ClanModel>.instance.SetMyClan(clanData);
		}
		else if(serverResponse.ErrorCode == "403"){ //Already in a clan error
			ClanConflictSync();
		} 
		else {
			Singleton<PanelModel>.instance.CreateAlertPanel("ERROR_HEADER", "CLAN_JOIN_ERROR");
		}
		return serverResponse.IsSuccess;
	}

	/// <summary>
	/// Gets the members of the player's clan.
	/// </summary>
	public void ClanGetMyMembers(Action<Dictionary<string, ClanMember>> clanGetMyMembersCallback)
	{
		// This assumes myClan is not null. A failed request gives SetMembers and the callback
		// null.
		ServerAPI.ClanMembers((response) => 
		                      {
				Dictionary<string, ClanMember> resultDic = ClanGetMembers_Callback(response);
				Singleton<ClanModel>.instance.myClan.SetMembers(resultDic);
				clanGetMyMembersCallback(resultDic);
			});
	}

	public void ClanGetMembersByCode(string clanCode, Action<Dictionary<string,ClanMember>> clanGetMembersCallback)
	{
		ServerAPI.ClanMembersByCode(clanCode, (response) => clanGetMembersCallback(ClanGetMembers_Callback(response)));
	}

	/// <summary>
	/// If the request sets Sender, it must be an Action&lt;bool&gt;; it is called only on success.
	/// A duplicate playerID in the list throws from Dictionary.Add.
	/// </summary>
	Dictionary<string, ClanMember> ClanGetMembers_Callback(ServerResponse response)
	{
		Dictionary<string, ClanMember> returnMembers = new Dictionary<string, ClanMember> ();
		Action<bool> personalClanCallback = null;
		if(response.Sender != null)
		{
			personalClanCallback = (Action<bool>)response.Sender;
		}

		if(response.IsSuccess)
		{
			List<ServerResponse> members = response.GetServerResponseList("members");
			if (members != null) {
				for (int i = 0; i < members.Count; i++) {
					ClanMember member = new ClanMember (members [i]);
					returnMembers.Add (member.playerID, member);
				}
			}
			if (personalClanCallback != null) {
				personalClanCallback(true);
			}
		}
		else
		{
			//When the server returns 409 means the player is not in clan, so we clear the clan immediately
			if(response.ErrorCode == "409")	Singleton<ClanModel>.instance.ClearClanFully(true);
			// Null here, rather than an empty dictionary, tells callers the request failed.
			returnMembers = null;
		}
		return returnMembers;
	}

	/// <summary>
	/// With no clan and a callback, the callback gets false and no request is sent.
	/// </summary>
	public void ClanEquipmentList(Action<bool> callback){
		if (Singleton<ClanModel>.instance.myClan == null && callback != null) {
			callback (false);
			return;
		}
		ServerAPI.ClanEquipmentList ((response) => {
			if (response.IsSuccess) {
				List<ServerResponse> players = response.GetServerResponseList ("players");
				
				foreach (ServerResponse player in players) {
					string playerCode = player.GetString ("player_code", string.Empty);
					List<ServerResponse> clanEquipment = player.GetServerResponseList ("equipment");
					
					foreach (ServerResponse equipment in clanEquipment) {
						EquipmentCategory category = EquipmentCategory.None;
						// Unknown or missing category and look names go through GHTool.GetEnum as
						// empty strings, and the result replaces the None starting value.
						category = GHTool.GetEnum<EquipmentCategory> (equipment.GetString ("EquipmentCategory", string.Empty));
						
						EquipmentID idEquipment = EquipmentID.None;
						idEquipment = GHTool.GetEnum<EquipmentID> (equipment.GetString ("LookID", string.Empty));
						
						Singleton<ClanModel>.instance.myClan.ModifyEquipment (playerCode, category, idEquipment);
					}
				}
			} 
			if (callback != null) {
				callback (response.IsSuccess);
			}
		});
	}

	/// <summary>
	/// Posts a message and timestamps it to the clan board.
	/// </summary>
	public void ClanPostMessage(string message, Action<bool> completionCallback)
	{
		ServerAPI.ClanPostMessage(message, (response) => completionCallback(ClanPostMessage_Callback(response)));
	}

	bool ClanPostMessage_Callback(ServerResponse response)
	{
		if(response.IsSuccess)
		{
		}
		//When the server returns 409 means the player is not in clan, so we clear the clan immediately
		else{
			if(response.ErrorCode == "409")	Singleton<ClanModel>.instance.ClearClanFully(true);
		}

		return response.IsSuccess;
	}

	/// <summary>
	/// Requests all posts made after the most recent one visible. If ClanModel.cachedClanMessages is empty, will get
	/// all messages from newest to its max count of messages.
	/// </summary>
	public void ClanGetNewMessages(Action<List<ClanMessage>> clanGetMsgCallback)
	{
		// An id of 0 asks for the full board, up to the server's limit, when nothing is cached
		// yet.
		long immediateLastMessageId = 0;
		if (Singleton<ClanModel>.instance.cachedClanMessages.Count > 0) {
			immediateLastMessageId = Singleton<ClanModel>.instance.cachedClanMessages[Singleton<ClanModel>.instance.cachedClanMessages.Count - 1].id;
		}
		ServerAPI.ClanBoard (immediateLastMessageId, (response) => clanGetMsgCallback(ClanGetNewMessages_Callback(response)));
	}

	List<ClanMessage> ClanGetNewMessages_Callback(ServerResponse response)
	{
		List<ClanMessage> cachedClanNewMessages = new List<ClanMessage>();

		// Level is stored as the clan score; -1 is the "not sent" marker and leaves the score
		// alone.
		int clanScore = response.GetValueOrDefault<int>("level", -1);
		if (clanScore != -1) {
			Singleton<ClanModel>.instance.myClan.SetScore (clanScore);
		}
		ClanIconID clanIconID = response.GetValueOrDefault<ClanIconID>("clan_icon", ClanIconID.None);
		if (clanIconID != ClanIconID.None) {
			Singleton<ClanModel>.instance.myClan.clanIconID = clanIconID;
		}
		List<object> messagesServerResponse = response.GetValueOrEmpty<List<object>> ("messages");
		for (int i = 0; i < messagesServerResponse.Count; i++) {
			Dictionary<string, object> messageDictionary = (Dictionary<string, object>)messagesServerResponse [i];
			ClanMessage clanMessage;
			clanMessage = new ClanMessage ();
			clanMessage.clanMessageType = GHTool.GetValueOrDefault<ClanMessageType> ("message_type", messageDictionary, ClanMessageType.None);
			clanMessage.message = GHTool.GetStringFromDict ("message", messageDictionary);
			clanMessage.memberPlayerId = GHTool.GetStringFromDict ("player_from", messageDictionary);
			clanMessage.memberName = GHTool.GetStringFromDict ("name", messageDictionary);
			clanMessage.timeStamp = GHTool.GetStringFromDict ("timestamp", messageDictionary);
			clanMessage.isMe = GHTool.GetStringFromDict ("player_from", messageDictionary) == Singleton<AccountModel>.instance.supportCode;
			//THIS SETS ALL PERK TYPE = PerkID.ClanMakeItRain WHICH IS RIGHT. perk is what it is, ClanMessageType is what type of clan marker we spawn in ClanChatPanelScript.RestMessages
			clanMessage.perkID = PerkID.ClanMakeItRain;
			clanMessage.perkDuration = 0;
			clanMessage.role = GHTool.GetValueOrDefault<ClanRole> ("role", messageDictionary, ClanRole.Member);
			clanMessage.avatarID = GHTool.GetValueOrDefault<AvatarID> ("current_avatar", messageDictionary, AvatarID.Avatar1);
			// A direct cast: the id must be present and boxed as a long, or this throws.
			clanMessage.id = (long)messageDictionary ["id"];
			//if we already have the message cached, then don't add the message to the list again.
			//if we don't have the message cached, then add it after setting it up.
			if (Singleton<ClanModel>.instance.cachedClanMessages.Count != 0) {
				// Only messages newer than the last cached id are kept. This assumes the cache
				// stays in ascending id order. For example, with the last cached id at 120, ids
				// 118 to 120 are skipped and 121 is added.
				if (clanMessage.id <= Singleton<ClanModel>.instance.cachedClanMessages[Singleton<ClanModel>.instance.cachedClanMessages.Count - 1].id) {
					continue;
				}
			}
			cachedClanNewMessages.Add (clanMessage);

			//add it to the cache
			Singleton<ClanModel>.instance.cachedClanMessages.Add (clanMessage);
			// The cache is capped by dropping the oldest entry. With a limit of 50, adding message
			// 51 removes index 0.
			if (Singleton<ClanModel>.instance.cachedClanMessages.Count > ServerVarsModel.clanMaxMessageStorage) {
				Singleton<ClanModel>.instance.cachedClanMessages.RemoveAt (0);
			}
		}

		if (cachedClanNewMessages.Count != 0) {
			Singleton<ClanModel>.instance.numberOfNewMessages += cachedClanNewMessages.Count;
		}

		//Cache clan perks if any
		Dictionary<PerkID, List<string>> perksFromClanMessages = new Dictionary<PerkID, List<string>>(GHComparers.PerkIDComparer);
		List<object> perkClanMessages = response.GetValueOrEmpty<List<object>>("perks");
		for(int i = 0; i < perkClanMessages.Count; i++)
		{
			Dictionary<string, object> perkMessageDictionary = (Dictionary<string, object>)perkClanMessages[i];
			ClanMessageType clanMessageType = GHTool.GetValueOrDefault<ClanMessageType>("message_type", perkMessageDictionary, ClanMessageType.None);
			// Make It Rain perks sent by the player are left out; only other members' perks are
			// collected, keyed by sender name.
			if(!Singleton<ClanModel>.instance.player.playerID.Equals(GHTool.GetStringFromDict("player_from", perkMessageDictionary)) && clanMessageType == ClanMessageType.MakeItRain)
			{
				if(!perksFromClanMessages.ContainsKey(PerkID.ClanMakeItRain))
				{
					perksFromClanMessages.Add(PerkID.ClanMakeItRain, new List<string>());
				}
				perksFromClanMessages[PerkID.ClanMakeItRain].Add(GHTool.GetStringFromDict("name", perkMessageDictionary));
			}
		}
		if(perksFromClanMessages.Count > 0)
		{
			Debug.LogError("Received Crate:"+perksFromClanMessages[PerkID.ClanMakeItRain].Count);
			// This is called without a null check, so a listener must be registered whenever perks
			// can arrive.
			clanPerkReceivedDelegate(perksFromClanMessages);
		}
		return cachedClanNewMessages;
	}

	/// <summary>
	/// Requests the clan leaderboard.
	/// Returns the clan above the player's clan, the player's clan info, the clan below it and the leaderboard clans.
	/// </summary>
	public void ClanLeaderboard(Action<Clan /*aboveClan*/, Clan /*playersClanInfo*/, Clan /*belowClan*/, List<Clan> /*leaderboardClans*/ > clanLeaderboardCallback)
	{
		ServerAPI.ClanLeaderboard ((response) => {
			Clan aboveClan;
			Clan playersClanInfo;
			Clan belowClan;
			List<Clan> leaderboardClans;
			ClanLeaderboard_Callback (response, out aboveClan, out playersClanInfo, out belowClan, out leaderboardClans);
			clanLeaderboardCallback(aboveClan, playersClanInfo, belowClan, leaderboardClans);
		});
	}

	/// <summary>
	/// Parses the serverResponse for the clan leaderboard request.
	/// 
	/// Saves back the aboveClan, playerClan, belowClan and leaderboardClans parameters.
	/// </summary>
	void ClanLeaderboard_Callback(ServerResponse response, out Clan aboveClan, out Clan playersClanInfo, out Clan belowClan, out List<Clan> leaderboardClans)
	{
		// All outputs start as null, so a failed request or a missing key hands the caller nulls,
		// not empty values.
		aboveClan = null;
		playersClanInfo = null;
		belowClan = null;
		leaderboardClans = null;

		if (response.IsSuccess) 
		{

			Dictionary<string, object> parsedData = response.GetData();

			//leaderboard clans
			if (parsedData.ContainsKey("clan_above_info")) 
			{
				aboveClan = ClanLeaderboardClanParser(parsedData["clan_above_info"] as Dictionary<string, object>);
			}
			
			//player's clan data
			if (parsedData.ContainsKey("clan_info")) 
			{
				playersClanInfo = ClanLeaderboardClanParser(parsedData["clan_info"] as Dictionary<string, object>);
			}
			
			//below clan, empty list if on the last clan
			if (parsedData.ContainsKey("clan_below_info")) 
			{
				belowClan = ClanLeaderboardClanParser(parsedData["clan_below_info"] as Dictionary<string, object>);
			}
			
			//now the basic leaderboard list
			if (parsedData.ContainsKey("leaderboard")) 
			{
				List<object> clansListObject = parsedData["leaderboard"] as List<object>;
				if (clansListObject != null) 
				{
					leaderboardClans = new List<Clan>();
					for (int i = 0; i < clansListObject.Count; i++) 
					{
						// Entries that are not dictionaries become null elements in the list, not
						// skipped ones.
						leaderboardClans.Add(ClanLeaderboardClanParser(clansListObject[i] as Dictionary<string, object>));
					}
				}
			}
		}
	}

	Clan ClanLeaderboardClanParser(Dictionary<string, object> serverResponseClanDic)
	{
		// Both null and an empty dictionary count as "no clan". The server sends the latter for a
		// missing neighbour.
		if (serverResponseClanDic == null || serverResponseClanDic.Count <= 0)
		{
			return null;
		}
		Clan clanData = new Clan (); 
		clanData.clanID = GHTool.GetValueOrDefault<string> ("clan_code", serverResponseClanDic, string.Empty);
		clanData.rank = GHTool.GetValueOrDefault<int> ("rank", serverResponseClanDic, 0);
		clanData.name = GHTool.GetValueOrDefault<string> ("name", serverResponseClanDic, string.Empty);
		clanData.SetScore (GHTool.GetValueOrDefault<float> ("score", serverResponseClanDic, 0));
		// This reads the "icon" key, while the search list reads "clan_icon".
		clanData.clanIconID = GHTool.GetValueOrDefault<ClanIconID> ("icon", serverResponseClanDic, ClanIconID.ClanIcon1);
		return clanData;
	}

	/// <summary>
	/// Promotes the member one role up.
	/// When a leader is made, the current leader is moved one role down.
	/// </summary>
	public void ClanPromoteMember(string playerID, Action<bool> completionCallback)
	{
		ServerAPI.ClanPromoteMember (playerID, (response) => completionCallback(ClanPromoteMember_Callback(response, playerID)));
	}

	bool ClanPromoteMember_Callback(ServerResponse serverResponse, string playerID)
	{
		if(serverResponse.IsSuccess)
		{
			// Roles are treated as consecutive integers with 3 as the top value. The local change
			// is skipped when the role would go past it. A playerID that is not cached throws
			// here, after the server already succeeded.
			ClanRole newRole = (ClanRole)((int)Singleton<ClanModel>.instance.myClan.clanMembers[playerID].clanRole + 1);
			if ((int)newRole <= (int)ClanRole.Leader) {

				Singleton<ClanModel>.instance.UpdateMyClanMemberRole(Singleton<ClanModel>.instance.myClan.clanMembers[playerID], newRole);

				//if targeting leader, move the current leader one role down
				if (newRole == ClanRole.Leader && Singleton<ClanModel>.instance.player.clanRole == ClanRole.Leader)
				{
					// When the leader hands over leadership, the local player drops exactly one
					// role.
					Singleton<ClanModel>.instance.UpdateMyClanMemberRole(Singleton<ClanModel>.instance.player, (ClanRole)((int)Singleton<ClanModel>.instance.player.clanRole - 1));
				}
			}
		}
		else
		{
		}
		return serverResponse.IsSuccess;
	}

	/// <summary>
	/// Demotes the member one role down.
	/// </summary>
	public void ClanDemoteMember(string playerID, Action<bool> completionCallback)
	{
		ServerAPI.ClanDemoteMember (playerID, (response) => completionCallback(ClanDemoteMember_Callback(response, playerID)));
	}

	bool ClanDemoteMember_Callback(ServerResponse serverResponse, string playerID)
    {
		if(serverResponse.IsSuccess)
		{
			ClanRole newRole = (ClanRole)((int)Singleton<ClanModel>.instance.myClan.clanMembers[playerID].clanRole - 1);
			// Roles below 0 are not applied locally. The server result is still returned as
			// success.
			if ((int)newRole >= 0) {

				Singleton<ClanModel>.instance.UpdateMyClanMemberRole(Singleton<ClanModel>.instance.myClan.clanMembers[playerID], newRole);
			}
		}
		else
		{
			
		}
		return serverResponse.IsSuccess;
    }

	/// <summary>
	/// Kicks the member from the clan.
	/// </summary>
	public void ClanKickMember(string playerID, Action<bool> completionCallback)
	{
		ServerAPI.ClanKickMember (playerID, (response) => completionCallback(ClanKickMember_Callback(response, playerID)));
	}

	bool ClanKickMember_Callback(ServerResponse serverResponse, string playerID)
    {
		if(serverResponse.IsSuccess)
		{
			// This throws if the kicked player is not in the cached member list.
			Singleton<ClanModel>.instance.myClan.RemoveMember(Singleton<ClanModel>.instance.myClan.clanMembers[playerID]);
		}
		else
		{
			
		}
		return serverResponse.IsSuccess;
    }

	/// <summary>
	/// Calls the configure clan command to update the clans settings.
	/// </summary>
	public void ClanSettingsUpdate(string description, bool localClan, bool privateClan, int stageReq, ClanIconID clanIconID, Action<bool> completionCallback)
	{
		// The argument after privateClan is false, meaning no new code is requested.
		// ClanRefreshCode passes true.
		ServerAPI.ClanConfigure (description, stageReq, localClan, privateClan, false,(int)clanIconID, (response) => completionCallback (ClanSettingsUpdate_Callback (response, description, localClan, privateClan, stageReq, clanIconID)));
	}
	
	bool ClanSettingsUpdate_Callback(ServerResponse response, string description, bool localClan, bool privateClan, int stageReq, ClanIconID clanIconID)
	{
		if (response.IsSuccess) {
			#region Edit Settings
			Singleton<ClanModel>.instance.myClan.description = description;
			Singleton<ClanModel>.instance.myClan.isPrivateClan = privateClan;
			Singleton<ClanModel>.instance.myClan.stageRequirement = stageReq;
			Singleton<ClanModel>.instance.myClan.clanIconID = clanIconID;
			//myClan had country code already, needs to be set to null to have the server set null easier.
			Singleton<ClanModel>.instance.myClan.countryCode = (localClan == true) ? Singleton<AccountModel>.instance.countryCode : null;
			//check for private clan status
			if (privateClan)
			{
				// The password only comes back when the clan is private. A public clan keeps
				// whatever passCode was cached before.
				Singleton<ClanModel>.instance.myClan.passCode = response.GetString("password", string.Empty);
			}
			#endregion
			
			#region invoke delegate
			if (Singleton<ClanModel>.instance.ClanChangedDelegate != null)
			{
				Singleton<ClanModel>.instance.ClanChangedDelegate(Singleton<ClanModel>.instance.myClan);
			}
			#endregion
		}
		else {
			Singleton<PanelModel>.instance.CreateAlertPanel ("ERROR_HEADER", "ERROR_PROCESSING_REQUEST");
		}
		return response.IsSuccess;
	}

	/// <summary>
	/// Requests a new invite code and updates the cached clan to match it.
	/// </summary>
	public void ClanRefreshCode(Action<string> completionCallback)
	{
		// Only the refresh flag and the current description, locality and privacy matter here. The stage
		// requirement of 0 and icon of 1 are passed as given, and the cached clan is not updated
		// with them.
		ServerAPI.ClanConfigure (Singleton<ClanModel>.instance.myClan.description, 0, !Singleton<ClanModel>.instance.myClan.isGlobalClan, Singleton<ClanModel>.instance.myClan.isPrivateClan, true, (int)ClanIconID.ClanIcon1, (response) => completionCallback(ClanRefreshCode_Callback(response)));
	}

	string ClanRefreshCode_Callback(ServerResponse response)
	{
		string passCode = string.Empty;
		if (response.IsSuccess) {
			passCode = response.GetString("password", string.Empty);
			Singleton<ClanModel>.instance.myClan.passCode = passCode;
		}
		// Returns an empty string on failure, never null.
		return passCode;
	}

	/// <summary>
	/// Gets the clan member info via the passed in memberID.
	/// </summary>
	public void GetClanMemberInfoNonClan(string memberID, Action<ClanMember> completionCallback)
	{
		ServerAPI.ClanMemberInfo (memberID, (response) => completionCallback(GetClanMemberInfoNonClan_Callback (response)));
	}
	ClanMember GetClanMemberInfoNonClan_Callback(ServerResponse response)
	{
		ClanMember member = null;
		if (response.IsSuccess) {
			member = new ClanMember(response);
		}
		return member;
	}

	/// <summary>
	/// When a panel opens, this is called to ensure that the panel gets destroyed when the player quits or kicked from the clan
	/// </summary>
	/// <param name="panelScript">Panel script.</param>
	public void AddClanPanelsToDestroy(PanelScript panelScript)
	{
		// Duplicates are ignored, so a panel is only destroyed once per clear.
		if (!panelsToDestroy.Contains (panelScript)) {
			panelsToDestroy.Add (panelScript);
		}
	}

	/// <summary>
	/// Destroies the clan panels that are found in the list panelsToDestroy
	/// </summary>
	public void DestroyClanPanels()
	{
		for (int i=0; i<panelsToDestroy.Count; i++) {
			// Entries may already be destroyed Unity objects; the null check skips them.
			if (panelsToDestroy[i] != null) {
				panelsToDestroy [i].DestroyPanel ();
			}
		}
		panelsToDestroy.Clear ();
	}

	/// <summary>
	/// Syncs player's clan to server. Since the clan is kicked in the server, client needs to acknowledge that the player is not in that clan anymore
	/// </summary>
	void ClanConflictSync()
	{
		// Used after a 403 "already in a clan" error. The server's clan is fetched and adopted
		// before the open clan panels are torn down and the chat is reopened.
		ServerAPI.Sync((result) => {
			if(result.IsSuccess)
			{
				Dictionary<string,object> parsedData = result.GetData();
				if(parsedData.ContainsKey("clan_code"))
				{
					// Defaults to null, so a clan_code key with an unusable value is passed to
					// ClanFind as null.
					string clanCode = GHTool.GetValueOrDefault<string>("clan_code", parsedData, null);
					Singleton<ClanController>.instance.ClanFind(clanCode, delegate(Clan retClan) {
						if(retClan != null) 
						{
							Singleton<ClanModel>.instance.SetMyClan(retClan);
							Singleton<ClanController>.instance.DestroyClanPanels();
							Singleton<PanelModel>.instance.CreateAlertPanel("ERROR", "CLAN_CONFLICT_ERROR", delegate(PanelScript panelScript) {
								Singleton<PanelModel>.instance.CreateClanChatPanel();
								Singleton<AccountModel>.instance.SyncPlayer(true);
							});
						}
						else
						{
							Singleton<PanelModel>.instance.CreateAlertPanel("ERROR", "INTERNET_REQUIRED");
						}
					});
				}
				else
				{
					Singleton<PanelModel>.instance.CreateAlertPanel("ERROR", "ERROR_PROCESSING_REQUEST");
				}
			}
			else
			{
				Singleton<PanelModel>.instance.CreateAlertPanel("ERROR", "INTERNET_REQUIRED");
			}
		});
	}

	public void UpdateClanMemberCustomization(){
		Dictionary<EquipmentCategory, EquipmentID> equippedLooks = Singleton<EquipmentModel>.instance.GetEquippedLooks ();
		ClanModel clanModel = Singleton<ClanModel>.instance;
		foreach (KeyValuePair<EquipmentCategory, EquipmentID> equipment in equippedLooks) {
			clanModel.myClan.ModifyEquipment (clanModel.player.playerID, equipment.Key, equipment.Value);
		}
	}
	
	/// <summary>
	/// An aura is spawned as a child object instead of being set on the sprite, and the default
	/// aura spawns nothing. The slash goes to the state handler. Calling this again adds more aura
	/// objects.
	/// </summary>
	public void LoadClanMemberCustomization(ClanMember iMember, PlayerLWFSprite clanPlayerLWFSprite, DungeonPlayerAnimationStateHandler clanPlayerStateHandler){
		Dictionary<EquipmentCategory, EquipmentID> memberEquipment = iMember.equipment;
		foreach (KeyValuePair<EquipmentCategory, EquipmentID> looks in memberEquipment) {
			if (looks.Key == EquipmentCategory.Aura) {
				if(looks.Value != EquipmentID.AuraDefault){
					UnityEngine.Object.Instantiate(Resources.Load ("Prefabs/AuraPrefabs/" + looks.Value.ToString ()), clanPlayerLWFSprite.transform.position, Quaternion.identity, clanPlayerLWFSprite.transform);
				}
			} else if (looks.Key == EquipmentCategory.Slash) {
				clanPlayerStateHandler.SetSlash (looks.Value);
			} else {
				clanPlayerLWFSprite.SetEquipment (looks.Key, looks.Value);
			}
		}
	}
	
}
