/*
 * Panel that gathers a clan's settings in private fields, changes them through its buttons and the
 * on-screen keyboard, and redraws them with UpdateUI after each change. Init must run before the
 * panel is used: it picks creating or settings mode and, in settings mode, loads the values of the
 * player's clan. Update polls an open keyboard and copies its text into the name or the
 * description. Confirm sends everything to ClanController, as a new clan or as a settings update,
 * and closes the panel only when the reply reports success.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Creates a clan (name, description, local or global, private, stage requirement, icon) for diamonds, or, as
/// the leader's settings, changes those of the player's clan and refreshes its invite code.
/// </summary>
public class ClanCreatePanel : PanelScript
{
	public TextMeshPro nameText;
	public TextMeshPro descriptionText;
	public TextMeshPro stageText;
	public TextMeshPro costText;
	public TextMeshPro passCodeText;
	public tk2dSprite clanIcon;
	public tk2dUIItem nameButton;
	public tk2dUIItem descriptionButton;
	public tk2dUIItem localButton;
	public tk2dUIItem privateButton;
	public tk2dUIItem stageUpButton;
	public tk2dUIItem stageDownButton;
	public tk2dUIItem iconButton;
	public tk2dUIItem confirmButton;
	public tk2dUIItem refreshCodeButton;
	public GameObject localCheckMark;
	public GameObject privateCheckMark;
	/// <summary>
	/// The amount the stage buttons add or take away; the requirement never goes below 0.
	/// </summary>
	public int stageStep = 10;

	/// <summary>
	/// Set by Init, and decides what confirm sends and whether the pass code shows.
	/// </summary>
	private bool isSettings;
	private string clanName = string.Empty;
	private string description = string.Empty;
	private bool isLocal;
	private bool isPrivate;
	private int stageRequirement;
	private ClanIconID clanIconID = ClanIconID.ClanIcon1;
	/// <summary>
	/// Only one keyboard is tracked at a time, and typingName says whether its text goes to the
	/// name or the description.
	/// </summary>
	private TouchScreenKeyboard keyboard;
	private bool typingName;

	protected override void Awake()
	{
		base.Awake();
		nameButton.OnClick += delegate { OpenKeyboard(true); };
		descriptionButton.OnClick += delegate { OpenKeyboard(false); };
		localButton.OnClick += delegate { isLocal = !isLocal; UpdateUI(); };
		privateButton.OnClick += delegate { isPrivate = !isPrivate; UpdateUI(); };
		stageUpButton.OnClick += delegate { stageRequirement += stageStep; UpdateUI(); };
		stageDownButton.OnClick += delegate { stageRequirement = Mathf.Max(0, stageRequirement - stageStep); UpdateUI(); };
		iconButton.OnClick += IconButtonPressed;
		confirmButton.OnClick += ConfirmButtonPressed;
		refreshCodeButton.OnClick += RefreshCodeButtonPressed;
	}

	/// <summary>
	/// isSettings: edit the player's clan instead of creating one (its name stays).
	/// </summary>
	public void Init(bool isSettings)
	{
		this.isSettings = isSettings;
		Clan myClan = Singleton<ClanModel>.instance.myClan;
		// In settings mode without a clan, the defaults stay.
		if (isSettings && myClan != null)
		{
			clanName = myClan.name;
			description = myClan.description;
			isLocal = !myClan.isGlobalClan;
			isPrivate = myClan.isPrivateClan;
			stageRequirement = myClan.stageRequirement;
			clanIconID = myClan.clanIconID;
		}
		SetTitle(isSettings ? "CLAN_SETTINGS" : "CLAN_CREATE");
		// The name can't be changed in settings mode, so that mode never sends one.
		nameButton.enabled = !isSettings;
		refreshCodeButton.gameObject.SetActive(isSettings);
		costText.gameObject.SetActive(!isSettings);
		// The creation cost is filled in even in settings mode, where its text stays hidden.
		costText.text = ServerVarsModel.createClanCost.ToString();
		UpdateUI();
	}

	void UpdateUI()
	{
		nameText.text = clanName;
		descriptionText.text = description;
		stageText.text = stageRequirement.ToString();
		localCheckMark.SetActive(isLocal);
		privateCheckMark.SetActive(isPrivate);
		clanIcon.SetSprite(clanIconID.GetEnumString());
		Clan myClan = Singleton<ClanModel>.instance.myClan;
		// The invite code is shown only for a private clan in settings mode.
		passCodeText.text = isSettings && isPrivate && myClan != null ? myClan.passCode : string.Empty;
	}

	void OpenKeyboard(bool forName)
	{
		typingName = forName;
		keyboard = TouchScreenKeyboard.Open(forName ? clanName : description);
	}

	void Update()
	{
		// Polled each frame until the keyboard reports done.
		if (keyboard == null || !keyboard.done)
			return;
		if (!keyboard.wasCanceled)
		{
			if (typingName)
				clanName = keyboard.text.Trim();
			else
				description = keyboard.text.Trim();
			UpdateUI();
		}
		// Cleared, so the same keyboard result is never applied twice.
		keyboard = null;
	}

	void IconButtonPressed()
	{
		Singleton<AudioController>.instance.PlaySound(SoundEnum.TapButton1);
		Singleton<PanelModel>.instance.CreateClanChooseIconPanel(clanIconID, delegate(ClanIconID picked) {
			// The chooser reports the picked icon back here, and the panel redraws.
			clanIconID = picked;
			UpdateUI();
		});
	}

	void ConfirmButtonPressed()
	{
		Singleton<AudioController>.instance.PlaySound(SoundEnum.TapButton1);
		if (isSettings)
		{
			// The settings update sends everything but the name.
			Singleton<ClanController>.instance.ClanSettingsUpdate(description, isLocal, isPrivate, stageRequirement, clanIconID, delegate(bool success) {
				if (success)
					DestroyPanel();
			});
		}
		else if (string.IsNullOrEmpty(clanName))
		{
			Singleton<PanelModel>.instance.CreateAlertPanel("ERROR_HEADER", "CLAN_CREATE_ERROR_NAME");
		}
		else
		{
			Singleton<ClanController>.instance.ClanCreate(clanName, description, isLocal, isPrivate, stageRequirement, clanIconID, delegate(bool success) {
				if (success)
				{
					DestroyPanel();
					// After a clan is created, its chat panel opens.
					Singleton<PanelModel>.instance.CreateClanChatPanel();
				}
			});
		}
	}

	void RefreshCodeButtonPressed()
	{
		Singleton<AudioController>.instance.PlaySound(SoundEnum.TapButton1);
		Singleton<ClanController>.instance.ClanRefreshCode(delegate(string passCode) {
			// The new code is shown straight away, without going through UpdateUI.
			passCodeText.text = passCode;
		});
	}

	public override void DestroyPanel()
	{
		// Dropping the keyboard stops Update from applying text after the panel is closed.
		keyboard = null;
		base.DestroyPanel();
	}
}
