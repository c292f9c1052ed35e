/// <summary>
/// The player's options, saved with the game: sound and music levels (0 off to 3 high),
/// notifications, fairy videos, level rounding and the upgrade amount.
/// </summary>
public class OptionsController : Singleton<OptionsController>, ISavable<ISavableGlobal>, ISavableGlobal
{
	const int MAX_VOLUME_LEVEL = 3;

	public int optionVolume = MAX_VOLUME_LEVEL;
	public int optionMusic = MAX_VOLUME_LEVEL;
	public bool optionNotification = true;
	public bool roundUpgrades = false;
	public System.Action UpgradeAmountChangedDelegate;

	private UpgradeAmount _upgradeAmount = UpgradeAmount.Upgrade1;
	public UpgradeAmount upgradeAmount
	{
		get { return _upgradeAmount; }
		set
		{
			_upgradeAmount = value;
			if (UpgradeAmountChangedDelegate != null) UpgradeAmountChangedDelegate();
		}
	}

	/// <summary>
	/// Steps to the next level, wrapping from high to off, and returns it.
	/// </summary>
	public int ChangeSFXVolume()
	{
		optionVolume = (optionVolume + 1) % (MAX_VOLUME_LEVEL + 1);
		return optionVolume;
	}

	public int ChangeGameMusicVolume()
	{
		optionMusic = (optionMusic + 1) % (MAX_VOLUME_LEVEL + 1);
		return optionMusic;
	}

	public void ToggleLocalNotifications()
	{
		optionNotification = !optionNotification;
	}

	public void ToggleFairy()
	{
		Singleton<FairyController>.instance.optionFairyVideoOn = !Singleton<FairyController>.instance.optionFairyVideoOn;
	}

	/// <summary>
	/// Rounding changes how many levels an upgrade buys, so the upgrade amounts are told.
	/// </summary>
	public void ToggleRoundUpgrades()
	{
		roundUpgrades = !roundUpgrades;
		if (UpgradeAmountChangedDelegate != null) UpgradeAmountChangedDelegate();
	}

	public void SaveToSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		saveDict.Add("optionVolume", optionVolume);
		saveDict.Add("optionMusic", optionMusic);
		saveDict.Add("optionNotification", optionNotification);
		saveDict.Add("roundUpgrades", roundUpgrades);
		saveDict.Add("upgradeAmount", (int)upgradeAmount);
		saveDict.Add("optionFairyVideoOn", Singleton<FairyController>.instance.optionFairyVideoOn);
	}

	public void LoadFromSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		optionVolume = saveDict.GetValueOrDefault("optionVolume", MAX_VOLUME_LEVEL);
		optionMusic = saveDict.GetValueOrDefault("optionMusic", MAX_VOLUME_LEVEL);
		optionNotification = saveDict.GetValueOrDefault("optionNotification", true);
		roundUpgrades = saveDict.GetValueOrDefault("roundUpgrades", false);
		upgradeAmount = (UpgradeAmount)saveDict.GetValueOrDefault("upgradeAmount", (int)UpgradeAmount.Upgrade1);
		Singleton<FairyController>.instance.optionFairyVideoOn = saveDict.GetValueOrDefault("optionFairyVideoOn", Singleton<FairyController>.instance.optionFairyVideoOn);
	}
}
