/// <summary>
/// Skill states; Ready is first and so the default value.
/// </summary>
public enum SkillStatus
{
	Ready,
	Active,
	OnCooldown
}
