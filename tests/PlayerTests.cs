/*
 * Exercises the player model and its UI: gold, diamonds, mana, skill points, active skills, menu
 * tabs and the talent tree. Results are read from PlayerModel and from the in-process GameServer
 * state. SkillPointsFromStages sets the stage, collects points and returns the total held, so
 * repeated calls show whether any points are given twice. OpenSkillTree uses it to fund the talent
 * panel before opening it. UI checks read text and sprites through TestScene.Find paths, so they
 * depend on the scene's object names.
 */
using UnityEngine;
using Xunit;

public class PlayerTests
{
	static PlayerModel Player { get { return PlayerModel.instance; } }

	static int SkillPointsFromStages(int stage)
	{
		StageLogicController.instance.SetStage(stage);
		Player.CollectSkillPoints();
		TestScene.Wait(0.2f);
		return Player.skillPoints;
	}

	[Fact]
	public void GoldBuysHeroLevelsAndAShortSpendIsRefused()
	{
		TestScene.Start();
		Player.AddGold(1000);
		TestScene.Wait(1);
		Assert.Equal(1000.0, (double)Player.gold);
		// The cost is read for the current level before Upgrade, so the gold left afterwards is
		// 1000 minus that cost.
		double cost = Player.GetUpgradeCost(Player.upgradeLevel);
		Player.Upgrade();
		Assert.Equal(2, (int)Player.level);
		Assert.Equal(1000 - cost, (double)Player.gold, 6);
		// Spending more than the player holds fails and leaves gold as it was.
		Assert.False(Player.SpendGold(1000));
		Assert.Equal(1000 - cost, (double)Player.gold, 6);
		Player.AddGold(100000);
		for (int i = 0; i < 8; i++) Player.Upgrade();
		Assert.Equal(10, (int)Player.level);
		double damage = Player.currentDamage;
		// A save and load through a fresh SaveDict must give back the same damage at level 10.
		SaveDict<ISavableGlobal> save = new SaveDict<ISavableGlobal>();
		Player.SaveToSaveDict(save);
		Player.LoadFromSaveDict(save);
		Assert.Equal(damage, (double)Player.currentDamage);
	}

	[Fact]
	public void DiamondsShortOpenTheFundingPanelElseTheyAreSpent()
	{
		TestScene.Start();
		Player.AddDiamonds(30, DiamondTransactionType.Server);
		// With 30 diamonds, a 50 spend takes nothing and opens the NOT_ENOUGH_DIAMONDS panel,
		// while a 20 spend then succeeds and leaves 10.
		Assert.False(Player.CheckEnoughDiamondsThenSpend(50, DiamondTransactionType.Server, PurchaseType.BearShop));
		Assert.Equal(30, Player.Diamonds);
		Assert.Equal(LocalizationModel.GetLocalizedString("NOT_ENOUGH_DIAMONDS"), TestScene.Find("HUD/Panel").GetComponent<PanelScript>().title.text);
		Assert.True(Player.CheckEnoughDiamondsThenSpend(20, DiamondTransactionType.Server, PurchaseType.BearShop));
		Assert.Equal(10, Player.Diamonds);
	}

	[Fact]
	public void ManaRegeneratesUpToTheCapAndSurvivesARestart()
	{
		string save = TestScene.Start();
		TestScene.Wait(2);
		Assert.True(Player.currentMana > 0.1f);
		// Running the timer for 10000 s fills mana up to its cap and no further.
		Player.RunManaTimer(10000f);
		Assert.Equal(Player.currentManaCap, Player.currentMana);
		Player.AddDiamonds(7, DiamondTransactionType.Local);
		TestScene.Restart(save);
		Assert.Equal(Player.currentManaCap, Player.currentMana);
		Assert.Equal(7, Player.Diamonds);
	}

