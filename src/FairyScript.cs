/*
 * Runs one fairy's life from arrival to reward. InitAndFlyInFairy subscribes the tap, swipe and
 * video handlers and settles the reward, then a coroutine flies the fairy in and ping-pongs it
 * between two side points, each pass starting the next from a tween's completion. A tap, a swipe
 * or FlyOffScreenAndDestroy calls DropChest, which hides the fairy and drops a chest that grants
 * fairyReward when it lands. fairyState gates every step, and FairyController.isVideo keeps the
 * object alive while a video reward panel is still open.
 */
using System.Collections;
using UnityEngine;

public class FairyScript : MonoBehaviour
{   
    public ServerResponse fatFairyResponse { get; set; }
    public FairyLWFSprite fairyLWFSprite;
    public tk2dUIItem fairyButton;
    public tk2dSprite skillIconSprite;

    public ChestLWFSprite chestLWFSprite;


    /// <summary>
    /// DUR is the seconds one hover pass takes to cross between the side points. The turn animation
    /// is queued DUR - DUR2 seconds into a pass, which is 6.0 - 1.7 = 4.3 s.
    /// </summary>
    private float DUR = 6.0f;
    private float DUR2 = 1.7f;
    private bool canClickFairy;
    private FairyState fairyState;
    /// <summary>
    /// These are the hover end points. LEFT_POS has the positive x. Awake shifts both y values by
    /// the same random amount, and InitAndFlyInFairy replaces both z values with the object's own
    /// z.
    /// </summary>
    private Vector3 LEFT_POS = new Vector3(4.5f, 5f, -5);
    private Vector3 RIGHT_POS = new Vector3(-4.5f, 5f, -5);
    /// <summary>
    /// These are the sphere-cast settings FairyClickHandler uses to find other fairies near this
    /// one: a radius of 0.4 swept 1 unit along +z.
    /// </summary>
    private float SPHERE_CAST_MAX_DISTANCE = 1f;
    private float SPHERE_CAST_RADIUS = 0.4f;
    private Vector3 SPHERE_CAST_DIRECTION = new Vector3(0, 0, 1);

    public FairyReward fairyReward;

    /// <summary>
    /// Set when the fairy spawns at a negative x. Every animation choice in the hover loops flips
    /// on this flag.
    /// </summary>
    private bool isLeftSide;
    private int layerMaskMain;
    /// <summary>
    /// Holds the sprite's starting local position. Update overwrites only its y each frame.
    /// </summary>
    private Vector3 fairySpritePos = new Vector3();
    /// <summary>
    /// A random phase, so that several fairies on screen do not bob in step.
    /// </summary>
    private float sinOffset;

    /// <summary>
    /// Set by FlyOffScreenAndDestroy. It is read only when the next hover pass begins, so a pass
    /// already underway finishes first.
    /// </summary>
    private bool timeToFlyAwayForJAY;
    /// <summary>
    /// Becomes true once the server call succeeds and the video has been shown. A second Yes press
    /// then pays the reward instead of starting another video.
    /// </summary>
    private bool isCollectVideoReward = false;
    /// <summary>
    /// A value of -1 means no blocker was added by this fairy. VideoWatchHandler still passes it to
    /// ScreenBlocker.Remove.
    /// </summary>
    private int screenBlockerID = -1;
    /// <summary>
    /// Kept so that VideoWatchHandler can turn the open panel into a single Collect button once the
    /// video ends.
    /// </summary>
    PanelScript fairyVideoPanelScript;
    /// <summary>
    /// Picks the fat animations and the special chest. Awake resets it to false, so callers must
    /// set it after Awake and before the reward coroutine calls FlyInFairy.
    /// </summary>
    public bool isFat { get; set; }

    void Awake()
    {
        // This mask covers every layer except NonTouchable. It limits the sphere cast in
        // FairyClickHandler.
        layerMaskMain = ~(1 << LayerMask.NameToLayer("NonTouchable"));
        // One offset in [-0.6, 1] is added to both end points, so the hover path stays level. For
        // example, 0.3 gives y = 5.3 at both ends.
        float RANDOM_VALUE = Random.Range(-0.6f, 1f);
        LEFT_POS.y += RANDOM_VALUE;
        RIGHT_POS.y += RANDOM_VALUE;
        isFat = false;
        // Subscribed here and removed in OnDestroy, so a swipe reaches the fairy even before it
        // can be clicked. SwipeAttackedHandler checks canClickFairy itself.
        Singleton<TouchController>.instance.SwipeAttackedDelegate += SwipeAttackedHandler;

    }
    void Start()
    {
        // Start runs after Awake and before the first Update, so the bobbing begins from the
        // sprite's authored position.
        fairySpritePos = fairyLWFSprite.transform.localPosition;
        sinOffset = Random.Range(0, 100);
    }
    void Update()
    {
        // Bobs the sprite with an amplitude of 0.4 and a period of 2π/3, about 2.1 s. The y is set
        // absolutely, so any other change to the sprite's local y is lost each frame.
        fairySpritePos.y = Mathf.Sin(((Time.time + sinOffset) * 3.0f)) * 0.4f;
        fairyLWFSprite.transform.localPosition = fairySpritePos;
        // A fairy that has flown away stays alive while a fairy video is pending. This keeps the
        // panel callbacks, which use this object's fields, valid until isVideo is cleared.
        if (fairyState == FairyState.FlownAway && !Singleton<FairyController>.instance.isVideo)
        {
            Destroy(gameObject);
        }

    }
    void OnDestroy()
    {
        Singleton<AdsModel>.instance.VideoWatchedDelegate -= VideoWatchHandler;
        fairyButton.OnDown -= FairyClickHandler;
        Singleton<TouchController>.instance.SwipeAttackedDelegate -= SwipeAttackedHandler;
    }


