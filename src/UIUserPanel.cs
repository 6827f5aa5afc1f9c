/*
 * A top-bar panel that shows the local player's name, level, XP bar and avatar, along with buttons
 * for the profile, free coins, leaderboards, achievements and gifts. SetupUserPanel works out the
 * connection state, which a caller may override, and fills the player fields or placeholders. It
 * makes all six buttons interactable only when connected and dims labels and icons to 0.6 alpha
 * when not. It then refreshes the free-coins button and both badges. SetupFreeCoins keeps the
 * free-coins button in step with the bonus: it is called forced from Awake and SetupUserPanel, and
 * unforced from Update about every half second while connected. The click handlers share input
 * guards and a one-second debounce.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UIUserPanel : MonoBehaviour
{

    public Text tfUserName;
    public Text tfStarsValue;
    public Image avatarImage;
    public Image bar;
    public Image barBg;
    public Animation baloonComingSoon;
    public Image avatarDisabledImage;
    public Button ProfileButton;
    public Button LeaderboardButton;
    public Button LeaderboardButtonLarge;
    public Button FreecoinsButton;
    public Button AchievementBadgeButton;
    public Button GiftButton;
    public Animation UpperButtonActiveAnimation;
    public Text UpperButtonTitle;
    public Text UpperButtonSubtitle;
    public Animation UpperPanelIconAnimation;
    public Image UpperPanelIcon;
    public Text LowerButtonTitle;
    public Image LowerPanelIcon;
    public Image strokeImage;
    public Color strokeDisabledColor;
    public GameObject giftBadgeGo;
    public Text tfGiftsValue;

    public GameObject achievementsBadgeGo;
    public Text tfAchievementsValue;

    /// <summary>
    /// True while the bonus was last seen ready; SetupFreeCoins compares against it so the icon and
    /// button animations restart only when readiness changes, not on every poll.
    /// </summary>
    bool freeCoinsActive = false;
    /// <summary>
    /// Stamped by the free-cash and leaderboard handlers and also read by the gift handler, so a
    /// click on any of the three within newsClickInputDisabledTime (1 second) of the last accepted
    /// free-cash or leaderboard click is dropped.
    /// </summary>
    private float lastNewsClickTimer = -1;
    private float newsClickInputDisabledTime = 1f;

    /// <summary>
    /// Static flag set to true by Signal_OnGiftClick before handing off to the page; this class
    /// never resets it.
    /// </summary>
    public static bool goingToGiftingPage = false;

    /// <summary>
    /// Filled by SetupTexts. Awake's forced free-coins setup runs before any SetupTexts call and so
    /// writes these empty values, while SetupUserPanel calls SetupTexts first.
    /// </summary>
    private string freeCoinsTitle = string.Empty;
    private string freeCoinsCollectNow = string.Empty;

    public void SetupUserPanel(bool? _isConnected = null)
    {
        // Connected means a live server connection and a login that is not in offline mode; a
        // non-null argument replaces this, so passing false dims the panel even when online.
        bool isConnected = 
            ServerConnection.Instance.IsConnected() && !PlayerData.Instance.loginData.offlineMode;

        LowerButtonTitle.text = LocalizationManager.Instance.GetLocaleString("leaderboards");

        if(_isConnected != null)
            isConnected = _isConnected.Value;
        
        // Loaded before SetupFreeCoins(true) below, which copies these strings into the upper
        // button.
        SetupTexts();

        if (PlayerData.Instance.dataPlayerReady)
        {
            PlayerData.UserData userData = PlayerData.Instance.userData;

            tfUserName.text = userData.diplay_name;
            tfStarsValue.text = Manager<LevelPerceptionManager>.Get().GetVisiblePlayerLevel(userData.id, userData.level).ToString();
            // Fill is the XP fraction toward the next level: for example, 250 XP out of 1000
            // needed gives a fill of 0.25.
            SetupBar((float)userData.xp / ConfigurationManager.Instance.GetXPToNextLevel());

        }
        else
        {
            tfUserName.text = "---";
            tfStarsValue.text = "--";
            SetupBar(0);
        }

        // The coming-soon balloon is returned to a hidden, stopped, fully opaque state with
        // localized text, so ShowingComingSoon always starts from the same state.
        CanvasGroup cGroup = baloonComingSoon.GetComponent<CanvasGroup>();
        cGroup.alpha = 1f;
        baloonComingSoon.transform.Find("tfValue").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("leaderboards_coming_soon");
        baloonComingSoon.Stop();
        baloonComingSoon.gameObject.SetActive(false);

        // All six buttons share the one connection flag.
        ProfileButton.interactable = isConnected;
        FreecoinsButton.interactable = isConnected;
        LeaderboardButton.interactable = isConnected;
        LeaderboardButtonLarge.interactable = isConnected;
        AchievementBadgeButton.interactable = isConnected;
        GiftButton.interactable = isConnected;
        avatarDisabledImage.gameObject.SetActive(!isConnected);
        strokeImage.color = isConnected ? Color.white : strokeDisabledColor;

        // Forced so the upper button matches the current bonus readiness whatever freeCoinsActive
        // held before.
        SetupFreeCoins(true);

        if (!isConnected)
        {
            LeaderboardButton.GetComponent<CanvasRenderer>().SetAlpha(0.6f);
            FreecoinsButton.GetComponent<CanvasRenderer>().SetAlpha(0.6f);

            // Replaces any countdown SetupFreeCoins just wrote. Update refreshes only while really
            // connected, so this text stays until a reconnection.
            UpperButtonSubtitle.text = LocalizationManager.Instance.GetLocaleString("freecash_collect_now");
            UpperButtonSubtitle.GetComponent<CanvasRenderer>().SetAlpha(0.6f);
            UpperButtonTitle.GetComponent<CanvasRenderer>().SetAlpha(0.6f);
            UpperPanelIcon.GetComponent<CanvasRenderer>().SetAlpha(0.6f);
            LowerPanelIcon.GetComponent<CanvasRenderer>().SetAlpha(0.6f);
            LowerButtonTitle.GetComponent<CanvasRenderer>().SetAlpha(0.6f);
            GiftButton.transform.Find("icon").GetComponent<CanvasRenderer>().SetAlpha(0.6f);

        } else {
            LeaderboardButton.GetComponent<CanvasRenderer>().SetAlpha(1f);
            FreecoinsButton.GetComponent<CanvasRenderer>().SetAlpha(1f);

            UpperButtonSubtitle.GetComponent<CanvasRenderer>().SetAlpha(1f);
            UpperButtonTitle.GetComponent<CanvasRenderer>().SetAlpha(1f);
            UpperPanelIcon.GetComponent<CanvasRenderer>().SetAlpha(1f);
            LowerPanelIcon.GetComponent<CanvasRenderer>().SetAlpha(1f);
            LowerButtonTitle.GetComponent<CanvasRenderer>().SetAlpha(1f);
            GiftButton.transform.Find("icon").GetComponent<CanvasRenderer>().SetAlpha(1f);
        }

        UpdateGiftBadge();
        UpdateAchievementsBadge();
    }

    public void SetupTexts()
    {
        freeCoinsTitle = LocalizationManager.Instance.GetLocaleString("menu_free_coins");
        freeCoinsCollectNow = LocalizationManager.Instance.GetLocaleString("freecash_collect_now");

    }

    public void SetupAvatar()
    {
        if (PlayerData.Instance.avatarReceived)
            SetupAvatarImage(PlayerData.Instance.userData.avatar);
        else
            SetupAvatarImage(Manager<UIData>.Get().DefaultAvatarSprite);
    }

    public void UpdateAchievementsBadge()
    {
        // Clamped so the badge always shows a single digit: 12 collectable achievements show as 9,
        // and 0 hides the badge.
        int achievements = Mathf.Clamp(AchievementsManager.Instance.GetCollectableAchievementsCount(), 0, 9);
        achievementsBadgeGo.SetActive(achievements > 0);
        tfAchievementsValue.text = achievements.ToString();
    }

    public void UpdateGiftBadge()
    {
        const int kGiftsBadgeMaxValue = 9;

        // The gift badge also needs a Facebook login and a connection; with 3 gifts but no
        // connection the text is set to 3 while the badge stays hidden.
        int gifts = Mathf.Clamp(GiftingManager.Instance.GetInboxGiftsBadgeCount(), 0, kGiftsBadgeMaxValue);
        bool _isConnected = 
            ServerConnection.Instance.IsConnected() && !PlayerData.Instance.loginData.offlineMode;
        bool _isLoggedIn = SoccerFacebook.Instance.IsLoggedIn;

        giftBadgeGo.SetActive(_isLoggedIn && _isConnected && gifts > 0);
        tfGiftsValue.text = gifts.ToString();
    }

    private void SetupBar(float value)
    {
        bar.fillAmount = value;
    }

    private void SetupAvatarImage(Sprite sprite)
    {
        avatarImage.sprite = sprite;
    }

    /// <summary>
    /// Plays the balloon clip for its own length, holds for 1 second, then fades over 0.3 seconds.
    /// Every phase is timed with UITimeSource.DeltaTime, and the balloon ends hidden and stopped.
    /// </summary>
    public IEnumerator ShowingComingSoon()
    {
        CanvasGroup cGroup = baloonComingSoon.GetComponent<CanvasGroup>();
        cGroup.alpha = 1f;
        baloonComingSoon.gameObject.SetActive(true);

        baloonComingSoon.Rewind();
        baloonComingSoon.Play();
        
        float duration = baloonComingSoon.clip.length;
        float t = duration;

        while (t > 0)
        {
            t -= UIManager.Instance.UITimeSource.DeltaTime;
            yield return null;
        }
        
        duration = 1f;
        t = duration;
        
        while (t > 0)
        {
            t -= UIManager.Instance.UITimeSource.DeltaTime;
            yield return null;
        }
        
        duration = 0.3f;
        t = duration;
        
        while (t > 0)
        {
            t -= UIManager.Instance.UITimeSource.DeltaTime;
            // The elapsed fade time, duration - t, is what drives the easing call each frame.
            cGroup.alpha = DALTETEC.Math.DALTETECEasing.EaseInCubic(duration - t, 1, -1, 0.3f);
            yield return null;
        }
        
        baloonComingSoon.Stop();
        // Alpha is set back to 1 once the balloon is hidden, so the next run starts opaque.
        cGroup.alpha = 1f;
        
        baloonComingSoon.gameObject.SetActive(false);
    }

    protected void OnBackButtonAction()
    {
        // this damn function is only called AFTER the back button processing is done
        // we have to use the signal function to handle the back button in the way we want
        Signal_OnUserProfileClick();
    }

    public void Signal_OnUserProfileClick()
    {
        if (!UIRoot.InputsEnabled) return;		// there can be an opened popup over this    
        if (!UIRoot.IsInputValid) return; //this is needed because of the rotate screen
        if (UIManager.Instance.FrontPopup == null)
        {
            GameAudioManager.Instance.PlaySound("click");
            UIRoot.Instance.ShowUserProfile();
        }
    }

    public void Signal_OnFreeCashClick()
    {
        if (!UIRoot.InputsEnabled) return;

        if (!UIRoot.IsInputValid) return;

        // Debounce shared with the leaderboard and gift handlers through lastNewsClickTimer.
        if (TimeManager.time - lastNewsClickTimer < newsClickInputDisabledTime) return;

        GameAudioManager.Instance.PlaySound("click");
        UIRoot.Instance.ShowFreeCashPopup();
        lastNewsClickTimer = TimeManager.time;

       if(SoccerAnalyticsEvents.Instance!=null)
       {
            SoccerAnalyticsEvents.Instance.OnUIFreeCoinsPopupEnter ();
       }


    }

    public void Signal_OnLeaderboardsClick()
    {
        if (!UIRoot.InputsEnabled) return;

        if (!UIRoot.IsInputValid) return;

        if (TimeManager.time - lastNewsClickTimer < newsClickInputDisabledTime) return;
        
        // Leaderboards stay closed during any of the three timed-bags tutorial states.
        if (Manager<TutorialManager>.Get().IsInState(typeof(BeforeTimedBagsTutorial)) ||
            Manager<TutorialManager>.Get().IsInState(typeof(TimedBagsTutorial)) ||
            Manager<TutorialManager>.Get().IsInState(typeof(OpenTimedBagsTutorial))) return;
        
        GameAudioManager.Instance.PlaySound("click");
        UIManager.Instance.PushPopup("LeaderboardPopup");

        lastNewsClickTimer = TimeManager.time;
    }

    public void Signal_OnGiftClick()
    {
        if (!UIRoot.InputsEnabled) return;

        // Unlike the other handlers, this one does not check IsInputValid and does not stamp
        // lastNewsClickTimer.
        if (TimeManager.time - lastNewsClickTimer < newsClickInputDisabledTime) return;
        
        if (Manager<TutorialManager>.Get().IsInState(typeof(BeforeTimedBagsTutorial)) ||
            Manager<TutorialManager>.Get().IsInState(typeof(TimedBagsTutorial)) ||
            Manager<TutorialManager>.Get().IsInState(typeof(OpenTimedBagsTutorial)) )
        {
            return;
        }
        
        GameAudioManager.Instance.PlaySound("click");

        // On pages other than MainPage or TiersPage, only the sound plays and this flag is set.
        goingToGiftingPage = true;
        var currentPage = UIManager.Instance.ActivePage;
        if (currentPage.name == "MainPage")
            currentPage.GetComponent<UIMainPage>().PlayWithFriendsClick();
        else if (currentPage.name == "TiersPage")
            currentPage.GetComponent<UITiersPage>().PlayWithFriendsClick();
    }

    void Awake()
    {
        // Forced so the upper button's animation and title state is set before the first polling
        // refresh in Update.
        SetupFreeCoins(true); // Fix freecash text
    }

    /// <summary>
    /// Seconds since the last refresh, starting at -1. Because frame time is added before the
    /// check, the first refresh comes about 1.5 seconds after start. It keeps growing while
    /// disconnected, so a refresh runs on the first connected frame.
    /// </summary>
    float deltaTime = -1;
    void Update()
    {
        deltaTime += Time.deltaTime;

        bool _isConnected = 
            ServerConnection.Instance.IsConnected() && !PlayerData.Instance.loginData.offlineMode;

        // Update FreeCash Bar. This bar must be updated only if player is connected and freecoins status changes
        if ((deltaTime == -1 || deltaTime > 0.5f) && _isConnected) // About half a second
        {
            SetupFreeCoins(false);
            deltaTime = 0;
        }
    }

    /// <summary>
    /// The first block switches to the ready state when the bonus is ready and was not, or when
    /// forced. The second switches back when it is no longer ready. Forcing runs both checks, so
    /// the flag ends up matching current readiness. While not ready, the subtitle shows a
    /// countdown.
    /// </summary>
    private void SetupFreeCoins(bool forceSetup)
    {
        if (!freeCoinsActive || forceSetup)
        {
            if (GameManager.Instance.IsFreeCoinsBonusReady(false))
            {
                UpperButtonTitle.text = freeCoinsTitle;
                UpperButtonSubtitle.text = freeCoinsCollectNow;

                freeCoinsActive = true;

                UpperPanelIconAnimation.gameObject.SetActive(true);
                UpperPanelIconAnimation.Rewind();
                UpperPanelIconAnimation.Play();

                // Only alpha is changed, to fully opaque, and the icon's RGB is kept.
                UpperPanelIcon.color = new Color(UpperPanelIcon.color.r, UpperPanelIcon.color.g, UpperPanelIcon.color.b, 1);

                UpperButtonActiveAnimation.Rewind();
                UpperButtonActiveAnimation.Play();
            }
        }
        if (freeCoinsActive || forceSetup)
        {
            if (!GameManager.Instance.IsFreeCoinsBonusReady(false))
            {
                UpperButtonTitle.text = freeCoinsTitle;

                freeCoinsActive = false;

                if (UpperPanelIconAnimation.gameObject.activeSelf)
                {
                    UpperPanelIconAnimation.gameObject.SetActive(false);
                }

                // Stop is called even when the icon object was already inactive.
                UpperPanelIconAnimation.Stop();
            }
        }

        if (!freeCoinsActive)
        {
            float timeToNextFreeCoinsBonus = GameManager.Instance.TimeToNextFreeCoinsBonus();

            // A negative time shows the collect-now text, for example -3; a value such as 125 is
            // formatted by SecondsToTimeString.
            if (timeToNextFreeCoinsBonus < 0)
            {
                UpperButtonSubtitle.text = LocalizationManager.Instance.GetLocaleString("freecash_collect_now");
            }
            else
            {
                UpperButtonSubtitle.text = UIRoot.SecondsToTimeString(timeToNextFreeCoinsBonus);
            }
                
            // Rewound on every poll while not ready, which keeps the active-button animation at
            // its start.
            UpperButtonActiveAnimation.Rewind();
        }
    }
}
