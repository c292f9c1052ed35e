/*
 * Keeps each helper's level and weapon count and computes the helpers' total damage per second.
 * AllHelperDPSChangedDelegate fires whenever a load, a new weapon or a HelperDamage bonus change
 * alters that total. The model subscribes to BonusModel in Awake and unsubscribes on destroy.
 * GameController finds it as a savable, and each helper is saved as level_<id> and weapons_<id>
 * entries.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The helpers fighting beside the player: their levels and weapons give the helpers' damage per second. Each
/// weapon adds weaponBonus to its helper's damage. Saved with the game.
/// </summary>
public class HelperModel : Singleton<HelperModel>, ISavable<ISavableGlobal>, ISavableGlobal
{
	public double helperBaseDPS = 5;
	public double weaponBonus = 0.5;
	public System.Action AllHelperDPSChangedDelegate;

	/// <summary>
	/// Only helpers with a level entry add damage, so weapons alone add nothing.
	/// </summary>
	public Dictionary<HelperID, int> helperLevels = new Dictionary<HelperID, int>();
	private Dictionary<HelperID, int> helperWeapons = new Dictionary<HelperID, int>();

	void Awake()
	{
		BonusModel.instance.bonusUpdatedDelegate += BonusUpdatedHandler;
	}

	void OnDestroy()
	{
		if (BonusModel.instance != null) BonusModel.instance.bonusUpdatedDelegate -= BonusUpdatedHandler;
	}

	public void SaveToSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		foreach (HelperID id in Enum.GetValues(typeof(HelperID)))
		{
			// Only ids present in the dictionaries are written, so absent ones stay absent after a
			// load.
			if (helperLevels.ContainsKey(id)) saveDict.Add("level_" + id, helperLevels[id]);
			if (helperWeapons.ContainsKey(id)) saveDict.Add("weapons_" + id, helperWeapons[id]);
		}
	}

	public void LoadFromSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		helperLevels.Clear();
		helperWeapons.Clear();
		foreach (HelperID id in Enum.GetValues(typeof(HelperID)))
		{
			if (saveDict.ContainsKey("level_" + id)) helperLevels[id] = saveDict.GetValueOrDefault("level_" + id, 0);
			if (saveDict.ContainsKey("weapons_" + id)) helperWeapons[id] = saveDict.GetValueOrDefault("weapons_" + id, 0);
		}
		if (AllHelperDPSChangedDelegate != null) AllHelperDPSChangedDelegate();
	}

	public int GetHelperWeaponCount(HelperID id)
	{
		int count;
		helperWeapons.TryGetValue(id, out count);
		return count;
	}

	public void AddHelperWeapon(HelperID id)
	{
		if (id == HelperID.None) return;
		// A helper with no entry counts as 0 weapons, so its first weapon sets 1.
		helperWeapons[id] = GetHelperWeaponCount(id) + 1;
		if (AllHelperDPSChangedDelegate != null) AllHelperDPSChangedDelegate();
	}

	public double GetAllHelperDPS()
	{
		double dps = 0;
		foreach (KeyValuePair<HelperID, int> kvp in helperLevels)
		{
			// Level 10 with base 5, bonus 0.5 and 2 weapons gives 10 * 5 * (1 + 1) = 100, before
			// the HelperDamage bonus multiplies the total.
			dps += kvp.Value * helperBaseDPS * (1 + weaponBonus * GetHelperWeaponCount(kvp.Key));
		}
		return dps * BonusModel.instance.GetBonus(BonusType.HelperDamage);
	}

	void BonusUpdatedHandler(BonusType bonusType, double amount)
	{
		if (bonusType == BonusType.HelperDamage && AllHelperDPSChangedDelegate != null) AllHelperDPSChangedDelegate();
	}
}