    /// <summary>
    /// This is the entry point after spawning. Each call adds the handlers with +=, so calling it
    /// twice would subscribe them twice. A reward of None asks FairyController to pick one; any
    /// other value is used directly.
    /// </summary>
    public void InitAndFlyInFairy(FairyReward reward = FairyReward.None)
    {
        Singleton<AdsModel>.instance.VideoWatchedDelegate += VideoWatchHandler;
        // Copying the object's depth into both end points keeps the hover tweens from changing its
        // z.
        LEFT_POS.z = transform.position.z;
        RIGHT_POS.z = transform.position.z;
        chestLWFSprite.gameObject.SetActive(false);
        skillIconSprite.gameObject.SetActive(false);
        fairyButton.OnDown += FairyClickHandler;
        fairyState = FairyState.Hovering;
        // A fairy spawned on the negative-x side is turned 180° about the up axis to face the
        // other way, and isLeftSide is recorded for the animation choices.
        if (transform.position.x < 0)
        {
            isLeftSide = true;
            gameObject.transform.Rotate(Vector3.up, 180);
        }

        if (reward == FairyReward.None)
        {
            Singleton<FairyController>.instance.GenerateReward(this);
        }
        else
        {
            fairyReward = reward;
        }
        // The coroutine is started by its name string, so renaming InitAndFlyInHelper would
        // silently break this call.
        StartCoroutine("InitAndFlyInHelper");
    }
    IEnumerator InitAndFlyInHelper()
    {
        // This local DUR hides the 6-second field and sets the polling step to 1 s.
        float DUR = 1.0f;
        float waitedTime = 0.0f;
        WaitForSeconds wait = new WaitForSeconds(DUR);
        bool isNone = false;
        // The loop polls until a reward appears. The check is strictly greater than 5, so the
        // fairy is destroyed after 6 empty polls, about 6 s. A reward that is already set skips
        // the wait.
        while (fairyReward == FairyReward.None)
        {
            yield return wait;
            waitedTime += DUR;
            if (waitedTime > 5.0f)
            {
                isNone = true;
                break;
            }
        }
        if (isNone)
        {
            Destroy(gameObject);
            yield break;
        }
        else
        {
            // A fairy on the left side starts with isForward false, so its first move targets
            // RIGHT_POS shifted outward.
            FlyInFairy(!isLeftSide);
        }
    }

    /// <summary>
    /// Advances only from DroppingChest. In every other state this call does nothing.
    /// </summary>
    public void ChangToChestOnGround()
    {
        if (fairyState == FairyState.DroppingChest)
        {
            fairyState = FairyState.ChestOnGround;

        }
    }

    /// <summary>
    /// Despite the name, this only plays the exit animation and hides the sprite. Update destroys
    /// the object once the state is FlownAway and isVideo is false. The guard stops a second call
    /// from restarting the exit.
    /// </summary>
    void FlyAwayAndDestroy()
    {
        if (fairyState != FairyState.FlyingAway)
        {
            fairyState = FairyState.FlyingAway;
            GHTool.StopAnimation(gameObject, false);

            fairyLWFSprite.PlayAnimation(isFat ? FairyAnimations.Exit_Big : FairyAnimations.Exit, LWFAnimationClipType.PlayOnce, 0, null, () =>
            {
                fairyState = FairyState.FlownAway;

                fairyLWFSprite.gameObject.SetActive(false);

            });
        }
    }
    /// <summary>
    /// A MakeItRain fairy first tries to drop its chest, which succeeds only while it is clickable
    /// and hovering. Otherwise, or in any case, the flag makes the next hover pass carry it off the
    /// side.
    /// </summary>
    public void FlyOffScreenAndDestroy()
    {
        if (fairyState != FairyState.FlyingAway)
        {
            if (fairyReward == FairyReward.MakeItRainFairy)
            {
                DropChest();
            }
            timeToFlyAwayForJAY = true;
        }
    }


