/// <summary>
/// One active skill: its level and what the next level costs, its effect and mana cost at this level, its status
/// and the time left of its active and cooldown phases.
/// </summary>
public class ActiveSkillInfo
{
	public ActiveSkillID ID;
	public int level;
	public int maxLevel;
	public int unlockLevel;
	public double cost;
	public double amount;
	public float manaCost;
	public SkillStatus status = SkillStatus.Ready;
	public float activeTimer;
	public float cooldownTimer;
	public float cooldown;
	public bool activatedByFairy;

	// Values from the ActiveSkillInfo doc.
	public double baseCost;
	public double costGrowth;
	public double baseAmount;
	public double amountPerLevel;
	public float baseMana;
	public float manaPerLevel;
	public float duration;
	public float fairyDuration;

	/// <summary>
	/// How long the skill stays active; a skill given by a fairy lasts its fairy duration.
	/// </summary>
	public float GetDuration(bool isFairy)
	{
		return isFairy ? fairyDuration : duration;
	}

	public override string ToString()
	{
		return ID + " level " + level + ", " + status + ", active " + activeTimer + " s, cooldown " + cooldownTimer + " s";
	}
}
