/*
 * Acts as the central UI hub: a MonoBehaviour singleton, set as Instance in Awake, that holds
 * scene references to pages, popups and panel GameObjects and offers paired Show and Remove
 * methods for them. Most Show methods activate a panel's GameObject and then call OnShow on its
 * component, and most Remove methods call OnHide and deactivate it, often only when it is
 * activeSelf. Panels report themselves through OnPanelActivation and OnPanelDeactivation, which
 * keep activePanelList; that list drives the particle order-in-layer maximum, GetFrontPanel and
 * the per-frame sibling indices written in Update. Bulk teardown methods hide groups of panels
 * when play or connection state changes. The class also raises score and goal events, gates input
 * through static flags and formats countdown times for display.
 */
using System;
using System.Collections.Generic;
using Soccer;
using Soccer.Targets;
using UnityEngine;
using UnityEngine.UI;

public class UIRoot : MonoBehaviour
{
    public static float loadingRotZ = 0.0f;
    public static bool AvoidChallenges;
    public Camera UICamera;
    /// <summary>
    /// Assigned to this component in Awake, and methods here reach the hub through it. If a second
    /// UIRoot wakes, it replaces the reference.
    /// </summary>
    public static UIRoot Instance;
    /// <summary>
    /// Found by path under RatioAdapter in Awake and hidden there. ActivateAlphaBG null-checks it
    /// before toggling.
    /// </summary>
    protected GameObject AlphaBG;
    [NonSerialized]
    public Camera UI3DCamera;
    public UIDebugPage DebugPage;
    public UIIngamePage IngamePage;
    public UITutorialIngamePage TutorialPage;
    public UIMatchMakingPage MatchMakingPage;
    public UICustomizePage CustomizePage;
    public UIMainPage MainPage;
    public UIHubPage HubPage;
    public UITiersPage TiersPage;
    public UIPlayWithFriendsPage PlayWithFriendsPage;
    public UIOpenBagPage OpenBagMenu;
    public UISpecialEventCupRewardPage SpecialEventCupReward;
    public UIWaitingPanel WaitingPanel;
    public UIRewardPage RewardPage;
    public UICareer3DPage Career3DPage;
    public UIShopScrollerPage ShopScrollerPage;
    public UIUserProfilePanel UserProfilePanel;
    public UISpecialEventCupPresentationPanel CupPresentationPanel;
    public UIWaitingDownloadPopup WaitingDownloadPopup;
    public UILeaderboardPopup leaderboardPopup;
    public GameObject RttItem;
    public GameObject FPSItem;
    public UIYesOrNoPopup yesOrNoPopup;
    public UISpecialEventEnterPopup specialEventEnterPopup;
    [SerializeField]
    private UIAchievementsMenu AchievementsPanel;
    /// <summary>
    /// Holds the panels that reported themselves active through OnPanelActivation. Awake replaces
    /// it with a new empty list, so any inspector contents are discarded at startup.
    /// </summary>
    public List<UIPanel> activePanelList;
    public GameObject continuePlayPanel;
    public GameObject infoSingleStatPanel;
    public GameObject waitingPanelGo;
    public GameObject waitingMiniPanelGo;
    public GameObject feedbackNegativeMessageGo;
    public GameObject acquisitionFeedbackGo;
    public GameObject acquisitionPackFeedbackGo;
    public GameObject feedbackMessageGo;
    public GameObject waitConnectionPanelGo;
    public GameObject networkErrorGo;
    public GameObject freeCashGo;
    public GameObject mainMoreGo;
    public GameObject ballsPanel;
    public GameObject ballsBonusPanel;
    public GameObject dailyBonusPanel;
    public GameObject promoBagProposePanel;
    public GameObject infoBallsPanel;
    public GameObject upgradeGamePanel;
    public GameObject creditsPanel;
    public GameObject languagePanel;
    public RectTransform promoPanelsRoot;
    public GameObject leaderboardInfoLeaguePanel;
    public GameObject leaderboardInfoPanel;
    public GameObject wheelPanel;
    public GameObject infoWheelPanel;
    public GameObject leaderboardLastResultsPanel;
    public GameObject competitionPrizePanel;
    public GameObject playWithFriendsPanel;
    public GameObject friendsInvitePanel;
    public GameObject facebookInviteLoginPanel;
    public GameObject fbInviteRewardPanel;
    public GameObject specialEventProgresspage;
    public GameObject cheatPanelPrefab;
    private GameObject cheatPanel;
    public GameObject giftingPanel;
    public GameObject sendGiftsPanel;
    public GameObject skillsPanel;
    public GameObject infoSkillsPanel;
    public GameObject infoTimedBagPanel;
    public GameObject timedBagDescriptionPanel;
    public GameObject shopBagsDescriptionPanel;
    public GameObject shopBallsDescriptionPanel;
    public GameObject careerTierPanel;
    public GameObject careerRefillPanel;
    public GameObject prizeAcquiredPanel;
    public GameObject userDataPanel;
    public UIPopup PausePopupInstance;
    public UIPopup QuitConfirmPopupInstance;
    public UIPopup OptionsIngamePopupInstance;
    public CareerHealthBarHandler careerHealthUI;
    public UIDebugConfigurationPage debugConfigurationPagePrefab;
    [Header("Videoads")]
    public Text rttLabel;
    public GameObject FlashEffectObj;

    [HideInInspector]
    public int MaxParticlesOrderInLayerAllowed = -1;
    /// <summary>
    /// Stores the sibling index of UIManager's FrontPopup. Update rewrites it each frame and sets
    /// it to -1 when there is no front popup.
    /// </summary>
    [HideInInspector]
    /// <summary>
    /// Check for UI particles
    /// </summary>
    public int SiblingIndexPopup = -1;
    /// <summary>
    /// Stores the largest sibling index among active panels whose avoidParticlesCheck is false.
    /// Update rewrites it each frame, and it stays -1 when no panel qualifies.
    /// </summary>
    [HideInInspector]
    /// <summary>
    /// Check for UI particles
    /// </summary>
    public int SiblingIndexPanel = -1;

