/*
 * One row in the active-skill shop list, showing a skill's name, cost, level and description plus
 * a buy button that unlocks or upgrades it. The texts are built from the info field, which is
 * filled from ActiveSkillModel when a game loads, and they refresh on language, gold and
 * player-level changes. FormatBuyButton chooses the prompt and button colour, and it adds or
 * removes this row's share of the player tab's notification count, tracked by canBuy. Tapping the
 * row opens a skill panel, while the buy button spends gold and upgrades the skill through
 * ActiveSkillModel.
 */
using UnityEngine;

public class ActiveSkillListItemScript : MonoBehaviour
{
	public ActiveSkillID id;
	/// <summary>
	/// Source for every text on the row; it is assigned in Initialize and again after a purchase
	/// refresh.
	/// </summary>
	public ActiveSkillInfo info;
	public TMPro.TextMeshPro nameText;
	public TMPro.TextMeshPro manaCostText;
	public TMPro.TextMeshPro levelText;
	public TMPro.TextMeshPro descriptionText;
	public TMPro.TextMeshPro buttonCostText;
	public TMPro.TextMeshPro buttonPromptText;
	public tk2dSprite skillIcon;
	public tk2dSprite buttonSprite;
	public tk2dUIItem listItemButton;

	public tk2dUIItem buyButton;
	public GameObject newIcon;

	/// <summary>
	/// True while this row counts one toward the TabPlayer notification badge. It keeps increments
	/// and decrements paired.
	/// </summary>
	private bool canBuy;

	void Awake()
	{
		Singleton<PlayerModel>.instance.GoldChangedDelegate += FormatBuyButton;
		Singleton<GameController>.instance.GameLoadedDelegate += Initialize;
		Singleton<PlayerModel>.instance.LevelChangedDelegate += FormatBuyButton;
		this.buyButton.OnRelease += OnButtonClick;
		this.listItemButton.OnClick += OnListItemClick;
		// Picks the icon sprite for each known skill; any other id keeps the icon set in the
		// scene.
		switch (id)
		{
		case ActiveSkillID.TapBoost:
			this.skillIcon.SetSprite("fireSkillSquare");
			break;
		case ActiveSkillID.ShadowClone:
			this.skillIcon.SetSprite("shadowSkillSquare");
			break;
		case ActiveSkillID.CritBoost:
			this.skillIcon.SetSprite("critSkillSquare");
			break;
		case ActiveSkillID.HelperBoost:
			this.skillIcon.SetSprite("helperdmgSkillSquare");
			break;
		case ActiveSkillID.BurstDamage:
			this.skillIcon.SetSprite("jumpatkSkillSquare");
			break;
		case ActiveSkillID.HandOfMidas:
			this.skillIcon.SetSprite("midasSkillSquare");
			break;
		default:
			break;
		}
	}

	// Start is called just before any of the Update methods is called the first time.
	void Start()
	{
		// Applies fonts and texts once at start, before any language change fires.
		this.LanguageChangedDelegate(LocalizationModel.currentLanguage);
	}

    void OnDestroy()
    {
        Singleton<LocalizationModel>.instance.LanguageChangedDelegate -= this.LanguageChangedDelegate;
        Singleton<PlayerModel>.instance.GoldChangedDelegate -= FormatBuyButton;
        Singleton<PlayerModel>.instance.LevelChangedDelegate -= FormatBuyButton;
        Singleton<GameController>.instance.GameLoadedDelegate -= Initialize;
        this.buyButton.OnRelease -= OnButtonClick;
        this.listItemButton.OnClick -= OnListItemClick;
    }


	private void OnListItemClick()
	{
		Singleton<AudioController>.instance.PlaySound(SoundEnum.TapButton1, AudioGroupEnum.SoundEffects, 1f);
		Singleton<PanelModel>.instance.CreateActiveSkillPanel(id);
	}