    public void DropChest()
    {
        // This guard makes the drop happen once. It also blocks drops before the fly-in finishes,
        // because canClickFairy turns true only in that tween's callback.
        if (canClickFairy && fairyState == FairyState.Hovering)
        {
            canClickFairy = false;

            fairyState = FairyState.DroppingChest;


            Singleton<AudioController>.instance.PlaySound(SoundEnum.FairyTap2, AudioGroupEnum.SoundEffects, 1f).pitch = Random.Range(0.9f, 1.3f);

            // Turning off the collider stops later taps, and the sphere casts of other fairies,
            // from hitting this fairy again.
            fairyLWFSprite.gameObject.GetComponent<BoxCollider>().enabled = false;
            GHTool.StopAnimation(gameObject, false);


            if (isFat)
            {
                chestLWFSprite.transform.localPosition = new Vector3(chestLWFSprite.transform.localPosition.x, -0.5f, chestLWFSprite.transform.localPosition.z);

            }

            // The fairy's exit starts at once, while the chest falls by itself.
            FlyAwayAndDestroy();

            float SPEED_CHEST_FALL = 0.8f;


            // The landing point keeps the fairy's x and z and sits 1.023 below the ground
            // position's y.
            Vector3 GROUND_POS = new Vector3(transform.position.x, Singleton<BackgroundModel>.instance.GetGroundPos().y - 1.023f, transform.position.z);
            ChestAnimations CHEST_FALL_ANIM = ChestAnimations.NormalFall;
            ChestAnimations OPEN_CHEST_ANIM = ChestAnimations.NormalOpen;

            if (isFat)
            {
                CHEST_FALL_ANIM = ChestAnimations.SpecialFall;
                OPEN_CHEST_ANIM = ChestAnimations.SpecialOpen;
            }

            // The chest is reparented to the HUD, so it keeps falling and stays visible after the
            // fairy sprite is hidden and the object is destroyed.
            chestLWFSprite.transform.SetParent(Singleton<HUD>.instance.transform);
            chestLWFSprite.gameObject.SetActive(true);
            chestLWFSprite.PlayAnimation(CHEST_FALL_ANIM, LWFAnimationClipType.Loop, 0, null, null);

            // The chest falls for 0.8 s with an ease-in. When it lands, the completion callback
            // opens it, sets ChestOnGround and grants the reward.
            GHTool.MoveToLocal(chestLWFSprite.gameObject, GROUND_POS, SPEED_CHEST_FALL, 0f, LeanTweenType.easeInSine, null, () =>
            {

                chestLWFSprite.PlayAnimation(OPEN_CHEST_ANIM, LWFAnimationClipType.PlayOnce, 0, null, null);
                fairyState = FairyState.ChestOnGround;

                if (isFat)
                {
                    Singleton<AudioController>.instance.PlaySound(SoundEnum.HeavyChestImpact, AudioGroupEnum.SoundEffects, 1f);
                    Singleton<AudioController>.instance.PlaySound(SoundEnum.ChestOpen, AudioGroupEnum.SoundEffects, 1f);
                    Singleton<AudioController>.instance.PlaySound(SoundEnum.FairyTap, AudioGroupEnum.SoundEffects, 1f);
                }
                else
                {
                    Singleton<AudioController>.instance.PlaySound(SoundEnum.ChestOpen, AudioGroupEnum.SoundEffects, 1f);
                    Singleton<AudioController>.instance.PlaySound(SoundEnum.FairyTap, AudioGroupEnum.SoundEffects, 1f);
                }

                // Only BurstDamage passes a skill amount to the reward bar. The other skill
                // rewards show 0.
                if (fairyReward == FairyReward.ActiveSkillBurstDamage)
                {
                    double amount = Singleton<ActiveSkillModel>.instance.GetCurrentSkillAmount(ActiveSkillID.BurstDamage);
                    UseActiveSkill(ActiveSkillID.BurstDamage, amount);
                    ShowSkillIcon(fairyReward);
                }
                else if (fairyReward == FairyReward.ActiveSkillCritBoost)
                {
                    UseActiveSkill(ActiveSkillID.CritBoost);
                    ShowSkillIcon(fairyReward);
                }
                else if (fairyReward == FairyReward.ActiveSkillHelperBoost)
                {
                    UseActiveSkill(ActiveSkillID.HelperBoost);
                    ShowSkillIcon(fairyReward);
                }
                else if (fairyReward == FairyReward.ActiveSkillShadowClone)
                {
                    UseActiveSkill(ActiveSkillID.ShadowClone);
                    ShowSkillIcon(fairyReward);
                }
                else if (fairyReward == FairyReward.ActiveSkillTapBoost)
                {
                    UseActiveSkill(ActiveSkillID.TapBoost);
                    ShowSkillIcon(fairyReward);
                }
                else if (fairyReward == FairyReward.DropCoins)
                {
                    // Coin rewards drop 10 coins in front of the chest. The amount comes from
                    // FairyController.
                    DropCoin(Singleton<FairyController>.instance.GetFairyGoldAmount(), GROUND_POS, 10);
                }
                else if (fairyReward == FairyReward.MakeItRainFairy)
                {
                    // The total make-it-rain amount is split evenly across the fairies in one
                    // rain. For example, 1000 over a count of 5 drops 200 as a single coin. This
                    // branch shows no reward bar.
                    CoinsQueue.DropInGame(Singleton<PerkModel>.instance.GetTotalMakeItRainAmount() / ServerVarsModel.makeItRainFairyCount, new Vector3(GROUND_POS.x, GROUND_POS.y, -16f), 1);


                }
                else if (fairyReward == FairyReward.VideoAdsCoins || fairyReward == FairyReward.VideoAdsDiamonds || fairyReward == FairyReward.ActiveSkillHandMidas || fairyReward == FairyReward.VideoAdsManaRefill)
                {
                    // Setting isVideo here keeps this object alive after its exit animation. The
                    // Yes and No handlers, or the failed server call, clear it again.
                    Singleton<FairyController>.instance.isVideo = true;
                    Singleton<PanelModel>.instance.CreateFairyPanel(fairyReward,
                    VideoYesButtonHandler, VideoNoButtonHandler);

                }
                else if (fairyReward == FairyReward.FatFairyPerkDoom)
                {
                    // Each perk reward loads fatFairyResponse into PerkModel and shows that perk's
                    // credit count. fatFairyResponse must therefore be set before the chest lands.
                    Singleton<PerkModel>.instance.LoadFromServer(fatFairyResponse.GetData());
                    ShowSkillIcon(fairyReward);
                    Singleton<FairyController>.instance.ShowRewardBar(fairyReward, Singleton<PerkModel>.instance.doomCredits);

                }
                else if (fairyReward == FairyReward.FatFairyPerkClanMakeItRain)
                {
                    Singleton<PerkModel>.instance.LoadFromServer(fatFairyResponse.GetData());
                    ShowSkillIcon(fairyReward);
                    Singleton<FairyController>.instance.ShowRewardBar(fairyReward, Singleton<PerkModel>.instance.clanMakeItRainCredits);

                }
                else if (fairyReward == FairyReward.FatFairyPerkMakeItRain)
                {
                    Singleton<PerkModel>.instance.LoadFromServer(fatFairyResponse.GetData());
                    ShowSkillIcon(fairyReward);
                    Singleton<FairyController>.instance.ShowRewardBar(fairyReward, Singleton<PerkModel>.instance.makeItRainCredits);

                }
                else if (fairyReward == FairyReward.FatFairyPerkPowerOfSwipe)
                {
                    Singleton<PerkModel>.instance.LoadFromServer(fatFairyResponse.GetData());
                    ShowSkillIcon(fairyReward);
                    Singleton<FairyController>.instance.ShowRewardBar(fairyReward, Singleton<PerkModel>.instance.powerOfSwipeCredits);

                }
                else if (fairyReward == FairyReward.FatFairyPerkDoubleDamage)
                {
                    Singleton<PerkModel>.instance.LoadFromServer(fatFairyResponse.GetData());
                    ShowSkillIcon(fairyReward);
                    Singleton<FairyController>.instance.ShowRewardBar(fairyReward, Singleton<PerkModel>.instance.doubleDamageCredits);

                }

                // The landed chest is removed 3 s later. The same timer runs for every reward
                // branch.
                AutoDestroyObject chestDestroy = chestLWFSprite.gameObject.AddComponent<AutoDestroyObject>();
                chestDestroy.ResetDestroyTimer(3f);

            });// fall to ground over time;



            // The achievement counts at the moment of the drop, not when the chest lands, so it
            // counts even if the object is gone before landing.
            Singleton<AchievementModel>.instance.AddProgress(AchievementType.FairyCount, 1);

        }
    }
    void SwipeAttackedHandler(Vector3 position)
    {

        // The fairy's world y is shifted by the HUD's local y to match the swipe point's space.
        Vector3 selfPosition = transform.position;
        selfPosition.y -= Singleton<HUD>.instance.transform.localPosition.y;
        selfPosition.z = position.z;

        // The difference is converted to a Vector2, so only x and y count. A squared distance
        // under 2 means within about 1.41 units. An offset of (1, 1) gives exactly 2 and misses.
        if (canClickFairy && fairyState == FairyState.Hovering && Vector2.SqrMagnitude(position - selfPosition) < 2.0f)
        {
            // A swipe counts as a tap, so it drops the chest and also drops nearby fairies.
            FairyClickHandler();
        }

    }
    void FairyClickHandler()
    {
        if (canClickFairy && fairyState == FairyState.Hovering)
        { 
            DropChest();
            // A sphere is swept from this fairy to find any other fairy overlapping it, and each
            // one found drops its chest too. Their own guards make repeat calls harmless.
            RaycastHit[] hits = Physics.SphereCastAll(transform.position, SPHERE_CAST_RADIUS, SPHERE_CAST_DIRECTION, SPHERE_CAST_MAX_DISTANCE, layerMaskMain);
            foreach (var i in hits)
            {
                FairyScript fairyScript = i.collider.GetComponent<FairyScript>();
                if (fairyScript != null)
                {
                    fairyScript.DropChest();
                }
            }
        }
    }
    /// <summary>
    /// Every fairy that has been initialised receives this event. Only the fairy that stored a
    /// panel changes a button; the others just call ScreenBlocker.Remove with their ID.
    /// </summary>
    void VideoWatchHandler()
    {   
        ScreenBlocker.Remove(screenBlockerID);
        PanelScript panelScript = fairyVideoPanelScript;
        
        if (panelScript != null)
        {
            panelScript.SetYesButtonText(LocalizationModel.GetLocalizedString("COLLECT"));
            
            Vector3 yesButton = panelScript.yesButton.transform.localPosition;
            // The Yes button is moved to x = 0 because the No button is hidden and Yes becomes the
            // only choice.
            yesButton.x = 0;
            
            panelScript.yesButton.transform.localPosition = yesButton;
            panelScript.noButton.gameObject.SetActive(false);
            
        }
    }
    void VideoYesButtonHandler(PanelScript panelScript)
    {
        // Players with Whale payer status, or players who already watched the video, get the
        // reward directly. The panel closes and isVideo is cleared.
        if (Singleton<IAPModel>.instance.payerStatus == PayerStatus.Whale || isCollectVideoReward)
        {
            Destroy(panelScript.gameObject);
            double amount = 0;
            if (fairyReward == FairyReward.VideoAdsCoins)
            {
                amount = Singleton<FairyController>.instance.GetFairyAdsGoldAmount();
                DropCoin(amount, new Vector3(Singleton<PlayerController>.instance.transform.position.x, Singleton<BackgroundModel>.instance.GetGroundPos().y - 1.023f, Singleton<PlayerController>.instance.transform.position.z), 20);
            }
            else if (fairyReward == FairyReward.VideoAdsDiamonds)
            {
                amount = ServerVarsModel.fairyVideoDiamondCount;
                DropDiamond((int)amount);
            }
            else if (fairyReward == FairyReward.ActiveSkillHandMidas)
            {
                UseActiveSkill(ActiveSkillID.HandOfMidas);
            }
            else if (fairyReward == FairyReward.VideoAdsManaRefill)
            {
                // Mana refill sends an amount of 0 to the reward bar, because amount is set only
                // for coins and diamonds.
                Singleton<PlayerModel>.instance.RefillMana();
                Singleton<FairyController>.instance.ShowRewardBar(fairyReward, amount);
            }
            Singleton<FairyController>.instance.isVideo = false;
            // Clearing the reward means a later Yes press on another path matches no branch.
            fairyReward = FairyReward.None;
        }
        else
        {
            // The server time is synced first, then the diamond collection is recorded on the
            // server. Only after that succeeds does the video play, and a 5-second screen blocker
            // is added until it ends.
            Singleton<GHTime>.instance.SyncServerTime(true, (theTime) =>
            {
                ServerAPI.CollectFairyDiamond(ServerVarsModel.fairyVideoDiamondCount, (result) =>
                {
                    if (result.IsSuccess)
                    {
                        Singleton<AdsModel>.instance.ShowFairyVideo();
                        isCollectVideoReward = true;
                        fairyVideoPanelScript = panelScript;
                        screenBlockerID = ScreenBlocker.Add(5f, true);
                    }
                    else
                    {
                        Destroy(panelScript.gameObject);
                        // If the server call fails, both alert buttons fall back to the coin
                        // reward.
                        Singleton<PanelModel>.instance.CreateAlertPanel("Video Reward", "FAIRY_DIAMOND_FAILED",
                            RewardCoins, RewardCoins);
                        Singleton<FairyController>.instance.isVideo = false;
                    }
                }, null);
            }, () =>
            {
                // If the time sync fails, the panel stays open and isVideo stays true, so the
                // player can press Yes again.
                Singleton<PanelModel>.instance.CreateAlertPanel("ERROR", "INTERNET_REQUIRED", null, null);
            });

        }

    }
    void VideoNoButtonHandler(PanelScript panelScript)
    {
        Singleton<FairyController>.instance.isVideo = false;
        Destroy(panelScript.gameObject);
    }
    /// <summary>
    /// This is the fallback coin reward. It drops 20 coins at the player's x on the ground line,
    /// the same as a VideoAdsCoins payout.
    /// </summary>
    void RewardCoins(PanelScript panelScript)
    {
        double amount = Singleton<FairyController>.instance.GetFairyAdsGoldAmount();
        DropCoin(amount, new Vector3(Singleton<PlayerController>.instance.transform.position.x, Singleton<BackgroundModel>.instance.GetGroundPos().y - 1.023f, Singleton<PlayerController>.instance.transform.position.z), 20);
    }


