using System;
using System.Globalization;
using UnityEngine;
using TMPro;

/// <summary>
/// One line of the clan chat: the sender's avatar, name and role with the text and time, or a marker for a
/// make-it-rain perk sent to the clan. The player's own messages use their own background.
/// </summary>
public class ClanMessageListItem : MonoBehaviour
{
	public TextMeshPro nameText;
	public TextMeshPro messageText;
	public TextMeshPro roleText;
	public TextMeshPro timeText;
	public tk2dSprite avatarIcon;
	public GameObject myMessageBackground;
	public GameObject otherMessageBackground;
	public GameObject perkMarker;
	public tk2dSprite perkIcon;

	public void Init(ClanMessageType type, string message, string memberPlayerId, string memberName, ClanRole role, AvatarID avatarID,
	                 string timeStamp, bool isMe, PerkID perkID, float perkDuration)
	{
		Language lang = LocalizationModel.currentLanguage;
		Singleton<LocalizationModel>.instance.SetFont(messageText, lang);
		Singleton<LocalizationModel>.instance.SetFont(roleText, lang);

		nameText.text = memberName;
		roleText.text = LocalizationModel.GetLocalizedString("CLAN_ROLE_" + role);
		avatarIcon.SetSprite(avatarID.GetEnumString());
		myMessageBackground.SetActive(isMe);
		otherMessageBackground.SetActive(!isMe);
		perkMarker.SetActive(type == ClanMessageType.MakeItRain);
		if (type == ClanMessageType.MakeItRain)
		{
			perkIcon.SetSprite(perkID.GetEnumString());
			messageText.text = LocalizationModel.GetLocalizedString("CLAN_MESSAGE_MAKE_IT_RAIN").Format(memberName);
		}
		else
		{
			messageText.text = message;
		}

		DateTime time;
		timeText.text = DateTime.TryParse(timeStamp, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time)
			? time.ToLocalTime().ToString("g", CultureInfo.InvariantCulture) : string.Empty;
	}
}
