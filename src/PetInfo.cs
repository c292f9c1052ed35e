/// <summary>
/// A pet's row of the "PetInfo" doc and the level the player has it at (0 = not owned).
/// </summary>
public class PetInfo
{
	public PetID petID;
	public int level;
	public BonusType bonusType;
	public double baseDamage;
	public double damagePerLevel;
	public double baseBonus;
	public double bonusPerLevel;

	public double GetActiveDamage(int level)
	{
		return level < 1 ? 0 : baseDamage + damagePerLevel * (level - 1);
	}

	public double GetActiveBonus(int level)
	{
		return level < 1 ? 0 : baseBonus + bonusPerLevel * (level - 1);
	}
}
