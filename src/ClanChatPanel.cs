/*
 * Drives the clan chat panel. On start it shows the player's clan name, quest score, member count
 * and icon, and builds message rows from the cached messages. It then polls for new messages every
 * 5 seconds and for members every 31 seconds. Text typed on the touch-screen keyboard is capped at
 * 255 characters and posted; after a successful post, messages are fetched at once and polling
 * restarts. Start subscribes to ClanModel and HUD events, OnDestroy unsubscribes, and the panel
 * closes itself whenever the player has no clan.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ClanChatPanel : PanelScript
{
    #region Member Variables

    #region Inspector Settings

    public ScrollRect scrollRect;
    public Canvas canvas;
    public GameObject messageContainer;
    public GameObject messageListItemPrefab;
    public GameObject newMessagesDividerPrefab;
    public tk2dUIItem bigButtonTop;
    public tk2dUIItem bigButtonBottom;
    public tk2dSprite clanIcon;
    public TextMesh clanNameText;
    public TMPro.TextMeshPro clanQuestText;
    public TMPro.TextMeshPro clanMemberCountText;
    public tk2dUIItem clanSearchButton;
    public tk2dUIItem clanMemberButton;
    public tk2dUIItem clanSettingsButton;
    public tk2dUIItem clanLeaderboardButton;
    public tk2dUIItem clanChatButton;
    public tk2dUIItem clanShipAttackButton;
    public TMPro.TextMeshPro noMessageText;
    public GameObject clanShipAttackNotificationImage;

    #endregion

    private TouchScreenKeyboard keyboard;
    /// <summary>
    /// Allows at most one new-messages divider for the panel's lifetime, even across later message
    /// batches.
    /// </summary>
    private bool newMessagesDividerShown = false;
    #endregion

    #region Behavior Functions
    // the slider bar handle top and bottom positions
    public GameObject scrollIndicator;
    /// <summary>
    /// x is the indicator's local y when the scroll is at the bottom (normalized 0), and y is its
    /// local y at the top (normalized 1).
    /// </summary>
    Vector2 scrollBarPos = new Vector2(-7.2f, 4.948f);
    /// <summary>
    /// Without a clan the panel destroys itself and sends no member request.
    /// </summary>
    void Start()
    {
        if (Singleton<ClanModel>.instance.myClan != null)
        {
            TouchScreenKeyboard.hideInput = false;
            canvas.worldCamera = Singleton<HUD>.instance.HUDCamera;
            clanSearchButton.OnClick += ClanSearchButtonPressed;
            clanMemberButton.OnClick += ClanMemberButtonPressed;
            clanSettingsButton.OnClick += ClanSettingsButtonPressed;
            clanLeaderboardButton.OnClick += ClanLeaderboardButtonPressed;
            clanChatButton.OnClick += ClanChatButtonPressed;
            clanShipAttackButton.OnClick += ClanShipAttackButtonPressed;
            bigButtonTop.OnClick += BigCloseButtonHandler;
            bigButtonBottom.OnClick += BigCloseButtonHandler;

            Singleton<ClanModel>.instance.ClanChangedDelegate += ClanChangeHandler;
            Singleton<ClanModel>.instance.CurrClanMemberNumberChanged += CurrClanMemberNumberChangedHandler;
            Singleton<HUD>.instance.clanButtonScript.ClanQuestAvailableStatusChangedDelegate += ClanQuestAvailableStatusChangedHandler;
           

            // Cached messages are drawn before polling starts. This call also clears the unread
            // count and hides the HUD message badge.
            ClanGetMessages_Callback(Singleton<ClanModel>.instance.cachedClanMessages);

            var textTable = LocalizationModel.currentLanguage;
            Singleton<LocalizationModel>.instance.SetFont(clanQuestText, textTable);
            Singleton<LocalizationModel>.instance.SetFont(clanMemberCountText, textTable);

            clanNameText.text = Singleton<ClanModel>.instance.myClan.name;
            // Longer names get smaller text: 11 to 13 characters use size 24, 14 or more use 20,
            // and shorter names keep the prefab's size.
            if (clanNameText.text.Length > 13)
                clanNameText.fontSize = 20;
            else if (clanNameText.text.Length > 10)
                clanNameText.fontSize = 24;
            clanQuestText.text = LocalizationModel.GetLocalizedString("CLAN_QUEST") + ": " + Singleton<ClanModel>.instance.myClan.score;
            clanMemberCountText.text = Singleton<ClanModel>.instance.myClan.MemberCount + " " + LocalizationModel.GetLocalizedString("CLAN_MEMBERS_LABEL");

            clanIcon.SetSprite(Singleton<ClanModel>.instance.myClan.clanIconID.GetEnumString());

            // Applies the current quest availability right away instead of waiting for the event.
            ClanQuestAvailableStatusChangedHandler(Singleton<HUD>.instance.clanButtonScript.ClanQuestFreePlayAvailable());

            // The coroutines are started by name so that ClanSendMessage can stop and restart
            // RefreshMessages with StopCoroutine(string).
            StartCoroutine("RefreshMessages");
            StartCoroutine("RefreshMembers");

            StartCoroutine("UpdateScrollPosToBottomAtStart");
        }
        else
        {
            this.DestroyPanel();
            return;
        }

        // A null member table counts as a failed request: an alert is shown and the panel closes.
        // Otherwise only the clan leader sees the settings button.
        Singleton<ClanController>.instance.ClanGetMyMembers((clanMembers) =>
        {
            if (clanMembers == null)
            {
                Singleton<PanelModel>.instance.CreateAlertPanel(LocalizationModel.GetLocalizedString("ERROR_HEADER"), LocalizationModel.GetLocalizedString("CLAN_CHAT_ERROR"));
                this.DestroyPanel();
                return;
            }
            if (Singleton<ClanModel>.instance.player.clanRole != ClanRole.Leader)
                clanSettingsButton.gameObject.SetActive(false);
            else
                clanSettingsButton.gameObject.SetActive(true);
        });
    }

    /// <summary>
    /// Besides unsubscribing, hands message polling and the free-play check back to the HUD clan
    /// button.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        Singleton<ClanModel>.instance.ClanChangedDelegate -= ClanChangeHandler;
        Singleton<ClanModel>.instance.CurrClanMemberNumberChanged -= CurrClanMemberNumberChangedHandler;
        Singleton<HUD>.instance.clanButtonScript.ClanQuestAvailableStatusChangedDelegate -= ClanQuestAvailableStatusChangedHandler;
        Singleton<HUD>.instance.clanButtonScript.StartRefreshMessages();
        Singleton<HUD>.instance.clanButtonScript.DetermineIfCheckNextFreePlayTimeShouldRun();
    }

    void Update()
    {
        // Closes the panel and drops the keyboard as soon as the player no longer has a clan.
        if (Singleton<ClanModel>.instance.myClan == null)
        {
            if (keyboard != null)
            {
                keyboard = null;
            }
            this.DestroyPanel();
        }

        // Trims live input to 255 characters each frame while typing, then again once editing is
        // done.
        if (keyboard != null && keyboard.active && keyboard.text.Length > 255)
        {
            keyboard.text = keyboard.text.Substring(0, 255);
        }

        // Empty or cancelled input is discarded. In every case the keyboard reference is cleared,
        // so the text is sent only once.
        if (keyboard != null && keyboard.done)
        {
            if (!string.IsNullOrEmpty(keyboard.text) && !keyboard.wasCanceled)
            {
                if (keyboard.text.Length > 255)
                {
                    keyboard.text = keyboard.text.Substring(0, 255);
                }
                this.ClanSendMessage(keyboard.text);
            }
            keyboard = null;
        }

        // move the slider bar with scrollrect
        scrollIndicator.transform.localPosition = new Vector3(scrollIndicator.transform.localPosition.x,
                                                              Mathf.Lerp(scrollBarPos.x, scrollBarPos.y, scrollRect.verticalNormalizedPosition),
                                                              scrollIndicator.transform.localPosition.z);
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Appends one row per message, in order. The divider goes before the first unread message:
    /// with 3 new messages in a list of 10, it is added when i is 7, so messages 7 to 9 follow it.
    /// </summary>
    private void ClanGetMessages_Callback(List<ClanMessage> clanMessages)
    {
        for (int i = 0; i < clanMessages.Count; i++)
        {
            //create unread messages divider
            if (!newMessagesDividerShown && Singleton<ClanModel>.instance.numberOfNewMessages != 0 &&
                Singleton<ClanModel>.instance.numberOfNewMessages == clanMessages.Count - i)
            {
                CreateNewMessagesDivider();
                newMessagesDividerShown = true;
            }

            this.CreateMessage(clanMessages[i]);
        }

        // The placeholder is hidden once any row exists. Nothing here shows it again.
        if (messageContainer.transform.childCount > 0)
            noMessageText.gameObject.SetActive(false);

        // The view snaps only when rows were added, and only if it is already near the bottom.
        if(clanMessages.Count > 0)
            StartCoroutine("UpdateScrollPos");

        
        clanIcon.SetSprite(Singleton<ClanModel>.instance.myClan.clanIconID.GetEnumString());
        // Resetting the count marks later batches as read, so the divider check cannot match
        // again.
        Singleton<ClanModel>.instance.numberOfNewMessages = 0;
        Singleton<HUD>.instance.clanButtonScript.HideClanMessagesNumber();
    }

    /// <summary>
    /// Snap Message Scroll Position to the bottom if it is already near it
    /// </summary>
    private IEnumerator UpdateScrollPos()
    {
        // Waiting for the end of the frame lets the layout take in the new rows before the
        // position is read.
        yield return new WaitForEndOfFrame();
        // A ScrollRect's normalized position 0 is the bottom, so this snaps only when the view is
        // within 7.5% of it.
        if (scrollRect.verticalNormalizedPosition <= 0.075f)
        {
            scrollRect.verticalNormalizedPosition = 0;
        }
    }

    private IEnumerator UpdateScrollPosToBottomAtStart()
    {
        yield return new WaitForEndOfFrame();
        scrollRect.verticalNormalizedPosition = 0f;
    }

    private void CreateMessage(ClanMessage clanMessage)
    {
        // SetParent keeps the world transform, so scale and local position are reset afterwards to
        // place the row at z -1.2 inside the container.
        var messageGO = Instantiate(messageListItemPrefab, Vector3.forward * -1.2f, Quaternion.identity) as GameObject;
        messageGO.transform.SetParent(messageContainer.transform);
        messageGO.GetComponent<ClanMessageListItem>().Init(clanMessage.clanMessageType, clanMessage.message,
                                                           clanMessage.memberPlayerId, clanMessage.memberName, clanMessage.role, clanMessage.avatarID,
                                                           clanMessage.timeStamp, clanMessage.isMe, clanMessage.perkID, clanMessage.perkDuration);
        messageGO.transform.localScale = Vector3.one;
        messageGO.transform.localPosition = Vector3.forward * -1.2f;
    }

    private void CreateNewMessagesDivider()
    {
        var messageGO = Instantiate(newMessagesDividerPrefab, Vector3.forward * -1.2f, Quaternion.identity) as GameObject;
        messageGO.transform.SetParent(messageContainer.transform);
        messageGO.transform.localScale = Vector3.one;
        messageGO.transform.localPosition = Vector3.forward * -1.2f;
    }

    private void ClanSearchButtonPressed()
    {
        Singleton<AudioController>.instance.PlaySound(SoundEnum.TapButton1);
        Singleton<PanelModel>.instance.CreateClanSearchPanel();
    }

    private void ClanMemberButtonPressed()
    {
        Singleton<AudioController>.instance.PlaySound(SoundEnum.TapButton1);
        Singleton<PanelModel>.instance.CreateClanMemberListPanel();
    }

    private void ClanSettingsButtonPressed()
    {
        Singleton<AudioController>.instance.PlaySound(SoundEnum.TapButton1);
        Singleton<PanelModel>.instance.CreateClanCreatePanel(true);
    }

    private void ClanLeaderboardButtonPressed()
    {
        Singleton<AudioController>.instance.PlaySound(SoundEnum.TapButton1);
        Singleton<PanelModel>.instance.CreateClanLeaderboardPanel();
    }

    private void ClanShipAttackButtonPressed()
    {
        Singleton<AudioController>.instance.PlaySound(SoundEnum.TapButton1);
        Singleton<PanelModel>.instance.CreateClanDungeonPanel();
    }

    /// <summary>
    /// Only opens the keyboard. Update polls it and sends the text once editing is done.
    /// </summary>
    private void ClanChatButtonPressed()
    {
        Singleton<AudioController>.instance.PlaySound(SoundEnum.TapButton1);
        keyboard = TouchScreenKeyboard.Open("");
    }

    /// <summary>
    /// Labels are refreshed from ClanModel one second after each request is sent, not from the
    /// callback's argument. The cycle repeats every 31 seconds.
    /// </summary>
    private IEnumerator RefreshMembers()
    {
        var waitTime_1 = new WaitForSeconds(1);
        var waitTime_30 = new WaitForSeconds(30);
        while (true)
        {
            Singleton<ClanController>.instance.ClanGetMyMembers(ClanRefresh_Callback);
            
            yield return waitTime_1;
            
            clanQuestText.text = LocalizationModel.GetLocalizedString("CLAN_QUEST") + ": " + Singleton<ClanModel>.instance.myClan.score;
            clanMemberCountText.text = Singleton<ClanModel>.instance.myClan.MemberCount + " " + LocalizationModel.GetLocalizedString("CLAN_MEMBERS_LABEL");
            
            yield return waitTime_30;
        }
    }

    private void ClanRefresh_Callback(Dictionary<string, ClanMember> clanMembers)
    {
    }

    /// <summary>
    /// Polls for new messages every 5 seconds for as long as the panel runs. Each batch is appended
    /// by ClanGetMessages_Callback.
    /// </summary>
    private IEnumerator RefreshMessages()
    {
        var waitTime = new WaitForSeconds(5);
        while (true)
        {
            Singleton<ClanController>.instance.ClanGetNewMessages(ClanGetMessages_Callback);
            yield return waitTime;
        }
    }

    /// <summary>
    /// After a successful post, polling pauses while new messages are fetched at once. Polling then
    /// restarts, which fetches again right away and then every 5 seconds.
    /// </summary>
    private void ClanSendMessage(string message)
    {
        Singleton<ClanController>.instance.ClanPostMessage(message, (success) =>
        {
            if (success)
            {
                StopCoroutine("RefreshMessages");
                Singleton<ClanController>.instance.ClanGetNewMessages((clanMessageList) =>
                {
                    this.ClanGetMessages_Callback(clanMessageList);
                    StopCoroutine("RefreshMessages");
                    StartCoroutine("RefreshMessages");
                });
            }
            else
            {
                Singleton<PanelModel>.instance.CreateAlertPanel("ERROR_HEADER", "CLAN_CHAT_FAILED_MESSAGE_SEND");
            }
        });
    }

    /// <summary>
    /// Ignores the clan passed in and reads the icon from ClanModel's myClan.
    /// </summary>
    private void ClanChangeHandler(Clan clan)
    {
        clanIcon.SetSprite(Singleton<ClanModel>.instance.myClan.clanIconID.GetEnumString());
    }

    private void CurrClanMemberNumberChangedHandler(int num)
    {
        clanMemberCountText.text = Singleton<ClanModel>.instance.myClan.MemberCount + " " + LocalizationModel.GetLocalizedString("CLAN_MEMBERS_LABEL");
    }

    /// <summary>
    /// The quest button pulses only the first time availability is seen. The flag lives on the HUD
    /// clan button, so it is kept after this panel closes.
    /// </summary>
    private void ClanQuestAvailableStatusChangedHandler(bool isAvailable)
    {
        if(isAvailable)
        {
            clanShipAttackNotificationImage.gameObject.SetActive(true);
            if(!Singleton<HUD>.instance.clanButtonScript.hasPulsatedClanQuestButton)
            {
                Singleton<HUD>.instance.clanButtonScript.hasPulsatedClanQuestButton = true;
                StartCoroutine(PulsateClanQuestIcon());
            }
        }
        else
        {
            clanShipAttackNotificationImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Grows the button to 110% and back three times, half a second each way, three seconds in all.
    /// </summary>
    private IEnumerator PulsateClanQuestIcon()
    {
        var waitTime = new WaitForSeconds(0.5f);
        var numberOfTimes = 3;
        for(int i = 1; i <= numberOfTimes; i++)
        {
            GHTool.ScaleTo(clanShipAttackButton.gameObject, new Vector3(1.1f, 1.1f, 1), 0.5f);
            yield return waitTime;
            GHTool.ScaleTo(clanShipAttackButton.gameObject, new Vector3(1, 1, 1), 0.5f);
            yield return waitTime;
        }
    }

    /// <summary>
    /// Clears the keyboard reference before closing so Update no longer acts on pending input.
    /// </summary>
    public override void DestroyPanel()
    {
        keyboard = null;
        base.DestroyPanel();
    }

    #endregion
}
