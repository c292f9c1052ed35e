/*
 * Runs the options panel. Awake wires each tk2d button to a handler, and Start sets the mute icons
 * and sprites from the current option values before it fills in the labels. Most handlers ask a
 * singleton to change a setting or open another panel, then rebuild every label through
 * UpdateLanguage. UpdateLanguage reads live values from OptionsController, FairyController and
 * AccountModel, so the text follows those singletons and not any copy kept here. The evtaZo button
 * is timed by holding it: OnDown schedules a delayed Invoke, OnUp clears a flag, and the delayed
 * method checks that flag.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Overrides Awake and UpdateLanguage from PanelScript and calls the base versions first in both.
/// </summary>
public class OptionsPanelScript : PanelScript {
	public tk2dUIItem soundButton;
	public tk2dUIItem musicButton;
	public tk2dUIItem notificationsButton;
	public tk2dUIItem supportButton;
	public tk2dUIItem bankButton;
	public tk2dUIItem rateButton;
	public tk2dUIItem storyButton;
	public tk2dUIItem fairyButton;
	public tk2dUIItem accountButton;
	public tk2dUIItem tutorialButton;
	public tk2dUIItem languageButton;
	public tk2dUIItem roundingLevelsButton;
	public tk2dUIItem evtaZoButton;

	public TextMeshPro soundButtonText;
	public TextMeshPro musicButtonText;
	public TextMeshPro notificationsButtonText;
	public TextMeshPro supportButtonText;
	public TextMeshPro bankButtonText;
	public TextMeshPro rateButtonText;
	public TextMeshPro storyButtonText;
	public TextMeshPro fairyButtonText;
	public TextMeshPro accountButtonText;
	public TextMeshPro tutorialButtonText;
	public TextMeshPro languageButtonText;
	public TextMeshPro roundingLevelsButtonText;
	public TextMeshPro roundingLevelsButtonBuyText;
	public TextMeshPro versionText;
	public TextMeshPro supportCodeText;

	public tk2dSprite fairyButtonSprite;
	public tk2dSprite roundingLevelsButtonSprite;

	public GameObject soundMuteIcon;
	public GameObject musicMuteIcon;

	/// <summary>
	/// Checked by EvtaZoButtonDown and EvtaZoButtonAction, which both refuse to go on once it is
	/// true.
	/// </summary>
	private bool evtaZoButtonAlreadyPressed;
	/// <summary>
	/// Set on press and cleared on release, so after the delay EvtaZoButtonAction can tell a full
	/// hold from an early release.
	/// </summary>
	private bool evtaZoButtonClicking;
	/// <summary>
	/// The number of seconds the button must stay down before EvtaZoButtonAction gets past its
	/// check.
	/// </summary>
	private float evtaZoButtonWaitTime = 3f;


	/// <summary>
	/// Handlers are subscribed here, and not in Start, so they are attached before any click can
	/// arrive.
	/// </summary>
	protected override void Awake () {
		base.Awake();

		this.soundButton.OnClick += this.SoundButtonPressed;
		this.musicButton.OnClick += this.MusicButtonPressed;
		this.notificationsButton.OnClick += this.NotificationsButtonPressed;
		this.supportButton.OnClick += this.SupportButtonPressed;
		this.bankButton.OnClick += this.BankButtonPressed;
		this.rateButton.OnClick += this.RateButtonPressed;
		this.storyButton.OnClick += this.StoryButtonPressed;
		this.fairyButton.OnClick += this.FairyButtonPressed;
		this.accountButton.OnClick += this.AccountButtonPressed;
		this.tutorialButton.OnClick += this.TutorialButtonPressed;
		this.languageButton.OnClick += this.LanguageButtonPressed;
		this.roundingLevelsButton.OnClick += this.RoundingLevelsButtonPressed;
		// The hold button listens to down and up, not click, because a click only arrives after
		// release and the hold has to be timed from the press.
		this.evtaZoButton.OnDown += this.EvtaZoButtonDown;
		this.evtaZoButton.OnUp += this.EvtaZoButtonUp;
	}

	// Use this for initialization
	protected void Start () {
		// Each mute icon shows only at level 0. After this, the handlers keep the icons in step
		// using the level the controller returns.
		this.soundMuteIcon.SetActive( Singleton<OptionsController>.instance.optionVolume == 0 );
		this.musicMuteIcon.SetActive( Singleton<OptionsController>.instance.optionMusic == 0 );
		// Both update methods can end in UpdateLanguage, so the labels may be filled more than
		// once on start. The repeats only overwrite text.
		this.UpdateFairyButton();
		this.UpdateRoundingLevelsButton();
		this.UpdateLanguage(LocalizationModel.currentLanguage);
	}

	/// <summary>
	/// Rebuilds every label from scratch. It sets each text's font for the language, then builds
	/// the strings from the current option values, so it also serves as the general refresh after
	/// any setting changes.
	/// </summary>
	public override void UpdateLanguage(Language language) {
		base.UpdateLanguage(language);

		Singleton<LocalizationModel>.instance.SetFont(this.soundButtonText, language);
		Singleton<LocalizationModel>.instance.SetFont(this.musicButtonText, language);
		Singleton<LocalizationModel>.instance.SetFont(this.notificationsButtonText, language);
		Singleton<LocalizationModel>.instance.SetFont(this.supportButtonText, language);
		Singleton<LocalizationModel>.instance.SetFont(this.bankButtonText, language);
		Singleton<LocalizationModel>.instance.SetFont(this.rateButtonText, language);
		Singleton<LocalizationModel>.instance.SetFont(this.storyButtonText, language);
		Singleton<LocalizationModel>.instance.SetFont(this.fairyButtonText, language);
		Singleton<LocalizationModel>.instance.SetFont(this.accountButtonText, language);
		Singleton<LocalizationModel>.instance.SetFont(this.tutorialButtonText, language);
		Singleton<LocalizationModel>.instance.SetFont(this.languageButtonText, language);
		Singleton<LocalizationModel>.instance.SetFont(this.roundingLevelsButtonText, language);
		Singleton<LocalizationModel>.instance.SetFont(this.roundingLevelsButtonBuyText, language);
		Singleton<LocalizationModel>.instance.SetFont(this.versionText, language);
		Singleton<LocalizationModel>.instance.SetFont(this.supportCodeText, language);

		// For example, an optionVolume of 2 gives the localized SOUND label, then ": ", then the
		// upper-cased MEDIUM string.
		this.soundButtonText.text = LocalizationModel.GetLocalizedString("SOUND") + ": " + this.GetVolumeString( Singleton<OptionsController>.instance.optionVolume );
		this.musicButtonText.text = LocalizationModel.GetLocalizedString("MUSIC") + ": " + this.GetVolumeString( Singleton<OptionsController>.instance.optionMusic );
		this.notificationsButtonText.text = LocalizationModel.GetLocalizedString("NOTIFICATIONS") + ": " + this.GetOnOffString( Singleton<OptionsController>.instance.optionNotification );
		this.supportButtonText.text = LocalizationModel.GetLocalizedString("SUPPORT");
		this.bankButtonText.text = LocalizationModel.GetLocalizedString("BANK");
		this.rateButtonText.text = LocalizationModel.GetLocalizedString("RATE");
		this.storyButtonText.text = LocalizationModel.GetLocalizedString("STORY");
		// The fairy and rounding labels use ENABLED/DISABLED wording without upper-casing, unlike
		// the volume and on/off strings.
		this.fairyButtonText.text = LocalizationModel.GetLocalizedString("FAIRY") + ": " + this.GetEnabledDisabledString( Singleton<FairyController>.instance.optionFairyVideoOn );
		this.accountButtonText.text = LocalizationModel.GetLocalizedString("ACCOUNT");
		this.tutorialButtonText.text = LocalizationModel.GetLocalizedString("TUTORIAL");
		this.languageButtonText.text = LocalizationModel.GetLocalizedString("LANGUAGE");
		this.roundingLevelsButtonText.text = LocalizationModel.GetLocalizedString("LEVEL_ROUNDING") + ": " + this.GetEnabledDisabledString( Singleton<OptionsController>.instance.roundUpgrades );
		this.roundingLevelsButtonBuyText.text = LocalizationModel.GetLocalizedString("BUY") + ": x10";
		// The version string is not localized; only its font follows the language.
		this.versionText.text = "v" + GameModel.appVersion;
		// The support code is read from AccountModel each time the labels are rebuilt.
		this.supportCodeText.text = LocalizationModel.GetLocalizedString("SUPPORT_CODE") + ": " + Singleton<AccountModel>.instance.supportCode;
	}

	/// <summary>
	/// ChangeSFXVolume returns the new level, and that value drives the mute icon directly. The
	/// labels are rebuilt before the tap sound plays.
	/// </summary>
	private void SoundButtonPressed() {
		int newSoundLevel = Singleton<OptionsController>.instance.ChangeSFXVolume();
		this.UpdateLanguage(LocalizationModel.currentLanguage);
		this.soundMuteIcon.SetActive(newSoundLevel == 0);
		Singleton<AudioController>.instance.PlaySound( SoundEnum.TapButton1, AudioGroupEnum.SoundEffects, 1f );
	}

	private void MusicButtonPressed() {
		int newMusicLevel = Singleton<OptionsController>.instance.ChangeGameMusicVolume();
		this.UpdateLanguage(LocalizationModel.currentLanguage);
		this.musicMuteIcon.SetActive(newMusicLevel == 0);
		Singleton<AudioController>.instance.PlaySound( SoundEnum.TapButton1, AudioGroupEnum.SoundEffects, 1f );
	}

	/// <summary>
	/// Here the tap sound plays before the toggle, while sound and music change their level first.
	/// </summary>
	private void NotificationsButtonPressed() {
		Singleton<AudioController>.instance.PlaySound( SoundEnum.TapButton1, AudioGroupEnum.SoundEffects, 1f );
		Singleton<OptionsController>.instance.ToggleLocalNotifications();
		this.UpdateLanguage(LocalizationModel.currentLanguage);
	}

	private void SupportButtonPressed() {
		Singleton<AudioController>.instance.PlaySound( SoundEnum.TapButton1, AudioGroupEnum.SoundEffects, 1f );
		Singleton<PanelModel>.instance.CreateRequestSupportPanel();
	}

	private void BankButtonPressed() {
		Singleton<AudioController>.instance.PlaySound(SoundEnum.TapButton1, AudioGroupEnum.SoundEffects, 1f);
		// The delegate passed to CreateBankPanel runs UpdateFairyButton again whenever PanelModel
		// invokes it, so the fairy button's visibility from IAPModel is checked again.
		Singleton<PanelModel>.instance.CreateBankPanel( delegate {
			this.UpdateFairyButton();
		});
	}

	private void RateButtonPressed() {
		Singleton<PanelModel>.instance.CreateRateGamePanel();
		Singleton<AudioController>.instance.PlaySound( SoundEnum.TapButton1, AudioGroupEnum.SoundEffects, 1f );
	}

	private void StoryButtonPressed() {
		Singleton<PanelModel>.instance.CreateLoreBookPanel( string.Empty );
		Singleton<AudioController>.instance.PlaySound( SoundEnum.TapButton1, AudioGroupEnum.SoundEffects, 1f );
	}

	private void FairyButtonPressed() {
		// After the toggle, UpdateFairyButton reads the fairy state from FairyController, not from
		// OptionsController.
		Singleton<OptionsController>.instance.ToggleFairy();
		this.UpdateFairyButton();
		Singleton<AudioController>.instance.PlaySound( SoundEnum.TapButton1, AudioGroupEnum.SoundEffects, 1f );
	}

	private void AccountButtonPressed() {
		Singleton<AccountModel>.instance.ShowAccountPanel(false);
		Singleton<AudioController>.instance.PlaySound( SoundEnum.TapButton1, AudioGroupEnum.SoundEffects, 1f );
	}

	private void TutorialButtonPressed() {
		Singleton<PanelModel>.instance.CreateTutorialPanel();
		Singleton<AudioController>.instance.PlaySound( SoundEnum.TapButton1, AudioGroupEnum.SoundEffects, 1f );
	}

	private void RoundingLevelsButtonPressed() {
		// UpdateRoundingLevelsButton then reads OptionsController.roundUpgrades to pick the sprite
		// and to relabel.
		Singleton<OptionsController>.instance.ToggleRoundUpgrades();
		this.UpdateRoundingLevelsButton();

		Singleton<AudioController>.instance.PlaySound( SoundEnum.TapButton1, AudioGroupEnum.SoundEffects, 1f );
	}

	private void LanguageButtonPressed() {
		// The language panel is created first and then told to mark the selected language.
		LanguageSelectPanelScript script = Singleton<PanelModel>.instance.CreateLanguageSelectPanel();
		script.UpdateSelectedLanguageUI();
		Singleton<AudioController>.instance.PlaySound( SoundEnum.TapButton1, AudioGroupEnum.SoundEffects, 1f );
	}

	private void EvtaZoButtonDown() {
		// Once evtaZoButtonAlreadyPressed is true, a press is ignored completely: no sound and no
		// timer.
		if( this.evtaZoButtonAlreadyPressed ) {
			return;
		}

		this.evtaZoButtonClicking = true;
		Singleton<AudioController>.instance.PlaySound( SoundEnum.TapButton1, AudioGroupEnum.SoundEffects, 1f );
		// Invoke looks the method up by its string name, so renaming EvtaZoButtonAction without
		// updating this string makes the delayed call silently do nothing. The wait is
		// evtaZoButtonWaitTime seconds, 3 by default.
		Invoke("EvtaZoButtonAction", this.evtaZoButtonWaitTime);
	}

	private void EvtaZoButtonUp() {
		// Releasing only clears the flag. The pending Invoke still fires and is turned away by the
		// check in EvtaZoButtonAction.
		this.evtaZoButtonClicking = false;
	}

	private void EvtaZoButtonAction() {
		// The delayed call only continues if the button is still held after the wait. Releasing
		// earlier clears evtaZoButtonClicking through EvtaZoButtonUp.
		if( !this.evtaZoButtonClicking || this.evtaZoButtonAlreadyPressed ) {
			return;
		}
	}

	/// <summary>
	/// Maps 0 to OFF, 1 to LOW and 2 to MEDIUM. Every other value, including negatives, falls
	/// through to HIGH; for example, 3 or 5 gives HIGH.
	/// </summary>
	public string GetVolumeString(int volume) {
		if( volume == 0 ) {
			return LocalizationModel.GetLocalizedString("OFF").ToUpper();
		} else if( volume == 1 ) {
			return LocalizationModel.GetLocalizedString("LOW").ToUpper();
		} else if( volume == 2 ) {
			return LocalizationModel.GetLocalizedString("MEDIUM").ToUpper();
		} else {
			return LocalizationModel.GetLocalizedString("HIGH").ToUpper();
		}
	}

	/// <summary>
	/// Upper-cased like the volume words, so the notification label matches the sound and music
	/// labels.
	/// </summary>
	public string GetOnOffString(bool isOn) {
		if( isOn ) {
			return LocalizationModel.GetLocalizedString("ON").ToUpper();
		} else {
			return LocalizationModel.GetLocalizedString("OFF").ToUpper();
		}
	}

	/// <summary>
	/// Not upper-cased, so these words keep the casing of the localized string.
	/// </summary>
	public string GetEnabledDisabledString(bool isEnabled) {
		if( isEnabled ) {
			return LocalizationModel.GetLocalizedString("ENABLED");
		} else {
			return LocalizationModel.GetLocalizedString("DISABLED");
		}
	}

	/// <summary>
	/// Always ends with a full label rebuild, so the LEVEL_ROUNDING text matches the sprite just
	/// chosen.
	/// </summary>
	private void UpdateRoundingLevelsButton() {
		if( Singleton<OptionsController>.instance.roundUpgrades ) {
			this.roundingLevelsButtonSprite.SetSprite("optionsRoundingLevelsEnabled");
		} else {
			this.roundingLevelsButtonSprite.SetSprite("optionsRoundingLevelsDisabled");
		}

		this.UpdateLanguage(LocalizationModel.currentLanguage);
	}

	private void UpdateFairyButton() {
		// If IsPlayerCheap returns true, the sprite and text are both hidden and the labels are
		// not rebuilt here. Otherwise both are shown, and the sprite follows optionFairyVideoOn.
		if( Singleton<IAPModel>.instance.IsPlayerCheap() ) {
			this.fairyButtonSprite.gameObject.SetActive(false);
			this.fairyButtonText.gameObject.SetActive(false);
		} else {
			this.fairyButtonSprite.gameObject.SetActive(true);
			this.fairyButtonText.gameObject.SetActive(true);
			if( Singleton<FairyController>.instance.optionFairyVideoOn ) {
				this.fairyButtonSprite.SetSprite("optionsFairyEnabled");
			} else {
				this.fairyButtonSprite.SetSprite("optionsFairyDisabled");
			}

			// The rebuild runs only in the visible branch, so hidden text keeps its earlier
			// content until the next UpdateLanguage call.
			this.UpdateLanguage(LocalizationModel.currentLanguage);
		}
	}
}
