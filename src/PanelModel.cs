/*
 * Loads a panel prefab from Resources by name, instantiates it under the HUD, names the copy after
 * the prefab and returns its script of the requested type. Most panels are the plain Panel prefab,
 * set up through PanelScript.Init with fixed upper-case strings as title and message. Typed panels
 * get their own Init or none. Clan panels are also registered with ClanController. A missing
 * prefab is logged, and CreatePanel returns null.
 */
using System;
using UnityEngine;

/// <summary>
/// Opens the panels over the HUD. A panel's prefab is Prefabs/Panels/&lt;name&gt;; panels that have no script of
/// their own are the plain Panel prefab with a title, a message and yes/no buttons.
/// </summary>
public class PanelModel : Singleton<PanelModel>
{
	/// <summary>
	/// Prefab name used for every plain panel, clan ones included.
	/// </summary>
	public const string PlainPanel = "Panel";

	T CreatePanel<T>(string prefabName) where T : PanelScript
	{
		// Resources.Load gives null for a missing asset, and the as cast also gives null when the
		// asset is not a GameObject.
		GameObject prefab = Resources.Load("Prefabs/Panels/" + prefabName) as GameObject;
		if (prefab == null)
		{
			GHDebug.LogError("No panel prefab " + prefabName);
			return null;
		}
		// Parented to the HUD's transform, so the panel lives and is laid out inside it.
		GameObject panel = Instantiate(prefab, Singleton<HUD>.instance.transform);
		// Replaces the (Clone) suffix that Instantiate adds, so the object's name equals the
		// prefab name.
		panel.name = prefabName;
		// Null when the prefab has no component of type T.
		return panel.GetComponent<T>();
	}

	PanelScript CreatePlainPanel(string title, string message = "", Action<PanelScript> yesCallback = null, Action<PanelScript> noCallback = null)
	{
		PanelScript panel = CreatePanel<PanelScript>(PlainPanel);
		panel.Init(title, message, yesCallback, noCallback);
		return panel;
	}

	T CreateClanPanel<T>(string prefabName) where T : PanelScript
	{
		T panel = CreatePanel<T>(prefabName);
		// Every clan panel, plain or typed, goes through here, so each one is registered.
		Singleton<ClanController>.instance.AddClanPanelsToDestroy(panel);
		return panel;
	}

	public PanelScript CreateAlertPanel(string title, string message, Action<PanelScript> yesCallback = null, Action<PanelScript> noCallback = null)
	{
		return CreatePlainPanel(title, message, yesCallback, noCallback);
	}

	public PanelScript CreateConfirmationPanel(string title, string message, Action<PanelScript> yesCallback, Action<PanelScript> noCallback = null)
	{
		// A confirmation always gets a non-null no callback, an empty one when the caller gives
		// none; an alert passes null through.
		return CreatePlainPanel(title, message, yesCallback, noCallback ?? delegate(PanelScript panel) {});
	}

	public PanelScript CreateFundingPanel(int amountNeeded, PurchaseType purchaseType, string itemName)
	{
		// Needing 50 diamonds while holding 30 gives 20; when the player already has enough, the
		// value is zero or negative and is shown as it is.
		int missing = amountNeeded - Singleton<PlayerModel>.instance.Diamonds;
		// Without an item name the panel names the kind of purchase.
		string item = string.IsNullOrEmpty(itemName) ? "PURCHASE_" + purchaseType : itemName;
		// Without an item name, purchase type X becomes the key PURCHASE_X, which is then
		// localized like the message.
		return CreatePlainPanel("NOT_ENOUGH_DIAMONDS", GHTool.Format(LocalizationModel.GetLocalizedString("NEED_MORE_DIAMONDS"), missing, LocalizationModel.GetLocalizedString(item)));
	}

	public PanelScript CreateFairyPanel(FairyReward fairyReward, Action<PanelScript> yesCallback, Action<PanelScript> noCallback)
	{
		// The fairy closes its panel itself, after the video when it has to show COLLECT first.
		PanelScript panel = CreatePlainPanel("FAIRY_VIDEO_TITLE", "FAIRY_VIDEO_" + fairyReward.GetEnumString(), yesCallback, noCallback);
		panel.closeOnButtons = false;
		return panel;
	}

