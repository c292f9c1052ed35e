/*
 * Shows one social-media perk row with its localized reward description, opens the perk's page on
 * tap and, two seconds later, grants the diamond reward, marks the perk as claimed and destroys
 * the row. Rows whose perk is already claimed remove themselves at Start.
 */
using UnityEngine;
using Stores;
using TMPro;

public class SocialMediaPerkListItem : MonoBehaviour {
	
	public SocialMediaEnum perk;

	private string url;

	public tk2dUIItem button;
	public TextMeshPro description;

	void Start () {
		//If already gotten, remove
		if(perk == SocialMediaEnum.FACEBOOK && Singleton<AchievementModel>.instance.facebookLike){
			// Destroy takes effect at the end of the frame, so the subscriptions below still run
			// and OnDestroy removes them again.
			RemoveFromList();
		}
		else if(perk == SocialMediaEnum.TWITTER && Singleton<AchievementModel>.instance.twitterFollow){
			RemoveFromList();
		}

		button.OnClick += OnButtonClick;
		Singleton<LocalizationModel>.instance.LanguageChangedDelegate += LanguageChanged;
		LanguageChanged(LocalizationModel.currentLanguage);
	}

	void OnDestroy(){
		button.OnClick -= OnButtonClick;
		Singleton<LocalizationModel>.instance.LanguageChangedDelegate -= LanguageChanged;
	}

	/// <summary>
	/// Sets both the link and the text, so the link is only assigned once this has run.
	/// </summary>
	void LanguageChanged (Language l){
		Singleton<LocalizationModel>.instance.SetFont(description);
		switch(perk){
		case SocialMediaEnum.FACEBOOK:
			url = "https://www.facebook.com/examplegamepage";
			description.text = GHTool.Format(LocalizationModel.GetLocalizedString("FACEBOOK_PERK_DESC"),ServerVarsModel.facebookLikeDiamonds);	
			break;
		case SocialMediaEnum.TWITTER:
			url = "https://twitter.com/EvtaZo";
			description.text = GHTool.Format(LocalizationModel.GetLocalizedString("TWITTER_PERK_DESC"),ServerVarsModel.twitterFollowDiamonds);	
			break;
		}
	}

	private void OnButtonClick(){
		Singleton<AudioController>.instance.PlaySound(SoundEnum.TapButton1,AudioGroupEnum.SoundEffects,1);
		if(Singleton<AccountModel>.instance.IsSyncedToServer()){	
			// The reward is scheduled by name after two seconds rather than after any confirmation
			// from the opened page.
			Invoke ("RewardSoon",2f);
			Application.OpenURL (url);
		}
		else{
			Singleton<PanelModel>.instance.CreateAlertPanel(LocalizationModel.GetLocalizedString("SERVER_ERROR"),LocalizationModel.GetLocalizedString("INTERNET_REQUIRED"));
		}
	}

	/// <summary>
	/// Grants the diamonds and sets the claimed flag that Start checks, so the row does not come
	/// back.
	/// </summary>
	void RewardSoon(){
		string rewardStr = string.Empty;
		if(perk == SocialMediaEnum.FACEBOOK){
			Singleton<PlayerModel>.instance.AddDiamondsWithAnimation(ServerVarsModel.facebookLikeDiamonds,DiamondTransactionType.Achievement);
			rewardStr = GHTool.Format("<sprite=\"textSprites\" index=0> " + LocalizationModel.GetLocalizedString("DIAMOND_REWARD"),ServerVarsModel.facebookLikeDiamonds);	
			Singleton<AchievementModel>.instance.facebookLike = true;
		}
		else if(perk == SocialMediaEnum.TWITTER){
			Singleton<PlayerModel>.instance.AddDiamondsWithAnimation(ServerVarsModel.twitterFollowDiamonds,DiamondTransactionType.Achievement);
			rewardStr = GHTool.Format("<sprite=\"textSprites\" index=0> " + LocalizationModel.GetLocalizedString("DIAMOND_REWARD"),ServerVarsModel.twitterFollowDiamonds);	
			Singleton<AchievementModel>.instance.twitterFollow = true;
		}
		Singleton<NotificationModel>.instance.ShowNotification(rewardStr,5f);

		RemoveFromList();
	}

	void RemoveFromList(){
		Destroy(this.gameObject);
	}
}