    /// <summary>
    /// Accepts at most one input per distinct TimeManager.time value unless the master time source
    /// is paused. For example, at time 5.0 the first call stores 5.0 and returns true, a second
    /// call while time still reads 5.0 returns false, and input is accepted again once time moves
    /// past 5.0.
    /// </summary>
    public static bool IsInputValid
    {
        get
        {
            // While the master source is paused, every call passes and lastInputTime is left
            // untouched, so the throttle below does not apply.
            if (TimeManager.Instance.MasterSource.IsPaused)
            {
                return true;
            }

            float now = TimeManager.time;
            // The strict comparison rejects repeated calls at the same time value, and it also
            // rejects calls if time reads lower than the stored value.
            if (lastInputTime < now)
            {
                lastInputTime = now;
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Starts at -1 so that the first check at any time of zero or later passes.
    /// </summary>
    public static float lastInputTime = -1;

    public static bool IsIPhoneX
    {
        get
        {
            return false;
        }
    }

    public delegate void AddPlayerScoreEvent(TargetHit hitTarget);
    public delegate void AddGoalsEvent(bool isPlayer);
    public delegate void AddOpponentScoreEvent(TargetBase target, TargetPart part);

    public event AddPlayerScoreEvent PlayerScoreChanged;
    public event AddGoalsEvent GoalsChanged;
    public event AddOpponentScoreEvent OpponentScoreChanged;

    /// <summary>
    /// With no subscribers the event field is null, so the check turns the raise into a no-op
    /// instead of a null invocation. The two methods below follow the same pattern.
    /// </summary>
    public void SendPlayerScoreChangedEvent(TargetHit hitTarget)
    {
        if (PlayerScoreChanged != null)
        {
            PlayerScoreChanged(hitTarget);
        }
    }
    public void SendGoalsChangedEvent(Boolean isPlayer)
    {
        if (GoalsChanged != null)
        {
            GoalsChanged(isPlayer);
        }
    }

    public void SendOpponentScoreChangedEvent(TargetBase target, TargetPart part)
    {
        if (OpponentScoreChanged != null)
        {
            OpponentScoreChanged(target, part);
        }
    }

    public void OnConfigDataParsed()
    {
        tierImagesDownloadStarted = false;
    }

    /// <summary>
    /// Shows the User Profile Panel
    /// </summary>
    public void ShowUserProfile()
    {
        // While any of these three timed-bag tutorial states is active, the profile panel is not
        // opened at all.
        if (Manager<TutorialManager>.Get().IsInState(typeof(BeforeTimedBagsTutorial)) ||
            Manager<TutorialManager>.Get().IsInState(typeof(TimedBagsTutorial)) ||
            Manager<TutorialManager>.Get().IsInState(typeof(OpenTimedBagsTutorial)))
            return; // no need to show the profile here at the moment

        UserProfilePanel.gameObject.SetActive(true);
        UserProfilePanel.Signal_OnShow();
    }

    /// <summary>
    /// Remove the User Porfile Panel
    /// </summary>
    public void RemoveUserProfile(bool forced = false)
    {
        // Signals the back release with the forced flag before the GameObject is deactivated.
        // There is no active check, so this also runs when the panel is already hidden.
        UserProfilePanel.gameObject.GetComponent<UIUserProfilePanel>().Signal_OnBackRelease(forced);
        UserProfilePanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resets the reward page refreshing variables which control the behaviour once returned from the shop purchase.
    /// </summary>
    public void ResetRewardPageComingBackFromShop()
    {
        RewardPage.ResetComingBackFromShop();
    }

    /// <summary>
    /// If there is a RewardPage open and there is a
    /// server disconnection we need to close it forcefully
    /// because we may have been kicked by facebook and there is no server to send the reward request.
    /// </summary>
    public void ForceRewardPageClosing()
    {
        if (RewardPage.gameObject.activeInHierarchy)//if not closed
        {
            RewardPage.ForceClose();
        }
    }

    /// <summary>
    /// If there is a MatchMakingPage open and there is a
    /// server disconnection we need to close it forcefully
    /// because we may have been kicked by facebook and there is no server to send the reward request.
    /// </summary>
    public void ForceMatchMakingPageClosing()
    {
        if (MatchMakingPage.gameObject.activeInHierarchy) //if not closed
        {
            MatchMakingPage.ForceClose();
        }
    }

    /// <summary>
    /// Shows the Cup Presentation Popup
    /// </summary>
    public void ShowCupPresentation(SpecialEventCup cupType, int eventID, SpecialEventDataSO specialEventDataSO)
    {
        // Activates the panel first so its component is live when OnShow receives the cup, event
        // id and event data.
        CupPresentationPanel.gameObject.SetActive(true);
        CupPresentationPanel.OnShow(cupType, eventID, specialEventDataSO);
    }

    /// <summary>
    /// Removes the Cup Rpresentation Popup
    /// </summary>
    public void RemoveCupPresentation(bool force = false)
    {
        // Hiding runs only for a panel that is active in the hierarchy, and deactivating the
        // GameObject is left to the panel's OnHide. RemoveAllPanels instead calls OnHide(true)
        // without this check.
        if (CupPresentationPanel.gameObject.activeInHierarchy)
        {
            CupPresentationPanel.OnHide(force);
        }
    }

    /// <summary>
    /// Show Achi to see my data
    /// </summary>
    public void ShowAchievementsMenu(bool bShowingMyData = true, soccer.user_data kCustomData = null)
    {
        // The menu is configured before the popup is pushed, so it opens with either the local
        // user's data or the supplied kCustomData.
        AchievementsPanel.Configure(bShowingMyData, kCustomData);
        UIManager.Instance.PushPopup("AchievementsPanel");
    }

    /// <summary>
    /// Remove achi panel
    /// </summary>
    public void RemoveAchievementsMenu()
    {
        // Removes the popup from UIManager's stack by the same name that ShowAchievementsMenu
        // pushes.
        UIManager.Instance.RemovePopupFromStack("AchievementsPanel");
    }

    private Queue<Achievement> m_kAchiesToShowFeedback = new Queue<Achievement>();
    /// <summary>
    /// Queues the achievement for feedback.
    /// </summary>
    /// <param name="pAchi">Achi.</param>
    public void ShowAchievementFeedback(Achievement pAchi)
    {
        m_kAchiesToShowFeedback.Enqueue(pAchi);
    }
    private void ShowAchievementFeedbackInternal(Achievement pAchi)
    {
    }

    private void UpdateAchiesToShowFeedbacks()
    {
    }


    /// <summary>
    /// Shows the Yes or No popup
    /// </summary>
    public void ShowYesOrNo(string titleId, string descrId, string yesId, string noId, UIYesOrNoPopup.YesOrNoResponse callback)
    {
        // If the popup reference is not assigned, the request is silently dropped and the callback
        // is never invoked.
        if (yesOrNoPopup != null)
        {
            // Configuration receives the string ids and the callback before the popup is pushed
            // onto UIManager's stack.
            yesOrNoPopup.Configure(titleId, descrId, yesId, noId, callback);
            UIManager.Instance.PushPopup("YesOrNoPopup");
        }
    }

    public void ShowAchievementNotice(Achievement pAchi)
    {
    }
    private void ShowAchievementNoticeInternal(Achievement pAchi)
    {
    }

    private Queue<Achievement> m_kAchiesToShow = new Queue<Achievement>();
    private void UpdateAchiesToShow()
    {
        if (!GameManager.Instance.IsOffgame && !GameManager.CanShowAchiUI)
        {
            return;
        }

        if (m_kAchiesToShow.Count <= 0) return;
        Achievement pAchi = m_kAchiesToShow.Peek(); //to dequeue only when the popup is closed!
    }

    public void ShowWinNotice()
    {
    }

    public void ShowLooseNotice()
    {
    }

    /// <summary>
    /// Shows the CT management panel
    /// </summary>
    public void ShowCareerTierPanel(CareerStageData stageData)
    {
        // Activates the panel before OnShow so the component can use the stage data while enabled.
        careerTierPanel.SetActive(true);
        careerTierPanel.GetComponent<UICareerTierPanel>().OnShow(stageData);
    }

    // Hides the Career tier panel
    public void RemoveCareerTierPanel()
    {
        // The activeSelf guard keeps OnHide from running on a panel that is already closed. Most
        // Remove methods below share this pattern.
        if (careerTierPanel.activeSelf)
        {
            careerTierPanel.GetComponent<UICareerTierPanel>().OnHide();
            careerTierPanel.SetActive(false);
        }
    }

    // Show the Career refill panel
    public void ShowCareerRefillPanel(bool canShowVideoAdsOnclose = false)
    {
        // Activates the refill panel and calls OnShow, then stores whether video ads may be shown
        // on close.
        careerRefillPanel.SetActive(true);
        careerRefillPanel.GetComponent<UICareerRefillPanel>().OnShow();
        careerRefillPanel.GetComponent<UICareerRefillPanel>().CanShowVideoAds = canShowVideoAdsOnclose;
        // Blocks taps on the career 3D page while the refill panel is open. Either
        // RemoveCareerRefillPanel or RemoveVideoAdsCareerRefillPanel turns taps back on.
        UICareer3DPage.canTap = false;
    }

    // Hides the Career refill panel
    public void RemoveCareerRefillPanel()
    {
        if (careerRefillPanel.activeSelf)
        {
            careerRefillPanel.GetComponent<UICareerRefillPanel>().OnHide();
            careerRefillPanel.SetActive(false);
        }
        // Taps are re-enabled even when the panel was not active, so calling this method also
        // unblocks the career page after other paths.
        UICareer3DPage.canTap = true;
    }

    public void ShowPrizeAcquiredPanel()
    {
        prizeAcquiredPanel.SetActive(true);
        prizeAcquiredPanel.GetComponent<UIPrizeAcquiredPanel>().OnShow();
    }

    public void RemovePrizeAcquiredPanel()
    {
        if (prizeAcquiredPanel.activeSelf)
        {
            prizeAcquiredPanel.GetComponent<UIPrizeAcquiredPanel>().OnHide();
            prizeAcquiredPanel.SetActive(false);
        }
    }

    public void PlayFlashEffect()
    {
        // Turning the object off and on again restarts it even if a previous flash is still
        // visible. DisableAfterTimeout is then armed with a 0.3 timeout.
        FlashEffectObj.SetActive(false);
        FlashEffectObj.SetActive(true);
        FlashEffectObj.GetComponent<DisableAfterTimeout>().Init(0.3f);
    }

    public void ActivateAlphaBG(bool active)
    {
        // The null check lets this run safely if the AlphaBG lookup in Awake did not complete.
        if (AlphaBG != null)
        {
            AlphaBG.SetActive(active);
        }
    }

    /// <summary>
    /// Shows the LoadingSpinner popup
    /// </summary>
    public void ShowLoadingSpinnerPopup()
    {
        Instance.ShowWatchVideoPanel(UIWatchVideoPanel.States.LOADING);
    }

    public void HideLoadingSpinnerPopup()
    {
    }

    /// <summary>
    /// Shows the FreeCoins Feedback popup
    /// </summary>
    public void ShowFreeCoinsFeedbackPopup()
    {
        Instance.ShowWatchVideoPanel(UIWatchVideoPanel.States.REWARD);
    }

    /// <summary>
    /// Shows the FreeCoins Feedback popup
    /// </summary>
    public void ShowFreeCoinsNoVideoAvailableFeedbackPopup()
    {
        Instance.ShowWatchVideoPanel(UIWatchVideoPanel.States.NEGATIVE);
    }

    public void NofityFreeCoinsFinishedSuccessfully()
    {
    }

    /// <summary>
    /// Restore the Main Page once the video show is launched
    /// </summary>
    public void OnVideoLaunching()
    {
        // Remove popup to avoid back actions
        RemoveFreeCashPopup();
        // Clears the static input flag when a video starts. Nothing in this class sets it back to
        // true.
        InputsEnabled = false;
    }

    public void RefreshFreeCoinsVideoButton()
    {
    }

    /// <summary>
    /// Backing flag for InputsEnabled, which reads and writes it with no extra logic.
    /// </summary>
    public static bool inputsEnabled = true;
    public static bool InputsEnabled
    {
        get
        {
            return inputsEnabled;
        }

        set
        {
            inputsEnabled = value;
        }
    }

    /// <summary>
    /// Reports whether any panel has registered through OnPanelActivation and is still in the list.
    /// </summary>
    public bool IsPanelActive()
    {
        return activePanelList.Count > 0;
    }

    public List<UIPanel> GetActivePanelList() {
        return this.activePanelList;
    }

    /// <summary>
    /// Registration ignores duplicates, so a panel that reports activation twice is listed once and
    /// the maximum is not changed again.
    /// </summary>
    public void OnPanelActivation(UIPanel panel)
    {
        if (!activePanelList.Contains(panel))
        {
            activePanelList.Add(panel);
            // The maximum only needs to grow here. Shrinking it requires the full scan done on
            // deactivation.
            if (panel.particlesOrderInLayerAllowed > MaxParticlesOrderInLayerAllowed)
            {
                MaxParticlesOrderInLayerAllowed = panel.particlesOrderInLayerAllowed;
            }
        }
    }

    public void OnPanelDeactivation(UIPanel panel)
    {
        // Removing a panel that is not in the list is a no-op, but the maximum is still
        // recomputed.
        activePanelList.Remove(panel);
        // A full recompute is needed because the removed panel may have held the maximum. With
        // panels at 5 and 10, removing the 10 panel leaves 5, and removing the last panel resets
        // it to -1.
        UpdateMaxParticlesOrderInLayerAllowed();
    }

    /// <summary>
    /// Gets the panel at the frontend of the hierarchy
    /// </summary>
    public UIPanel GetFrontPanel(bool onlyPanelWithInputs)
    {
        // Picks the active panel with the largest sibling index, optionally only among panels with
        // hasInputs set, and returns null when none qualifies.
        UIPanel panelToReturn = null;
        // Because the search starts at 0 and uses a strict comparison, a candidate needs a sibling
        // index above 0, and on equal indices the earlier list entry is kept.
        int panelToReturnSiblingIdx = 0;
        for (int i = 0, iEnd = activePanelList.Count; i < iEnd; ++i)
        {
            UIPanel panel = activePanelList[i];
            if (!onlyPanelWithInputs || panel.hasInputs)
            {
                int panelSiblingIdx = panel.transform.GetSiblingIndex();
                if (panelSiblingIdx > panelToReturnSiblingIdx)
                {
                    panelToReturnSiblingIdx = panelSiblingIdx;
                    panelToReturn = panel;
                }
            }
        }
        return panelToReturn;
    }

    /// <summary>
    /// Shows the AcquisitionFeedback panel with no money
    /// </summary>
    public void ShowAcquisitionFeedback(string title, string descr, int productIdx = 0)
    {
        // The static Setup call stores the texts before the GameObject is activated, so the popup
        // has its data when it is enabled and shown.
        UIAcquisitionFeedbackPopup.Setup(title, descr, productIdx);
        acquisitionFeedbackGo.SetActive(true);
        UIAcquisitionFeedbackPopup acquisitionFeedbackPopup = acquisitionFeedbackGo.GetComponent<UIAcquisitionFeedbackPopup>();
        if (acquisitionFeedbackPopup != null)
        {
            // Clears any extra callback left over from an earlier show.
            // AddAcquisitionExtraCallback and AddAcquisitionCustomCallback therefore have to be
            // called after this method, or their callback is wiped.
            acquisitionFeedbackPopup.SetExtraCallback(null);
            acquisitionFeedbackPopup.OnShow();
        }
    }

    /// <summary>
    /// Shows the AcquisitionFeedback panel
    /// </summary>
    public void ShowAcquisitionFeedback(string title, string descr, int amount, bool isGold, int productIdx = 0, bool updateWallet = true)
    {
        // This overload also passes the amount, currency kind and wallet-update flag to the static
        // Setup before activation. Otherwise the show order matches the first overload.
        UIAcquisitionFeedbackPopup.Setup(title, descr, amount, isGold, productIdx, updateWallet);
        acquisitionFeedbackGo.SetActive(true);
        UIAcquisitionFeedbackPopup acquisitionFeedbackPopup = acquisitionFeedbackGo.GetComponent<UIAcquisitionFeedbackPopup>();
        if (acquisitionFeedbackPopup != null)
        {
            acquisitionFeedbackPopup.SetExtraCallback(null);
            acquisitionFeedbackPopup.OnShow();
        }
    }

    public void ShowRewardedLinksFeedback_Prize(int rewardAmount, bool isCash)
    {
        string title = LocalizationManager.Instance.GetLocaleString("rewardedlinks_title");
        string descr = LocalizationManager.Instance.GetLocaleString("rewardedlinks_prizedescription");

        // Uses the amount overload, passing isCash as its isGold argument and 2 as the product
        // index.
        ShowAcquisitionFeedback(title, descr, rewardAmount, isCash, 2);
    }

    public void ShowRewardedLinksFeedBack_AlreadyCollected()
    {
        string title = string.Empty;
        string descr = LocalizationManager.Instance.GetLocaleString("rewardedlinks_alreadycollected");
        Instance.ShowFeedbackMessage(title, descr);
    }

    public void ShowRewardedLinksFeedBack_Expired()
    {
        string title = string.Empty;
        string descr = LocalizationManager.Instance.GetLocaleString("rewardedlinks_expired");
        Instance.ShowFeedbackMessage(title, descr);
    }

    private bool hasToShareOnFacebookAcquisition = false;
    private string messageToShare;
    public void PrepareShareForFacebookAcquisition(bool isMessageToShare, string message, string context)
    {
        // Stores the share request and message for OnFacebookAcquisitionExtraCallback to consume
        // after the acquisition popup runs its extra callback.
        hasToShareOnFacebookAcquisition = isMessageToShare;
        messageToShare = message;
    }
    public void AddAcquisitionExtraCallback()
    {
        // Hooks the share step onto the single-product acquisition popup. It must follow
        // ShowAcquisitionFeedback, which resets the callback to null.
        acquisitionFeedbackGo.GetComponent<UIAcquisitionFeedbackPopup>().SetExtraCallback(OnFacebookAcquisitionExtraCallback);
    }

    public void AddAcquisitionCustomCallback(Action callback)
    {
        // Registers the same callback on both the single-product and the pack feedback popups, so
        // whichever of them closes next can run it.
        acquisitionFeedbackGo.GetComponent<UIAcquisitionFeedbackPopup>().SetExtraCallback(callback);
        acquisitionPackFeedbackGo.GetComponent<UIAcquisitionPackFeedback>().SetExtraCallback(callback);
    }

    public void OnFacebookAcquisitionExtraCallback()
    {
        // Posts only when a share was prepared, the login realm is facebook and the SDK reports a
        // logged-in user. Otherwise the prepared state is left as it is.
        if (hasToShareOnFacebookAcquisition && PlayerData.Instance.loginData.realm == soccer.create_session.realm_enum.facebook && SoccerFacebook.Instance.IsLoggedIn)
        {
            // The flag is cleared before the feed call, so invoking the callback again does not
            // post the same message twice.
            hasToShareOnFacebookAcquisition = false;

            SoccerFacebook.SafeFeed(messageToShare, delegate(bool success)
            {
                // The stored message is cleared when the feed completes, whether the post
                // succeeded or not.
                this.messageToShare = string.Empty;
            });
        }
    }

    /// <summary>
    /// Hides the AcquisitionFeedback panel
    /// </summary>
    public void RemoveAcquisitionFeedback()
    {
        // Calls OnHide and deactivates the popup without checking activeSelf first, so OnHide also
        // runs on an already hidden popup.
        acquisitionFeedbackGo.GetComponent<UIAcquisitionFeedbackPopup>().OnHide();
        acquisitionFeedbackGo.SetActive(false);
    }

    public void ShowAcquisitionPackFeedback(string purchaseId, List<soccer.user_info_update> products)
    {
        // The pack popup is activated, its extra callback is cleared and OnShow receives the
        // products, in that order. Like the single-product popup, any custom callback has to be
        // added afterwards.
        acquisitionPackFeedbackGo.SetActive(true);
        acquisitionPackFeedbackGo.GetComponent<UIAcquisitionPackFeedback>().SetExtraCallback(null);
        acquisitionPackFeedbackGo.GetComponent<UIAcquisitionPackFeedback>().OnShow(purchaseId, products, null);
    }

    public void RemoveAcquisitionPackFeedback()
    {
        if (acquisitionPackFeedbackGo.activeSelf)
        {
            acquisitionPackFeedbackGo.GetComponent<UIAcquisitionPackFeedback>().OnHide();
            acquisitionPackFeedbackGo.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the info for a single stat info panel
    /// </summary>
    public void ShowInfoSingleStatPanel(Soccer.Skill currSkill)
    {
        infoSingleStatPanel.SetActive(true);
        infoSingleStatPanel.GetComponent<UIInfoSingleStat>().OnShow(currSkill);
    }

    /// <summary>
    /// Remove the InfoSingleStatPanel
    /// </summary>
    public void RemoveInfoSingleStatPanel()
    {
        if (infoSingleStatPanel.activeSelf)
        {
            infoSingleStatPanel.GetComponent<UIInfoSingleStat>().OnHide();
            infoSingleStatPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the credit loss panel
    /// </summary>
    public void ShowContinuePlayPanel()
    {
        continuePlayPanel.SetActive(true);
        continuePlayPanel.GetComponent<UIContinuePlayPanel>().OnShow();
    }

    // Remove the credit loss panel
    public void RemoveContinuePlayPanel()
    {
        if (continuePlayPanel.activeSelf)
        {
            continuePlayPanel.GetComponent<UIContinuePlayPanel>().OnHide();
            continuePlayPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the managing balls panel
    /// </summary>
    public void ShowBallsPanel()
    {
        ballsPanel.SetActive(true);
         ballsPanel.GetComponent<UIBallsPanel>().OnShow();
    }

    // Hides Balls Panel
    public void RemoveBallsPanel()
    {
        if (ballsPanel.activeSelf)
        {
            ballsPanel.GetComponent<UIBallsPanel>().OnHide();
            ballsPanel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the Balls Bonus Panel
    /// </summary>
    public void ShowBallsBonusPanel()
    {
        ballsBonusPanel.SetActive(true);
        ballsBonusPanel.GetComponent<UIBallsBonusPanel>().OnShow();
    }

    // Hides Balls Bonus Panel
    public void RemoveBallsBonusPanel()
    {
        if (ballsBonusPanel.activeSelf)
        {
            ballsBonusPanel.GetComponent<UIBallsBonusPanel>().OnHide();
            ballsBonusPanel.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Shows the WaitingPanel panel
    /// </summary>
    public void ShowWaitingPanel(string msg, bool showBG = true, float visibilityDelay = 0.0f)
    {
        // Setup stores the message, background flag and visibility delay before activation, then
        // OnShow runs on the now active panel.
        waitingPanelGo.GetComponent<UIWaitingPanel>().Setup(msg, showBG, visibilityDelay);
        waitingPanelGo.SetActive(true);
        waitingPanelGo.GetComponent<UIWaitingPanel>().OnShow();
    }

    /// <summary>
    /// Hides the WaitingPanel panel
    /// </summary>
    public void RemoveWaitingPanel()
    {
        if (waitingPanelGo.activeSelf)
        {
            waitingPanelGo.GetComponent<UIWaitingPanel>().OnHide();
            waitingPanelGo.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the (Mini)WaitingPanel panel
    /// </summary>
    public void ShowWaitingMiniPanel(string msg, int priority = 0)
    {
        // During practice gameplay or while ToTheBitterEndOngoing is set, the mini waiting panel
        // is not shown.
        if (GameManager.Instance.IsInPracticeGameplay || Manager<GameplayManager>.Get().ToTheBitterEndOngoing)
        {
            return;
        }

        // The priority is handed to the panel's OnShow, and the same message string can later be
        // passed to RemoveWaitingMiniPanel(string).
        waitingMiniPanelGo.SetActive(true);
        waitingMiniPanelGo.GetComponent<UIWaitingMiniPanel>().OnShow(msg, priority);
    }

    public bool IsWaitingMiniPanelActive()
    {
        return waitingMiniPanelGo.activeSelf;
    }

    /// <summary>
    /// Hides the (Mini)WaitingPanel panel
    /// </summary>
    public void RemoveWaitingMiniPanel()
    {
        // Only calls OnHide. The GameObject's active state is not changed here, which leaves it to
        // UIWaitingMiniPanel. IsWaitingMiniPanelActive reads that active state.
        waitingMiniPanelGo.GetComponent<UIWaitingMiniPanel>().OnHide();
    }

    public void RemoveWaitingMiniPanel(string str)
    {
        waitingMiniPanelGo.GetComponent<UIWaitingMiniPanel>().OnHide(str);
    }

    public void ShowFeedbackNegativeMessage(string msg)
    {
        // The argument is treated as a locale key and resolved here. ShowFeedbackMessage, by
        // contrast, expects text that is already localized.
        UIFeedbackNegativeMessage.Setup(LocalizationManager.Instance.GetLocaleString(msg));
        feedbackNegativeMessageGo.SetActive(true);
        feedbackNegativeMessageGo.GetComponent<UIFeedbackNegativeMessage>().OnShow();
    }

    public void RemoveFeedbackNegativeMessage()
    {
        feedbackNegativeMessageGo.GetComponent<UIFeedbackNegativeMessage>().OnHide();
        feedbackNegativeMessageGo.SetActive(false);
    }

    public void ShowFeedbackMessage(string title, string msg, float bgAlpha = 0.58f, System.Action pFun = null)
    {
        // The optional pFun action is stored by the static Setup along with the texts, and the
        // background alpha defaults to 0.58.
        UIFeedbackMessage.Setup(title, msg, pFun);
        feedbackMessageGo.SetActive(true);
        feedbackMessageGo.GetComponent<UIFeedbackMessage>().OnShow(bgAlpha);
    }

    public void RemoveFeedbackMessage()
    {
        feedbackMessageGo.SetActive(false);
    }

    /// <summary>
    /// Shows the WaitConnection panel
    /// </summary>
    public void ShowWaitConnectionPanel(bool comingFromLogin = false)
    {
        waitConnectionPanelGo.SetActive(true);
        // Sets the login-origin flag after activation but before OnShow, so OnShow reads the value
        // passed in.
        waitConnectionPanelGo.GetComponent<UIWaitConnectionPanel>().comingFromLogin = comingFromLogin;
        waitConnectionPanelGo.GetComponent<UIWaitConnectionPanel>().OnShow();
    }

    /// <summary>
    /// Hides the WaitConnection panel
    /// </summary>
    public void RemoveWaitConnectionPanel()
    {
        waitConnectionPanelGo.GetComponent<UIWaitConnectionPanel>().OnHide();
        waitConnectionPanelGo.SetActive(false);
    }

    public void ShowUnlockPanel(List<int> itemIdList)
    {
    }

    public void RemoveUnlockPanel()
    {
    }

    /// <summary>
    /// Shows the Daily Bonus panel
    /// </summary>
    public void ShowDailyBonusPanel(string title, string descr, int amount, bool isGold, int productIdx = 0)
    {
        // The bonus data is stored statically before the panel is enabled, matching the
        // acquisition popup's order.
        UIDailyBonusPanel.Setup(title, descr, amount, isGold, productIdx);
        dailyBonusPanel.SetActive(true);
        dailyBonusPanel.GetComponent<UIDailyBonusPanel>().OnShow();
    }

    public void RemoveDailyBonusPanel()
    {
        dailyBonusPanel.SetActive(false);
    }

    /// <summary>
    /// Shows the Promo Bag Propose panel
    /// </summary>
    public void ShowPromoBagProposePanel(BagData.BagCategory bagCategory)
    {
        // Stores the bag category statically before activation, then calls OnShow.
        UIPromoBagPropose.Setup(bagCategory);
        promoBagProposePanel.SetActive(true);
        promoBagProposePanel.GetComponent<UIPromoBagPropose>().OnShow();
    }

    public void RemovePromoBagProposePanel()
    {
        promoBagProposePanel.SetActive(false);
    }

    public void ShowGiftPanel(string title, string descr, string btnLabel, string productId, System.Action<string> btnCallback)
    {
    }

    public void ShowGiftPanel(string title, string descr, string btnLabel, Sprite productSprite, System.Action<string> btnCallback)
    {
    }

    public void RemoveGiftPanel()
    {
    }

    /// <summary>
    /// Shows the InfoBallsPanel
    /// </summary>
    public void ShowInfoBallsPanel()
    {
        infoBallsPanel.SetActive(true);
        infoBallsPanel.GetComponent<UIInfoBalls>().OnShow();
    }

    /// <summary>
    /// Hides the InfoBallsPanel
    /// </summary>
    public void RemoveInfoBallsPanel()
    {
        infoBallsPanel.SetActive(false);
    }

    public void ShowUnlockGameplayPanel(string title, string unlocked_descr, string gameplay_name)
    {
    }

    public void RemoveUnlockGameplayPanel()
    {
    }

    /// <summary>
    /// Shows the UpgradePanel
    /// </summary>
    public void ShowUpgradeGamePanel(bool skippable, string _title, string _descr, string _bottom_descr, int _amount, bool _isGold = true, int _productIdx = 0)
    {
        upgradeGamePanel.SetActive(true);
        upgradeGamePanel.GetComponent<UIUpgradeGamePanel>().OnShow(skippable, _title, _descr, _bottom_descr, _amount, _isGold, _productIdx);
    }

    /// <summary>
    /// Hides the UpgradePanel
    /// </summary>
    public void RemoveUpgradeGamePanel()
    {
        upgradeGamePanel.SetActive(false);
    }

    /// <summary>
    /// Shows the Credits Panel
    /// </summary>
    public void ShowCreditsPanel()
    {
        creditsPanel.SetActive(true);
        creditsPanel.GetComponent<UICredits>().OnShow();
    }

    /// <summary>
    /// Hides the Credits Panel
    /// </summary>
    public void RemoveCreditsPanel()
    {
        creditsPanel.SetActive(false);
    }

    /// <summary>
    /// Shows the Language Panel
    /// </summary>
    public void ShowLanguagePanel()
    {
        languagePanel.SetActive(true);
        languagePanel.GetComponent<UILanguagePanel>().OnShow();
    }

    /// <summary>
    /// Hides the Language Panel
    /// </summary>
    public void RemoveLanguagePanel()
    {
        if (languagePanel.activeSelf)
        {
            languagePanel.GetComponent<UILanguagePanel>().OnHide();
            languagePanel.SetActive(false);
        }
    }

    /// <summary>
    /// Hides the Cheat panel
    /// </summary>
    public void HideCheatPanel()
    {
        if (cheatPanel != null)
        {
            cheatPanel.SetActive(false);
        }
    }

    public void ShowServiceMessagePanel(string title, string msg)
    {
    }

    public void RemoveServiceMessagePanel()
    {
    }

    /// <summary>
    /// Shows the Leaderboard League Info Panel
    /// </summary>
    public void ShowLeaderboardInfoLeaguePanel()
    {
        leaderboardInfoLeaguePanel.SetActive(true);
        leaderboardInfoLeaguePanel.GetComponent<UILeaderboardInfoLeaguePanel>().OnShow();
    }

    /// <summary>
    /// Hides the Leaderboard League Info Panel
    /// </summary>
    public void RemoveLeaderboardInfoLeaguePanel()
    {
        if (leaderboardInfoLeaguePanel.activeSelf)
        {
            leaderboardInfoLeaguePanel.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the Leaderboard Info Panel
    /// </summary>
    public void ShowLeaderboardInfoPanel(UILeaderboardPopup.LeaderboardCategories leaderboardCategory)
    {
        leaderboardInfoPanel.SetActive(true);
        leaderboardInfoPanel.GetComponent<UILeaderboardInfoPanel>().OnShow(leaderboardCategory);
    }

    /// <summary>
    /// Hides the Leaderboard Info Panel
    /// </summary>
    public void RemoveLeaderboardInfoPanel()
    {
        if (leaderboardInfoPanel.activeSelf)
        {
            leaderboardInfoPanel.SetActive(false);
        }
    }

    public void ShowMinigamesPanel(bool NoEnterAnim = false)
    {
    }

    public void RemoveMinigamesPanel()
    {
    }

    /// <summary>
    /// Shows the LeaderboardLastResults Panel
    /// </summary>
    public void ShowLeaderboardLastResultsPanel(UILeaderboardPopup.LeaderboardCategories cat)
    {
        leaderboardLastResultsPanel.SetActive(true);
        leaderboardLastResultsPanel.GetComponent<UILeaderboardLastResults>().OnShow(cat);
    }

    /// <summary>
    /// Hides the LeaderboardLastResults Panel
    /// </summary>
    public void RemoveLeaderboardLastResultsPanel()
    {
        if (leaderboardLastResultsPanel.activeSelf)
        {
            leaderboardLastResultsPanel.GetComponent<UILeaderboardLastResults>().OnHide();
            leaderboardLastResultsPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the competition gold prizes panel
    /// </summary>
    public void ShowCompetitionPrizePanel(List<soccer.leaderboard_result> leaderboardResults)
    {
        competitionPrizePanel.SetActive(true);
        competitionPrizePanel.GetComponent<UICompetitionPrizePanel>().OnShow(leaderboardResults);
    }

    /// <summary>
    /// Remove the competition gold prizes panel
    /// </summary>
    public void RemoveCompetitionPrizePanel()
    {
        if (competitionPrizePanel.activeSelf)
        {
            competitionPrizePanel.GetComponent<UICompetitionPrizePanel>().OnHide();
            competitionPrizePanel.SetActive(false);
        }

    }

    public void ShowLeaguePromoPanel(int leagueIdx)
    {
    }

    public void RemoveLeaguePromoPanel()
    {


    }

    /// <summary>
    /// Shows the WheelPanel panel
    /// </summary>
    public void ShowWheelPanel()
    {
        wheelPanel.SetActive(true);
         wheelPanel.GetComponent<UIWheelPanel>().OnShow();
    }

    /// <summary>
    /// Hides the WheelPanel panel
    /// </summary>
    public void RemoveWheelPanel()
    {
        if (wheelPanel.activeSelf)
        {
            wheelPanel.GetComponent<UIWheelPanel>().OnHide();
            wheelPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the InfoWheelPanel panel
    /// </summary>
    public void ShowInfoWheelPanel(bool freeSpin)
    {
        infoWheelPanel.SetActive(true);
        infoWheelPanel.GetComponent<UIInfoWheelPanel>().OnShow(freeSpin);
    }

    /// <summary>
    /// Hides the InfoWheelPanel panel
    /// </summary>
    public void RemoveInfoWheelPanel()
    {
        if (infoWheelPanel.activeSelf)
        {
            infoWheelPanel.GetComponent<UIInfoWheelPanel>().OnHide();
            infoWheelPanel.SetActive(false);
        }
    }

    public void ShowLikeFacebookPanel()
    {
    }

    public void RemoveLikeFacebookPanel()
    {
    }

    /// <summary>
    /// Shows the FacebookInviteLogin panel
    /// </summary>
    public void ShowFacebookInviteLoginPanel()
    {
        facebookInviteLoginPanel.SetActive(true);
        facebookInviteLoginPanel.GetComponent<UIFacebookInviteLoginPanel>().OnShow();
    }

    /// <summary>
    /// Hides the FacebookInviteLogin panel
    /// </summary>
    public void RemoveFacebookInviteLoginPanel()
    {
        if (facebookInviteLoginPanel.activeSelf)
        {
            facebookInviteLoginPanel.GetComponent<UIFacebookInviteLoginPanel>().OnHide();
            facebookInviteLoginPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the FacebookInviteReward panel
    /// </summary>
    public void ShowFacebookInviteRewardPanel(List<soccer.referral_reward_info> friendsInviteRewardList)
    {
        fbInviteRewardPanel.SetActive(true);
        fbInviteRewardPanel.GetComponent<UIFacebookInviteRewardPanel>().OnShow(friendsInviteRewardList);
    }

    /// <summary>
    /// Hides the FacebookInviteReward panel
    /// </summary>
    public void RemoveFacebookInviteRewardPanel()
    {
        if (fbInviteRewardPanel.activeSelf)
        {
            fbInviteRewardPanel.GetComponent<UIFacebookInviteRewardPanel>().OnHide();
            fbInviteRewardPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the PlayWihFriends panel
    /// </summary>
    public void ShowPlayWithFriendsPanel()
    {
        playWithFriendsPanel.SetActive(true);
        playWithFriendsPanel.GetComponent<UIPlayWithFriendsPanel>().OnShow();
    }

    /// <summary>
    /// Hides the PlayWihFriends panel
    /// </summary>
    public void RemovePlayWithFriendsPanel()
    {
        if (playWithFriendsPanel.activeSelf)
        {
            playWithFriendsPanel.GetComponent<UIPlayWithFriendsPanel>().OnHide();
            playWithFriendsPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the FriendsInvite panel
    /// </summary>
    public void ShowFriendsInvitePanel(string origin)
    {
        friendsInvitePanel.SetActive(true);
        friendsInvitePanel.GetComponent<UIFriendsInvitePanel>().OnShow(origin);
    }

    /// <summary>
    /// Hides the FriendsInvite panel
    /// </summary>
    public void RemoveFriendsInvitePanel()
    {
        if (friendsInvitePanel.activeSelf)
        {
            friendsInvitePanel.GetComponent<UIFriendsInvitePanel>().OnHide();
            friendsInvitePanel.SetActive(false);
        }
    }

    public void ShowUpgradeInfoPanel()
    {
    }

    public void RemoveUpgradeInfoPanel()
    {
    }

    public void ShowWatchVideoPanel(UIWatchVideoPanel.States state, int prizeAmount = 0)
    {
        SoccerVideoAds.Instance.ResetPortraitOrientation();
	}

	/// <summary>
	/// Resets the portrait orientation of the video ads.
	/// </summary>
	public void RemoveWatchVideoPanel()
	{
        SoccerVideoAds.Instance.ResetPortraitOrientation();
	}

    /// <summary>
    /// Shows the UserInfo panel
    /// </summary>
    public void ShowUserInfoPanel(string userId)
    {
        userDataPanel.SetActive(true);
        userDataPanel.GetComponent<UIUserDataPanel>().OnShow(userId);
    }

    /// <summary>
    /// Hides the UserInfo panel
    /// </summary>
    public void RemoveUserInfoPanel(bool forced = false)
    {
        // The close-release signal, carrying the forced flag, runs before deactivation and without
        // an active check, the same as RemoveUserProfile.
        userDataPanel.GetComponent<UIUserDataPanel>().Signal_OnCloseRelease(forced);
        userDataPanel.SetActive(false);
    }

    public soccer.user_data ShowUserInfoPanelForBot(soccer.BotRequiredInformations botInfo, GameManager.GameplayTypes gameplayType, ServerConnection.EndGameStatus endGameStatus, TierData tier, soccer.user_data botUserData)
    {
        // Activates the panel and returns the user data produced by OnShowForBot for the given bot
        // information, gameplay type, end status and tier.
        userDataPanel.SetActive(true);
        return userDataPanel.GetComponent<UIUserDataPanel>().OnShowForBot(botInfo, gameplayType, endGameStatus, tier, botUserData);
    }

    public void RemoveSpecialEventProgressPage()
    {
        // Signals the page to hide and deactivates it unconditionally. The bulk teardown methods
        // call this whether or not the page is open.
        specialEventProgresspage.GetComponent<UISpecialEventProgressPage>().Signal_OnHide();
        specialEventProgresspage.SetActive(false);
    }

    public void OnSpecialEventEndReward()
    {
        // An active event takes precedence over a merely visible one. If neither exists, or the
        // event has no custom end-reward page name, nothing happens.
        if (Manager<SpecialEventsManager>.Get().HasActiveEvent())
        {
            ActiveEventState eventActive = Manager<SpecialEventsManager>.Get().GetActiveEvent(false);
            string customPageName = Manager<CustomViewManager>.Get().GetSpecialEventEndRewardPageName(eventActive.thisEvent.customEventTag);
            if (!string.IsNullOrEmpty(customPageName))
            {
                // The page's collect state and the static reward flags are set before GoToPage, so
                // the page opens showing the award as received but not yet consumed, with no
                // server request pending.
                UIWCEndRewardPage rewardPage = UIManager.Instance.GetPage(customPageName).GetComponent<UIWCEndRewardPage>();
                rewardPage.ShowCollect = true;
                UIWCEndRewardPage.SendServerRequest = false;
                UIWCEndRewardPage.AwardReceived = true;
                UIWCEndRewardPage.AwardConsumed = false;
                // In the active-event branch the visible event is passed to the page only when one
                // exists, whereas the visible-event branch below always passes it.
                if (Manager<SpecialEventsManager>.Get().HasVisibleEvent())
                {
                    VisibleEventState visibleEventState = Manager<SpecialEventsManager>.Get().GetVisibleEvent();
                    rewardPage.SetVisibleEvent(visibleEventState.thisEvent);
                }
                UIManager.Instance.GoToPage(customPageName);
            }
        }
        else if (Manager<SpecialEventsManager>.Get().HasVisibleEvent())
        {
            VisibleEventState visibleEvent = Manager<SpecialEventsManager>.Get().GetVisibleEvent();
            string customPageName = Manager<CustomViewManager>.Get().GetSpecialEventEndRewardPageName(visibleEvent.thisEvent.customEventTag);

            if (!string.IsNullOrEmpty(customPageName))
            {
                UIWCEndRewardPage rewardPage = UIManager.Instance.GetPage(customPageName).GetComponent<UIWCEndRewardPage>();
                rewardPage.ShowCollect = true;
                UIWCEndRewardPage.SendServerRequest = false;
                UIWCEndRewardPage.AwardReceived = true;
                UIWCEndRewardPage.AwardConsumed = false;
                rewardPage.SetVisibleEvent(visibleEvent.thisEvent);
                UIManager.Instance.GoToPage(customPageName);
            }
        }
    }

    public void ShowGiftingPanel()
    {
    }

    public void RemoveGiftingPanel()
    {
    }

    /// <summary>
    /// Shows the SendGift panel
    /// </summary>
    public void ShowSendGiftsPanel(bool requestingGift = false)
    {
        sendGiftsPanel.SetActive(true);
        sendGiftsPanel.GetComponent<UISendGiftsPanel>().OnShow(requestingGift);
    }

    /// <summary>
    /// Hides the SendGift panel
    /// </summary>
    public void RemoveSendGiftsPanel()
    {
        if (sendGiftsPanel.activeSelf)
        {
            sendGiftsPanel.GetComponent<UISendGiftsPanel>().OnHide();
            sendGiftsPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the Skills panel
    /// </summary>
    public void ShowSkillsPanel(Soccer.Skill skill = null)
    {
        skillsPanel.SetActive(true);
         skillsPanel.GetComponent<UISkillsPanel>().OnShow(skill);
    }

    /// <summary>
    /// Hides the Skills panel
    /// </summary>
    public void RemoveSkillsPanel()
    {
        if (skillsPanel.activeSelf)
        {
            skillsPanel.GetComponent<UISkillsPanel>().OnHide();
            skillsPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the InfoSkills panel
    /// </summary>
    public void ShowInfoSkillsPanel(bool isTutorial)
    {
        infoSkillsPanel.SetActive(true);
        infoSkillsPanel.GetComponent<UIInfoSkills>().OnShow(isTutorial);
    }

    /// <summary>
    /// Hides the InfoSkills panel
    /// </summary>
    public void RemoveInfoSkillsPanel()
    {
        if (infoSkillsPanel.activeSelf)
        {
            infoSkillsPanel.GetComponent<UIInfoSkills>().OnHide();
            infoSkillsPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the infoTimedBagPanel panel
    /// </summary>
    public void ShowInfoTimedBagPanel(TimedBag bag, UITimedBagItem timeBagItem)
    {
        // During the timed-bags tutorial at step 1, opening this panel advances the tutorial by
        // one step.
        if (Manager<TutorialManager>.Get().IsInState(typeof(TimedBagsTutorial)) && Manager<TutorialManager>.Get().IsInStep(1))
            Manager<TutorialManager>.Get().Step(); // lock the main page input!

        // Sets exiting on the main page while this panel is open. RemoveInfoTimedBagPanel clears
        // it again even if the panel was not active.
        MainPage.exiting = true;
        infoTimedBagPanel.SetActive(true);
        infoTimedBagPanel.GetComponent<UIInfoTimedBagsPanel>().OnShow(bag, timeBagItem);
    }

    /// <summary>
    /// Hides the info timed bag panel
    /// </summary>
    public void RemoveInfoTimedBagPanel()
    {
        // At step 2 of the same tutorial, closing the panel re-enters the tutorial state and then
        // advances it. The tutorial check runs before the panel's own activeSelf check.
        if (Manager<TutorialManager>.Get().IsInState(typeof(TimedBagsTutorial)) && Manager<TutorialManager>.Get().IsInStep(2))
        {
            Manager<TutorialManager>.Get().GoToState(typeof(TimedBagsTutorial));
            Manager<TutorialManager>.Get().Step();
        }

        MainPage.exiting = false;
        if (infoTimedBagPanel.activeSelf)
        {
            infoTimedBagPanel.GetComponent<UIInfoTimedBagsPanel>().OnHide();
            infoTimedBagPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the TimedBagDescriptionPanel panel
    /// </summary>
    public void ShowTimedBagDescriptionPanel()
    {
        timedBagDescriptionPanel.SetActive(true);
        timedBagDescriptionPanel.GetComponent<UITimedBagsDescriptionPanel>().OnShow();
    }

    /// <summary>
    /// Hides the TimedBagDescriptionPanel panel
    /// </summary>
    public void RemoveTimedBagDescriptionPanel()
    {
        if (timedBagDescriptionPanel.activeSelf)
        {
            timedBagDescriptionPanel.GetComponent<UITimedBagsDescriptionPanel>().OnHide();
            timedBagDescriptionPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the ShopBagsDescriptionPanel panel
    /// </summary>
    public void ShowShopBagsDescriptionPanel(ProductData data)
    {
        shopBagsDescriptionPanel.SetActive(true);
        shopBagsDescriptionPanel.GetComponent<UIShopBagsDescriptionPanel>().OnShow(data);
    }

    /// <summary>
    /// Shows the ShopBallsDescriptionPanel panel
    /// </summary>
    public void ShowShopBallsDescriptionPanel(int cardIdx)
    {
        // The balls description does not open while the bags description panel or the open-bag
        // menu is active.
        if (!shopBagsDescriptionPanel.activeSelf && !OpenBagMenu.gameObject.activeSelf)
        {
            shopBallsDescriptionPanel.SetActive(true);
            shopBallsDescriptionPanel.GetComponent<UIShopBallsDescriptionPanel>().OnShow(cardIdx);
        }
    }

    /// <summary>
    /// Hides the ShopBagsDescriptionPanel panel
    /// </summary>
    public void RemoveShopBagsDescriptionPanel()
    {
        if (shopBagsDescriptionPanel.activeSelf)
        {
            shopBagsDescriptionPanel.GetComponent<UIShopBagsDescriptionPanel>().OnHide();
            shopBagsDescriptionPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Hides the ShopBallsDescriptionPanel panel
    /// </summary>
    public void RemoveShopBallsDescriptionPanel()
    {
        if (shopBallsDescriptionPanel.activeSelf)
        {
            shopBallsDescriptionPanel.GetComponent<UIShopBallsDescriptionPanel>().OnHide();
            shopBallsDescriptionPanel.SetActive(false);
        }
    }

    public void ShowTimedBagsPanel()
    {
    }

    public void RemoveTimedBagsPanel()
    {
    }

    public void ShowSkillsInvitePanel()
    {
    }

    public void RemoveSkillsInvitePanel()
    {
    }

    public void ShowVideoAdsCareerRefillPanel()
    {
    }

    public void RemoveVideoAdsCareerRefillPanel()
    {
        // Re-enables career page taps in the same way as RemoveCareerRefillPanel.
        UICareer3DPage.canTap = true;
    }

    /// <summary>
    /// Converts a number of seconds to a time string with format 00'h' 00'm' (understood as hours and minutes)
    /// </summary>
    public static string SecondsToTimeString(float time)
    {
        // Negative inputs are clamped to zero. For example, -10 becomes 0 and produces only a
        // seconds part of 00.
        time = Mathf.Max(time, 0.0f);

        // Splits the time into parts. For 3725 seconds, Seconds is 3725 % 60 = 5, Minutes is
        // floor(3725 / 60) = 62, then Hours is floor(62 / 60) = 1 and Minutes becomes 62 % 60 = 2.
        int Seconds = Mathf.FloorToInt(time) % 60;
        int Minutes = Mathf.FloorToInt(time / 60.0f);
        int Hours = Mathf.FloorToInt(Minutes / 60.0f);
        Minutes = Minutes % 60;

        string strResult = string.Empty;
        string supportString = string.Empty;
        // From one hour upward the seconds are dropped, and the minute part is zero-padded and
        // left out when it is 0. For 3725, '$' is replaced by 1 in the hour template and by 02 in
        // the minute template. For 3605, only the hour part plus a trailing space remains.
        if (Hours > 0)
        {
            supportString = LocalizationManager.Instance.GetLocaleString("time_hour_text");
            supportString = supportString.Replace("$", Hours.ToString());
            strResult += supportString + " ";

            if (Minutes > 0)
            {
                supportString = LocalizationManager.Instance.GetLocaleString("time_minute_text");
                supportString = supportString.Replace("$", (Minutes > 9 ? Minutes.ToString() : "0" + Minutes.ToString()));
                strResult += supportString + " ";
            }
        }
        else
        {
            // Under an hour, the minute part uses the single-minute template and is skipped at
            // zero, while seconds are always appended and padded. For example, 65 gives 01 and 05,
            // and 42 gives just 42.
            if (Minutes > 0)
            {
                supportString = LocalizationManager.Instance.GetLocaleString("time_minute_single_text");
                supportString = supportString.Replace("$", (Minutes > 9 ? Minutes.ToString() : "0" + Minutes.ToString()));
                strResult += supportString + " ";
            }

            supportString = LocalizationManager.Instance.GetLocaleString("time_second_text");
            supportString = supportString.Replace("$", (Seconds > 9 ? Seconds.ToString() : "0" + Seconds.ToString()));
            strResult += supportString;
        }

        return strResult;
    }

    public static string SecondsToTimeStringCapital(float time)
    {
        time = Mathf.Max(time, 0.0f);

        // Uses the same split as SecondsToTimeString, but the result is built from fixed uppercase
        // suffixes with no localization and no zero padding.
        int Seconds = Mathf.FloorToInt(time) % 60;
        int Minutes = Mathf.FloorToInt(time / 60.0f);
        int Hours = Mathf.FloorToInt(Minutes / 60.0f);
        Minutes = Minutes % 60;

        if (Hours > 0)
        {
            // Exactly whole hours print the hours alone, so 3600 gives 1H. Otherwise seconds are
            // ignored, so 3725 gives 1H 2MIN and 3605 gives 1H 0MIN.
            if (Minutes <= 0 && Seconds <= 0)
                return Hours.ToString() + "H";
            return Hours.ToString() + "H " + Minutes.ToString() + "MIN";
        }
        else
        {
            // Under an hour with at least one minute, both parts are shown, so 65 gives 1M 5SEC.
            if (Minutes > 0)
            {
                return Minutes.ToString() + "M " + Seconds.ToString() + "SEC";
            }
        }

        // Under a minute only the seconds are shown, so 42 gives 42SEC, and a negative input gives
        // 0SEC.
        return Seconds.ToString() + "SEC";
    }

    /// <summary>
    /// Shows the NetworkError panel
    /// </summary>
    public void ShowNetworkError(UINetworkError.NetworkErrorTypes networkErrorType)
    {
        // Clears the resume-from-pause flag first so that a later resume does not follow the
        // paused path while the error is up.
        ServerConnection.resumeFromPause = false;
        // If a game is in progress, a game_hide request is sent before the client state is changed
        // below.
        if (ServerConnection.Instance.CurrentState == ClientState.Playing)
        {
            soccer.req Req = new soccer.req();
            Req.type = soccer.req.type_enum.game_hide;
            ServerConnection.Instance.SendRequest(Req, GameManager.BotEnabled, true); ;
        }

        // NETWORK_NOT_REACHABLE keeps the current client state. Every other error type forces
        // ClientState.Offline.
        if (networkErrorType != UINetworkError.NetworkErrorTypes.NETWORK_NOT_REACHABLE)
        {
            ServerConnection.Instance.CurrentState = ClientState.Offline;
        }

        // Both reconnection-keeping flags are dropped, so the shop and spin-and-win flows no
        // longer hold a reconnection while the error shows.
        ServerConnection.Instance.keepReconnectionOnShop = false;
        ServerConnection.Instance.keepReconnectionOnSpinAndWin = false;

        // The error type is stored statically before activation, so the error panel can read it
        // once enabled and in OnShow.
        UINetworkError.NetworkErrorType = networkErrorType;
        networkErrorGo.SetActive(true);
        networkErrorGo.GetComponent<UINetworkError>().OnShow();
    }

    /// <summary>
    /// Hides the NetworkError panel
    /// </summary>
    public void RemoveNetworkErrorPanel()
    {
        networkErrorGo.SetActive(false);

    }

    /// <summary>
    /// Shows the UIFreeCash panel
    /// </summary>
    public void ShowFreeCashPopup()
    {
        freeCashGo.SetActive(true);
        freeCashGo.GetComponent<UIFreeCashPopup>().OnShow();
    }

    /// <summary>
    /// Hides the UIFreeCash panel
    /// </summary>
    public void RemoveFreeCashPopup()
    {
        freeCashGo.SetActive(false);

    }

    /// <summary>
    /// Shows the UIMainMore panel
    /// </summary>
    public void ShowMainMorePopup()
    {
        mainMoreGo.SetActive(true);
        mainMoreGo.GetComponent<UIMainMorePopup>().OnShow();
    }

    /// <summary>
    /// Hides the UIMainMore panel
    /// </summary>
    public void RemoveMainMorePopup()
    {
        mainMoreGo.SetActive(false);

    }

    /// <summary>
    /// Updates the Max particle UI order in layer allowed
    /// </summary>
    private void UpdateMaxParticlesOrderInLayerAllowed()
    {
        // The maximum starts again from -1, so an empty list leaves it at -1. Otherwise the scan
        // keeps the largest panel value.
        MaxParticlesOrderInLayerAllowed = -1; //reset
        for (int i = 0, iEnd = activePanelList.Count; i < iEnd; ++i)
        {
            UIPanel panel = activePanelList[i];
            int panelOrderInLayer = panel.particlesOrderInLayerAllowed;
            if (panelOrderInLayer > MaxParticlesOrderInLayerAllowed)
            {
                MaxParticlesOrderInLayerAllowed = panelOrderInLayer;
            }
        }
    }

    #region Unity callbacks
    private void Awake()
    {
        // Instance is assigned before any lookup, so other components that wake later can already
        // reach this hub.
        Instance = this;
        // The 3D UI camera is found under the UIManager's transform by name and starts inactive.
        UI3DCamera = Manager<UIManager>.Get().transform.Find("UI3DCamera").GetComponent<Camera>();
        UI3DCamera.gameObject.SetActive(false);
        AlphaBG = transform.Find("RatioAdapter/AlphaBG").gameObject;
        // The alpha background is found by path and starts hidden, and the active panel list
        // starts empty.
        AlphaBG.SetActive(false);
        activePanelList = new List<UIPanel>();

        // The particle camera is found next to this object, under its parent, and starts inactive
        // with its active flag cleared.
        StartParticleCamera();
    }

	private void Start()
	{
        // Every hub panel is hidden at startup so that no panel remains visible from the scene's
        // saved state. The RTT and FPS items are hidden as well.
        RemoveAllPanels();
        RttItem.SetActive(false);
        FPSItem.SetActive(false);
        // Subscribes to customization download state changes through
        // CustomizationDownloadsManager.
        CustomizationDownloadsManager.Get().OnDownloadStateChanged += CustomizationDownloadsManager_OnDownloadStateChanged;
	}

    void Update()
    {
        UpdateAchiesToShow();
        UpdateAchiesToShowFeedbacks();
        // Each frame both indices are reset to -1 and recomputed, so they reflect only the popup
        // and panels that are present now.
        SiblingIndexPopup = -1;
        if (UIManager.Instance.FrontPopup != null)
        {
            SiblingIndexPopup = UIManager.Instance.FrontPopup.transform.GetSiblingIndex();
        }
        SiblingIndexPanel = -1;

        if (Instance.IsPanelActive())
        {
            for (int i = 0; i < Instance.activePanelList.Count; i++)
            {
                UIPanel uiPanel = Instance.activePanelList[i];
                // Panels that set avoidParticlesCheck do not count toward SiblingIndexPanel.
                if (!uiPanel.avoidParticlesCheck)
                {
                    SiblingIndexPanel = Mathf.Max(SiblingIndexPanel, uiPanel.transform.GetSiblingIndex());
                }
            }
        }
    }
    #endregion

    protected Camera particleCamera;
    protected bool particleCameraActive = false;
    public void StartParticleCamera()
    {
        // Requires a sibling named UIParticleCamera under this object's parent.
        // particleCameraActive records whether the camera should currently be shown.
        particleCamera = transform.parent.Find("UIParticleCamera").GetComponent<Camera>();
        particleCamera.gameObject.SetActive(false);
        particleCameraActive = false;
    }

    public void ActivateParticleCamera()
    {
        particleCamera.gameObject.SetActive(true);
        // Setting the flag here lets PauseParticleCamera and UnpauseParticleCamera tell a
        // deliberately shown camera from one that is simply off.
        particleCameraActive = true;
    }

    public void DeActivateParticleCamera()
    {
        particleCamera.gameObject.SetActive(false);
        particleCameraActive = false;
    }

    public void PauseParticleCamera()
    {
        // Pausing hides the camera but keeps particleCameraActive true, so UnpauseParticleCamera
        // can bring it back. When the camera was never activated, or was deactivated, both calls
        // do nothing.
        if (particleCameraActive)
        {
            particleCamera.gameObject.SetActive(false);
        }
    }

    public void UnpauseParticleCamera()
    {
        if (particleCameraActive)
        {
            particleCamera.gameObject.SetActive(true);
        }
    }

    public void RemoveMatchScoreNotice()
    {
    }

    /// <summary>
    /// Removes all panels created to only happen at challenge stage and be removed with a call
    /// The reason is because is more limitied than the call of RemoveAllPanels,
    /// This Method simply tells all popups/overlays that they are being forcefully removed
    /// </summary>
    public void RemoveAllPanelsForChallenge()
    {
        // Each active panel is told through SendMessage that it is being forcefully removed.
        // DontRequireReceiver lets panels without an OnForcedRemove handler pass silently.
        for (int i = 0, iEnd = activePanelList.Count; i < iEnd; ++i)
        {
            UIPanel panel = activePanelList[i];
            panel.gameObject.SendMessage("OnForcedRemove", SendMessageOptions.DontRequireReceiver);
        }
        // Asks every object under UIManager to refresh through UpdateInterface, again without
        // requiring a receiver, before the full panel teardown.
        UIManager.Instance.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);
        RemoveAllPanels();
    }

    /// <summary>
    /// Hides and removes every hub panel
    /// </summary>
    public void RemoveAllPanels()
    {
        // Deactivates the panels directly, which bypasses their OnHide calls and the activeSelf
        // guards that the individual Remove methods use.
        mainMoreGo.gameObject.SetActive(false);
        AchievementsPanel.gameObject.SetActive(false);
        waitConnectionPanelGo.SetActive(false);
        continuePlayPanel.SetActive(false);
        infoSingleStatPanel.SetActive(false);
        waitingPanelGo.SetActive(false);
        waitingMiniPanelGo.SetActive(false);
        acquisitionFeedbackGo.SetActive(false);
        acquisitionPackFeedbackGo.SetActive(false);
        feedbackNegativeMessageGo.SetActive(false);
        feedbackMessageGo.SetActive(false);
        networkErrorGo.SetActive(false);
        freeCashGo.SetActive(false);
        dailyBonusPanel.SetActive(false);
        promoBagProposePanel.SetActive(false);
        infoBallsPanel.SetActive(false);
        ballsBonusPanel.SetActive(false);
        upgradeGamePanel.SetActive(false);
        creditsPanel.SetActive(false);
        languagePanel.SetActive(false);
        leaderboardInfoLeaguePanel.SetActive(false);
        leaderboardInfoPanel.SetActive(false);
        leaderboardLastResultsPanel.SetActive(false);
        competitionPrizePanel.SetActive(false);
        wheelPanel.SetActive(false);
        infoWheelPanel.SetActive(false);
        playWithFriendsPanel.SetActive(false);
        friendsInvitePanel.SetActive(false);
        SoccerFacebook.Instance.HideFBLikeButton();
        facebookInviteLoginPanel.SetActive(false);
        fbInviteRewardPanel.SetActive(false);
        sendGiftsPanel.SetActive(false);
        skillsPanel.SetActive(false);
        infoSkillsPanel.SetActive(false);
        careerTierPanel.SetActive(false);
        careerRefillPanel.SetActive(false);
        ballsPanel.SetActive(false);
        infoTimedBagPanel.SetActive(false);
        timedBagDescriptionPanel.SetActive(false);
        shopBagsDescriptionPanel.SetActive(false);
        shopBallsDescriptionPanel.SetActive(false);
        prizeAcquiredPanel.SetActive(false);
        UserProfilePanel.gameObject.SetActive(false);
        // The cup presentation is hidden with force through its own OnHide instead of being
        // deactivated like the other panels.
        CupPresentationPanel.OnHide(true);
        RemoveMatchScoreNotice();

        // SoccerPromotions is null-checked before its promo panels are unloaded. PromoManager's
        // panels are then removed through its Instance.
        SoccerPromotions soccerPromotions = SoccerPromotions.Instance;
        if (soccerPromotions != null)
        {
            soccerPromotions.UnloadAllPromoPanel();
        }
        PromoManager.Instance.RemoveAllPromoPanels();
    }

    /// <summary>
    /// Remove every panel not supported by offline mode
    /// </summary>
    public void RemovePanelsOfflineMode()
    {
        // Runs the guarded Remove methods, so each open panel gets its OnHide or close signal, and
        // closed panels are mostly left alone.
        RemoveWaitingMiniPanel();
        RemoveWaitConnectionPanel();
        RemoveWheelPanel();
        RemoveGiftingPanel();
        RemoveSkillsPanel();
        RemoveContinuePlayPanel();
        RemoveInfoSingleStatPanel();
        RemoveBallsPanel();
        RemoveBallsBonusPanel();
        RemoveInfoTimedBagPanel();
        RemoveTimedBagDescriptionPanel();
        RemoveShopBagsDescriptionPanel();
        RemoveCareerRefillPanel();
        RemoveAchievementsMenu();
        RemoveUserProfile(true);
        RemoveUserInfoPanel(true);
        RemoveCupPresentation(true);
        RemoveSpecialEventProgressPage();
        ForceRewardPageClosing();
        ForceMatchMakingPageClosing();
        RemoveAllForSpecialEvents();
        // The special-event enter popup is force-closed only when it is active in the hierarchy.
        if (specialEventEnterPopup.gameObject.activeInHierarchy)
            specialEventEnterPopup.ForceClosing();
    }

    /// <summary>
    /// Remove every panel not supported by the connection lost popups
    /// </summary>
    public void RemovePanelsConnectionLost(bool forced)
    {
        RemoveFreeCashPopup();
        RemovePromoBagProposePanel();
        RemoveWaitingMiniPanel();
        // The waiting panel stays open while an in-app purchase is in progress. Every other
        // waiting and feedback popup is removed.
        if (!SoccerInApps.Instance.PurchaseIsInProgress)
        {
            RemoveWaitingPanel();
        }
        RemoveFeedbackNegativeMessage();
        RemoveFeedbackMessage();
        RemovePrizeAcquiredPanel();
        RemoveAcquisitionFeedback();
        RemoveWatchVideoPanel();
        RemoveCompetitionPrizePanel();
        RemoveUserInfoPanel(true);
        RemoveFriendsInvitePanel();
        RemoveFacebookInviteLoginPanel();
        RemoveFacebookInviteRewardPanel();
        RemoveCareerTierPanel();
        RemoveContinuePlayPanel();
        RemoveInfoSingleStatPanel();
        RemoveBallsPanel();
        RemoveBallsBonusPanel();
        RemoveInfoTimedBagPanel();
        RemoveTimedBagDescriptionPanel();
        RemoveShopBagsDescriptionPanel();
        RemoveCareerRefillPanel();
        RemoveAchievementsMenu();
        RemoveUserProfile(true);
        RemoveCupPresentation(true);
        RemoveVideoAdsCareerRefillPanel();
        RemoveSpecialEventProgressPage();
        ForceRewardPageClosing();
        ForceMatchMakingPageClosing();
        // The upgrade panel is only deactivated here, without any hide callback.
        upgradeGamePanel.SetActive(false);
        RemoveAllForSpecialEvents();
        if (specialEventEnterPopup.gameObject.activeInHierarchy)
            specialEventEnterPopup.ForceClosing();

        // The wheel panel is closed only when the connection loss is forced. Otherwise a spin that
        // is in progress keeps its panel.
        if (forced)
        {
            RemoveWheelPanel();
        }

        RemovePlayWithFriendsPanel();

        SoccerPromotions soccerPromotions = SoccerPromotions.Instance;
        if (soccerPromotions != null)
        {
            soccerPromotions.UnloadAllPromoPanel();
        }
        PromoManager.Instance.RemoveAllPromoPanels();

        //We want skills to call onSkillsCollected if we lose connection, otherwise skills remain locked.
        RemoveSkillsPanel();
    }

    void RemoveAllForSpecialEvents()
    {
        // Pages and popups are hidden only for the active event, using its customEventTag to look
        // up their names. A merely visible event is not torn down.
        if (Manager<SpecialEventsManager>.Get().HasActiveEvent())
        {
            string customEeGoPath = Manager<SpecialEventsManager>.Get().GetActiveEvent(false).thisEvent.customEventTag;
            List<string> allPages = Manager<CustomViewManager>.Get().GetAllPagesNames(customEeGoPath);
            // Either name list may be null, in which case that group is skipped. Each named page
            // or popup is deactivated directly, without hide callbacks.
            if (allPages != null)
                foreach (string pageName in allPages)
                    Manager<UIManager>.Get().GetPage(pageName).gameObject.SetActive(false);

            List<string> allPopups = Manager<CustomViewManager>.Get().GetAllPopupNames(customEeGoPath);
            if (allPopups != null)
                foreach (string popupName in allPopups)
                    Manager<UIManager>.Get().GetPopup(popupName).gameObject.SetActive(false);
        }
    }

    public bool IsPanelInForeground(UIPanel panel)
    {
        // True only when the panel is registered and is also the front panel among all registered
        // panels, whether or not it has inputs. It therefore inherits GetFrontPanel's rules on
        // sibling index 0 and ties.
        return this.activePanelList.Contains(panel) && GetFrontPanel(false) == panel;
    }


	//-------------------------------------------------------------------
	// Tier Images downloads handling
	private Stack<TierData> tierDataImagesDownloadStack;
	private bool tierImagesDownloadStarted;

	private void StartTierImagesDownload()
	{
		tierDataImagesDownloadStack = new Stack<TierData>();

		Dictionary<int, TierData> tiersData = ConfigurationManager.Instance.tiersData;
		foreach (KeyValuePair<int, TierData> kvp in tiersData)
		{
			if (!string.IsNullOrEmpty(kvp.Value.imagesBundleName) && kvp.Value.imagesBundleName != "none")
			{
				tierDataImagesDownloadStack.Push(kvp.Value);

				kvp.Value.BeginDownloadImages();
			}
		}

		tierImagesDownloadStarted = true;
	}

	private void UpdateTierImagesDownload()
	{
		if (!tierImagesDownloadStarted)
		{
			if (AssetBundles2.AssetBundleManager2.IsInitialized(DownloadsManager.kManifestName))
			{
				StartTierImagesDownload();
			}
			return;
		}

		if (tierDataImagesDownloadStack == null)
		{
			return;
		}
		int count = tierDataImagesDownloadStack.Count;
		if (count == 0)
		{
			return;
		}

		for (int i = count - 1; i >= 0; i--)
		{
			TierData tData = tierDataImagesDownloadStack.Peek();

			string dError;
			if (AssetBundles2.AssetBundleManager2.GetAssetBundleError(DownloadsManager.kManifestName, tData.imagesBundleName, out dError))
			{
				// assetbundle with multiple errors has to be restarted
				if (Application.internetReachability != NetworkReachability.NotReachable)
				{
					tData.ResetDownloadImages();
					tData.BeginDownloadImages();
				}
			}
			else if (AssetBundles2.AssetBundleManager2.IsAssetBundleLoaded(DownloadsManager.kManifestName, tData.imagesBundleName))
			{
				AssetBundle ab = AssetBundles2.AssetBundleManager2.GetLoadedAssetBundle(DownloadsManager.kManifestName, tData.imagesBundleName, out dError);
				if (ab != null)
				{
					tData.FinishDownloadImages(ab);
					tierDataImagesDownloadStack.Pop();
				}
			}
		}
    }
    #region CUSTOMIZATION DOWNLOAD ASSETS

    private void CustomizationDownloadsManager_OnDownloadStateChanged(System.Object sender, AssetBundleDownloadsManager.OnDownloadStateChangedEventArgs e)
    {
    }

    #endregion
}
