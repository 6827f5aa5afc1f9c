/*
 * Progress page for the world championship special event. Signal_OnShow resets the shown values,
 * drops handlers from an earlier event when the active event has changed, registers OnEventUpdate
 * and OnEventEnd once per event, and fills labels, timer, tickets, stage text, avatar, flag and
 * points. It may also create the auto info popup, which Update shows on its next run. Avatar
 * loading goes through SpriteCacheManager callbacks, and avatarUrl holds the URL of the latest
 * request so that late replies for other URLs are ignored. OnEventEnd and OnEventUpdate send the
 * player to reward pages when the event finishes.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

public class UIWCProgressPage : UISpecialEventProgressPage {

    [SerializeField]
    private LocalizedText stageTf;

    [SerializeField]
    private GameObject footerBarTicketsGO;

    [SerializeField]
    private Image footerBarTicketsImage;

    [SerializeField]
    private Text footerBarTicketsCount;

    [SerializeField]
    private AnimatedTextUpdater pointCount;
    [SerializeField]
    private WclCountryRankPanel rankPanel;

    [Header("User Section")]
    [SerializeField]
    private Image userAvatar;
    [SerializeField]
    private Image userFlag;
    [SerializeField]
    private GameObject loadingAvatar;
    private string avatarUrl;
    /// <summary>
    /// Set in SetupUser when the user name has the guest prefix.
    /// </summary>
    private bool isGuest;

    [SerializeField]
    UIWCprogressInfo progressInfoAutoPopupPrefab;

    /// <summary>
    /// One-shot flag: set when the auto popup is created and cleared by Update once that popup's
    /// OnShow has run.
    /// </summary>
    bool showPopup;
    UIWCprogressInfo popupRef;

    protected void Awake()
    {
        // The handler adds the new points to the stored winnings before animating the counter.
        Manager<WclManager>.Get().OnUserScoredPoints += OnUserScoredPoints;
    }

    private void OnUserScoredPoints(int extraPoints)
    {
        // The target is the stored winnings plus the points just scored; for example, winnings of
        // 120 and 30 extra points animate to 150.
        pointCount.AnimateIntegerCounter((int)Manager<WclManager>.Get().userData.winnings + extraPoints, 0);
    }

    protected override void Signal_OnShow(UIPage page)
    {
        // Shows the loading spinner and clears the counters before anything is filled.
        ResetData();

        // The enter popup is found by GameObject name and closed, so it does not stay stacked over
        // this page.
        if (UIManager.Instance.FrontPopup != null && UIManager.Instance.FrontPopup.gameObject.name == "SpecialEventEnterPopup")
        {
            UIManager.Instance.PopPopup();
        }

        // The active event is compared by reference. When it has changed, the old handlers are
        // removed and setupedUi, registered and so are reset, so colors and subscriptions are
        // redone for the new event.
        if(Manager<SpecialEventsManager>.Get().GetActiveEvent(false) != activeEvent)
        {
            if (activeEvent != null)
            {
                activeEvent.OnEventStateUpdated -= OnEventUpdate;
                activeEvent.OnEventEnd -= OnEventEnd;
            }
            setupedUi = false;
            registered = false;
            so = null;
        }

        // AnimateEntrance is set to true again near the end of this method, so later shows animate
        // unless other code clears it first.
        if (UISpecialEventProgressPage.AnimateEntrance)
        {
            anim.Play("Starting");
            GameAudioManager.Instance.PlaySoundDelayed("menu_big_panel_close", 0.2f);
        }
        else
        {
            anim.Play("Idle");
        }

        activeEvent = Manager<SpecialEventsManager>.Get().GetActiveEvent(false);
        so = Manager<SpecialEventsManager>.Get().GetEventRamData(activeEvent.thisEventId).data;

        UIBackgroundController.Instance.logoCanvasGroup.gameObject.SetActive(false);

        // registered makes sure the handlers are added only once per event, however often the page
        // is shown.
        if (!registered)
        {
            registered = true;
            activeEvent.OnEventStateUpdated += OnEventUpdate;
            activeEvent.OnEventEnd += OnEventEnd;
        }

        showPopup = false;
        // The popup is only created here; Update calls its OnShow on the next frame and then
        // records the shown state through SetWorldChampionshipAutoOpenPopup.
        if (Manager<UserPlayerPrefsHandler>.Get().GetWorldChampionshipAutoOpenPopup())
        {
            showPopup = true;

            popupRef = Instantiate(progressInfoAutoPopupPrefab, transform);
            popupRef.gameObject.SetActive(true);
        }

        eventName.SetLocalizationId(activeEvent.thisEvent.nameId);

        chooseLabel.SetLocalizationId("special_event_choose_next_match");

        // In the last-chance state the timer is hidden and a fixed label is shown instead.
        if (activeEvent.IsInLastChanceState())
        {
            endLabel.SetLocalizationId("pom_lastchance");
            endTimer.gameObject.SetActive(false);
        }
        else
        {
            endLabel.SetLocalizationId("special_event_ends_in");
            endTimer.SetRemainigTime(activeEvent.secsToUIEnd);

            if(!endTimer.gameObject.activeSelf)
            {
                endTimer.gameObject.SetActive(true);
            }
        }

        int ticketCount = Manager<WclManager>.Get().GetTicketsQuantity();

        // Zero tickets still shows the footer with "0"; only a negative count hides it.
        if (ticketCount >= 0)
        {
            if(!footerBarTicketsGO.activeInHierarchy)
            {
                footerBarTicketsGO.SetActive(true);
            }

            footerBarTicketsCount.text = ticketCount.ToString();
        }
        else
        {
            if (footerBarTicketsGO.activeInHierarchy)
            {
                footerBarTicketsGO.SetActive(false);
            }
        }

        footerBarTicketsImage.sprite = Manager<UIData>.Get().GetSpecialEventTicketIcon();


        specialEventProgressPanel.Setup(false);

        // Theme colors from so are applied once per event until the reset above clears setupedUi.
        if (!setupedUi)
        {
            SetupUi();
        }

        SetupUser();

        UISpecialEventProgressPage.AnimateEntrance = true;
        // Input is turned back on here, so it recovers after the badge disables it before opening
        // the enter popup.
        UIRoot.InputsEnabled = true;

        if (logo != null)
        {
            logo.gameObject.SetActive(false);
        }

        string tag = Manager<SpecialEventsManager>.Get().GetActiveEvent(false).thisEvent.customEventTag;
        // Only the two phase tags get a stage label; any other tag leaves the label blank.
        if (tag == "world_group_phase")
        {
            stageTf.SetLocalizationId("world_group_phase");
        }
        else if(tag == "world_final_phase")
        {
            stageTf.SetLocalizationId("world_final_phase");
        }
        else
        {
            stageTf.text = string.Empty;
        }

        rankPanel.gameObject.SetActive(true);
    }

    private void ResetData()
    {
        pointCount.SetIntegerCounter(0);
        isGuest = false;
        avatarUrl = string.Empty;
        stageTf.text = string.Empty;
        footerBarTicketsCount.text = string.Empty;
        // The spinner stays until an avatar callback hides it, and the flag stays hidden until
        // SetupUser sets its sprite.
        loadingAvatar.SetActive(true);
        userFlag.gameObject.SetActive(false);
    }

    void SetupUser()
    {
        PlayerData.UserData playerData = PlayerData.Instance.userData;
        string category = SpriteCacheManager.TEMPORARY_CATEGORY;

        avatarUrl = ServerConnection.Instance.GetAvatarUrl(playerData.id, ServerConnection.AvatarUrlSizeTier.Small);
        // Guest users get the default avatar URL and the permanent cache category instead of their
        // own small avatar.
        if (playerData.user_name.StartsWith(ServerConnection.Instance.guestPrefix))
        {
            isGuest = true;
            avatarUrl = ServerConnection.Instance.GetDefaultAvatarUrl();
            category = SpriteCacheManager.PERMANENT_CATEGORY;
        }
        // The id is compared with the current user's id read again from PlayerData.Instance; when
        // they match, the permanent cache category is used.
        if (playerData.id.Equals(PlayerData.Instance.userData.id))
        {
            category = SpriteCacheManager.PERMANENT_CATEGORY;
        }
        // The callbacks receive a later result; the sprite returned here is used at once if it is
        // there.
        Sprite userAvatarSprite = SpriteCacheManager.Instance.GetSpriteFromCache(avatarUrl, category, OnAvatarReceived, OnAvatarFailedReceived);

        // The check uses Unity object truth, so both a null and a destroyed sprite fall back to
        // the default avatar.
        if (!userAvatarSprite)
        {
            userAvatar.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
        }
        else
        {
            userAvatar.sprite = userAvatarSprite;
        }

        userFlag.sprite = Manager<UIData>.Get().GetCountryFlagSprite(Manager<WclManager>.Get().userCountry.country_code);
        userFlag.gameObject.SetActive(true);

        // Points are set without animation; only OnUserScoredPoints animates the counter.
        pointCount.SetIntegerCounter((int)Manager<WclManager>.Get().userData.winnings);
    }

    private void SetupUi()
    {
        if (logoBgs != null)
        {
            foreach (Image b in logoBgs)
            {
                b.color = so.LogoBgColor;
            }
        }
        eventName.color = so.Text1Color;
        eventName.GetComponent<Outline>().effectColor = so.TextOutline;

        chooseLabel.color = so.Text1Color;
        chooseLabel.GetComponent<Outline>().effectColor = so.TextOutline;

        endLabel.color = so.Text1Color;
        endTimer.GetComponent<Text>().color = so.Text2Color;

        setupedUi = true;
    }

    public override void Signal_OnInfoRelease()
    {
        // Taps are ignored while input is invalid or disabled.
        if (!UIRoot.IsInputValid)
        {
            return;
        }
        if (!UIRoot.InputsEnabled)
        {
            return;
        }
        GameAudioManager.Instance.PlaySound("click");
        UIManager.Instance.PushPopup("wcInfoPopup");
    }

    public void Signal_OnUserClick()
    {
        UIRoot.Instance.ShowUserInfoPanel(PlayerData.Instance.userData.id);
    }

    //------------------------------------------------------------------------------------------------
    public void Signal_OnAutoInfoPopupClose()
    {
        // Called by UIWCprogressInfo once its close animation is done; destroys the instance made
        // in Signal_OnShow.
        Destroy(popupRef.gameObject);
        popupRef = null;
    }

    public void OnEventEnd(object sender, EventArgs e)
    {
        // While the page is hidden, nothing happens and the handlers stay subscribed.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // If a visible event remains, the end-reward page is shown without the collect option and
        // asked to send its server request; otherwise the page goes back.
        if (Manager<SpecialEventsManager>.Get().HasVisibleEvent())
        {
            string rewardPageName = Manager<CustomViewManager>.Get().GetSpecialEventEndRewardPageName(Manager<SpecialEventsManager>.Get().GetVisibleEvent().thisEvent.customEventTag);
            if (!string.IsNullOrEmpty(rewardPageName))
            {
                UIWCEndRewardPage endRewardPage = UIManager.Instance.GetPage(rewardPageName).GetComponent<UIWCEndRewardPage>();
                endRewardPage.ShowCollect = false;
                endRewardPage.SetVisibleEvent(Manager<SpecialEventsManager>.Get().GetVisibleEvent().thisEvent);
                UIWCEndRewardPage.SendServerRequest = true;
                UIManager.Instance.GoToPage(rewardPageName);
            }
        }
        else
        {
            Signal_OnBackRelease();
        }

        // Unsubscribing and clearing registered here means the next show subscribes again for
        // whatever event is active then.
        if (activeEvent != null)
        {
            activeEvent.OnEventStateUpdated -= OnEventUpdate;
            activeEvent.OnEventEnd -= OnEventEnd;
        }
        registered = false;
        activeEvent = null;
    }

    public void OnEventUpdate(object sender, EventArgs e)
    {
        // The states are checked in a fixed order: last chance, then ongoing, then UI-ended.
        if (Manager<SpecialEventsManager>.Get().HasActiveEvent())
        {
            if (activeEvent.IsInLastChanceState())
            {
                endLabel.SetLocalizationId("pom_lastchance");
                endTimer.gameObject.SetActive(false);
            }
            else if (activeEvent.IsInOngoingState(true))
            {
                endLabel.SetLocalizationId("special_event_ends_in");
                endTimer.SetRemainigTime(activeEvent.secsToUIEnd);

                if(!endTimer.gameObject.activeSelf)
                {
                    endTimer.gameObject.SetActive(true);
                }
            }
            else if (activeEvent.IsInUIEndedState())
            {
                endLabel.SetLocalizationId("special_event_ended_label");
                endTimer.gameObject.SetActive(false);

                // The page changes only when this page is on screen; it goes to the event's buffer
                // reward page, or to MainPage when no buffer page is set.
                if (gameObject.activeInHierarchy)
                {
                    string customEventName = Manager<SpecialEventsManager>.Get().GetActiveEvent(false).thisEvent.customEventTag;
                    string bufferRewardPageName = Manager<CustomViewManager>.Get().GetSpecialEventBufferRewardPageName(customEventName);
                    if (!string.IsNullOrEmpty(bufferRewardPageName))
                    {
                        UIManager.Instance.GoToPage(bufferRewardPageName);
                    }
                    else
                    {
                        UIManager.Instance.GoToPage("MainPage");
                    }
                }
            }
        }
    }

    void OnAvatarReceived(Sprite avatarSprite, string requestedUrl)
    {
        // A reply for an older request, for example from before the page was shown again, is
        // dropped so it cannot replace the newer avatar.
        if (avatarUrl != requestedUrl)
        {
            return;
        }

        userAvatar.sprite = avatarSprite;

        userAvatar.gameObject.SetActive(true);
        if (loadingAvatar != null)
        {
            loadingAvatar.SetActive(false);
        }
    }

    void OnAvatarFailedReceived(string requestedUrl)
    {
        // Same stale-reply check as OnAvatarReceived; a matching failure shows the default avatar.
        if (avatarUrl != requestedUrl)
        {
            return;
        }

        userAvatar.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
        userAvatar.gameObject.SetActive(true);
        if (loadingAvatar != null)
        {
            loadingAvatar.SetActive(false);
        }
    }

    private void Update()
    {
        // Runs every frame, so the page leaves as soon as no event is active.
        if (Manager<SpecialEventsManager>.Get().GetActiveEvent(false) == null)
        {
            Signal_OnBackRelease();
        }

        if(showPopup)
        {
            showPopup = false;
            // Runs once per show: the flag is cleared before the popup is filled and the shown
            // state is recorded.
            popupRef.OnShow(activeEvent.thisEvent.nameId, activeEvent.thisEvent.customEventTag);
            Manager<UserPlayerPrefsHandler>.Get().SetWorldChampionshipAutoOpenPopup();
        }
    }
}
