using System.Collections.Generic;

/// <summary>
/// The player's perk credits (won in tournaments, from fat fairies or bought), kept by the server
/// and saved with the game, and the gold a make-it-rain pays at the current stage.
/// </summary>
public class PerkModel : Singleton<PerkModel>, ISavable<ISavableGlobal>, ISavableGlobal, IServerSave
{
	public int makeItRainCredits;
	public int clanMakeItRainCredits;
	public int doomCredits;
	public int powerOfSwipeCredits;
	public int doubleDamageCredits;

	// Make-it-rain gold in monster drops at the current stage; a clan crate from another member
	// pays the small share of the clan amount.
	public double makeItRainMonsterGold = 200;
	public double clanMakeItRainMonsterGold = 100;
	public double smallClanMakeItRainShare = 0.1;

	public void SaveToSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		saveDict.Add("makeItRainCredits", makeItRainCredits);
		saveDict.Add("clanMakeItRainCredits", clanMakeItRainCredits);
		saveDict.Add("doomCredits", doomCredits);
		saveDict.Add("powerOfSwipeCredits", powerOfSwipeCredits);
		saveDict.Add("doubleDamageCredits", doubleDamageCredits);
	}

	public void LoadFromSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		makeItRainCredits = saveDict.GetValueOrDefault("makeItRainCredits", 0);
		clanMakeItRainCredits = saveDict.GetValueOrDefault("clanMakeItRainCredits", 0);
		doomCredits = saveDict.GetValueOrDefault("doomCredits", 0);
		powerOfSwipeCredits = saveDict.GetValueOrDefault("powerOfSwipeCredits", 0);
		doubleDamageCredits = saveDict.GetValueOrDefault("doubleDamageCredits", 0);
	}

	public void SaveToServer(Dictionary<string, object> saveDict)
	{
	}

	/// <summary>
	/// Takes the server's credit counts, from a "perks" entry or from the top level of the answer
	/// (the keys of the tournament rewards). Counts the answer does not hold stay as they are.
	/// </summary>
	public void LoadFromServer(Dictionary<string, object> saveDict)
	{
		Dictionary<string, object> perks = GHTool.GetValueOrDefault<Dictionary<string, object>>("perks", saveDict, null) ?? saveDict;
		makeItRainCredits = GHTool.GetValueOrDefault("make_it_rain", perks, makeItRainCredits);
		clanMakeItRainCredits = GHTool.GetValueOrDefault("make_it_rain_clan", perks, clanMakeItRainCredits);
		doomCredits = GHTool.GetValueOrDefault("doom", perks, doomCredits);
		powerOfSwipeCredits = GHTool.GetValueOrDefault("power_of_swipe", perks, powerOfSwipeCredits);
		doubleDamageCredits = GHTool.GetValueOrDefault("double_damage", perks, doubleDamageCredits);
	}

	public void SyncToServer(Dictionary<string, object> saveDict)
	{
		LoadFromServer(saveDict);
	}

	public void AddPerkCredit(PerkID perkID, int amount)
	{
		switch (perkID)
		{
			case PerkID.MakeItRain: makeItRainCredits += amount; break;
			case PerkID.ClanMakeItRain: clanMakeItRainCredits += amount; break;
			case PerkID.Doom: doomCredits += amount; break;
			case PerkID.PowerOfSwipe: powerOfSwipeCredits += amount; break;
			case PerkID.DoubleDamage: doubleDamageCredits += amount; break;
			// Mana potions are the player's own counter.
			case PerkID.ManaPotion: Singleton<PlayerModel>.instance.AddServerManaPotion(amount); break;
		}
	}

	public double GetTotalMakeItRainAmount()
	{
		return Singleton<MonsterModel>.instance.GetMonsterCurrentGold() * makeItRainMonsterGold;
	}

	public double GetTotalClanMakeItRainAmount()
	{
		return Singleton<MonsterModel>.instance.GetMonsterCurrentGold() * clanMakeItRainMonsterGold;
	}

	public double GetSmallClanMakeItRainAmount()
	{
		return GetTotalClanMakeItRainAmount() * smallClanMakeItRainShare;
	}
}
