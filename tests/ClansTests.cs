/*
 * Drives clan creation, joining, chat, roles and icons through ClanController and ClanModel
 * against the in-process GameServer, and checks both the client's view and the server's state.
 * CreateClan first grants 1000 diamonds to pay the creation cost. It then returns the callback's
 * result, or null if no reply came within 0.2 s. Me is the player's support code, the id by which
 * the server lists the player among a clan's members.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ClansTests
{
	static bool? CreateClan(string name, bool isPrivate = false)
	{
		PlayerModel.instance.AddDiamonds(1000, DiamondTransactionType.Server);
		bool? result = null;
		ClanController.instance.ClanCreate(name, "We tap", false, isPrivate, 0, ClanIconID.ClanIcon2, ok => result = ok);
		TestScene.Wait(0.2f);
		return result;
	}

	static string Me { get { return AccountModel.instance.supportCode; } }

	[Fact]
	public void CreatingAClanMakesThePlayerItsLeaderForTheCostAndSurvivesARestart()
	{
		string save = TestScene.Start();
		Assert.True(CreateClan("Blades"));
		// The diamonds left are the 1000 granted minus createClanCost.
		Assert.Equal(1000 - ServerVarsModel.createClanCost, PlayerModel.instance.Diamonds);
		Assert.Equal("Blades", ClanModel.instance.myClan.name);
		Assert.Equal(1, ClanModel.instance.myClan.MemberCount);
		Assert.Equal(ClanRole.Leader, ClanModel.instance.player.clanRole);
		List<Clan> found = null;
		ClanController.instance.ClanSearch(list => found = list);
		TestScene.Wait(0.1f);
		Assert.Contains(found, c => c.name == "Blades" && c.clanIconID == ClanIconID.ClanIcon2);
		// A listed clan knows its member count but not its members, so it has no top ten.
		Assert.Empty(found.Single(c => c.name == "Blades").GetTopTen());

		TestScene.Restart(save);
		TestScene.Wait(0.5f);
		// After the restart, both the clan and the leader role are still there.
		Assert.Equal("Blades", ClanModel.instance.myClan.name);
		Assert.Equal(ClanRole.Leader, ClanModel.instance.player.clanRole);
	}

	[Fact]
	public void ATakenNameIsRefusedAndTheCostRefunded()
	{
		TestScene.Start();
		// The server already holds a clan named blades in lowercase, so Blades is refused as
		// taken. The 1000 diamonds are all still there and an error panel is shown.
		GameServer.AddClan("blades", "p2", "Bob");
		Assert.False(CreateClan("Blades"));
		Assert.Null(ClanModel.instance.myClan);
		Assert.Equal(1000, PlayerModel.instance.Diamonds);
		Assert.Equal(LocalizationModel.GetLocalizedString("CLAN_CREATE_ERROR_UNIQUE_NAME"), TestScene.Find("Panel").GetComponent<PanelScript>().message.text);
	}

	[Fact]
	public void JoiningNeedsThePasswordOfAPrivateClanAndOneClanAtATime()
	{
		TestScene.Start();
		string open = GameServer.AddClan("Orcs", "p2", "Bob");
		string closed = GameServer.AddClan("Elves", "p3", "Eve", true);
		bool? result = null;
		// A wrong password for the private clan fails and leaves the player without a clan.
		ClanModel.instance.JoinClanByCode(closed, "wrong", ok => result = ok);
		TestScene.Wait(0.2f);
		Assert.False(result);
		Assert.Null(ClanModel.instance.myClan);

		ClanModel.instance.JoinClanByCode(open, "", ok => result = ok);
		TestScene.Wait(0.2f);
		Assert.True(result);
		Assert.Equal("Orcs", ClanModel.instance.myClan.name);
		Assert.Equal(2, ClanModel.instance.myClan.MemberCount);
		Assert.Equal(ClanRole.Member, ClanModel.instance.player.clanRole);

		// Already in a clan: refused by the server (403), the client keeps its clan.
		ClanController.instance.ClanJoin(closed, ok => result = ok, new Clan(), "wrong");
		TestScene.Wait(0.2f);
		Assert.False(result);
		Assert.Equal("Orcs", ClanModel.instance.myClan.name);

		// Leaving clears both myClan and the player's membership record.
		ClanController.instance.ClanLeave(ok => result = ok);
		TestScene.Wait(0.2f);
		Assert.True(result);
		Assert.Null(ClanModel.instance.myClan);
		Assert.Null(ClanModel.instance.player);
	}

	[Fact]
	public void ChatShowsATypedMessageOnceAndSendsNothingWhenCancelled()
	{
		TestScene.Start();
		CreateClan("Blades");
		TestScene.Tap("ClanButton");
		TestScene.Wait(1);
		Assert.Equal("Blades", TestScene.Find("ClanChatPanel/Header/ClanName").GetComponent<TextMesh>().text);
		TestScene.Tap("ClanChatPanel/ChatButton");
		// Tapping ChatButton opens the stub keyboard and Finish submits hello. The 12 s wait lets
		// the message be posted and listed, where it appears exactly once.
		TouchScreenKeyboard.current.Finish("hello");
		TestScene.Wait(12);
		GameObject messages = TestScene.Find("ClanChatPanel/ScrollView/Messages");
		ClanMessageListItem[] items = messages.GetComponentsInChildren<ClanMessageListItem>();
		Assert.Single(items);
		Assert.Equal("hello", items[0].messageText.text);

		TestScene.Tap("ClanChatPanel/ChatButton");
		// Cancelling while text is typed sends nothing, so the draft neither appears nor enters
		// the message cache.
		TouchScreenKeyboard.current.text = "draft";
		TouchScreenKeyboard.current.Cancel();
		TestScene.Wait(6);
		Assert.Single(messages.GetComponentsInChildren<ClanMessageListItem>());
		Assert.Single(ClanModel.instance.cachedClanMessages);
	}

	[Fact]
	public void TheMessageCacheKeepsMessagesUpToItsLimit()
	{
		TestScene.Start();
		CreateClan("Blades");
		string code = ClanModel.instance.myClan.clanID;
		GameServer.AddClanMember(code, "p2", "Bob");
		// With a storage limit of 3 and five messages, all five are received and counted as new,
		// but only the last three, m2 to m4, are cached. The limit is set back to 50 at the end.
		ServerVarsModel.clanMaxMessageStorage = 3;
		for (int i = 0; i < 5; i++)
			GameServer.AddClanMessage(code, "p2", "Message", "m" + i);
		List<ClanMessage> received = null;
		ClanController.instance.ClanGetNewMessages(list => received = list);
		TestScene.Wait(0.1f);
		Assert.Equal(5, received.Count);
		Assert.Equal(new[] { "m2", "m3", "m4" }, ClanModel.instance.cachedClanMessages.Select(m => m.message));
		Assert.Equal(5, ClanModel.instance.numberOfNewMessages);
		ServerVarsModel.clanMaxMessageStorage = 50;
	}

	[Fact]
	public void RolesMoveOneStepAndLeadershipIsHandedOver()
	{
		TestScene.Start();
		CreateClan("Blades");
		string code = ClanModel.instance.myClan.clanID;
		GameServer.AddClanMember(code, "p2", "Bob");
		GameServer.AddClanMember(code, "p3", "Eve", (int)ClanRole.CoLeader);
		// Fetching the members first loads them into myClan, so their roles can be read and
		// changed.
		ClanController.instance.ClanGetMyMembers(members => { });
		TestScene.Wait(0.1f);
		bool? result = null;
		// Bob is a plain member, so demoting him fails, while promoting him moves him one step up,
		// to Elder.
		ClanController.instance.ClanDemoteMember("p2", ok => result = ok);
		TestScene.Wait(0.1f);
		Assert.False(result);
		ClanController.instance.ClanPromoteMember("p2", ok => result = ok);
		TestScene.Wait(0.1f);
		Assert.True(result);
		Assert.Equal(ClanRole.Elder, ClanModel.instance.myClan.GetMember("p2").clanRole);

		// Promoting the co-leader hands over leadership: Eve becomes Leader and the player drops
		// to CoLeader.
		ClanController.instance.ClanPromoteMember("p3", ok => result = ok);
		TestScene.Wait(0.1f);
		Assert.Equal(ClanRole.Leader, ClanModel.instance.myClan.GetMember("p3").clanRole);
		Assert.Equal(ClanRole.CoLeader, ClanModel.instance.player.clanRole);

		// A co-leader can't touch the leader; the server agrees with the client after a refresh.
		ClanController.instance.ClanKickMember("p3", ok => result = ok);
		TestScene.Wait(0.1f);
		Assert.False(result);
		ClanController.instance.ClanKickMember("p2", ok => result = ok);
		TestScene.Wait(0.1f);
		Assert.True(result);
		ClanController.instance.ClanGetMyMembers(members => { });
		TestScene.Wait(0.1f);
		Assert.Equal(2, ClanModel.instance.myClan.MemberCount);
		Assert.Equal(ClanRole.CoLeader, ClanModel.instance.player.clanRole);
	}

	[Fact]
	public void APlayerRemovedByTheServerLosesTheClanAndItsPanels()
	{
		TestScene.Start();
		CreateClan("Blades");
		string code = ClanModel.instance.myClan.clanID;
		GameServer.AddClanMember(code, "p2", "Bob");
		PanelModel.instance.CreateClanChatPanel();
		TestScene.Wait(0.5f);
		// The player is removed on the server only. Fetching members by code then returns just
		// Bob, and the next post finds the player gone. The client then drops the clan, closes the
		// chat panel and shows CLAN_REMOVED.
		GameServer.state.clans.Single().members.RemoveAll(m => m.id == Me);
		Dictionary<string, ClanMember> members = new Dictionary<string, ClanMember>();
		ClanController.instance.ClanGetMembersByCode(code, m => members = m);
		TestScene.Wait(0.1f);
		Assert.Single(members);
		ClanController.instance.ClanPostMessage("hi", ok => { });
		TestScene.Wait(0.2f);
		Assert.Null(ClanModel.instance.myClan);
		Assert.Null(TestScene.Find("ClanChatPanel"));
		Assert.Equal(LocalizationModel.GetLocalizedString("CLAN_REMOVED"), TestScene.Find("Panel").GetComponent<PanelScript>().message.text);
	}

	[Fact]
	public void TheIconListOffersEveryIconButNoneAndReportsThePick()
	{
		TestScene.Start();
		ClanIconID picked = ClanIconID.None;
		PanelModel.instance.CreateClanChooseIconPanel(ClanIconID.ClanIcon2, id => picked = id);
		TestScene.Wait(0.1f);
		ClanChooseIconListItem[] items = TestScene.Find("ClanChooseIconPanel").GetComponentsInChildren<ClanChooseIconListItem>();
		// The list has one item for each ClanIconID value but one, and only the current icon,
		// ClanIcon2, is checked.
		Assert.Equal(System.Enum.GetValues(typeof(ClanIconID)).Length - 1, items.Length);
		Assert.Equal(new[] { "ClanIcon2" }, items.Where(i => i.checkMark.activeSelf).Select(i => i.clanIcon.spriteName));
		// Tapping the fifth item reports ClanIcon5 and closes the panel.
		Assert.True(items[4].iconButton.SimulateTap());
		TestScene.Wait(0.1f);
		Assert.Equal(ClanIconID.ClanIcon5, picked);
		Assert.Null(TestScene.Find("ClanChooseIconPanel"));
	}

	[Fact]
	public void TheContributionRowOfThePlayerGetsTheBorder()
	{
		TestScene.Start();
		CreateClan("Blades");
		ContributionListItemScript row = new GameObject("Row").AddComponent<ContributionListItemScript>();
		UnityEngine.PrefabLoader.FillEmptyFields(row.gameObject);
		// Init shows playerBorder only when the id passed is the player's support code.
		row.Init(1, "Me", 500, Me);
		Assert.True(row.playerBorder.activeSelf);
		row.Init(2, "Bob", 400, "p2");
		Assert.False(row.playerBorder.activeSelf);
	}
}