	[Fact]
	public void SkillPointsAreCollectedOnceForTheStagesReached()
	{
		TestScene.Start();
		// Stage 27 gives 4 points. Asking again at the same stage adds none, and stage 30 raises
		// the total to 5, which the server also records.
		Assert.Equal(4, SkillPointsFromStages(27));
		Assert.Equal(4, SkillPointsFromStages(27));
		Assert.Equal(5, SkillPointsFromStages(30));
		Assert.Equal(5, GameServer.state.player.skillPointsReceived);
	}

	[Fact]
	public void SkillRowBadgeFollowsGoldAndBuyingUnlocksTheSkill()
	{
		TestScene.Start();
		ActiveSkillListItemScript row = GameHost.Scene.FindAny("TapBoostRow").GetComponent<ActiveSkillListItemScript>();
		CircleCountScript badge = MenuBar.instance.notificationCircles[0];
		// The row turns from gray to gold once the skill is affordable and the badge counts it.
		// Spending 600 of 1000 makes the skill unaffordable and sets the count to 0. Buying later
		// leaves 500 of 1000 gold and clears the badge.
		Assert.Equal("grayButtonBig", row.buttonSprite.spriteName);
		Assert.False(badge.gameObject.activeSelf);
		Player.AddGold(1000);
		TestScene.Wait(1);
		Assert.Equal("goldButtonBig", row.buttonSprite.spriteName);
		Assert.Equal(1, badge.CurrentCount);
		Player.SpendGold(600);
		Assert.Equal(0, badge.CurrentCount);
		Player.AddGold(600);
		TestScene.Wait(1);
		Assert.Equal(1, MenuBar.instance.GetNotificationCount(Tab.TabPlayer));
		TestScene.Tap("TabPlayer");
		TestScene.Tap("TapBoostRow/buyButton");
		Assert.Equal(1, ActiveSkillModel.instance.GetSkillLevel(ActiveSkillID.TapBoost));
		Assert.Equal(500.0, (double)Player.gold);
		Assert.Equal(0, badge.CurrentCount);
		Assert.False(badge.gameObject.activeSelf);
	}

	[Fact]
	public void SkillButtonSpendsManaThenRunsActiveCooldownAndReadyAcrossARestart()
	{
		string save = TestScene.Start();
		ActiveSkillModel skills = ActiveSkillModel.instance;
		skills.UpgradeSkill(ActiveSkillID.TapBoost);
		float cost = skills.GetCurrentManaCost(ActiveSkillID.TapBoost);
		Player.UseMana(Player.currentMana);
		TestScene.Wait(0.1f);
		// With no mana the button refuses the tap. Cost plus 1 mana then pays for it and leaves
		// under 1.5.
		Assert.False(TestScene.Find("TapBoostButton").GetComponent<tk2dUIItem>().SimulateTap());
		Player.AddMana(cost + 1);
		TestScene.Tap("TapBoostButton");
		Assert.True(Player.currentMana < 1.5f);
		Assert.Equal(SkillStatus.Active, skills.GetSkillInfo(ActiveSkillID.TapBoost).status);
		// While TapBoost is active, the TapDamage bonus is 2.0; it falls back to 1.0 once the
		// active period ends.
		Assert.Equal(2.0, BonusModel.instance.GetBonus(BonusType.TapDamage));
		TestScene.Wait(3);
		TestScene.Restart(save);
		skills = ActiveSkillModel.instance;
		Assert.Equal(SkillStatus.Active, skills.GetSkillInfo(ActiveSkillID.TapBoost).status);
		// The skill stays active across the restart and its timer keeps counting down.
		Assert.Equal("00:26", TestScene.Find("TapBoostButton/circSkillFiller/timerText").GetComponent<tk2dTextMesh>().text);
		TestScene.Wait(15);
		TestScene.Restart(save);
		skills = ActiveSkillModel.instance;
		Transform blocker = TestScene.Find("TapBoostButton").GetComponent<ActiveSkillButton>().circSkillFiller.blockerSemiCircle.transform;
		// After 15 s more and another restart, the blocker's z rotation lies between 300 and 340
		// degrees.
		Assert.InRange(blocker.eulerAngles.z, 300f, 340f);
		TestScene.Wait(8);
		Assert.NotNull(TestScene.Find("TapBoostButton/circSkillFiller/timerText"));
		TestScene.Wait(28);
		// The skill moves to cooldown when its active period ends. After 61 s more it is Ready and
		// can be used again for its mana cost.
		Assert.Equal(SkillStatus.OnCooldown, skills.GetSkillInfo(ActiveSkillID.TapBoost).status);
		Assert.Equal(1.0, BonusModel.instance.GetBonus(BonusType.TapDamage));
		TestScene.Wait(61);
		Assert.Equal(SkillStatus.Ready, skills.GetSkillInfo(ActiveSkillID.TapBoost).status);
		Player.AddMana(cost);
		TestScene.Tap("TapBoostButton");
		Assert.Equal(SkillStatus.Active, skills.GetSkillInfo(ActiveSkillID.TapBoost).status);
	}

