/// <summary>
/// The two equipment actions: adding and removing.
/// </summary>
public enum EquipmentAction
{
	Add,
	Remove
}