	private void SetStatTexts()
	{
		// The enum name is appended to the key, giving for example ACTIVE_SKILL_NAME_TapBoost.
		this.nameText.text = LocalizationModel.GetLocalizedString("ACTIVE_SKILL_NAME_" + id);
		this.manaCostText.text = "<sprite=\"textSprites\" index=14> " + GHTool.ShowDoubleInShortString(info.manaCost) + " " + LocalizationModel.GetLocalizedString("MANA");
		this.levelText.text = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("LEVEL_SHORT"), "{0}", "<color=#52B8F0>" + this.info.level + "</color>");

		switch (this.id)
		{
		case ActiveSkillID.TapBoost:
			this.descriptionText.text = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("ACTIVE_SKILL_QUICK_DESC_" + id), "{0}", GHTool.ShowDoubleInShortString(info.amount));
			break;
		case ActiveSkillID.ShadowClone:
			this.descriptionText.text = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("ACTIVE_SKILL_QUICK_DESC_" + id), "{0}", GHTool.ShowDoubleInShortString(info.amount));
			break;
		case ActiveSkillID.CritBoost:
			// CritBoost stores a fraction, so 0.05 shows as 5. The other skills show their amount
			// as is.
			this.descriptionText.text = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("ACTIVE_SKILL_QUICK_DESC_" + id), "{0}", GHTool.ShowDoubleInShortString(info.amount*100d));
			break;
		case ActiveSkillID.HelperBoost:
			this.descriptionText.text = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("ACTIVE_SKILL_QUICK_DESC_" + id), "{0}", GHTool.ShowDoubleInShortString(info.amount));
			break;
		case ActiveSkillID.BurstDamage:
			this.descriptionText.text = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("ACTIVE_SKILL_QUICK_DESC_" + id), "{0}", GHTool.ShowDoubleInShortString(info.amount));
			break;
		case ActiveSkillID.HandOfMidas:
			this.descriptionText.text = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("ACTIVE_SKILL_QUICK_DESC_" + id), "{0}", GHTool.ShowDoubleInShortString(info.amount));
			break;
		default:
			break;
		}
	}

	private void Initialize()
	{
		// Update stats and stuff
		this.info = Singleton<ActiveSkillModel>.instance.GetSkillInfo(this.id);
		this.newIcon.SetActive(false);
		// The language handler is subscribed only here, after info is set. OnDestroy removes it.
		Singleton<LocalizationModel>.instance.LanguageChangedDelegate += this.LanguageChangedDelegate;
		this.SetStatTexts();
		this.FormatBuyButton();
		
	}

	private void LanguageChangedDelegate(Language language)
	{
		Singleton<LocalizationModel>.instance.SetFont(this.nameText);
		Singleton<LocalizationModel>.instance.SetFont(this.manaCostText);
		Singleton<LocalizationModel>.instance.SetFont(this.levelText);
		Singleton<LocalizationModel>.instance.SetFont(this.descriptionText);
		Singleton<LocalizationModel>.instance.SetFont(this.buttonCostText);
		Singleton<LocalizationModel>.instance.SetFont(this.buttonPromptText);
		this.SetStatTexts();
		this.FormatBuyButton();
	}

	/// <summary>
	/// These gold and level overloads only match the delegate signatures; both ignore their
	/// argument.
	/// </summary>
	private void FormatBuyButton(double gold)
	{
		this.FormatBuyButton();
	}

	private void FormatBuyButton(int lvl)
	{
		this.FormatBuyButton();
	}

	private void FormatBuyButton()
	{
		this.buttonCostText.text = "<sprite=\"textSprites\" index=9>" + GHTool.ShowDoubleInShortString(this.info.cost);
		this.buttonCostText.enabled = true;
		// Prompts are checked in order: a locked skill whose level is reached shows the unlock
		// text, a locked skill above the player's level shows the required level, a maxed skill
		// hides the cost, and anything else shows the upgrade gain.
		if (this.info.level == 0 && Singleton<PlayerModel>.instance.level >= this.info.unlockLevel)
		{
			this.buttonPromptText.text = LocalizationModel.GetLocalizedString("UNLOCK_SKILL");
		}
		else if (this.info.level == 0)
		{
			this.buttonPromptText.text = GHTool.Format(LocalizationModel.GetLocalizedString("UNLOCK_AT_LVL"), new object[]
			{
				this.info.unlockLevel
			});
		}
		else if (Singleton<ActiveSkillModel>.instance.IsActiveSkillAtMaxLevel(this.info.ID))
		{
			this.buttonPromptText.text = LocalizationModel.GetLocalizedString("MAX_LEVEL");
			this.buttonCostText.enabled = false;
		}
		else
        {
            switch (this.id)
            {
                case ActiveSkillID.CritBoost:
                {
                    // The gain is next level's amount minus the current one. For CritBoost, 0.07 -
                    // 0.05 = 0.02, shown as about +2%.
                    double valueDifference = Singleton<ActiveSkillModel>.instance.GetSkillAmount(this.info.ID, this.info.level + 1) - this.info.amount;
                    this.buttonPromptText.text = LocalizationModel.GetLocalizedString("UPGRADE") + "\n+" + GHTool.ShowDoubleInShortString(valueDifference * 100d) + "%";
                    break;
                }
                default:
                {
                    double valueDifference = Singleton<ActiveSkillModel>.instance.GetSkillAmount(this.info.ID, this.info.level + 1) - this.info.amount;
                    this.buttonPromptText.text = LocalizationModel.GetLocalizedString("UPGRADE") + "\n+" + GHTool.ShowDoubleInShortString(valueDifference);
                    break;
                }
            }
		}
		// A row is affordable with enough gold, the unlock level reached and the skill not at max.
		// OnButtonClick repeats these same checks before spending.
		if (Singleton<PlayerModel>.instance.gold >= this.info.cost && this.info.unlockLevel <= Singleton<PlayerModel>.instance.level && !Singleton<ActiveSkillModel>.instance.IsActiveSkillAtMaxLevel(this.info.ID))
		{
			// Only locked skills (level 0 or below) raise the badge, and only on the change from
			// not buyable to buyable, so repeated gold events never count twice.
			if (!this.canBuy && this.info.level <= 0)
			{
				Singleton<MenuBar>.instance.IncreaseNotificationCount(Tab.TabPlayer, 1);
				this.newIcon.SetActive(true);
				this.canBuy = true;
			}

			// Uses the gold sprite for unlocking and the orange one for upgrading; the else branch
			// uses gray when the row is not affordable.
			if (this.info.level <= 0) {
				buttonSprite.SetSprite("goldButtonBig");
			} else {
				buttonSprite.SetSprite("buttonOrangeBig");
			}
		}
		else
		{
			this.buttonSprite.SetSprite("grayButtonBig");
			// The badge is given back only if this row had counted it, which keeps the tab count
			// from dropping below what rows added.
			if (this.canBuy && this.info.level <= 0)
			{
				Singleton<MenuBar>.instance.DecreaseNotificationCount(Tab.TabPlayer, 1);
				this.newIcon.SetActive(false);
				this.canBuy = false;
			}
		}
	}

	private void OnButtonClick()
	{
		// SpendGold comes last in the chain, so gold is spent only once the other checks pass.
		if (Singleton<PlayerModel>.instance.gold >= this.info.cost && this.info.unlockLevel <= Singleton<PlayerModel>.instance.level && !Singleton<ActiveSkillModel>.instance.IsActiveSkillAtMaxLevel(this.info.ID) && Singleton<PlayerModel>.instance.SpendGold(this.info.cost, true))
		{
			Singleton<ActiveSkillModel>.instance.UpgradeSkill(this.info.ID);
			this.SetStatTexts();
			this.FormatBuyButton();
			// This release is not gated on level, so a row that was counted while locked gives
			// back its badge count after the purchase.
			if (this.canBuy)
			{
				Singleton<MenuBar>.instance.DecreaseNotificationCount(Tab.TabPlayer, 1);
				this.newIcon.SetActive(false);
				this.canBuy = false;
			}
			Singleton<AudioController>.instance.PlaySound(SoundEnum.Upgrade, AudioGroupEnum.SoundEffects, 1f);
		}
	}
}
