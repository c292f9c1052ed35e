/// <summary>
/// One reward shown by RewardAnimationController: its kind, text, icon sprite, an action run when it shows, and
/// the rarity of equipment.
/// </summary>
public class RewardAnimationInfo
{
	public RewardAnimationType type;
	public string text;
	public string icon;
	public System.Action onShown;
	public int rarity;

	public RewardAnimationInfo(RewardAnimationType type, string text, string icon = null, System.Action onShown = null, int rarity = 0)
	{
		this.type = type;
		this.text = text;
		this.icon = icon;
		this.onShown = onShown;
		this.rarity = rarity;
	}
}
