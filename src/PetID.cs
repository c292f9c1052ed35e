/// <summary>
/// Pets, with None first; PetModel keys its table by these.
/// </summary>
public enum PetID
{
	None,
	Dragon,
	Griffin,
	Phoenix,
	Wolf,
	Owl,
	Turtle
}
