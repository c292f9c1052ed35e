using System.Collections;
using UnityEngine;
using TMPro;

/// <summary>
/// One talent button of the skill tree: its icon (grey while locked), level, the lock of the talent it needs
/// first, the highlight of the selected talent, and the hint that it can be bought.
/// </summary>
public class TalentItemScript : MonoBehaviour
{
	public TalentID skillTreeID;
	public string localizationTextHeader;
	public tk2dSprite mainIcon;
	public TextMeshPro levelText;
	public GameObject lockIcon;
	public GameObject prereqLock;
	public GameObject highlight;
	public GameObject upgradeArrow;
	public tk2dSprite blinkSprite;

	public void Init(int level, bool unlocked)
	{
		SetLevelText(level.ToString());
		Unlock(unlocked);
		Highlight(false);
		blinkSprite.gameObject.SetActive(false);
	}

	public void Highlight(bool isHighlighted)
	{
		highlight.SetActive(isHighlighted);
	}

	public void Unlock(bool isUnlocked)
	{
		lockIcon.SetActive(!isUnlocked);
		levelText.gameObject.SetActive(isUnlocked);
		mainIcon.color = isUnlocked ? Color.white : Color.grey;
	}

	public void CanUpgrade(bool canUpgrade)
	{
		upgradeArrow.SetActive(canUpgrade);
	}

	/// <summary>
	/// Shows the chain while the talent needed first is still locked.
	/// </summary>
	public void SetPrereqLocked(bool prereqUnlocked)
	{
		prereqLock.SetActive(!prereqUnlocked);
	}

	public void SetLevelText(string text)
	{
		levelText.text = text;
	}

	/// <summary>
	/// Pulses the icon while the talent could be bought.
	/// </summary>
	public void TweenUpgrade()
	{
		LeanTween.cancel(mainIcon.gameObject);
		mainIcon.transform.localScale = Vector3.one;
		LeanTween.scale(mainIcon.gameObject, Vector3.one * 1.1f, 0.5f).setLoopPingPong();
	}

	public void StopTweenUpgrade()
	{
		LeanTween.cancel(mainIcon.gameObject);
		mainIcon.transform.localScale = Vector3.one;
	}

	public void BlinkUpgrade()
	{
		StopCoroutine("Blink");
		StartCoroutine("Blink");
	}

	IEnumerator Blink()
	{
		blinkSprite.gameObject.SetActive(true);
		float time = 0;
		while (time < 0.3f)
		{
			blinkSprite.color = new Color(1, 1, 1, 1 - time / 0.3f);
			yield return null;
			time += Time.deltaTime;
		}
		blinkSprite.gameObject.SetActive(false);
	}
}
