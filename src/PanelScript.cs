using UnityEngine;
using TMPro;

/// <summary>
/// Base of the panels shown over the HUD: a title, an optional message and yes/no buttons whose callbacks get
/// the panel. A panel without a script of its own is a plain PanelScript.
/// </summary>
public class PanelScript : MonoBehaviour
{
	public TextMeshPro title;
	public TextMeshPro message;
	public tk2dUIItem yesButton;
	public tk2dUIItem noButton;
	public tk2dUIItem closeButton;
	public TextMeshPro yesButtonText;
	public bool closeOnButtons = true;

	private string titleKey;
	private string messageKey;
	private System.Action<PanelScript> yesCallback;
	private System.Action<PanelScript> noCallback;

	protected virtual void Awake()
	{
		Singleton<LocalizationModel>.instance.LanguageChangedDelegate += UpdateLanguage;
		if (yesButton != null) yesButton.OnClick += YesButtonHandler;
		if (noButton != null) noButton.OnClick += NoButtonHandler;
		if (closeButton != null) closeButton.OnClick += SmallCloseButtonHandler;
	}

	protected virtual void OnDestroy()
	{
		if (Singleton<LocalizationModel>.instance != null)
			Singleton<LocalizationModel>.instance.LanguageChangedDelegate -= UpdateLanguage;
	}

	/// <summary>
	/// Sets the texts (keys or plain text) and the button callbacks. The yes and no buttons show only when
	/// they have a callback; with neither, the yes button stays as an OK button.
	/// </summary>
	public void Init(string titleKey, string messageKey, System.Action<PanelScript> yesCallback = null, System.Action<PanelScript> noCallback = null)
	{
		this.yesCallback = yesCallback;
		this.noCallback = noCallback;
		SetTitle(titleKey);
		SetMessage(messageKey);
		if (noButton != null) noButton.gameObject.SetActive(noCallback != null);
	}

	public void SetTitle(string key)
	{
		titleKey = key;
		if (title != null) title.text = LocalizationModel.GetLocalizedString(key);
	}

	public void SetMessage(string key)
	{
		messageKey = key;
		if (message != null) message.text = string.IsNullOrEmpty(key) ? string.Empty : LocalizationModel.GetLocalizedString(key);
	}

	public void SetYesButtonText(string text)
	{
		if (yesButtonText != null) yesButtonText.text = text;
	}

	void YesButtonHandler()
	{
		if (yesCallback != null) yesCallback(this);
		if (closeOnButtons) DestroyPanel();
	}

	void NoButtonHandler()
	{
		if (noCallback != null) noCallback(this);
		if (closeOnButtons) DestroyPanel();
	}

	public void BigCloseButtonHandler()
	{
		DestroyPanel();
	}

	public void SmallCloseButtonHandler()
	{
		DestroyPanel();
	}

	public virtual void DestroyPanel()
	{
		Destroy(gameObject);
	}

	public virtual void UpdateLanguage(Language language)
	{
		if (title != null) Singleton<LocalizationModel>.instance.SetFont(title, language);
		if (message != null) Singleton<LocalizationModel>.instance.SetFont(message, language);
		if (titleKey != null) SetTitle(titleKey);
		if (messageKey != null) SetMessage(messageKey);
	}
}
