using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The equipment data from the "EquipmentInfo" doc and the player's backpack. Backpack slots are
/// the tokens the server hands out with each piece; the backpack is saved with the game.
/// </summary>
public class EquipmentModel : Singleton<EquipmentModel>, ISavable<ISavableGlobal>, ISavableGlobal
{
	public Action<EquipmentAction, EquipmentInfo> UpdatedBackpack;
	public int backpackCapacity = 20;
	public List<EquipmentInfo> backpack = new List<EquipmentInfo>();

	private static readonly EquipmentCategory[] lookCategories = { EquipmentCategory.Weapon, EquipmentCategory.Hat, EquipmentCategory.Suit, EquipmentCategory.Aura, EquipmentCategory.Slash };
	private Dictionary<EquipmentID, EquipmentInfo> allEquipmentInfos;

	public void SaveToSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		saveDict["backpack"] = backpack;
	}

	public void LoadFromSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		backpack = saveDict.GetValueOrDefault<List<EquipmentInfo>>("backpack") ?? new List<EquipmentInfo>();
	}

	private void ParseEquipmentInfoDoc()
	{
		allEquipmentInfos = new Dictionary<EquipmentID, EquipmentInfo>();
		InfoDoc doc = InfoDocs.GetInfoDoc("EquipmentInfo");
		for (int i = 0; i < doc.GetRowCount(); i++)
		{
			EquipmentInfo info = new EquipmentInfo();
			if (!doc.TryGetCell(i, "EquipmentID", out info.equipmentID))
				continue;
			info.lookID = info.equipmentID;
			doc.TryGetCell(i, "Category", out info.category);
			doc.TryGetCell(i, "Rarity", out info.rarity);
			doc.TryGetCell(i, "BonusType", out info.bonusType);
			doc.TryGetCell(i, "BaseBonus", out info.baseBonus);
			doc.TryGetCell(i, "BonusPerLevel", out info.bonusPerLevel);
			allEquipmentInfos[info.equipmentID] = info;
		}
	}

	/// <summary>
	/// The doc's data for the id (no slot, level 0), or null for an id the doc does not hold.
	/// </summary>
	public EquipmentInfo GetEquipmentInfo(EquipmentID equipmentID)
	{
		if (allEquipmentInfos == null)
			ParseEquipmentInfoDoc();
		EquipmentInfo info;
		if (allEquipmentInfos.TryGetValue(equipmentID, out info))
			return info;
		GHDebug.LogError("No equipment info for " + equipmentID);
		return null;
	}

	public void AddToBackpack(EquipmentInfo equipmentInfo)
	{
		backpack.Add(equipmentInfo);
	}

	public void AddTournamentEquipment(EquipmentID equipmentID, int level, int slot)
	{
		EquipmentInfo equipmentInfo = new EquipmentInfo(equipmentID, slot, level, equipmentID);
		AddToBackpack(equipmentInfo);
		if (UpdatedBackpack != null)
			UpdatedBackpack(EquipmentAction.Add, equipmentInfo);
	}

	public void RemoveFromBackpack(List<int> slots)
	{
		foreach (EquipmentInfo equipmentInfo in backpack.Where((e) => slots.Contains(e.slot)).ToList())
		{
			backpack.Remove(equipmentInfo);
			if (UpdatedBackpack != null)
				UpdatedBackpack(EquipmentAction.Remove, equipmentInfo);
		}
	}

	/// <summary>
	/// The slots to give up so that incomingCount new pieces fit in the backpack: the unequipped
	/// pieces of lowest rarity, then lowest level. Empty when there is room.
	/// </summary>
	public List<int> GetRemoveAbleList(int incomingCount)
	{
		int removeCount = backpack.Count + incomingCount - backpackCapacity;
		if (removeCount <= 0)
			return new List<int>();
		return backpack.Where((e) => !e.isEquipped).OrderBy((e) => e.rarity).ThenBy((e) => e.level)
			.Take(removeCount).Select((e) => e.slot).ToList();
	}

	/// <summary>
	/// The look worn in each category: the default one unless an equipped piece replaces it.
	/// </summary>
	public Dictionary<EquipmentCategory, EquipmentID> GetEquippedLooks()
	{
		Dictionary<EquipmentCategory, EquipmentID> looks = new Dictionary<EquipmentCategory, EquipmentID>();
		foreach (EquipmentCategory category in lookCategories)
			looks[category] = (EquipmentID)Enum.Parse(typeof(EquipmentID), category + "Default");
		foreach (EquipmentInfo equipmentInfo in backpack.Where((e) => e.isEquipped))
			looks[equipmentInfo.category] = equipmentInfo.lookID;
		return looks;
	}

	/// <summary>
	/// What the clan sees the player wear: one entry per category with the look and its slot
	/// (-1 for a default look).
	/// </summary>
	public List<Dictionary<string, object>> GetEquippedSlots()
	{
		List<Dictionary<string, object>> slots = new List<Dictionary<string, object>>();
		foreach (KeyValuePair<EquipmentCategory, EquipmentID> look in GetEquippedLooks())
		{
			EquipmentInfo worn = backpack.FirstOrDefault((e) => e.isEquipped && e.category == look.Key);
			slots.Add(new Dictionary<string, object> { { "EquipmentCategory", look.Key.ToString() }, { "LookID", look.Value.ToString() }, { "slot", worn != null ? worn.slot : -1 } });
		}
		return slots;
	}
}