	[Fact]
	public void TabButtonsOpenTheirListAndTheSameTabClosesIt()
	{
		TestScene.Start();
		TestScene.Tap("TabPlayer");
		// Tapping another tab switches lists, and tapping the open tab again closes it, which
		// gives Tab.Closed after 1 s.
		Assert.Equal(Tab.TabPlayer, MenuBar.instance.activeTab);
		Assert.True(MenuBar.instance.scrollList1.activeInHierarchy);
		TestScene.Tap("TabPet");
		Assert.Equal(Tab.TabPet, MenuBar.instance.activeTab);
		Assert.False(MenuBar.instance.scrollList1.activeSelf);
		TestScene.Tap("TabPet");
		TestScene.Wait(1);
		Assert.Equal(Tab.Closed, MenuBar.instance.activeTab);
		Assert.False(MenuBar.instance.scrollList4.activeSelf);
	}

	static SkillTreePanelScript OpenSkillTree(int stage)
	{
		SkillPointsFromStages(stage);
		SkillTreePanelScript panel = PanelModel.instance.CreateSkillTreePanel(0);
		TestScene.Wait(1);
		return panel;
	}

	[Fact]
	public void TalentUpgradesGoToTheServerInOneBatch()
	{
		TestScene.Start();
		OpenSkillTree(27);
		TestScene.Tap("Talents/ManaPoolBoost");
		// The two taps spend two of the four points at once, but the server sees nothing until the
		// batch is sent within the next second.
		TestScene.Tap("UpgradeButton");
		TestScene.Tap("UpgradeButton");
		Assert.Equal(2, Player.skillPoints);
		Assert.False(GameServer.state.talentLevels.ContainsKey("ManaPoolBoost"));
		TestScene.Wait(1);
		Assert.Equal(2, GameServer.state.talentLevels["ManaPoolBoost"]);
		Assert.Equal(2, SkillTreeModel.instance.GetTalentLevel(TalentID.ManaPoolBoost));
		Assert.Equal(GameServer.state.player.skillPointsReceived - GameServer.state.player.skillPointsSpent, Player.skillPoints);
		// Two ManaPoolBoost levels make the ManaPoolCap bonus 10.
		Assert.Equal(10.0, BonusModel.instance.GetBonus(BonusType.ManaPoolCap));
		TestScene.Tap("Talents/TapDamageBoost");
		TestScene.Wait(2);
		TestScene.Tap("UpgradeButton");
		// Waits in steps of 1/30 s, at most 30 of them, until the TapDamageBoost upgrade reaches
		// the server. FireTapSkillBoost is then selected and raised to level 1.
		for (int i = 0; i < 30 && !GameServer.state.talentLevels.ContainsKey("TapDamageBoost"); i++) TestScene.Wait(1f / 30f);
		TestScene.Find("Talents/FireTapSkillBoost").GetComponent<tk2dUIItem>().SimulateTap();
		TestScene.Tap("UpgradeButton");
		TestScene.Wait(3);
		Assert.Equal(1, SkillTreeModel.instance.GetTalentLevel(TalentID.FireTapSkillBoost));
	}

