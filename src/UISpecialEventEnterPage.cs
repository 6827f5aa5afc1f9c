using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISpecialEventEnterPage : MonoBehaviour
{
    public static bool AnimateEntrance = true;
    public static bool ShouldShowProgressPage = false;

    public LocalizedText eventName;
    public LocalizedText phaseTf;
    public LocalizedText desc;

    public LocalizedText endLabel;
    public CountdownShower endTimer;

    public GameObject currencyBarPrefab;
    public Transform currencyBarPlaceholder;

    public Image[] logoBgs;

    public Transform uiParticlePlaceHolder;
    public GameObject ticketsGO;
    public Text ticketsCount;


    [Header("Animations")]
    public List<UIElasticInAndOut> elasticIn;

    [Header("Enter Button Section")]
    public Button enterBtn;
    public Button lockedButton;
    public CanvasGroup enterBtnCanvas;
    public LocalizedText btEnterText;
    public Text btEnterValue;
    public GameObject btEnterCash;
    public GameObject btEnterTickets;
    public GameObject requiresPanel;
    public LocalizedText requiresLabel;
    public LocalizedText requiresValue;

    public List<ParticleSystem> decorationCardsRef;


    [SerializeField]
    private GameObject      profileData;
    [SerializeField]
    private AnimatedTextUpdater pointCount;

    [Header("User Section")]
    [SerializeField]
    private Image           userAvatar;
    [SerializeField]
    private Image           userFlag;
    [SerializeField]
    private GameObject      loadingAvatar;
    [SerializeField]
    private WclCountryRankPanel rankPanel;
    [SerializeField]
    private GameObject      loading;
    private string avatarUrl;

    private UICurrencyBar currencyBar;

    private ActiveEventState activeEvent;

    private SpecialEventDataSO so;

    private bool setupedUi = false;
    protected bool registered = false;

    private bool entryClicked = false;

    private Animator lockedButtonAnimator;
    static int lockedId = Animator.StringToHash("Base Layer.locked_feedback");

    private bool waitingForServerUpdate;

    protected void Awake() {
        Manager<WclManager>.Get().OnUserScoredPoints += OnUserScoredPoints;
    }

    void OnUserScoredPoints(int extraPoints) {
        pointCount.AnimateIntegerCounter((int)Manager<WclManager>.Get().userData.winnings + extraPoints, 0f);
    }

    void Signal_OnShow(UIPage page)
    {
        if (Manager<SpecialEventsManager>.Get().GetActiveEvent(false) != activeEvent) {
            if (activeEvent != null) {
                activeEvent.OnEventStateUpdated -= OnEventUpdate;
            }
            setupedUi = false;
            registered = false;
            so = null;
        }
        if (AnimateEntrance && !Manager<WclManager>.Get().leaderboardUpdateRequested)
        {
            foreach (var item in elasticIn) {
                item.StartAnimation();
            }
            loading.gameObject.SetActive(false);
        }
        else
        {
            Manager<WclManager>.Get().OnDesireLeaderboardUpdate();
            elasticIn[1].ResetPosition(true);
            loading.gameObject.SetActive(true);
            waitingForServerUpdate = true;
        }
        
        activeEvent = Manager<SpecialEventsManager>.Get().GetActiveEvent(false);
        so = Manager<SpecialEventsManager>.Get().GetEventRamData(activeEvent.thisEventId).data;
        
		UIBackgroundController.Instance.logoCanvasGroup.gameObject.SetActive (false);


        if (!registered) {
            registered = true;
            activeEvent.OnEventStateUpdated += OnEventUpdate;
        }

        entryClicked = false;
        eventName.SetLocalizationId(activeEvent.thisEvent.nameId, true, false);
        string descText = LocalizationManager.Instance.GetLocaleString("world_enter_description");
        string countryName = LocalizationManager.Instance.GetLocaleString(Manager<WclManager>.Get().userCountry.country_code);
        descText = descText.Replace("$", countryName);
        desc.text = descText;

        if (PlayerData.Instance.userData.level < activeEvent.thisEvent.minEntryLevel) {
            enterBtn.interactable = false;
            lockedButton.gameObject.SetActive(true);
            lockedButtonAnimator = lockedButton.GetComponent<Animator>();
            if (lockedButtonAnimator) {
                lockedButtonAnimator.enabled = true;
            }

            Animation anim = enterBtn.GetComponent<Animation>();
            if (anim != null) {
                anim.enabled = false;
            }
            enterBtnCanvas.alpha = 0.5f;

            requiresPanel.SetActive(true);
            requiresLabel.SetLocalizationId("menu_requires");
            requiresValue.SetText(LocalizationManager.Instance.GetLocaleString("level_label") + " " + activeEvent.thisEvent.minEntryLevel);
        }
        else {
            enterBtn.interactable = true;
            lockedButton.gameObject.SetActive(false);
            
            Animation anim = enterBtn.GetComponent<Animation>();
            if (anim != null) {
                anim.enabled = true;
            }
            enterBtnCanvas.alpha = 1;
            requiresPanel.SetActive(false);
        }

        btEnterText.SetLocalizationId("special_event_join_pay");
        btEnterValue.gameObject.SetActive(true);
        int ticketsQt = Manager<WclManager>.Get().GetTicketsQuantity();
        if (ticketsQt > 0) {
            btEnterValue.text = "1";
            btEnterCash.SetActive(false);
            btEnterTickets.SetActive(true);
            if (ticketsGO.activeInHierarchy == false)
                ticketsGO.SetActive(true);
            ticketsCount.text = ticketsQt.ToString();
        }
        else {
            btEnterCash.SetActive(true);
            btEnterTickets.SetActive(false);
            btEnterValue.text = ConfigurationManager.Instance.GetProductInfo(activeEvent.thisEvent.ticketProductId).price.ToString();
            ticketsCount.text = "0";
            if (ticketsGO.activeInHierarchy == false)
                ticketsGO.SetActive(true);
        }

        if (activeEvent.IsInLastChanceState()) {
            endLabel.SetLocalizationId("pom_lastchance");
            endTimer.gameObject.SetActive(false);
        }
        else {
            endLabel.SetLocalizationId("special_event_ends_in");
            endTimer.SetRemainigTime(activeEvent.secsToUIEnd);
            if (!endTimer.gameObject.activeSelf) {
                endTimer.gameObject.SetActive(true);
            }
        }

        SetupUi();

        if (currencyBar == null)
        {
            GameObject newUpper = GameObject.Instantiate(currencyBarPrefab);
            RectTransform t = newUpper.GetComponent<RectTransform>();
            t.SetParent(currencyBarPlaceholder, false);
            t.localPosition = Vector3.zero;
            t.localScale = Vector3.one;

            currencyBar = newUpper.GetComponent<UICurrencyBar>();
            currencyBar.DisableSoftCurrencyPlusButton();
            currencyBar.DisableHardCurrencyPlusButton();
        }
        currencyBar.gameObject.SetActive(true);
        currencyBar.updateInterfaceEnabled = true;
        currencyBar.UpdateCurrencyBar(false);


        AnimateEntrance = true;
        
        loadingAvatar.SetActive(true);
        SetupUser();

        rankPanel.gameObject.SetActive(true);

        UIRoot.InputsEnabled = true;
        
        Manager<SpecialEventsManager>.Get().SetEventSeen(activeEvent.thisEventId, 10);
        UISpecialEventBadgeBase.shouldStartDelayedTapCoroutine = false;
    }

    private void SetupUser()
    {
        if (Manager<SpecialEventsManager>.Get().GetActiveEvent(false).attemptCount <= 0) {
            profileData.SetActive(false);
            return;
        }
        else {
            if (!profileData.gameObject.activeSelf) {
                profileData.SetActive(true);
            }
        }

        PlayerData.UserData userData = PlayerData.Instance.userData;

        string category = SpriteCacheManager.TEMPORARY_CATEGORY;

        avatarUrl = ServerConnection.Instance.GetAvatarUrl(userData.id, ServerConnection.AvatarUrlSizeTier.Small);

        if (userData.user_name.StartsWith(ServerConnection.Instance.guestPrefix)) {
            avatarUrl = ServerConnection.Instance.GetDefaultAvatarUrl();
            category = SpriteCacheManager.PERMANENT_CATEGORY;
        }

        if (userData.id.Equals(PlayerData.Instance.userData.id)) {
            category = SpriteCacheManager.PERMANENT_CATEGORY;
        }

        Sprite sprite = SpriteCacheManager.Instance.GetSpriteFromCache(avatarUrl, category, OnAvatarReceived, OnAvatarFailedReceived);

        if (!sprite) {
            userAvatar.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
        }
        else {
            userAvatar.sprite = sprite;
        }

        userFlag.sprite = Manager<UIData>.Get().GetCountryFlagSprite(Manager<WclManager>.Get().userData.country_code);
        userFlag.gameObject.SetActive(true);

        pointCount.SetIntegerCounter((int)Manager<WclManager>.Get().userData.winnings);

    }


    void Update() {
        if (Manager<SpecialEventsManager>.Get().GetActiveEvent(false) == null) {
            Signal_OnBackRelease();
        }
        else {
            if (Manager<SpecialEventsManager>.Get().GetActiveEvent(false).IsInUIEndedState() && gameObject.activeInHierarchy) {
                string tag = Manager<SpecialEventsManager>.Get().GetActiveEvent(false).thisEvent.customEventTag;
                string bufferPageName = Manager<CustomViewManager>.Get().GetSpecialEventBufferRewardPageName(tag);
                if (!string.IsNullOrEmpty(bufferPageName))
                {
                    UIManager.Instance.GoToPage(bufferPageName);
                }
                else
                {
                    UIManager.Instance.GoToPage("MainPage");
                }
                
            }
        }
        if (waitingForServerUpdate && !Manager<WclManager>.Get().leaderboardUpdateRequested)
        {
            foreach (var item in elasticIn)
            {
                item.StartAnimation();
            }
            rankPanel.gameObject.SetActive(false);
            rankPanel.gameObject.SetActive(true);
            loading.gameObject.SetActive(false);
            waitingForServerUpdate = false;
        }
    }

    private void SetupUi() {
		if (logoBgs != null) {
            foreach (var item in logoBgs) {
                item.color = so.LogoBgColor;
            }
		}
		eventName.color = so.Text1Color;
		eventName.GetComponent<Outline>().effectColor = so.TextOutline;
		desc.color = so.Text1Color;
		endLabel.color = so.Text1Color;
		endTimer.GetComponent<Text>().color = so.Text2Color;

        string tag = Manager<SpecialEventsManager>.Get().GetActiveEvent(false).thisEvent.customEventTag;
        if (tag == "world_group_phase") {
            phaseTf.SetLocalizationId("world_group_phase", true, true);
        }
        else if (tag == "world_final_phase") {
            phaseTf.SetLocalizationId("world_final_phase", true, true);
        }
        else {
            phaseTf.text = string.Empty;
        }
    }


    private void HandleEnterEvent() {
        bool probuct = false;
        ShouldShowProgressPage = true;

        ProductData data = ConfigurationManager.Instance.GetProductInfo(activeEvent.thisEvent.ticketProductId);
        if (data != null) {
            probuct = PlayerData.Instance.OwnProduct(data.productId) && PlayerData.Instance.GetProductInfo(data.productId).quantity > 0;
        }
        if (activeEvent.freeTicketAvalable || probuct) {
            if (SoccerAnalyticsEvents.Instance != null) {
                SoccerAnalyticsEvents.Instance.OnCupEventStart_Free();
            }
            entryClicked = true;
            if (!activeEvent.freeTicketAvalable) {
                PlayerData.Instance.GetProductInfo(data.productId).quantity--;
            }
            ServerConnection.Instance.SpecialEventEntryRequest();

        }
        else {
            GameManager.Instance.BuyProductByPurchaseId(activeEvent.thisEvent.ticketProductId, -1, 0.2f);
        }
    }

    private void OnAvatarReceived(Sprite avatarSprite, string requestedUrl) {
        if (avatarUrl != requestedUrl) {
            return;
        }

        userAvatar.sprite = avatarSprite;
        userAvatar.gameObject.SetActive(true);

        if (loadingAvatar != null) {
            loadingAvatar.SetActive(false);
        }
    }

    private void OnAvatarFailedReceived(string requestedUrl) {
        if (avatarUrl != requestedUrl) {
            return;
        }

        userAvatar.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
        userAvatar.gameObject.SetActive(true);

        if (loadingAvatar != null) {
            loadingAvatar.SetActive(false);
        }
    }

    public void Signal_OnEnterRelease() {
        if (!UIRoot.IsInputValid)
            return;

        if (!UIRoot.InputsEnabled)
            return;

        if (entryClicked)
            return;

        ActiveEventState eventState = Manager<SpecialEventsManager>.Get().GetActiveEvent(false);
        if (eventState == null)
            return;


        GameAudioManager.Instance.PlaySound("click");

        if (eventState.secsToUIEnd < CANNOT_ENTER_SECS)
        {
            UIRoot.Instance.ShowYesOrNo("quitconfirm_descr_practice", "world_cup_entry_popup_desc", null, null, UserConfirm);
        }
        else
        {
            foreach (var item in elasticIn)
            {
                item.StopAnimation();
            }
            HandleEnterEvent();
        }
    }

    private static int CANNOT_ENTER_SECS = 600;

    public void UserConfirm(bool confirm)
    {
        ActiveEventState eventState = Manager<SpecialEventsManager>.Get().GetActiveEvent(false);
        if (!confirm || eventState == null)
            return;
        foreach (var item in elasticIn)
        {
            item.StopAnimation();
        }
        HandleEnterEvent();
    }

    public void Signal_OnLockedRelease() {
        if (lockedButtonAnimator) {
            if (!GameUtils.IsPlaying(lockedButtonAnimator, "locked_feedback")) {
                lockedButtonAnimator.Play(lockedId);
            }
        }
    }

    public void Signal_OnHide() {
        UIManager.Instance.PopPopup();


    }

    public void Signal_OnBackRelease()
    {
        if (!UIRoot.IsInputValid)
            return;

        if (!UIRoot.InputsEnabled)
            return;
        GameAudioManager.Instance.PlaySound("click");

        foreach (var item in elasticIn)
        {
            item.StopAnimation();
        }
        Manager<UIManager>.Get().GoToPage("MainPage");
        GameManager.Instance.OnChangingToPage("MainPage");

        
    }

    public void Signal_OnInfoRelease()
    {
        if (!UIRoot.IsInputValid)
            return;

        if (!UIRoot.InputsEnabled)
            return;

        GameAudioManager.Instance.PlaySound("click");

        UIManager.Instance.PushPopup("wcInfoPopup");
    }


    public void OnEventUpdate(object sender, System.EventArgs e) {
        if (activeEvent.IsInLastChanceState())
        {
            endLabel.SetLocalizationId("pom_lastchance");
            endTimer.gameObject.SetActive(false);
        }
        else
        {
            endLabel.SetLocalizationId("special_event_ends_in");
            endTimer.SetRemainigTime(activeEvent.secsToUIEnd);
            if (!endTimer.gameObject.activeSelf)
            {
                endTimer.gameObject.SetActive(true);
            }
        }

    }

#if UNITY_EDITOR
    void OnGUI()
    {
        if (GUI.Button(new Rect(10, 10, 150, 100), "I am a button"))
        {
            foreach (var item in elasticIn)
            {
                item.StartAnimation();
            }
        }
    }
#endif

    

}
