using System.Collections.Generic;

/// <summary>
/// The animated sprite of a player figure (the player or a clan member), with the look worn in each equipment
/// category.
/// </summary>
public class PlayerLWFSprite : LWFSprite
{
	public Dictionary<EquipmentCategory, EquipmentID> equipment = new Dictionary<EquipmentCategory, EquipmentID>(GHComparers.EquipmentCategoryComparer);

	public void SetEquipment(EquipmentCategory category, EquipmentID look)
	{
		equipment[category] = look;
	}
}
