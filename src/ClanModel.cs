using System.Collections.Generic;

/// <summary>
/// The player's clan and the player's own member entry, the cached board messages and the count of unread ones.
/// The clan is saved with the game and checked against the server's at every sync.
/// </summary>
public class ClanModel : Singleton<ClanModel>, ISavable<ISavableGlobal>, ISavableGlobal, IServerSave
{
	public System.Action<Clan> ClanChangedDelegate;
	public System.Action<int> CurrClanMemberNumberChanged;

	public Clan myClan { get; private set; }
	public ClanMember player { get; private set; }
	public List<ClanMessage> cachedClanMessages = new List<ClanMessage>();
	public int numberOfNewMessages;

	/// <summary>
	/// Makes the clan the player's. Another clan than before starts with an empty message cache. The player's
	/// entry comes from the clan's members; a clan whose member list is not known yet only keeps it aside.
	/// </summary>
	public void SetMyClan(Clan clan)
	{
		if (clan == null)
			return;
		if (myClan == null || myClan.clanID != clan.clanID)
		{
			cachedClanMessages.Clear();
			numberOfNewMessages = 0;
		}
		myClan = clan;
		RefreshPlayer();
		if (myClan.clanMembers.Count > 0 && myClan.GetMember(player.playerID) == null)
			myClan.AddMember(player);
		if (ClanChangedDelegate != null)
			ClanChangedDelegate(myClan);
		if (CurrClanMemberNumberChanged != null)
			CurrClanMemberNumberChanged(myClan.MemberCount);
	}

	/// <summary>
	/// Forgets the clan, its members and messages and closes the clan panels; wasRemoved tells the player that
	/// the server no longer has them in the clan.
	/// </summary>
	public void ClearClanFully(bool wasRemoved)
	{
		bool hadClan = myClan != null;
		myClan = null;
		player = null;
		cachedClanMessages.Clear();
		numberOfNewMessages = 0;
		Singleton<ClanController>.instance.DestroyClanPanels();
		if (Singleton<HUD>.instance != null && Singleton<HUD>.instance.clanButtonScript != null)
		{
			Singleton<HUD>.instance.clanButtonScript.HideClanMessagesNumber();
			Singleton<HUD>.instance.clanButtonScript.DetermineIfCheckNextFreePlayTimeShouldRun();
		}
		if (wasRemoved && hadClan)
			Singleton<PanelModel>.instance.CreateAlertPanel("CLAN_HEADER", "CLAN_REMOVED");
	}

	/// <summary>
	/// Joins the clan with the invite code as the clan search does: the clan is looked up, then joined.
	/// </summary>
	public void JoinClanByCode(string code, string password, System.Action<bool> callback)
	{
		Singleton<ClanController>.instance.ClanFind(code, delegate(Clan clan) {
			if (clan == null)
			{
				Singleton<PanelModel>.instance.CreateAlertPanel("ERROR_HEADER", "CLAN_JOIN_ERROR");
				callback(false);
				return;
			}
			Singleton<ClanController>.instance.ClanJoin(code, callback, clan, password);
		});
	}

	public void UpdateMyClanMemberRole(ClanMember member, ClanRole role)
	{
		member.clanRole = role;
		if (player != null && member.playerID == player.playerID)
			player.clanRole = role;
		myClan.ModifyMember(member);
	}

	/// <summary>
	/// Called by the clan on every change of its member list.
	/// </summary>
	public void NumberOfClanMembersChanged(Clan clan)
	{
		if (clan != myClan)
			return;
		RefreshPlayer();
		if (CurrClanMemberNumberChanged != null)
			CurrClanMemberNumberChanged(clan.MemberCount);
	}

	void RefreshPlayer()
	{
		string playerID = Singleton<AccountModel>.instance.supportCode;
		ClanMember me = myClan.GetMember(playerID);
		if (me != null)
			player = me;
		else if (player == null || player.playerID != playerID)
			player = new ClanMember { playerID = playerID, playerName = Singleton<AccountModel>.instance.displayName, clanRole = ClanRole.Member };
	}

	public void SaveToSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		if (myClan == null)
			return;
		saveDict.Add("clanID", myClan.clanID);
		saveDict.Add("clanName", myClan.name);
		saveDict.Add("clanDescription", myClan.description);
		saveDict.Add("clanIcon", (int)myClan.clanIconID);
		saveDict.Add("clanScore", myClan.score);
		saveDict.Add("clanMemberCount", myClan.MemberCount);
		saveDict.Add("clanCountry", myClan.countryCode);
		saveDict.Add("clanPrivate", myClan.isPrivateClan);
		saveDict.Add("clanPassCode", myClan.passCode);
		saveDict.Add("clanStage", myClan.stageRequirement);
		saveDict.Add("clanLeader", myClan.leaderName);
		saveDict.Add("playerID", player.playerID);
		saveDict.Add("playerName", player.playerName);
		saveDict.Add("playerRole", (int)player.clanRole);
	}

	public void LoadFromSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		myClan = null;
		player = null;
		cachedClanMessages.Clear();
		numberOfNewMessages = 0;
		string clanID = saveDict.GetValueOrDefault<string>("clanID", null);
		if (string.IsNullOrEmpty(clanID))
			return;
		Clan clan = new Clan();
		clan.clanID = clanID;
		clan.name = saveDict.GetValueOrDefault("clanName", string.Empty);
		clan.description = saveDict.GetValueOrDefault("clanDescription", string.Empty);
		clan.clanIconID = saveDict.GetValueOrDefault("clanIcon", ClanIconID.ClanIcon1);
		clan.SetScore(saveDict.GetValueOrDefault("clanScore", 0f));
		clan.MemberCount = saveDict.GetValueOrDefault("clanMemberCount", 1);
		clan.countryCode = saveDict.GetValueOrDefault<string>("clanCountry", null);
		clan.isPrivateClan = saveDict.GetValueOrDefault("clanPrivate", false);
		clan.passCode = saveDict.GetValueOrDefault("clanPassCode", string.Empty);
		clan.stageRequirement = saveDict.GetValueOrDefault("clanStage", 0);
		clan.leaderName = saveDict.GetValueOrDefault("clanLeader", string.Empty);
		myClan = clan;
		player = new ClanMember {
			playerID = saveDict.GetValueOrDefault("playerID", string.Empty),
			playerName = saveDict.GetValueOrDefault("playerName", string.Empty),
			clanRole = saveDict.GetValueOrDefault("playerRole", ClanRole.Member)};
	}

	public void SaveToServer(Dictionary<string, object> saveDict)
	{
	}

	public void LoadFromServer(Dictionary<string, object> saveDict)
	{
		SyncToServer(saveDict);
	}

	/// <summary>
	/// The server's clan_code wins: none clears the clan, another one is fetched, the same one has its members
	/// fetched again.
	/// </summary>
	public void SyncToServer(Dictionary<string, object> saveDict)
	{
		string clanCode = GHTool.GetValueOrDefault<string>("clan_code", saveDict, null);
		if (string.IsNullOrEmpty(clanCode))
		{
			if (myClan != null)
				ClearClanFully(true);
		}
		else if (myClan == null || myClan.clanID != clanCode)
		{
			Singleton<ClanController>.instance.ClanFind(clanCode, delegate(Clan clan) {
				if (clan != null)
					SetMyClan(clan);
			});
		}
		else
		{
			Singleton<ClanController>.instance.ClanGetMyMembers(delegate(Dictionary<string, ClanMember> members) {});
		}
	}
}
