/*
 * Tests the shop, tournaments, reward parsing, avatars and background platforms against
 * GameServer.state, which tests write to set server-side conditions and read to check what the
 * client sent. StockShop and OpenShop prepare and show the shop. RunTournament schedules a
 * tournament, and PassRealTime advances both the wall clock and the frames so that the
 * tournament's fixed end time can actually pass. GameServer.online switches the server off to test
 * the offline paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class WorldTests
{
	// Puts the given offers in the server's shop and has the shop fetch them.
	static void StockShop(params ServerShopItem[] items)
	{
		GameServer.state.shopItems = items.ToList();
		// The stock is given an expiry an hour ahead, and the short wait lets Refresh's request
		// finish before a test reads the shop.
		GameServer.state.shopExpireTime = DateTime.UtcNow.AddHours(1);
		ShopModel.instance.Refresh();
		TestScene.Wait(0.1f);
	}

	static ShopPanelScript OpenShop()
	{
		ShopPanelScript panel = PanelModel.instance.CreateShopPanel();
		// The half-second wait lets the panel fetch and lay out its slots before the test taps
		// them.
		TestScene.Wait(0.5f);
		return panel;
	}

	[Fact]
	public void ShopBuysAnOfferUntilItIsSoldOut()
	{
		TestScene.Start();
		PlayerModel.instance.AddDiamonds(1000, DiamondTransactionType.Server);
		StockShop(new ServerShopItem { type = "relics", item = "relics", level = 500, cost = 150, countLeft = 1 },
			new ServerShopItem { type = "skill_point", item = "skill_point", level = 2, cost = 100, countLeft = 3 },
			new ServerShopItem { type = "equipment", item = "HatCrown", level = 1, cost = 300, countLeft = 1 });
		ShopPanelScript panel = OpenShop();
		Assert.True(panel.shopContentGO.activeSelf);
		Assert.Equal(LocalizationModel.GetLocalizedString("SHOP_TITLE"), panel.title.text);
		Assert.Equal(LocalizationModel.GetLocalizedString("SHOP_DESC"), panel.message.text);
		// Slot 3 lies past the three stocked offers and shows the golden egg icon.
		Assert.Equal("ShopGoldenEgg", panel.shopPanelItems[3].itemIcon.CurrentSprite.name);

		TestScene.Tap("Slot0");
		Assert.Equal(LocalizationModel.GetLocalizedString("RELICS"), panel.itemName.text);
		// The relics offer costs 150 of the 1000 diamonds, leaving 850, and grants its level value
		// of 500 relics; its single count then shows as sold out with the buy button disabled.
		TestScene.Tap("BuyButton");
		TestScene.Wait(0.5f);
		Assert.Equal(850, PlayerModel.instance.Diamonds);
		Assert.Equal(500.0, PlayerModel.instance.relics);
		Assert.Equal(LocalizationModel.GetLocalizedString("SOLD_OUT"), panel.itemCost.text);
		Assert.False(panel.itemBuyButton.enabled);

		TestScene.Tap("Slot2");
		// The crown costs 300, leaving 550; it arrives as EPIC and takes the slot the server
		// recorded for it.
		TestScene.Tap("BuyButton");
		TestScene.Wait(0.5f);
		Assert.Equal(550, PlayerModel.instance.Diamonds);
		EquipmentInfo hat = EquipmentModel.instance.backpack.Single();
		Assert.Equal(EquipmentID.HatCrown, hat.equipmentID);
		Assert.Equal(EquipmentRarity.EPIC, hat.rarity);
		Assert.Equal(GameServer.state.equipment.Single().slot, hat.slot);
	}

	[Fact]
	public void ShopRefundsARefusedPurchase()
	{
		TestScene.Start();
		PlayerModel.instance.AddDiamonds(120, DiamondTransactionType.Server);
		StockShop(new ServerShopItem { type = "skill_point", item = "skill_point", level = 2, cost = 100, countLeft = 3 },
			new ServerShopItem { type = "pet", item = "Owl", level = 2, cost = 200, countLeft = 3 },
			new ServerShopItem { type = "relics", item = "relics", level = 500, cost = 150, countLeft = 2 });
		OpenShop();
		// The server's count is set to 0 after the panel has loaded, so the client still offers
		// the item while the server refuses it.
		GameServer.state.shopItems[0].countLeft = 0;
		TestScene.Tap("Slot0");
		TestScene.Tap("BuyButton");
		TestScene.Wait(0.5f);
		// The refused purchase leaves the 120 diamonds in place, grants no skill point and shows a
		// reward bar containing FAILED.
		Assert.Equal(120, PlayerModel.instance.Diamonds);
		Assert.Equal(0, PlayerModel.instance.skillPoints);
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<FairyRewardBarScript>(), bar => bar.rewardText.text.Contains("FAILED"));
	}

	[Fact]
	public void ShopOfflineShowsTheNoInternetPanelAndTryAgainRetries()
	{
		TestScene.Start();
		GameServer.online = false;
		ShopPanelScript panel = OpenShop();
		Assert.True(panel.noInternetPanelGO.activeSelf);
		Assert.False(panel.shopContentGO.activeSelf);
		// With the server back, TryAgain fetches the server's own stock of three offers.
		GameServer.online = true;
		TestScene.Tap("TryAgainButton");
		TestScene.Wait(0.2f);
		Assert.True(panel.shopContentGO.activeSelf);
		Assert.Equal(3, GameServer.state.shopItems.Count);
	}

	// Makes the stand-in's next tournament run from an hour ago until the given seconds from now.
	static void RunTournament(float secondsLeft)
	{
		GameServer.StartTournament("TapDamage", secondsLeft);
		// The model is given the new start date so it sees the tournament as available.
		TournamentModel.instance.UpdateNextTournamentDate(GameServer.state.nextTournament.start);
		TestScene.Wait(0.1f);
	}

	// The tournament dates are wall-clock times: let them pass while the frames run.
	static void PassRealTime(float seconds)
	{
		// Sleep blocks for the whole milliseconds of seconds, truncated, so the wall clock moves
		// before the same span of frames runs.
		System.Threading.Thread.Sleep((int)(seconds * 1000));
		TestScene.Wait(seconds);
	}

	[Fact]
	public void TournamentIsJoinedReportsOnlyHigherStagesAndGivesItsRules()
	{
		TestScene.Start();
		RunTournament(3600);
		Assert.Equal(TournamentStatus.Available, TournamentModel.instance.tournamentStatus);
		// The rules text is the localized template with {0} replaced by the server's tap-damage
		// bonus.
		Assert.Equal(LocalizationModel.GetLocalizedString("TOURNAMENT_RULES_TAPDAMAGE").Replace("{0}", ServerVarsModel.tournamentBonusTapDamage.ToString()), TournamentModel.instance.GetTournamentRules());
		TournamentModel.instance.JoinTournament();
		TestScene.Wait(0.1f);
		Assert.Equal(TournamentStatus.Active, TournamentModel.instance.tournamentStatus);
		List<int> reports = new List<int>();
		TournamentModel.instance.onProgressReported += reports.Add;
		TournamentModel.instance.UpdateProgress(40);
		TestScene.Wait(0.1f);
		// 30 is below the best score of 40, so it is neither reported nor stored; only 40 reaches
		// onProgressReported.
		TournamentModel.instance.UpdateProgress(30);
		TestScene.Wait(0.1f);
		Assert.Equal(new[] { 40 }, reports);
		Assert.Equal(40, TournamentModel.instance.currentTournament.progress);
		Assert.Equal(40, TournamentModel.instance.GetReportedScore());
		Assert.StartsWith("Ranks 1-1: ", TournamentModel.instance.GetAllTournamentPrizes()[0].ToString());
	}

	[Fact]
	public void TournamentEndsByItselfAndCollectingPaysTheRanksRewardsOnce()
	{
		TestScene.Start();
		RunTournament(1);
		TournamentModel.instance.JoinTournament();
		TestScene.Wait(0.1f);
		// The rival's 999 outscores the player's 0, so the player finishes second.
		GameServer.state.tournamentPlayers.Add(new ServerTournamentPlayer { name = "Rival", score = 999 });
		PassRealTime(1.1f);
		Assert.Equal(TournamentStatus.Ended, TournamentModel.instance.tournamentStatus);
		Assert.Equal(2, TournamentModel.instance.GetCurrentRank());

		int diamonds = PlayerModel.instance.Diamonds;
		// Rank 2 pays 2 skill points, 3 perk credits in total and one RARE item at once; its 60
		// diamonds arrive only within the following 8 s.
		TournamentModel.instance.CollectReward();
		TestScene.Wait(0.1f);
		Assert.Null(TournamentModel.instance.currentTournament);
		Assert.NotEqual(TournamentStatus.Ended, TournamentModel.instance.tournamentStatus);
		Assert.Equal(2, PlayerModel.instance.skillPoints);
		Assert.Equal(3, PerkModel.instance.makeItRainCredits + PerkModel.instance.clanMakeItRainCredits + PerkModel.instance.doomCredits);
		Assert.Equal(EquipmentRarity.RARE, EquipmentModel.instance.backpack.Single().rarity);
		TestScene.Wait(8);
		Assert.Equal(diamonds + 60, PlayerModel.instance.Diamonds);
	}

	[Fact]
	public void RetiringBlocksTheTournamentUntilItsEnd()
	{
		TestScene.Start();
		RunTournament(1);
		TournamentModel.instance.JoinTournament();
		TestScene.Wait(0.1f);
		bool saved = false;
		// The callback shows this progress update is saved even though the player retires right
		// after.
		TournamentModel.instance.UpdateProgress(40, false, () => saved = true);
		TournamentModel.instance.RetireCurrentTournament();
		Assert.Equal(TournamentStatus.Retired, TournamentModel.instance.tournamentStatus);
		// Once the tournament's end passes, a retired player goes back to None rather than Ended.
		PassRealTime(1.1f);
		Assert.True(saved);
		Assert.Equal(TournamentStatus.None, TournamentModel.instance.tournamentStatus);
	}

	[Fact]
	public void CollectingWithoutAKnownRankStillClaimsAndFreesTheScreen()
	{
		TestScene.Start();
		RunTournament(1);
		TournamentModel.instance.JoinTournament();
		TestScene.Wait(0.1f);
		// Going offline before the end leaves the rank unknown, reported as 0.
		GameServer.online = false;
		PassRealTime(1.1f);
		Assert.Equal(0, TournamentModel.instance.GetCurrentRank());
		GameServer.online = true;
		// Collecting with rank 0 still clears the tournament and re-enables input, and pays 3
		// skill points instead of the 2 paid for rank 2.
		TournamentModel.instance.CollectReward();
		TestScene.Wait(0.1f);
		Assert.True(tk2dUIManager.Instance.InputEnabled);
		Assert.Null(TournamentModel.instance.currentTournament);
		Assert.Equal(3, PlayerModel.instance.skillPoints);
	}

	[Fact]
	public void PrizesOfABracketWithoutRowsFallBackToTheBracketBelow()
	{
		TestScene.Start();
		// Stage 150 falls in bucket 2.
		Assert.Equal(2, TournamentModel.instance.CalculateBucketIDFromStage(150));
		// Bracket 4 has no rows, so the parsed prizes are bracket 3's, which give 3 pieces of
		// equipment.
		List<PrizeInfo> prizes = TournamentModel.instance.TEST_ParsePrizeInfoDoc(TournamentType.Standard, 4);
		Assert.Equal(3, prizes[0].tournamentBracket);
		Assert.Equal(3, prizes[0].equipmentCount);
	}

	[Fact]
	public void RewardsReplaceTheGivenUpEquipmentAndCreditPetsAndPerks()
	{
		TestScene.Start();
		// The cap is put in slot 7, and the response below gives slot 7 up, so after parsing the
		// backpack holds only the new reward.
		EquipmentModel.instance.AddTournamentEquipment(EquipmentID.HatLeatherCap, 1, 7);
		Dictionary<string, object> rewards = new Dictionary<string, object> {
			{ "equipment", new List<object> { new Dictionary<string, object> { { "id", "SlashThunder" }, { "level", 2 }, { "slot", 8 } } } },
			{ "pets", new List<object> { new Dictionary<string, object> { { "id", "Wolf" }, { "level", 3 } } } },
			{ "helper_weapons", new List<object>() },
			{ "perks", new Dictionary<string, object> { { "doom", 2 }, { "mana_potion", 1 } } } };
		TournamentModel.instance.parseServerRewards(new ServerResponse(new Dictionary<string, object> { { "rewards", rewards } }, new List<int> { 7 }));
		EquipmentInfo slash = EquipmentModel.instance.backpack.Single();
		Assert.Equal(EquipmentID.SlashThunder, slash.equipmentID);
		Assert.Equal(8, slash.slot);
		// The pet reward sets the Wolf to level 3, and the perk dictionary credits 2 doom and 1
		// mana potion; the empty helper_weapons list grants nothing.
		Assert.Equal(3, PetModel.instance.GetPetInfo(PetID.Wolf).level);
		Assert.Equal(2, PerkModel.instance.doomCredits);
		Assert.Equal(1, PlayerModel.instance.GetNumManaPotionsAvailable());
	}

	[Fact]
	public void AvatarRowShowsUnlockedAvatarsAndTheChoiceIsKeptAndSent()
	{
		string save = TestScene.Start();
		AvatarSelectRowScript row = TestScene.Find("AvatarSelectRow").GetComponent<AvatarSelectRowScript>();
		// Avatar20 is passed but still locked, so its icon stays hidden and its tap is refused.
		row.Init(new List<AvatarID> { AvatarID.Avatar1, AvatarID.Avatar2, AvatarID.Avatar20 });
		TestScene.Wait(0.1f);
		AvatarSelectIconScript[] icons = row.container.GetComponentsInChildren<AvatarSelectIconScript>();
		Assert.Equal(new[] { true, true, false }, icons.Take(3).Select(i => i.avatarIcon.gameObject.activeSelf));
		// The border marks the current avatar, which starts as the first one.
		Assert.True(icons[0].border.gameObject.activeSelf);
		Assert.True(icons[1].selectAvatarButton.SimulateTap());
		Assert.False(icons[2].selectAvatarButton.SimulateTap());
		TestScene.Wait(0.2f);
		Assert.False(icons[0].border.gameObject.activeSelf);
		Assert.True(icons[1].border.gameObject.activeSelf);
		// The choice is sent to the server by name and kept across the restart.
		Assert.Equal("Avatar2", GameServer.state.player.avatar);
		TestScene.Restart(save);
		Assert.Equal(AvatarID.Avatar2, AvatarModel.instance.currentAvatar);
	}

	[Fact]
	public void AvatarsUnlockAutomaticallyByStageAndByTheServersList()
	{
		string save = TestScene.Start();
		Assert.True(AvatarModel.instance.IsUnlocked(AvatarID.Avatar1));
		Assert.False(AvatarModel.instance.IsUnlocked(AvatarID.Avatar8));
		// Reaching stage 20 unlocks Avatar8 but not Avatar9, and counts two avatars as new.
		StageLogicController.instance.SetStage(20);
		Assert.True(AvatarModel.instance.IsUnlocked(AvatarID.Avatar8));
		Assert.False(AvatarModel.instance.IsUnlocked(AvatarID.Avatar9));
		Assert.Equal(2, AvatarModel.instance.numberOfNewAvatars);
		// Avatars on the server's extra list unlock after a restart once the 0.5 s wait lets the
		// list arrive; Avatar17 is not on it and stays locked.
		GameServer.state.extraAvatars.Add("Avatar19");
		GameServer.Save();
		TestScene.Restart(save);
		TestScene.Wait(0.5f);
		Assert.True(AvatarModel.instance.IsUnlocked(AvatarID.Avatar19));
		Assert.False(AvatarModel.instance.IsUnlocked(AvatarID.Avatar17));
	}

	[Fact]
	public void UpperPlatformRaisesThoseBelowAndPrestigeLocksThemAgain()
	{
		TestScene.Start();
		// Stage 12 loads the snow background, whose TopRight platform starts hidden.
		BackgroundScript background = BackgroundController.instance.LoadCreateBackgroundByStageLevel(12);
		Assert.Equal("SnowBGPrefab(Clone)", background.name);
		Transform topRight = background.transform.FindChild("TopRight");
		Assert.False(topRight.gameObject.activeSelf);
		// Unlocking the top platform also unlocks the three below it on the right, while the left
		// side stays locked; after 1.5 s TopRight has moved to (5, 2.5, 0).
		BackgroundController.instance.SetPlatformAvailable(PlatformPosition.TopRight);
		TestScene.Wait(1.5f);
		foreach (PlatformPosition raised in new[] { PlatformPosition.TopRight, PlatformPosition.MiddleTopRight, PlatformPosition.MiddleBottomRight, PlatformPosition.BottomRight })
			Assert.True(BackgroundModel.instance.platformUnlockedDict[raised]);
		Assert.False(BackgroundModel.instance.platformUnlockedDict[PlatformPosition.TopLeft]);
		Assert.False(background.transform.FindChild("BottomLeft").gameObject.activeSelf);
		Assert.True(Vector3.Distance(new Vector3(5, 2.5f, 0), topRight.localPosition) < 0.01f);
		// Prestige locks every platform again.
		PrestigeModel.instance.Prestige();
		Assert.DoesNotContain(true, BackgroundModel.instance.platformUnlockedDict.Values);
	}
}
