using System;
using System.Collections;
using UnityEngine;
using TMPro;

/// <summary>
/// The HUD's clan button: opens the clan chat (or the clan search without a clan), polls the clan board while
/// the chat is closed and shows the number of unread messages, and tells when the clan quest can be played for
/// free.
/// </summary>
public class ClanButtonScript : MonoBehaviour
{
	public tk2dUIItem clanButton;
	public GameObject messagesNumberBadge;
	public TextMeshPro messagesNumberText;
	public GameObject clanQuestAvailableImage;
	public float refreshMessagesSeconds = 5f;
	// When the clan quest can be played for free again (UTC).
	public DateTime nextFreePlayTime = DateTime.MinValue;
	public bool hasPulsatedClanQuestButton;
	public Action<bool> ClanQuestAvailableStatusChangedDelegate;

	void Start()
	{
		clanButton.OnClick += ClanButtonPressed;
		Singleton<GameController>.instance.GameLoadedDelegate += DetermineIfCheckNextFreePlayTimeShouldRun;
		Singleton<ClanModel>.instance.ClanChangedDelegate += ClanChangedHandler;
		HideClanMessagesNumber();
		StartRefreshMessages();
		DetermineIfCheckNextFreePlayTimeShouldRun();
	}

	void OnDestroy()
	{
		if (Singleton<ClanModel>.instance != null)
			Singleton<ClanModel>.instance.ClanChangedDelegate -= ClanChangedHandler;
		if (Singleton<GameController>.instance != null)
			Singleton<GameController>.instance.GameLoadedDelegate -= DetermineIfCheckNextFreePlayTimeShouldRun;
	}

	void ClanChangedHandler(Clan clan)
	{
		DetermineIfCheckNextFreePlayTimeShouldRun();
	}

	void ClanButtonPressed()
	{
		Singleton<AudioController>.instance.PlaySound(SoundEnum.TapButton1);
		if (Singleton<ClanModel>.instance.myClan != null)
		{
			StopCoroutine("RefreshMessages");
			Singleton<PanelModel>.instance.CreateClanChatPanel();
		}
		else
		{
			Singleton<PanelModel>.instance.CreateClanSearchPanel();
		}
	}

	/// <summary>
	/// (Re)starts polling the board. The chat polls for itself while it is open, so the button skips it then.
	/// </summary>
	public void StartRefreshMessages()
	{
		StopCoroutine("RefreshMessages");
		StartCoroutine("RefreshMessages");
	}

	IEnumerator RefreshMessages()
	{
		WaitForSeconds wait = new WaitForSeconds(refreshMessagesSeconds);
		while (true)
		{
			if (Singleton<ClanModel>.instance.myClan != null && FindObjectOfType<ClanChatPanel>() == null)
				Singleton<ClanController>.instance.ClanGetNewMessages(delegate(System.Collections.Generic.List<ClanMessage> messages) {
					ShowClanMessagesNumber();
				});
			yield return wait;
		}
	}

	void ShowClanMessagesNumber()
	{
		int count = Singleton<ClanModel>.instance.numberOfNewMessages;
		if (count <= 0 || Singleton<ClanModel>.instance.myClan == null || FindObjectOfType<ClanChatPanel>() != null)
		{
			HideClanMessagesNumber();
			return;
		}
		messagesNumberBadge.SetActive(true);
		messagesNumberText.text = count > 99 ? "99+" : count.ToString();
	}

	public void HideClanMessagesNumber()
	{
		messagesNumberBadge.SetActive(false);
	}

	public bool ClanQuestFreePlayAvailable()
	{
		return Singleton<ClanModel>.instance.myClan != null && GHTime.currentTimeUTC >= nextFreePlayTime;
	}

	/// <summary>
	/// Shows the quest state now; while in a clan and waiting for the free play time, checks each second until
	/// it comes and then tells the listeners.
	/// </summary>
	public void DetermineIfCheckNextFreePlayTimeShouldRun()
	{
		StopCoroutine("CheckNextFreePlayTime");
		bool available = ClanQuestFreePlayAvailable();
		clanQuestAvailableImage.SetActive(available);
		if (Singleton<ClanModel>.instance.myClan != null && !available)
			StartCoroutine("CheckNextFreePlayTime");
	}

	IEnumerator CheckNextFreePlayTime()
	{
		WaitForSeconds wait = new WaitForSeconds(1);
		while (Singleton<ClanModel>.instance.myClan != null && !ClanQuestFreePlayAvailable())
			yield return wait;
		if (!ClanQuestFreePlayAvailable())
			yield break;
		clanQuestAvailableImage.SetActive(true);
		if (ClanQuestAvailableStatusChangedDelegate != null)
			ClanQuestAvailableStatusChangedDelegate(true);
	}
}
