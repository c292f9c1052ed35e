using System;

/// <summary>
/// A piece of equipment: its data row (category, rarity, bonus) and, for one the player owns, the
/// backpack slot the server gave it, its level and its look.
/// </summary>
public class EquipmentInfo
{
	public EquipmentID equipmentID;
	public EquipmentID lookID;
	public int slot = -1;
	public int level;
	public bool isEquipped;
	public EquipmentCategory category;
	public int rarity = EquipmentRarity.NORMAL;
	public BonusType bonusType;
	public double baseBonus;
	public double bonusPerLevel;

	public EquipmentInfo()
	{
	}

	/// <summary>
	/// An owned piece: the data is copied from the equipment doc's row for the id.
	/// </summary>
	public EquipmentInfo(EquipmentID equipmentID, int slot, int level, EquipmentID lookID)
	{
		EquipmentInfo data = Singleton<EquipmentModel>.instance.GetEquipmentInfo(equipmentID);
		if (data != null)
		{
			category = data.category;
			rarity = data.rarity;
			bonusType = data.bonusType;
			baseBonus = data.baseBonus;
			bonusPerLevel = data.bonusPerLevel;
		}
		this.equipmentID = equipmentID;
		this.slot = slot;
		this.level = level;
		this.lookID = lookID;
	}

	/// <summary>
	/// The bonus at the given level (level 1 gives the base bonus), or at the level after it.
	/// </summary>
	public double GetBonusAmount(bool nextLevel, int level)
	{
		int atLevel = nextLevel ? level + 1 : level;
		return baseBonus + bonusPerLevel * Math.Max(0, atLevel - 1);
	}
}
