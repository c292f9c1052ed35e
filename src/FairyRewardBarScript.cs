using UnityEngine;
using TMPro;

/// <summary>
/// Base of the bars that slide in over the game to name a reward.
/// </summary>
public class FairyRewardBarScript : MonoBehaviour
{
	public TextMeshPro rewardText;
}
