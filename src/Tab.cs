/// <summary>
/// The tabs of the menu bar, numbered from 1 in the order of their buttons; Closed (below 1) is no open list.
/// </summary>
public enum Tab
{
	Closed = 0,
	TabPlayer = 1,
	TabHelper = 2,
	TabEquipment = 3,
	TabPet = 4,
	TabArtifact = 5,
	TabPerk = 6
}
