/// <summary>
/// One level of a talent: the skill points to reach the next level (-1 at the top level) and the bonus at this level.
/// </summary>
public class TalentInfoItem
{
	public int unlockCost;
	public double amount;
}