    /// <summary>
    /// Activates the skill with the flag set to true, marks its HUD button unusable, and shows the
    /// current fairyReward on the bar.
    /// </summary>
    void UseActiveSkill(ActiveSkillID activeSkillID, double amount = 0)
    {

        Singleton<ActiveSkillModel>.instance.ActivateSkill(activeSkillID, true);
        Singleton<HUD>.instance.allActiveSkillButtons[activeSkillID].SetUnusable();

        Singleton<FairyController>.instance.ShowRewardBar(fairyReward, amount);

    }
    void DropCoin(double amount, Vector3 pos, int coinCount)
    {

        // The fixed z of -16 places the coins in front of the scene, whatever position is passed
        // in.
        CoinsQueue.DropInGame(amount, new Vector3(pos.x, pos.y, -16f), coinCount);
        Singleton<FairyController>.instance.ShowRewardBar(fairyReward, amount);
    }
    void DropDiamond(int amount)
    {
        Singleton<PlayerModel>.instance.AddDiamondsWithAnimation(amount, DiamondTransactionType.Fairy);
        Singleton<FairyController>.instance.ShowRewardBar(fairyReward, amount);
    }



    /// <summary>
    /// Each hover pass ends by calling this again from a tween callback. The loop is therefore a
    /// chain of coroutines, and it ends when fairyState leaves Hovering.
    /// </summary>
    void FlyInFairy(bool isForward)
    {
        if (isFat)
        {
            StartCoroutine("FlyFairyFatLoopHelper", isForward);
        }
        else
        {
            StartCoroutine("FlyFairyLoopHelper", isForward);
        }

    }
    IEnumerator FlyFairyFatLoopHelper(bool isForward)
    {
        // First pass: the fairy moves for 1 s to 1.5 beyond a side point, at x = 6 when forward or
        // -6 otherwise. The callback then enables clicks and re-enters with the same direction,
        // which takes the hover branch.
        if (!canClickFairy)
        {

            fairyLWFSprite.PlayAnimation(FairyAnimations.FlyForward_Big, LWFAnimationClipType.Loop, 0, null, null);

            Vector3 pos = RIGHT_POS;
            pos.x -= 1.5f;
            if (isForward)
            {
                pos = LEFT_POS;
                pos.x += 1.5f;
            }

            GHTool.MoveToLocal(gameObject, pos, 1, 0f, LeanTweenType.easeInOutSine, null, () =>
            {
                canClickFairy = true;
                FlyInFairy(isForward);

            }); // move
        }
        else
        {
            // Any state other than Hovering ends the chain here, so a fairy that has been tapped
            // or has flown away starts no further pass.
            if (fairyState == FairyState.Hovering)
            {

                FairyAnimations CURRENT_ANIMATION = FairyAnimations.Exit_Big;
                float z = transform.position.z;
                Vector3[] moveLeft = new Vector3[]
                    { 
                        LEFT_POS, 
                        LEFT_POS, 
                        new Vector3(2f, 6f, z), 
                        new Vector3(0f, 6f, z), 
                        new Vector3(-2f, 5f, z), 
                        new Vector3(-4f, 5f, z), 
                        RIGHT_POS, 
                        RIGHT_POS 
                    };
                Vector3[] moveRight = new Vector3[]
                    { 
                        RIGHT_POS, 
                        RIGHT_POS, 
                        new Vector3(-2f, 6f, z), 
                        new Vector3(0f, 6f, z), 
                        new Vector3(2f, 5f, z), 
                        new Vector3(4f, 5f, z), 
                        LEFT_POS, 
                        LEFT_POS 
                    };

                if (isForward)
                {
                    CURRENT_ANIMATION = isLeftSide ? FairyAnimations.FAT_LeftFlyForward : FairyAnimations.FAT_FlyForward_Right;
                    fairyLWFSprite.QueueAnimation(CURRENT_ANIMATION, LWFAnimationClipType.Loop, 0, null, null);

                    // Moves to RIGHT_POS over DUR, and the completion starts the reverse pass.
                    LeanTween.moveLocal(gameObject, RIGHT_POS, DUR).setEase(LeanTweenType.easeInOutSine).setOnComplete(() =>
                    {
                        FlyInFairy(false);
                    }); // move

                    // A pending fly-off marks FlyingAway, so the next pass does nothing. A second
                    // tween carries the fairy 3 units past the side point, and its completion
                    // hides the sprite so Update can destroy the object.
                    if (timeToFlyAwayForJAY)
                    {
                        fairyState = FairyState.FlyingAway;
                        LeanTween.moveLocal(gameObject, (RIGHT_POS + new Vector3(-3f, 0f, 0f)), DUR).setEase(LeanTweenType.easeInOutSine).setOnComplete(() =>
                        {
                            fairyState = FairyState.FlownAway;
                            fairyLWFSprite.gameObject.SetActive(false);

                        }); // move
                    }

                    // At 4.3 s into the 6 s pass, the turn animation plays once, then the flight
                    // animation facing the other way is queued.
                    yield return new WaitForSeconds(DUR - DUR2);
                    CURRENT_ANIMATION = isLeftSide ? FairyAnimations.FAT_FlyDown : FairyAnimations.FAT_FlyDown_Right;
                    fairyLWFSprite.QueueAnimation(CURRENT_ANIMATION, LWFAnimationClipType.PlayOnce, 0, null, () =>
                    {
                        CURRENT_ANIMATION = isLeftSide ? FairyAnimations.FAT_FlyForward_Right : FairyAnimations.FAT_LeftFlyForward;
                        fairyLWFSprite.QueueAnimation(CURRENT_ANIMATION, LWFAnimationClipType.PlayOnce, 0, null, null);

                    });
                }
                else
                {
                    // The reverse pass mirrors the forward one: it flies toward LEFT_POS, flies
                    // off 3 units past it when flagged, and queues the turn at the same 4.3 s.
                    CURRENT_ANIMATION = isLeftSide ? FairyAnimations.FAT_FlyForward_Right : FairyAnimations.FAT_LeftFlyForward;
                    fairyLWFSprite.QueueAnimation(CURRENT_ANIMATION, LWFAnimationClipType.Loop, 0, null, null);

                    LeanTween.moveLocal(gameObject, LEFT_POS, DUR).setEase(LeanTweenType.easeInOutSine).setOnComplete(() =>
                    {
                        FlyInFairy(true);
                    }); // move

                    if (timeToFlyAwayForJAY)
                    {
                        fairyState = FairyState.FlyingAway;
                        LeanTween.moveLocal(gameObject, (LEFT_POS + new Vector3(3f, 0f, 0f)), DUR).setEase(LeanTweenType.easeInOutSine).setOnComplete(() =>
                        {
                            fairyState = FairyState.FlownAway;
                            fairyLWFSprite.gameObject.SetActive(false);

                        }); // move
                    }
                    yield return new WaitForSeconds(DUR - DUR2);
                    CURRENT_ANIMATION = isLeftSide ? FairyAnimations.FAT_FlyDown_Right : FairyAnimations.FAT_FlyDown;
                    fairyLWFSprite.QueueAnimation(CURRENT_ANIMATION, LWFAnimationClipType.PlayOnce, 0, null, ()=>
                    {
                        CURRENT_ANIMATION = isLeftSide ? FairyAnimations.FAT_LeftFlyForward : FairyAnimations.FAT_FlyForward_Right;
                        fairyLWFSprite.QueueAnimation(CURRENT_ANIMATION, LWFAnimationClipType.PlayOnce, 0, null, null);
                    });
                }
            }
        }
    }
    /// <summary>
    /// Same sequence as the fat loop, with the normal-size animations and a linear ease on the
    /// first move.
    /// </summary>
    IEnumerator FlyFairyLoopHelper(bool isForward)
    {
        if (!canClickFairy)
        {

            fairyLWFSprite.PlayAnimation(FairyAnimations.FlyForward, LWFAnimationClipType.Loop, 0, null, null);

            Vector3 pos = RIGHT_POS;
            pos.x -= 1.5f;
            if (isForward)
            {
                pos = LEFT_POS;
                pos.x += 1.5f;
            }

            // The first move uses a linear ease here, whereas the fat loop uses easeInOutSine.
            GHTool.MoveToLocal(gameObject, pos, 1, 0f, LeanTweenType.linear, null, () =>
            {
                canClickFairy = true;
                FlyInFairy(isForward);

            }); // move
        }
        else
        {
            if (fairyState == FairyState.Hovering)
            {
                FairyAnimations CURRENT_ANIMATION = FairyAnimations.Exit;
                float z = transform.position.z;
                Vector3[] moveLeft = new Vector3[]
                    { 
                        LEFT_POS, 
                        LEFT_POS, 
                        new Vector3(2f, 6f, z), 
                        new Vector3(0f, 6f, z), 
                        new Vector3(-2f, 5f, z), 
                        new Vector3(-4f, 5f, z), 
                        RIGHT_POS, 
                        RIGHT_POS 
                    };
                Vector3[] moveRight = new Vector3[]
                    { 
                        RIGHT_POS, 
                        RIGHT_POS, 
                        new Vector3(-2f, 6f, z), 
                        new Vector3(0f, 6f, z), 
                        new Vector3(2f, 5f, z), 
                        new Vector3(4f, 5f, z), 
                        LEFT_POS, 
                        LEFT_POS 
                    };

                if (isForward)
                {
                    CURRENT_ANIMATION = isLeftSide ? FairyAnimations.LeftFlyForward : FairyAnimations.RightFlyForward;
                    fairyLWFSprite.QueueAnimation(CURRENT_ANIMATION, LWFAnimationClipType.Loop, 0, null, null);

                    LeanTween.moveLocal(gameObject, RIGHT_POS, DUR).setEase(LeanTweenType.easeInOutSine).setOnComplete(() =>
                    {
                        FlyInFairy(false);
                    }); // move

                    // Same fly-off handling as the fat loop: it marks FlyingAway, moves 3 units
                    // past RIGHT_POS, then hides the sprite.
                    if (timeToFlyAwayForJAY)
                    {
                        fairyState = FairyState.FlyingAway;
                        LeanTween.moveLocal(gameObject, (RIGHT_POS + new Vector3(-3f, 0f, 0f)), DUR).setEase(LeanTweenType.easeInOutSine).setOnComplete(() =>
                        {
                            fairyState = FairyState.FlownAway;
                            fairyLWFSprite.gameObject.SetActive(false);

                        }); // move
                    }

                    yield return new WaitForSeconds(DUR - DUR2);
                    CURRENT_ANIMATION = isLeftSide ? FairyAnimations.FlyDown : FairyAnimations.FlyDownRight;
                    fairyLWFSprite.QueueAnimation(CURRENT_ANIMATION, LWFAnimationClipType.PlayOnce, 0, null, () =>
                    {
                        CURRENT_ANIMATION = isLeftSide ? FairyAnimations.RightFlyForward : FairyAnimations.LeftFlyForward;
                        fairyLWFSprite.QueueAnimation(CURRENT_ANIMATION, LWFAnimationClipType.PlayOnce, 0, null, null);

                    });
                }
                else
                {
                    CURRENT_ANIMATION = isLeftSide ? FairyAnimations.RightFlyForward : FairyAnimations.LeftFlyForward;
                    fairyLWFSprite.QueueAnimation(CURRENT_ANIMATION, LWFAnimationClipType.Loop, 0, null, null);

                    LeanTween.moveLocal(gameObject, LEFT_POS, DUR).setEase(LeanTweenType.easeInOutSine).setOnComplete(() =>
                    {
                        FlyInFairy(true);
                    }); // move

                    if (timeToFlyAwayForJAY)
                    {
                        fairyState = FairyState.FlyingAway;
                        LeanTween.moveLocal(gameObject, (LEFT_POS + new Vector3(3f, 0f, 0f)), DUR).setEase(LeanTweenType.easeInOutSine).setOnComplete(() =>
                        {
                            fairyState = FairyState.FlownAway;
                            fairyLWFSprite.gameObject.SetActive(false);

                        }); // move
                    }

                    // Same turn timing as the fat loop, 6.0 - 1.7 = 4.3 s into the pass.
                    yield return new WaitForSeconds(DUR - DUR2);
                    CURRENT_ANIMATION = isLeftSide ? FairyAnimations.FlyDownRight : FairyAnimations.FlyDown;
                    fairyLWFSprite.QueueAnimation(CURRENT_ANIMATION, LWFAnimationClipType.PlayOnce, 0, null, () =>
                    {
                        CURRENT_ANIMATION = isLeftSide ? FairyAnimations.LeftFlyForward : FairyAnimations.RightFlyForward;
                        fairyLWFSprite.QueueAnimation(CURRENT_ANIMATION, LWFAnimationClipType.PlayOnce, 0, null, null);

                    });
                }
            }
        }
    }


