/*
 * Drives a Unity page for a world-cup-style special event. The page shows the user's country flag
 * and name, their points and a contribution state, then waits on a countdown before handing off to
 * the event's end-reward page. Signal_OnShow is the entry point: it syncs with the manager's
 * active event, sets the countdown, styles the UI once per event and builds the currency bar on
 * first show. When the counter fires, MinutesCounter_Driiin plays the out animation, and
 * OnOutAnimationEnded then cleans up effects and navigates. Avatar loading is asynchronous, and
 * stale callbacks are filtered by URL.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIWCBufferRewardPage : MonoBehaviour
{
    /// <summary>
    /// Pairs a country code with a gradient; StartDownfall picks the entry matching winningCountry
    /// to tint the downfall particles.
    /// </summary>
    [Serializable]
    private struct CountryColors
    {
        public string countryCode;
        public UnityEngine.Gradient colors;
    }

    /// <summary>
    /// One slot of the top-three display; the serialized array is pre-sized to three entries.
    /// </summary>
    [Serializable]
    private struct Top3Info
    {
        public Image flag;
        public LocalizedText countryName;
    }

    [SerializeField] private List<CountryColors> countryColors;

    /// <summary>
    /// PlayerPrefs key for the persisted random delay added on top of the event session's remaining
    /// time.
    /// </summary>
    public static string RANDOM_TIMER_PREF_NAME = "wc_rand_secs_";
    public static bool SendServerRequest = false;
    /// <summary>
    /// Static so another page can set it false to skip the entrance animation once; Signal_OnShow
    /// sets it back to true at the end of every show.
    /// </summary>
    public static bool AnimateEntrance = true;

    public Animator anim;
    public UICustomVerticalGroup verticalGroup;

    public GameObject rootGo;
    public GameObject loadingGO;

    [Header("Particle Effects")]
    public ParticleSystem fireworksEffect;
    public ParticleSystem downfallWithFireworksEffect;
    public ParticleSystem downfallEffect;
    public Transform fireworksPlaceholder;
    public Transform downfallPlaceholder;
    private ParticleSystem collectFx;
    private int prizeAmount = 0;

    [Header("Top panel Section")]
    public GameObject currencyBarPrefab;
    public Transform currencyBarPlaceholder;
    public LocalizedText eventName;
    public LocalizedText endLabel;
    public Image[] logoBgs;
    public Transform uiParticlePlaceHolder;

    [Header("Content")]
    public Image logo;
    public Image logoSmall;
    public GameObject logoContainer;
    public GameObject logoSmallContainer;
    public Sprite FinalSprite;
    public Sprite GroupSprite;
    public GameObject topEmptySpace;
    public UIElasticInAndOut inAndOutAnimation;
    private ParticleSystem fireworksRef;
    private ParticleSystem fireworksDownfallRef;
    private ParticleSystem downfallRef;
    private SpecialEventDescription visibleEvent;
    private bool isCash;
    private string winningCountry;

    [Header("Top 3 Section")]
    [SerializeField] Top3Info[] top3Info = new Top3Info[3];

    [Header("Profile Section")]
    public Text countryRank;
    public Image userFlag;
    public LocalizedText userCountry;
    public Image userAvatar;
    public Text userRank;
    public Text userPoints;
    public GameObject loadingAvatar;
    public GameObject noContribution;
    public GameObject yesContribution;

    public bool ShowCollect = false;
    public UIElasticInAndOut btBackAnimation;
    public MinutesCounter minutesCounter;

    private ActiveEventState activeEvent = null;
    private SpecialEventDataSO so = null;
    private UICurrencyBar currencyBar = null;

    /// <summary>
    /// Guards against subscribing the event handlers twice across repeated shows of the same event.
    /// </summary>
    private bool registered;
    /// <summary>
    /// Set once SetupUi has styled the page for the current event, so restyling happens only after
    /// an event change.
    /// </summary>
    private bool setupedUi;
    /// <summary>
    /// Last requested avatar URL; the avatar callbacks compare against it to ignore responses from
    /// earlier requests.
    /// </summary>
    private string avatarUrl;
    private bool isGuest;

    public void OnEventUpdate(object sender, System.EventArgs e)
    {
    }

    private void Start()
    {
        // Subscribed once for the component's lifetime; the handler itself ignores ticks while the
        // page is inactive.
        minutesCounter.Driiin += MinutesCounter_Driiin;
    }

    protected void Signal_OnShow(UIPage page)
    {
        WclManager.Get().ToggleUpdateGraphic(true);

        bool has_active_event = SpecialEventsManager.Get().HasActiveEvent();

        // A different active event means cached state belongs to the old one, so old handlers are
        // detached and the flags reset to force re-registration and restyling below.
        if (has_active_event && SpecialEventsManager.Get().GetActiveEvent() != activeEvent)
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

        if (AnimateEntrance)
        {
            anim.Play("Starting");
            GameAudioManager.Instance.PlaySoundDelayed("menu_big_panel_close", 0.2f);
        }
        else
            anim.Play("Idle");

        UIBackgroundController.Instance.logoCanvasGroup.gameObject.SetActive(false);

        if (has_active_event)
        {
            activeEvent = SpecialEventsManager.Get().GetActiveEvent();
            so = SpecialEventsManager.Get().GetEventRamData(activeEvent.thisEventId).data;

            if (visibleEvent == null)
                visibleEvent = activeEvent.thisEvent;

            // The delay is generated once and persisted, so every later show reuses the same
            // offset instead of rerolling it.
            int rand_secs = PlayerPrefs.GetInt(RANDOM_TIMER_PREF_NAME);

            if (rand_secs <= 0)
            {
                // Int Range excludes the upper bound, giving 60 to 599 seconds.
                rand_secs = UnityEngine.Random.Range(60, 600);
                PlayerPrefs.SetInt(RANDOM_TIMER_PREF_NAME, rand_secs);
                PlayerPrefs.Save();
            }

            // Example: 120 seconds left in the session plus a stored 300 gives a 420-second
            // countdown.
            minutesCounter.SetTime(activeEvent.secsToEndSession + rand_secs);

            if (!registered)
            {
                registered = true;
                activeEvent.OnEventStateUpdated += OnEventUpdate;
                activeEvent.OnEventEnd += OnEventEnd;
            }
        }
        else if (SpecialEventsManager.Get().HasVisibleEvent())
        {
            // With no active event but a visible one, only the event data is loaded; the countdown
            // and handlers are left untouched.
            so = SpecialEventsManager.Get().GetEventRamData(visibleEvent.id).data;
        }

        eventName.SetLocalizationId(visibleEvent.nameId, true);

        if (!setupedUi && so != null)
            SetupUi();

        // Setup currency bar
        if (currencyBar == null)
        {
            var go = Instantiate(currencyBarPrefab) as GameObject;
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.SetParent(currencyBarPlaceholder, false);

            rt.localPosition = Vector3.zero;
            rt.localScale = Vector3.one;
            currencyBar = go.GetComponent<UICurrencyBar>();
            currencyBar.DisableSoftCurrencyPlusButton();
            currencyBar.DisableHardCurrencyPlusButton();
        }

        currencyBar.gameObject.SetActive(true);
        currencyBar.updateInterfaceEnabled = true;
        currencyBar.UpdateCurrencyBar(false);

        SetupTop3();
        SetupProfileAndContribution();
        SetupReward();
        SetupBottomText();

        AnimateEntrance = true;
        // MovementOut false plays the elastic animation inward; MinutesCounter_Driiin later flips
        // it to true for the exit.
        inAndOutAnimation.MovementOut = false;
        inAndOutAnimation.StartAnimation();

        UIRoot.InputsEnabled = true;
    }

    void OnDisable()
    {
        // Stops the countdown while hidden; Signal_OnShow sets a fresh time on the next show.
        minutesCounter.Stop();
    }

    /// <summary>
    /// Destroys every spawned particle instance and drops the event's cup RAM data before returning
    /// to the main page.
    /// </summary>
    public void Signal_OnBackRelease()
    {
        // Ignores the press while input is blocked, for example during the timed exit animation.
        if(!UIRoot.IsInputValid || !UIRoot.InputsEnabled)
            return;

        if (fireworksRef != null)
        {
            Destroy(fireworksRef.gameObject);
            fireworksRef = null;
        }

        if (fireworksDownfallRef != null)
        {
            Destroy(fireworksDownfallRef.gameObject);
            fireworksDownfallRef = null;
        }

        if (downfallRef != null)
        {
            Destroy(downfallRef.gameObject);
            downfallRef = null;
        }

        if (collectFx != null)
        {
            Destroy(collectFx.gameObject.gameObject);
            collectFx = null;
        }
        
        if(visibleEvent != null)
            Manager<SpecialEventsManager>.Get().RemoveCupRamData(visibleEvent.id);

        GameAudioManager.Instance.PlaySound("click");
        UIManager.Instance.GoToPage("MainPage");
        GameManager.Instance.OnChangingToPage("MainPage");
    }

    public void SetVisibleEvent(SpecialEventDescription desc)
    {
        visibleEvent = desc;
    }

    /// <summary>
    /// Routes to the end-reward page named for the visible event's custom tag, falling back to
    /// MainPage when there is no visible event or no page name.
    /// </summary>
    private void SwitchToTrueEndPage()
    {
        UIRoot.inputsEnabled = true;

        if (SpecialEventsManager.Get().HasVisibleEvent())
        {
            string endPage = CustomViewManager.Get().GetSpecialEventEndRewardPageName(SpecialEventsManager.Get().GetVisibleEvent().thisEvent.customEventTag);

            if (!string.IsNullOrEmpty(endPage))
            {
                var endRewardPage = UIManager.Instance.GetPage(endPage).GetComponent<UIWCEndRewardPage>();

                // Configured before navigation so the target page's show logic sees these values.
                endRewardPage.ShowCollect = false;
                UIWCEndRewardPage.SendServerRequest = true;

                endRewardPage.SetVisibleEvent(SpecialEventsManager.Get().GetVisibleEvent().thisEvent);

                UIManager.Instance.GoToPage(endPage);
            }
            else
                UIManager.Instance.GoToPage("MainPage");
        }
        else
            UIManager.Instance.GoToPage("MainPage");
    }

    private void DisableAll()
    {
        rootGo.SetActive(false);
        loadingGO.SetActive(true);
    }

    private void ActivateAll()
    {
        rootGo.SetActive(true);
        loadingGO.SetActive(false);
    }

    /// <summary>
    /// Picks logo sprites and the end label by event tag; unrecognised tags clear the label. Colors
    /// come from the event data, so so must be non-null, which Signal_OnShow checks.
    /// </summary>
    private void SetupUi()
    {
        string tag = visibleEvent.customEventTag;

        if (tag == "world_group_phase")
        {
            logo.sprite = GroupSprite;
            logoSmall.sprite = GroupSprite;
            endLabel.SetLocalizationId("world_group_ended", true, true);
        }
        else if (tag == "world_final_phase")
        {
            logo.sprite = FinalSprite;
            logoSmall.sprite = FinalSprite;
            endLabel.SetLocalizationId("world_finals_ended", true, true);
        }
        else
            endLabel.text = string.Empty;

        if (logoBgs != null)
        {
            foreach (var img in logoBgs)
            {
                img.color = so.LogoBgColor;
            }
        }

        eventName.color = so.Text1Color;
        eventName.GetComponent<Outline>().effectColor = so.TextOutline;
        endLabel.color = so.Text1Color;

        endLabel.color = so.Text1Color;

        setupedUi = true;
    }

    private void SetupTop3()
    {
    }

    /// <summary>
    /// Fills the profile block from player and WCL data; the avatar may arrive later through the
    /// cache callbacks.
    /// </summary>
    private void SetupProfileAndContribution()
    {
        loadingAvatar.SetActive(true);
        var userData = PlayerData.Instance.userData;

        string spriteCacheCategory = SpriteCacheManager.TEMPORARY_CATEGORY;
        avatarUrl = ServerConnection.Instance.GetAvatarUrl(userData.id, ServerConnection.AvatarUrlSizeTier.Small);
        // Users whose name starts with the guest prefix get the shared default avatar, cached
        // permanently.
        if(userData.user_name.StartsWith(ServerConnection.Instance.guestPrefix))
        {
            isGuest = true;
            avatarUrl = ServerConnection.Instance.GetDefaultAvatarUrl();
            spriteCacheCategory = SpriteCacheManager.PERMANENT_CATEGORY;
        }

        if(userData.id.Equals(PlayerData.Instance.userData.id))
            spriteCacheCategory = SpriteCacheManager.PERMANENT_CATEGORY;

        var avatar = SpriteCacheManager.Instance.GetSpriteFromCache(avatarUrl, spriteCacheCategory, OnAvatarReceived, OnAvatarFailedReceived);
        // On a cache miss the default sprite is shown until OnAvatarReceived or
        // OnAvatarFailedReceived replaces it.
        if(!avatar)
            userAvatar.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
        else
            userAvatar.sprite = avatar;

        userFlag.sprite = Manager<UIData>.Get().GetCountryFlagSprite(WclManager.Get().userCountry.country_code);
        userFlag.gameObject.SetActive(true);

        string country_name = LocalizationManager.Instance.GetLocaleString(WclManager.Get().userCountry.country_code);
        userCountry.text = country_name;

        userPoints.text = WclManager.Get().userData.winnings.ToString();
        // Exactly one of the two contribution panels is shown: yes when winnings are non-zero, no
        // when they are zero.
        yesContribution.gameObject.SetActive(WclManager.Get().userData.winnings != 0);
        noContribution.gameObject.SetActive(WclManager.Get().userData.winnings == 0);
    }

    private void SetupReward()
    {
    }

    private void SetupBottomText()
    {
    }

    private void ConfigureWithCollect()
    {
    }

    /// <summary>
    /// Swaps the large logo for the small one and removes the top spacer; the layout is refreshed
    /// before the back button animates so it animates in its final position.
    /// </summary>
    private void ConfigureWithoutCollect()
    {
        if (logoContainer.activeInHierarchy)
            logoContainer.SetActive(false);

        if (!logoSmallContainer.activeInHierarchy)
            logoSmallContainer.SetActive(true);

        if (topEmptySpace.activeInHierarchy)
            topEmptySpace.SetActive(false);

        verticalGroup.RefreshLayout();

        btBackAnimation.StartAnimation();
    }

    /// <summary>
    /// Runs once per exit: it unsubscribes itself first so a later animation does not navigate
    /// again.
    /// </summary>
    void OnOutAnimationEnded()
    {
        inAndOutAnimation.OnOutAnimationEndListeners -= OnOutAnimationEnded;

        if (fireworksRef != null)
        {
            Destroy(fireworksRef.gameObject);
            fireworksRef = null;
        }

        if (fireworksDownfallRef != null)
        {
            Destroy(fireworksDownfallRef.gameObject);
            fireworksDownfallRef = null;
        }

        SwitchToTrueEndPage();
    }

    /// <summary>
    /// Both fireworks instances are kept so Signal_OnBackRelease and OnOutAnimationEnded can
    /// destroy them.
    /// </summary>
    private void StartFireworks()
    {
        fireworksRef = Instantiate(fireworksEffect, fireworksPlaceholder);

        if (downfallWithFireworksEffect != null)
        {
            fireworksDownfallRef = Instantiate(downfallWithFireworksEffect, fireworksPlaceholder);
            fireworksDownfallRef.Play();
        }
        fireworksRef.Play();
    }

    /// <summary>
    /// Defaults to the first gradient, so countryColors needs at least one entry; if several codes
    /// match, the last one wins.
    /// </summary>
    private void StartDownfall()
    {
        if (downfallEffect != null)
        {
            downfallRef = Instantiate(downfallEffect, fireworksPlaceholder);
            var color = countryColors[0].colors;

            foreach (var c in countryColors)
            {
                if (c.countryCode == winningCountry)
                    color = c.colors;
            }

            var main_module = downfallRef.main;

            main_module.startColor = color;
            downfallRef.Play();
        }
    }

    /// <summary>
    /// Delayed variant of the exit: it hooks OnOutAnimationEnded, then starts the animation after
    /// the given seconds.
    /// </summary>
    IEnumerator SignalChange(float seconds)
    {
        inAndOutAnimation.OnOutAnimationEndListeners += OnOutAnimationEnded;
        yield return new WaitForSeconds(seconds);
        inAndOutAnimation.StartAnimation();
    }

    /// <summary>
    /// Applies a loaded avatar only if it answers the most recent request.
    /// </summary>
    private void OnAvatarReceived(Sprite avatarSprite, string requestedUrl)
    {
        if (avatarUrl != requestedUrl) return;

        userAvatar.sprite = avatarSprite;
        userAvatar.gameObject.SetActive(true);

        if (loadingAvatar != null)
            loadingAvatar.SetActive(false);
    }

    private void OnAvatarFailedReceived(string requestedUrl)
    {
        if (avatarUrl != requestedUrl) return;

        userAvatar.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
        userAvatar.gameObject.SetActive(true);

        if (loadingAvatar != null)
            loadingAvatar.SetActive(false);
    }

    public void OnEventEnd(object sender, System.EventArgs e)
    {
    }

    /// <summary>
    /// Timer expiry: it blocks input, then plays the out animation once; OnOutAnimationEnded then
    /// navigates away.
    /// </summary>
    void MinutesCounter_Driiin(object sender, EventArgs e)
    {
        if(!gameObject.activeInHierarchy) return;

        UIRoot.inputsEnabled = false;

        inAndOutAnimation.OnOutAnimationEndListeners += OnOutAnimationEnded;
        inAndOutAnimation.MovementOut = true;
        inAndOutAnimation.outThenIn = false;

        inAndOutAnimation.StartAnimation();
    }
}
