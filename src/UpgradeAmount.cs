/// <summary>
/// Levels bought per tap of the upgrade button; the value is the level count (Max buys all the
/// gold affords).
/// </summary>
public enum UpgradeAmount
{
	Upgrade1 = 1,
	Upgrade10 = 10,
	Upgrade100 = 100,
	UpgradeMax = 1000
}
