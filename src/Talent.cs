using System.Collections.Generic;

/// <summary>
/// A talent of the skill tree: its bonus, the talent it needs first (None for none), the stage it needs, and its
/// levels (entry 0 is the locked state).
/// </summary>
public class Talent
{
	public TalentID id;
	public BonusType bonusType;
	public TalentID requirement = TalentID.None;
	public int stageRequirement;
	public List<TalentInfoItem> upgradeInfoList = new List<TalentInfoItem>();
}