	[Fact]
	public void UpgradeOnATalentThatTheClosedPanelCappedKeepsThePoints()
	{
		TestScene.Start();
		OpenSkillTree(45);
		// At stage 45, four upgrades take TapDamageBoost to level 4. After the panel is reopened,
		// a further Upgrade takes no point, so 1 point remains.
		for (int i = 0; i < 4; i++) TestScene.Tap("UpgradeButton");
		TestScene.Find("SkillTreePanel/CloseButton").GetComponent<tk2dUIItem>().SimulateTap();
		PanelModel.instance.CreateSkillTreePanel(0);
		TestScene.Wait(0.1f);
		Assert.Equal(4, SkillTreeModel.instance.GetTalentLevel(TalentID.TapDamageBoost));
		TestScene.Tap("UpgradeButton");
		Assert.Equal(1, Player.skillPoints);
	}

	[Fact]
	public void FailedUpgradeGivesThePointsBackAndLockedPrerequisiteBlocksTheButton()
	{
		TestScene.Start();
		OpenSkillTree(27);
		TestScene.Tap("Talents/CritChanceBoost");
		// While CritChanceBoost is selected, the upgrade button's collider is disabled.
		Assert.False(TestScene.Find("UpgradeButton").GetComponent<BoxCollider>().enabled);
		TestScene.Tap("Talents/TapDamageBoost");
		TestScene.Tap("UpgradeButton");
		// The server goes offline right after the tap. The point is taken at once; when the batch
		// fails, it comes back, the level stays 0 and SKILL_TREE_SERVER_ERROR1 is shown.
		GameServer.online = false;
		Assert.Equal(3, Player.skillPoints);
		TestScene.Wait(1);
		Assert.Equal(4, Player.skillPoints);
		Assert.Equal(0, SkillTreeModel.instance.GetTalentLevel(TalentID.TapDamageBoost));
		Assert.Equal(LocalizationModel.GetLocalizedString("SKILL_TREE_SERVER_ERROR1"), TestScene.Find("HUD/Panel").GetComponent<PanelScript>().message.text);
	}

	[Fact]
	public void ResetNeedsDiamondsThenSetsTalentsToZeroAndReturnsThePoints()
	{
		TestScene.Start();
		SkillTreePanelScript panel = OpenSkillTree(27);
		TestScene.Tap("UpgradeButton");
		TestScene.Wait(1);
		int cost = SkillTreeModel.instance.GetCurrentResetCost();
		TestScene.Tap("ResetButton");
		// Without diamonds, confirming the reset opens NOT_ENOUGH_DIAMONDS and the talent stays at
		// level 1. With cost plus 5 diamonds, the reset leaves 5 diamonds, all four points back
		// and the TapDamage bonus at 1.0.
		TestScene.Tap("HUD/Panel/YesButton");
		Assert.Equal(LocalizationModel.GetLocalizedString("NOT_ENOUGH_DIAMONDS"), TestScene.Find("HUD/Panel").GetComponent<PanelScript>().title.text);
		TestScene.Tap("HUD/Panel/YesButton");
		Assert.Equal(1, SkillTreeModel.instance.GetTalentLevel(TalentID.TapDamageBoost));
		Player.AddDiamonds(cost + 5, DiamondTransactionType.Server);
		TestScene.Tap("ResetButton");
		TestScene.Tap("HUD/Panel/YesButton");
		TestScene.Wait(0.1f);
		Assert.Equal(LocalizationModel.GetLocalizedString("SKILL_TREE_POINT_AVAILABLE").Replace("{0}", "4"), panel.currentSkillPoints.text);
		Assert.Equal(5, Player.Diamonds);
		Assert.Equal(0, SkillTreeModel.instance.GetTalentLevel(TalentID.TapDamageBoost));
		Assert.Equal(4, Player.skillPoints);
		Assert.Equal(1.0, BonusModel.instance.GetBonus(BonusType.TapDamage));
	}
}
