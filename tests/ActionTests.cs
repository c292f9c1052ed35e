/*
 * Plays clan crates, coin pickups and fairies through the running scene and checks gold, diamonds,
 * skill state and the objects left behind. Every test starts with TestScene.Start and moves game
 * time on with TestScene.Wait, so each wait must cover the animation or server reply before the
 * next assertion reads its result. The helpers join a clan that Bob is in, count coins lying on
 * the ground, and spawn a fairy and let it finish flying in before it is tapped.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ActionTests
{
	/// <summary>
	/// Creates a server-side clan with Bob in it and joins it by code with an empty password. The
	/// 0.2 s wait lets the join reply arrive, and the code is returned only after the callback has
	/// reported success.
	/// </summary>
	static string JoinClanWithBob()
	{
		string code = GameServer.AddClan("Orcs", "p2", "Bob");
		bool? joined = null;
		ClanModel.instance.JoinClanByCode(code, "", ok => joined = ok);
		TestScene.Wait(0.2f);
		Assert.True(joined);
		return code;
	}

	static int CoinsOnGround()
	{
		// Counts only dropped coins that have landed, not those still falling or already
		// collected.
		return Object.FindObjectsOfType<CoinDroppedItem>().Count(c => c.IsOnGround());
	}

	static FairyScript Fairy(FairyReward reward)
	{
		FairyScript fairy = FairyController.instance.SpawnFairy(reward);
		// The 1.5 s wait lets the fairy finish flying in so that a tap can reach it.
		TestScene.Wait(1.5f);
		return fairy;
	}

	[Fact]
	public void AMemberCrateComesWithTheNextPollAndOpensOnceIntoItsSendersCoins()
	{
		TestScene.Start();
		string code = JoinClanWithBob();
		// Joining brings the clan ship in, and after 2 s the checks pin its centre and its two
		// sailors.
		TestScene.Wait(2f);
		Assert.True(ClanShipController.instance.isShipIn);
		Assert.Equal(new Vector3(-4.91f, 5.36f, 0f), ClanShipController.instance.clanShip.shipCenter);
		Assert.Equal(2, ClanShipController.instance.clanShip.numSailorsOnShip);

		// Bob's MakeItRain message is picked up within the 6 s wait and produces exactly one
		// crate.
		GameServer.AddClanMessage(code, "p2", "MakeItRain", "rain");
		TestScene.Wait(6f);
		Assert.Single(ClanShipController.instance.cratesOnScreen);
		double gold = PlayerModel.instance.gold;
		double amount = PerkModel.instance.GetSmallClanMakeItRainAmount();
		// The second tap checks that the crate opens only once: the coins on the ground equal the
		// whole share cast to int, and the crate button is gone.
		TestScene.Tap("CrateButton");
		TestScene.Tap("CrateButton");
		TestScene.Wait(1f);
		Assert.Empty(ClanShipController.instance.cratesOnScreen);
		Assert.Contains("Bob", TestScene.Find("CrateDropNotification(Clone)").GetComponent<CrateDropNotification>().rewardText.text);
		Assert.Equal((int)amount, CoinsOnGround());
		Assert.Empty(Object.FindObjectsOfType<CrateButtonScript>());

		// A swipe at this offset from the ground position reaches the coins. The CollectAllItems
		// call afterwards changes nothing, so each coin paid only once, compared to 6 decimal
		// places.
		TouchController.instance.SwipeAttack(BackgroundModel.instance.GetGroundPos() + new Vector3(-1.95f, -0.8f, 0f));
		TestScene.Wait(3f);
		Assert.Equal(gold + amount, PlayerModel.instance.gold, 6);
		CoinsQueue.CollectAllItems();
		Assert.Equal(gold + amount, PlayerModel.instance.gold, 6);

		ClanShipController.instance.ExitClanShip();
		TestScene.Wait(3f);
		Assert.False(ClanShipController.instance.clanShip.gameObject.activeSelf);
	}

	[Fact]
	public void QueuedCratesFireOneAfterTheOther()
	{
		TestScene.Start();
		// Two crates queued together appear one after the other: one is on screen after 0.7 s and
		// both after 1.3 s.
		ClanShipController.instance.AddMakeItRainClanCrate(false, "Me");
		ClanShipController.instance.AddMakeItRainClanCrate(true, "Bob");
		TestScene.Wait(0.7f);
		Assert.Single(ClanShipController.instance.cratesOnScreen);
		TestScene.Wait(0.6f);
		Assert.Equal(2, ClanShipController.instance.cratesOnScreen.Count);

		// A crate fired as the ship comes in leaves it at its spot; crates still queued when it leaves fire once it is back.
		ClanShipController.instance.EnterClanShip();
		TestScene.Wait(0.8f);
		ClanShipController.instance.AddMakeItRainClanCrate(true, "Bob");
		TestScene.Wait(2f);
		Assert.Equal(new Vector3(-4.91f, 5.36f, 0f), ClanShipController.instance.clanShip.shipCenter);
		// Six more crates are queued just before the ship leaves. Once it is back, all nine are on
		// screen: the first two, the one fired during its entry and these six.
		for (int i = 0; i < 6; i++)
			ClanShipController.instance.AddMakeItRainClanCrate(true, "Bob");
		ClanShipController.instance.ExitClanShip();
		TestScene.Wait(3f);
		Assert.False(ClanShipController.instance.clanShip.gameObject.activeSelf);
		ClanShipController.instance.EnterClanShip();
		TestScene.Wait(4f);
		Assert.Equal(9, ClanShipController.instance.cratesOnScreen.Count);
	}

	[Fact]
	public void ASwipeOutOfReachLeavesTheGroundCoins()
	{
		TestScene.Start();
		Vector3 spot = new Vector3(0f, -3f, 0f);
		// DropInGame leaves five coins at spot. A swipe 3 units to the right reaches none of them,
		// so all five stay and gold stays at zero.
		CoinsQueue.DropInGame(10, spot, 5);
		TestScene.Wait(1f);
		Assert.Equal(5, CoinsOnGround());
		TouchController.instance.SwipeAttack(spot + new Vector3(3f, 0f, 0f));
		TestScene.Wait(0.5f);
		Assert.Equal(5, CoinsOnGround());
		Assert.Equal(0, PlayerModel.instance.gold);
	}

	[Fact]
	public void AFairyFliesInByItselfAndItsCoinChestPaysAndNamesTheReward()
	{
		TestScene.Start();
		// Waiting past spawnIntervalMax plus 2 s shows that a fairy arrives by itself. It is
		// destroyed so that the fairy spawned next is the only one the tap can hit.
		TestScene.Wait(FairyController.instance.spawnIntervalMax + 2f);
		Assert.NotNull(Object.FindObjectOfType<FairyScript>());
		Object.Destroy(Object.FindObjectOfType<FairyScript>().gameObject);

		FairyScript fairy = Fairy(FairyReward.DropCoins);
		double amount = FairyController.instance.GetFairyGoldAmount();
		TestScene.Tap("FairySprite");
		TestScene.Wait(2f);
		// A destroyed Unity object compares equal to null, which is how these tests check that a
		// tapped fairy is gone.
		Assert.True(fairy == null);
		Assert.Equal(10, CoinsOnGround());
		// The bar shows the localized FAIRY_REWARD_DropCoins pattern filled with the short form of
		// the gold amount, and the ten coins together pay exactly that amount.
		Assert.Equal(GHTool.Format(LocalizationModel.GetLocalizedString("FAIRY_REWARD_DropCoins"), GHTool.ShowDoubleInShortString(amount)),
			TestScene.Find("FairyRewardBar(Clone)").GetComponent<FairyRewardBarScript>().rewardText.text);
		CoinsQueue.CollectAllItems();
		Assert.Equal(amount, PlayerModel.instance.gold, 6);
	}

	[Fact]
	public void ASkillFairyActivatesTheSkillAndLocksItsButton()
	{
		TestScene.Start();
		Fairy(FairyReward.ActiveSkillCritBoost);
		TestScene.Tap("FairySprite");
		TestScene.Wait(1f);
		Assert.Equal(SkillStatus.Active, ActiveSkillModel.instance.GetSkillInfo(ActiveSkillID.CritBoost).status);
		// While the skill is active, its HUD button stays disabled.
		Assert.False(HUD.instance.allActiveSkillButtons[ActiveSkillID.CritBoost].button.enabled);
	}

	[Fact]
	public void AMakeItRainFairyDropsOneShareAndAFatFairyBringsTheServersPerk()
	{
		TestScene.Start();
		Fairy(FairyReward.MakeItRainFairy);
		TestScene.Tap("FairySprite");
		TestScene.Wait(1.5f);
		Assert.Equal(1, CoinsOnGround());
		CoinsQueue.CollectAllItems();
		// A MakeItRain fairy drops a single coin worth the total MakeItRain amount divided by
		// makeItRainFairyCount.
		Assert.Equal(PerkModel.instance.GetTotalMakeItRainAmount() / ServerVarsModel.makeItRainFairyCount, PlayerModel.instance.gold, 6);

		// A fat fairy carrying the doom perk grants one doom credit rather than coins.
		FairyController.instance.SpawnFatFairy(FairyReward.FatFairyPerkDoom);
		TestScene.Wait(1.5f);
		Assert.True(Object.FindObjectOfType<FairyScript>().isFat);
		TestScene.Tap("FairySprite");
		TestScene.Wait(1f);
		Assert.Equal(1, PerkModel.instance.doomCredits);
	}

	[Fact]
	public void OneTapEmptiesAStackAndASwipeReachesOnlyNearFairies()
	{
		TestScene.Start();
		FairyScript first = Fairy(FairyReward.DropCoins);
		FairyScript second = Fairy(FairyReward.DropCoins);
		foreach (FairyScript fairy in new[] { first, second })
		{
			// Both tweens are cancelled and both fairies are put at one point, so a single tap
			// hits both of them and each drops ten coins, 20 in all.
			LeanTween.cancel(fairy.gameObject);
			fairy.transform.position = new Vector3(0f, 5f, -5f);
		}
		TestScene.Tap("FairySprite");
		TestScene.Wait(2f);
		Assert.True(first == null && second == null);
		Assert.Equal(20, CoinsOnGround());

		FairyScript third = Fairy(FairyReward.DropCoins);
		LeanTween.cancel(third.gameObject);
		third.transform.position = new Vector3(0f, 5f, -5f);
		// A swipe at (3, 5) is too far from the fairy at (0, 5), so its collider stays enabled.
		// The later swipe at (0.5, 5.5) is close enough to remove it.
		TouchController.instance.SwipeAttack(new Vector3(3f, 5f, 0f));
		TestScene.Wait(1.5f);
		Assert.True(third.fairyLWFSprite.GetComponent<BoxCollider>().enabled);
		TouchController.instance.SwipeAttack(new Vector3(0.5f, 5.5f, 0f));
		TestScene.Wait(2f);
		Assert.True(third == null);
	}

	[Fact]
	public void AVideoFairyPaysItsDiamondsOnceAfterTheAdAndNothingOnNo()
	{
		TestScene.Start();
		int diamonds = PlayerModel.instance.Diamonds;
		Fairy(FairyReward.VideoAdsDiamonds);
		TestScene.Tap("FairySprite");
		TestScene.Wait(1f);
		// The first Yes plays the ad, after which the panel button reads COLLECT. The second Yes
		// pays fairyVideoDiamondCount diamonds once and clears isVideo.
		TestScene.Tap("YesButton");
		TestScene.Wait(3f);
		Assert.Equal(LocalizationModel.GetLocalizedString("COLLECT"), TestScene.Find("Panel").GetComponent<PanelScript>().yesButtonText.text);
		TestScene.Tap("YesButton");
		TestScene.Wait(1.5f);
		Assert.Equal(diamonds + ServerVarsModel.fairyVideoDiamondCount, PlayerModel.instance.Diamonds);
		Assert.False(FairyController.instance.isVideo);
		Assert.Null(Object.FindObjectOfType<FairyScript>());

		Fairy(FairyReward.VideoAdsCoins);
		TestScene.Tap("FairySprite");
		TestScene.Wait(1f);
		// Declining the coin video drops nothing and removes both the panel and the fairy.
		TestScene.Tap("NoButton");
		TestScene.Wait(1.5f);
		Assert.Equal(0, CoinsOnGround());
		Assert.Null(TestScene.Find("Panel"));
		Assert.Null(Object.FindObjectOfType<FairyScript>());
	}

	[Fact]
	public void PastTheDaysFairyDiamondLimitTheClaimIsRefusedAndGoldOffered()
	{
		TestScene.Start();
		// The server limit is set one below the video reward so that the claim is refused. It is
		// set to 50 before the assertions, so later server calls are not refused.
		GameServer.fairyDiamondDailyLimit = ServerVarsModel.fairyVideoDiamondCount - 1;
		int diamonds = PlayerModel.instance.Diamonds;
		Fairy(FairyReward.VideoAdsDiamonds);
		TestScene.Tap("FairySprite");
		TestScene.Wait(1f);
		TestScene.Tap("YesButton");
		TestScene.Wait(1f);
		GameServer.fairyDiamondDailyLimit = 50;
		Assert.Equal(LocalizationModel.GetLocalizedString("FAIRY_DIAMOND_FAILED"), TestScene.Find("Panel").GetComponent<PanelScript>().message.text);
		Assert.False(FairyController.instance.isVideo);
		TestScene.Tap("YesButton");
		TestScene.Wait(1f);
		// After the refusal, the panel's Yes pays gold instead: twenty coins, with the diamond
		// count unchanged.
		Assert.Equal(20, CoinsOnGround());
		Assert.Equal(diamonds, PlayerModel.instance.Diamonds);
	}
}
