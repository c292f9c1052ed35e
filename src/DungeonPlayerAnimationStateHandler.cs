using UnityEngine;

/// <summary>
/// Plays a clan member's figure in the clan dungeon; its attacks show the member's slash look.
/// </summary>
public class DungeonPlayerAnimationStateHandler : MonoBehaviour
{
	public EquipmentID slash = EquipmentID.SlashDefault;

	public void SetSlash(EquipmentID slashLook)
	{
		slash = slashLook;
	}
}
