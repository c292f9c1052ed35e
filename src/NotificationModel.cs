using UnityEngine;

/// <summary>
/// Shows short notifications over the HUD: a text bar, or the bar naming who sent a crate.
/// </summary>
public class NotificationModel : Singleton<NotificationModel>
{
	public void ShowNotification(string text, float seconds = 3f)
	{
		GameObject bar = (GameObject)Instantiate(Resources.Load("Prefabs/Notification"), Singleton<HUD>.instance.transform);
		FairyRewardBarScript barScript = bar.GetComponent<FairyRewardBarScript>();
		barScript.rewardText.text = LocalizationModel.GetLocalizedString(text);
		Destroy(bar, seconds);
	}

	public void AddCrateNotification(string userName, float seconds)
	{
		GameObject bar = (GameObject)Instantiate(Resources.Load("Prefabs/CrateDropNotification"), Singleton<HUD>.instance.transform);
		bar.GetComponent<CrateDropNotification>().Init(userName, seconds);
	}
}