    /// <summary>
    /// The parameter hides the field of the same name. The sprite is looked up by the reward's enum
    /// string, so the sprite collection needs an entry for each reward passed here.
    /// </summary>
    void ShowSkillIcon(FairyReward fairyReward)
    {
        float IMPACT_TIME = 1.3f;


        skillIconSprite.gameObject.SetActive(true);


        skillIconSprite.SetSprite(fairyReward.GetEnumString());

        // The icon rises to (0, 1, -0.1) over 1.3 s and fades through an AutoSineFadeSprite that
        // this call adds.
        GHTool.MoveToLocal(skillIconSprite.gameObject, new Vector3(0f, 1f, -0.1f), IMPACT_TIME, 0f, LeanTweenType.easeOutSine, null);

        AutoSineFadeSprite autoSineFadeSprite = skillIconSprite.gameObject.AddComponent<AutoSineFadeSprite>();
        autoSineFadeSprite.cyclesPerSecond = 0.1f;
        autoSineFadeSprite.Reset();

        float SKILL_ICON_SCALE = 1.0f;
        if (fairyReward == FairyReward.ActiveSkillBurstDamage ||
        fairyReward == FairyReward.ActiveSkillCritBoost ||
        fairyReward == FairyReward.ActiveSkillHandMidas ||
        fairyReward == FairyReward.ActiveSkillHelperBoost ||
        fairyReward == FairyReward.ActiveSkillShadowClone ||
        fairyReward == FairyReward.ActiveSkillTapBoost)
        {
            // Active-skill icons are drawn at 0.6 scale. Perk icons keep the full 1.0.
            SKILL_ICON_SCALE = 0.6f;
        }

        
        skillIconSprite.scale = new Vector3(SKILL_ICON_SCALE, SKILL_ICON_SCALE, SKILL_ICON_SCALE);
    }
}
