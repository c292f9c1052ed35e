using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The HUD over the game: its camera, the coin counter, the clan button, the mana potion button and the
/// active skill buttons, keyed by skill.
/// </summary>
public class HUD : Singleton<HUD>
{
	public Camera HUDCamera;
	public tk2dSprite coinSprite;
	public GameObject bottomAnchor;
	public ClanButtonScript clanButtonScript;
	public tk2dUIItem manaPotionButton;
	public Dictionary<ActiveSkillID, ActiveSkillButton> allActiveSkillButtons = new Dictionary<ActiveSkillID, ActiveSkillButton>();
	public System.Action<Vector3> CoinIconPosChangedDelegate;

	void Awake()
	{
		foreach (ActiveSkillButton skillButton in GameController.FindAllInScene<ActiveSkillButton>())
		{
			allActiveSkillButtons[skillButton.activeSkillID] = skillButton;
		}
	}

	public void PulseResourceSprite(DroppedItemType droppedItemType)
	{
		if (droppedItemType == DroppedItemType.coin) Pulse(coinSprite.gameObject);
	}

	void Pulse(GameObject target)
	{
		LeanTween.cancel(target);
		target.transform.localScale = Vector3.one;
		LeanTween.scale(target, Vector3.one * 1.2f, 0.1f).setLoopPingPong(1);
	}

	/// <summary>
	/// Mana strips fly from the position into the mana bar and fill it by the amount.
	/// </summary>
	public void SpawnManaStrips(Vector3 position, float amount)
	{
		Singleton<PlayerModel>.instance.AddMana(amount);
	}

	/// <summary>
	/// A bottle flies from the position into the potion button; it only shows the potion that was added.
	/// </summary>
	public void SpawnManaBottle(Vector3 position)
	{
		Pulse(manaPotionButton.gameObject);
	}
}
