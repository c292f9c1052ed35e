/// <summary>
/// SwordMaster is the only character type listed.
/// </summary>
public enum CharacterType
{
	SwordMaster
}
