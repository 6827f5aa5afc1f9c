/*
 * Drives the tier selection page. When the page is shown, it resets the session flags, sets up the
 * footer and builds the currency bar and the user panel from prefabs if they do not exist yet. It
 * then enables the store buttons only when the server is connected and offline mode is off, and
 * fills the tier scroller for the current off-game gameplay type. Page changes go through
 * GoToPageInternal, which records the target page, clears the animator's "entering" flag and
 * destroys the user panel. Update then waits until the animator's current state hash equals
 * pageExitId before asking UIManager to switch pages. The static flags are shared with other
 * pages, and UITiersScroller reads ForceToTierId and GoneInPlaying.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class UITiersPage : MonoBehaviour, FooterHandlerInterface
{
    /// <summary>
    /// Reset to false whenever the page hides, so a value set before showing lasts for one visit
    /// only.
    /// </summary>
    public static bool ShowMoreExpensiveTier = false;

    /// <summary>
    /// Each flag is cleared when the page is shown for its gameplay type: the first for penalty
    /// kick, the second for any other type.
    /// </summary>
    public static bool FirstTimeInTiersPageAttackerDefender = true;
    public static bool FirstTimeInTiersPageShooting = true;

    /// <summary>
    /// Cleared on show. While it is true, hiding the page does not save the scroll index, and
    /// UITiersScroller also skips saving on item changes.
    /// </summary>
    public static bool GoneInPlaying = false;

    /// <summary>
    /// Passed to UITiersScroller.InitScroller, where it restricts the shown tiers to the active
    /// special event's allowed ids; reset on hide.
    /// </summary>
    public static bool IsFromSp = false;

    /// <summary>
    /// Tier id that the scroller should open on, matched against TierData.id; -1 means no forced
    /// tier, and it is set back to -1 on hide.
    /// </summary>
    public static int ForceToTierId = -1;


    public GameObject topBarGo;

    public UIFreeCashButton btFreeCashButton;
    public UIShopButton shopButton;

    public Button btBack;

    /// <summary>
    /// Empty means no navigation is pending. A non-empty value makes further GoToPageInternal calls
    /// return at once until Update hands it to UIManager.
    /// </summary>
    private string pageToGo = string.Empty;

    /// <summary>
    /// Set when a navigation starts and cleared on show; only PlayWithFriendsClick checks it.
    /// </summary>
    private bool exiting;
    public Animator anim;
    /// <summary>
    /// Hash of the full state path "Base Layer.TiersPageStart"; Update compares the animator's
    /// current fullPathHash on layer 0 against it.
    /// </summary>
    public static int pageExitId = Animator.StringToHash("Base Layer.TiersPageStart");
    public UITiersScroller tiersScroller;


    public GameObject multiplayerAttackerDefenderIcon;
    public GameObject multiplayerShotsIcon;
    public Text tfMultiplayerFreeKicks;
    public Text tfMultiplayerShootingRace;

    public GameObject currencyBarPrefab;
    public RectTransform currencyBarPlaceholder;
    [HideInInspector]
    public UICurrencyBar currencyBar;

    public GameObject userPanelPrefab;
    public RectTransform userPanelPlaceholder;
    [HideInInspector]
    public UIUserPanel userPanel;

    public GameObject friendsOnlineBadgeGo;
    public Text tfFriendOnlineBadge;

    /// <summary>
    /// All of these are activated on show and when the shop popup starts to be removed, and
    /// deactivated once the shop popup has fully appeared.
    /// </summary>
    public List<GameObject> disactivablesElements;

    /// <summary>
    /// Stops the achievement handler from being added again on every show, since this object stays
    /// alive across visits.
    /// </summary>
    private bool subscribedToAchievements;

    public void LoginWithFacebookWithPrize()
    {
        // Starts a Facebook login tagged with the prize situation, then shows UIRoot's connection
        // wait panel.
        LoginManager.Instance.LoginWithFacebook(LoginManager.ConnectionSituation.FacebookPrize);
        UIRoot.Instance.ShowWaitConnectionPanel(false);
    }

    public void UpdateFriendsOnlineBadge()
    {
        int n = PlayWithFriendsManager.Instance.GetFriendsOnlineNumber();
        // The badge is hidden when the count is zero, but its text is still updated.
        friendsOnlineBadgeGo.SetActive(n > 0);
        tfFriendOnlineBadge.text = n.ToString();
    }

    /// <summary>
    /// Page show handler. It rebuilds all per-visit state, so it must run before any button or
    /// scroller callback relies on currencyBar, userPanel or the scroller entries.
    /// </summary>
    private void Signal_OnShow(UIPage page)
    {
        GameManager.isInSpecialEventMode = false;
        GoneInPlaying = false;

        ((FooterHandlerInterface)this).Setup();

        if (!subscribedToAchievements && AchievementsManager.Instance != null)
        {
            AchievementsManager.Instance.OnAchievementLeveledUp += Instance_OnAchievementLeveledUp;
            subscribedToAchievements = true;
        }
    
        topBarGo.SetActive(true);

        tfMultiplayerFreeKicks.text = LocalizationManager.Instance.GetLocaleString("menu_free_kicks");
        tfMultiplayerShootingRace.text = LocalizationManager.Instance.GetLocaleString("menu_shooting_race");

        // i holds the list count and k is the index.
        for (int i = disactivablesElements.Count, k = 0; k < i; k++)
        {
            if (!disactivablesElements[k].activeSelf)
            {
                disactivablesElements[k].SetActive(true);
            }
        }

        // De conta currencyBar
        if (currencyBar == null)
        {
            // Built only when missing. GoToPageInternal destroys userPanel but not currencyBar, so
            // the user panel is rebuilt after every navigation while the currency bar is reused.
            GameObject go = Instantiate(currencyBarPrefab) as GameObject;
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.SetParent(currencyBarPlaceholder, false);
            rt.localPosition = Vector3.zero;
            rt.localScale = Vector3.one;
            currencyBar = go.GetComponent<UICurrencyBar>();
        }

        currencyBar.gameObject.SetActive(true);
        currencyBar.UpdateCurrencyBar(false);

        // De conta userPanel
        if (userPanel == null)
        {
            GameObject go = Instantiate(userPanelPrefab) as GameObject;
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.SetParent(userPanelPlaceholder, false);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            userPanel = go.GetComponent<UIUserPanel>();
        }

        // Still checked because GetComponent returns null when the prefab lacks a UIUserPanel.
        if (userPanel != null)
        {
            userPanel.SetupUserPanel();
            userPanel.SetupAvatar();
        }

        // True only when the server connection is up and the login is not in offline mode; it
        // drives both currency plus buttons and whether the free cash button is interactable.
        bool canUseServices = ServerConnection.Instance.IsConnected() && !PlayerData.Instance.loginData.offlineMode;
        if (!canUseServices)
        {
            currencyBar.DisableSoftCurrencyPlusButton();
            currencyBar.DisableHardCurrencyPlusButton();
        }
        else
        {
            currencyBar.EnableSoftCurrencyPlusButton();
            currencyBar.EnableHardCurrencyPlusButton();
        }

        btFreeCashButton.Setup(this.gameObject);
        btFreeCashButton.button.interactable = canUseServices;
        // The button is set up and given its interactable state, but it stays hidden on this page.
        btFreeCashButton.gameObject.SetActive(false);

        shopButton.Setup();

        tiersScroller.gameObject.SetActive(true);
        tiersScroller.InitScroller(ConfigurationManager.Instance.tiersData,IsFromSp);

        // Starts the entry animation. GoToPageInternal later sets "entering" to false, and Update
        // switches pages once the current state hash equals pageExitId.
        anim.Play("TiersPageStart");
        anim.SetBool("entering", true);

        // Clears any navigation left from a previous visit, which would otherwise block
        // GoToPageInternal.
        pageToGo = string.Empty;
        exiting = false;

        GameManager.GameplayTypes curGameplay = GameManager.Instance.GameplayTypeForOffgame;
        multiplayerAttackerDefenderIcon.SetActive(curGameplay == GameManager.GameplayTypes.Penaltykick);
        multiplayerShotsIcon.SetActive(curGameplay== GameManager.GameplayTypes.TargetRace);


        SoccerPromotions promoManager = SoccerPromotions.Instance;
        if (promoManager != null)
        {
            // The generic tier-selector promotion event always fires; the "_AD" event follows for
            // penalty kick and the "_SH" event for every other gameplay type.
            promoManager.TriggerPromotionEvent("TIER_SELECTOR");

            if (curGameplay == GameManager.GameplayTypes.Penaltykick)
            {
                promoManager.TriggerPromotionEvent("TIER_SELECTOR_AD");
            }
            else
            {
                promoManager.TriggerPromotionEvent("TIER_SELECTOR_SH");
            }
        }

        if (curGameplay == GameManager.GameplayTypes.Penaltykick)
        {
            FirstTimeInTiersPageAttackerDefender = false;
        }
        else
        {
            FirstTimeInTiersPageShooting = false;
        }

        if (SoccerAnalyticsEvents.Instance != null) { SoccerAnalyticsEvents.Instance.OnUITiersPageEnter(); }

    }

    public bool ActualTiersInfoIsActive()
    {
        return false;
    }

    public UITierItem GetActualTiers()
    {
        // Takes the controller's item array entry at the controller's current actual index and
        // returns its UITierItem.
        return tiersScroller.scrollerController.Items()[tiersScroller.scrollerController.GetActualItemIdx()].GetComponent<UITierItem>();
    }

    /// <summary>
    /// Page hide handler: clears the one-visit flags and saves the scroll position unless the
    /// player went into a match.
    /// </summary>
    private void Signal_OnHide(UIPage page)
    {
        ((FooterHandlerInterface)this).OnHide();

        ShowMoreExpensiveTier = false;
        ForceToTierId = -1;

        IsFromSp = false;
        if (!GoneInPlaying) { tiersScroller.SaveLastScrollerIdx(); }
    }

    public void Signal_OnMainPageRelease()
    {
        // Ignores the release while UIRoot reports input as invalid.
        if (!UIRoot.IsInputValid)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("click", false);
        GoToPageInternal("MainPage");
    }

    public void Signal_OnBackRelease()
    {
        if (!UIRoot.IsInputValid)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("click", false);
        // Back leads to the same MainPage as the home button.
        GoToPageInternal("MainPage");
    }

    public void PlayWithFriendsClick()
    {
        if (exiting)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("click", false);
        // Only a Facebook realm session can open the friends page; any other realm gets the
        // Facebook invite and login panel instead.
        bool fb = PlayerData.Instance.loginData.realm == soccer.create_session.realm_enum.facebook;
        if (!fb)
        {
            UIRoot.Instance.ShowFacebookInviteLoginPanel();
        }
        else
        {
            if (UIUserPanel.goingToGiftingPage)
            {
                // When reached through the user panel's gifting flag, it opens the gift section if
                // the inbox badge count is above zero, otherwise the invite section. The flag is
                // then cleared, so later visits open the play section.
                UIPlayWithFriendsPage.requestedSection = GiftingManager.Instance.GetInboxGiftsBadgeCount() > 0 ? UIPlayWithFriendsPage.Sections.giftSection : UIPlayWithFriendsPage.Sections.inviteSection;
                UIUserPanel.goingToGiftingPage = false;
            }
            else
            {
                UIPlayWithFriendsPage.requestedSection = UIPlayWithFriendsPage.Sections.playSection;
            }

            GoToPageInternal("PlayWithFriendsPage");
        }
    }

    public void Signal_OnFreeCoinsRelease()
    {
        if (!UIRoot.IsInputValid)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("click", false);
        UIRoot.Instance.ShowFreeCashPopup();
    }

    public void Signal_OnShopRelease()
    {
        if (!UIRoot.IsInputValid)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("click", false);
        // Opened as a popup on top of this page rather than by navigation, so the OnShopPopup
        // callbacks below hide and restore this page's elements.
        UIShopScrollerPage.shopOpenedFromFooter = true;
        UIManager.Instance.PushPopup("ShopScrollerPage");
    }

    public void Signal_OnCustomizeRelease()
    {
        if (!UIRoot.IsInputValid)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("click", false);
        // Records this page as the one to return to before moving to HubPage.
        UICustomizePage.prevPage = "TiersPage";
        GoToPageInternal("HubPage");
    }

    public void OnLoadingPopupClose()
    {
        // Shows the scroller again once the loading popup closes.
        tiersScroller.gameObject.SetActive(true);
    }

    private void OnUpdateUiForMcPromo()
    {
     
    }

    public void UpdateInterface()
    {
        if (userPanel != null)
        {
            userPanel.SetupUserPanel();
        }
    }

    private void OnShopPopupAppearing()
    {
        // First step of the shop popup sequence: the currency bar is hidden as the popup starts
        // appearing.
        currencyBar.gameObject.SetActive(false);
    }

    private void OnShopPopupAppeared()
    {
        for (int i = disactivablesElements.Count, k = 0; k < i; k++)
        {
            disactivablesElements[k].SetActive(false);
        }
    }

    private void OnShopPopupRemoved()
    {
        // The currency bar is shown and refreshed after the shop closes, and the shop button is
        // set up again, since a purchase may have changed both.
        currencyBar.gameObject.SetActive(true);
        currencyBar.UpdateCurrencyBar(false);
        shopButton.Setup();
    }

    private void OnStartRemoveShopPopup()
    {
        for (int i = disactivablesElements.Count, k = 0; k < i; k++)
        {
            disactivablesElements[k].SetActive(true);
        }
    }

    private void OnSoftCurrencyPlusRelease()
    {
        UIManager.Instance.PushPopup("ShopScrollerPage");
    }

    private void OnHardCurrencyPlusRelease()
    {
        UIManager.Instance.PushPopup("ShopScrollerPage");
    }

    private void OnRefreshTiersDownloads()
    {
        // Forwards the download refresh to every item in the controller's item array.
        GameObject[] items = tiersScroller.scrollerController.Items();
        foreach (GameObject go in items)
        {
            go.GetComponent<UITierItem>().OnRefreshTiersDownloads();
        }
    }

    private void Instance_OnAchievementLeveledUp(object sender, AchievementsManager.AchievementEventArgs e)
    {
        // Refreshes the user panel only while this object is active, because the handler stays
        // subscribed while the page is hidden.
        if (gameObject.activeSelf)
        {
            UpdateInterface();
        }
    }


    /// <summary>
    /// Starts leaving the page. The first call wins and later calls are ignored until Update
    /// consumes pageToGo.
    /// </summary>
    private void GoToPageInternal(string pageName)
    {
        if (pageToGo != string.Empty)
        {
            return;
        }

        exiting = true;

        pageToGo = pageName;

        anim.SetBool("entering", false);

        // Quitamos userPanel
        if (userPanel != null)
        {
            userPanel.gameObject.SetActive(false);
            // Destroyed at once and set to null below, so the next show creates a fresh panel from
            // the prefab.
            DestroyImmediate(userPanel.gameObject);
        }

        topBarGo.SetActive(false);

        userPanel = null;

        // GameManager is told about the target page right away, while the actual UIManager switch
        // waits for the animator in Update.
        GameManager.Instance.OnChangingToPage(pageToGo, false);
    }

    private void Update()
    {
        if (pageToGo != string.Empty)
        {
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
            {
                // pageToGo is copied and cleared before GoToPage, so the switch runs only once and
                // a later show starts with no pending navigation.
                string pg = pageToGo;
                pageToGo = string.Empty;
                UIManager.Instance.GoToPage(pg);
            }
        }
    }

    #region FooterHandlerInterface
    void FooterHandlerInterface.Initialize()
    {
    }

    void FooterHandlerInterface.Setup()
    {
        // Attaches the footer to this page in the other-page state; FooterManager then calls the
        // On...Click members below.
        FooterManager.Instance.Setup(this.gameObject, FooterBar.FooterStatus.otherPage);
        this.shopButton = FooterManager.Instance.Footer.shopButton;
    }

    void FooterHandlerInterface.OnHide()
    {
        FooterManager.Instance.HideBar();
    }

    void FooterHandlerInterface.OnHomeClick(object sender, EventArgs e)
    {
        Signal_OnMainPageRelease();
    }

    void FooterHandlerInterface.OnFriendClick(object sender, EventArgs e)
    {
        PlayWithFriendsClick();
    }

    void FooterHandlerInterface.OnCustomizeClick(object sender, EventArgs e)
    {
        Signal_OnCustomizeRelease();
    }

    void FooterHandlerInterface.OnShopClick(object sender, EventArgs e)
    {
        Signal_OnShopRelease();
    }
    #endregion
}
