/// <summary>
/// Tuning values. Plain defaults; the server may hand out others.
/// </summary>
public static class ServerVarsModel
{
	// Player damage and upgrades
	public static double playerUpgradeCostBase = 5;
	public static double playerUpgradeCostGrowth = 1.074;
	public static double playerDamageMult = 1;
	public static double maxGold = 1e300;

	// Critical taps
	public static float playerCritChance = 0.02f;
	public static float maxCritChance = 0.5f;
	public static double playerCritMinMult = 3;
	public static double playerCritMaxMult = 10;

	// Mana
	public static float manaRegenBaseInMinutes = 6;
	public static int manaCapPerSkill = 1;
	public static float chanceForManaSteal = 0.1f;
	public static bool canGetFreeManaPotion = true;
	public static float manaPotionTime = 3600;

	// Diamonds and skill points
	public static int localDiamondRewardBase = 10;
	public static int localDiamondRewardInc = 2;
	public static int skillPointsStageMin = 10;
	public static int skillPointsStageDelta = 5;
	public static int facebookLikeDiamonds = 10;
	public static int twitterFollowDiamonds = 10;

	// Fairies
	public static int fairyVideoDiamondCount = 5;
	public static int makeItRainFairyCount = 10;

	// Shop
	public static int goldenEggDiamondCost = 100;
	public static bool shopCurrentlyActive = true;

	// Clans
	public static int createClanCost = 300;
	public static int clanMaxMessageStorage = 50;

	// Tournament bonuses (multipliers; CritChance and DoubleFairy are fractions shown as percents)
	public static double tournamentBonusHelper = 2;
	public static double tournamentBonusMeleeHelper = 3;
	public static double tournamentBonusRangeHelper = 3;
	public static double tournamentBonusSpellHelper = 3;
	public static double tournamentBonusCritChance = 0.1;
	public static double tournamentBonusDoubleFairy = 1;
	public static double tournamentBonusManaPool = 50;
	public static double tournamentBonusManaRegen = 2;
	public static double tournamentBonusTapDamage = 2;

	// Payer levels by the total spent in the store
	public static double payerDolphinSpend = 10;
	public static double payerWhaleSpend = 50;
}
