/*
 * A notification bar that slides in from textInPos to its parent's origin, showing the sender's
 * name in color. After destroyTime it resizes its background, slides out to textOutPos and
 * destroys itself one slide time later.
 */
using UnityEngine;

public class CrateDropNotification : FairyRewardBarScript {

	public Vector3 textInPos;
	public Vector3 textOutPos;
	public float textSlideTime;
	public GameObject bar;
	public tk2dSprite bg;
	public LeanTweenType inease, outease;

	public void Init(string userName, float destroyTime = 5f) {
		bar.transform.localPosition = textInPos;
		Singleton<LocalizationModel>.instance.SetFont (rewardText);
		rewardText.text = string.Format(LocalizationModel.GetLocalizedString("CRATEDROP_NOTIFICATION"),
			"<color=#facb1e>", userName, "</color>");
		LeanTween.moveLocal (bar, Vector3.zero, textSlideTime).setEase (inease);
		Invoke ("Remove", destroyTime);
	}

	private void Remove() {
		bg.scale = new Vector3 (760f, 42f, 1f);
		bg.gameObject.transform.localPosition = new Vector3(-.78f, 0f, 0f);
		LeanTween.moveLocal (bar, textOutPos, textSlideTime).setEase (outease);
		Invoke ("DestroyObj", textSlideTime);
	}

	private void DestroyObj() {
		Destroy (gameObject);
	}
}