	public PanelScript CreateActiveSkillPanel(ActiveSkillID activeSkillID)
	{
		// Both strings are built from the skill id's name, so ActiveSkillID X gives
		// ACTIVE_SKILL_NAME_X and ACTIVE_SKILL_QUICK_DESC_X.
		return CreatePlainPanel("ACTIVE_SKILL_NAME_" + activeSkillID, "ACTIVE_SKILL_QUICK_DESC_" + activeSkillID);
	}

	public PanelScript CreateBankPanel(Action onClosed = null)
	{
		// onClosed runs only from the yes callback; no callback is given for no.
		return CreatePlainPanel("BANK", string.Empty, delegate(PanelScript panel) { if (onClosed != null) onClosed(); });
	}

	public PanelScript CreateRateGamePanel()
	{
		return CreatePlainPanel("RATE_GAME");
	}

	public PanelScript CreateRequestSupportPanel()
	{
		return CreatePlainPanel("REQUEST_SUPPORT");
	}

	public PanelScript CreateLoreBookPanel(string entry)
	{
		// The entry is passed as the message.
		return CreatePlainPanel("LORE_BOOK", entry);
	}

	public PanelScript CreateTutorialPanel()
	{
		return CreatePlainPanel("TUTORIAL");
	}

	public PanelScript CreateAccountPanel()
	{
		return CreatePlainPanel("ACCOUNT");
	}

	public LanguageSelectPanelScript CreateLanguageSelectPanel()
	{
		LanguageSelectPanelScript panel = CreatePanel<LanguageSelectPanelScript>("LanguageSelectPanel");
		// The base Init with a title and no message or callbacks.
		panel.Init("LANGUAGE", string.Empty);
		return panel;
	}

	public OptionsPanelScript CreateOptionsPanel()
	{
		// The options and artifact panels get no Init call here.
		return CreatePanel<OptionsPanelScript>("OptionsPanel");
	}

	public ConfirmDiscoverArtifactPanelScript CreateConfirmDiscoverArtifactPanel()
	{
		return CreatePanel<ConfirmDiscoverArtifactPanelScript>("ConfirmDiscoverArtifactPanel");
	}

	public ShopPanelScript CreateShopPanel()
	{
		ShopPanelScript panel = CreatePanel<ShopPanelScript>("ShopPanel");
		panel.Init();
		return panel;
	}

	public SkillTreePanelScript CreateSkillTreePanel(int indexToStartWith = 0)
	{
		SkillTreePanelScript panel = CreatePanel<SkillTreePanelScript>("SkillTreePanel");
		// Starts at index 0 unless the caller gives another.
		panel.Init(indexToStartWith);
		return panel;
	}

	// Clan panels are closed with the clan when the player leaves it or is kicked.
	public ClanChatPanel CreateClanChatPanel()
	{
		return CreateClanPanel<ClanChatPanel>("ClanChatPanel");
	}

	public ClanCreatePanel CreateClanCreatePanel(bool isSettings)
	{
		ClanCreatePanel panel = CreateClanPanel<ClanCreatePanel>("ClanCreatePanel");
		panel.Init(isSettings);
		return panel;
	}

	public ClanChooseIconPanelScript CreateClanChooseIconPanel(ClanIconID currentSelectedIconID, Action<ClanIconID> clanIconClickedAction)
	{
		ClanChooseIconPanelScript panel = CreateClanPanel<ClanChooseIconPanelScript>("ClanChooseIconPanel");
		panel.Init(currentSelectedIconID, clanIconClickedAction);
		return panel;
	}

	public PanelScript CreateClanSearchPanel()
	{
		return CreateClanPlainPanel("CLAN_SEARCH");
	}

	public PanelScript CreateClanMemberListPanel()
	{
		return CreateClanPlainPanel("CLAN_MEMBERS");
	}

	public PanelScript CreateClanLeaderboardPanel()
	{
		return CreateClanPlainPanel("CLAN_LEADERBOARD");
	}

	public PanelScript CreateClanDungeonPanel()
	{
		return CreateClanPlainPanel("CLAN_DUNGEON");
	}

	public PanelScript CreateMemberInfoPanel(ClanMember member)
	{
		// The title is the member's name as it stands, not a fixed string.
		return CreateClanPlainPanel(member.playerName);
	}

	PanelScript CreateClanPlainPanel(string title)
	{
		PanelScript panel = CreateClanPanel<PanelScript>(PlainPanel);
		// Clan plain panels get a title only, with no message and no callbacks.
		panel.Init(title, string.Empty);
		return panel;
	}
}
