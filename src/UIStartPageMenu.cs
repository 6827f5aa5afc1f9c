/*
 * Runs the start-page game-mode menu: it localizes the mode buttons, shows a "new" marker on the
 * career button, plays the menu's enter and exit clips, keeps the minigames badge in sync every
 * frame, and forwards button releases to the active UIMainPage or to UIRoot. Awake freezes the
 * enter clip on its first frame and deactivates the object, so the menu stays hidden until it is
 * activated and EnterStartPageMenu or StartMenuEnterAnim plays the clip. The connection flag
 * decides whether the race button reads as shooting race or practice and whether the badge may
 * appear.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;



public class UIStartPageMenu : MonoBehaviour
{
    public Animation[] buttonsBgAnimations;
    public Transform buttonsRoot;
    public Button btCareer;
    public Button btShootingRace;
    public Button btFreeKicks;
    public Button btSpecial;
    public Button BtPracticeOff;
    public Text TfSpecialBadge;
    public GameObject SpecialBadgeGo;
    public Text tfNewCareerLevelLabel;
    public GameObject newLevelCareerLabelGo;
    Animation menuAnim;
    bool isConnected;

    public void EnterStartPageMenu()
    {
        // Both a live server connection and network reachability are required; the flag is read
        // again by OnEnable, InitGameModeButtons and UpdateMinigamesBadge.
        isConnected = ServerConnection.Instance.IsConnected() && Application.internetReachability != NetworkReachability.NotReachable;

        this.btSpecial.GetComponentInChildren<Text>().text = LocalizationManager.Instance.GetLocaleString("menu_extra");
        this.btFreeKicks.GetComponentInChildren<Text>().text = LocalizationManager.Instance.GetLocaleString("menu_free_kicks");
        this.btShootingRace.GetComponentInChildren<Text>().text = LocalizationManager.Instance.GetLocaleString(this.isConnected ? "menu_shooting_race" : "menu_practice");
        this.btCareer.GetComponentInChildren<Text>().text = LocalizationManager.Instance.GetLocaleString("menu_career");
        this.tfNewCareerLevelLabel.text = LocalizationManager.Instance.GetLocaleString("label_new");
        this.newLevelCareerLabelGo.SetActive(false);

        UserPlayerPrefsHandler upph = Manager<UserPlayerPrefsHandler>.Get();
        CareerManager manager = CareerManager.Instance;
        // The marker shows only when the stored chapter count is below the max chapter ID and the
        // player sits on the chapter just before it, e.g. stored 4, max 5, current 4 shows it;
        // current 3 does not.
        if (upph.GetLastCareerChaptersNumber() < manager.GetCareerMaxChapterID() && manager.GetCurrentChapterID() == (manager.GetCareerMaxChapterID()-1))
        {
            this.newLevelCareerLabelGo.SetActive(true);
        }        

        GameUtils.Reset(this.menuAnim);
        this.menuAnim["gamemode_enter"].speed = 2.5f;
        // Sampling at normalized time 0 before Play puts the start pose on screen this frame,
        // whatever pose an earlier exit left behind.
        this.menuAnim["gamemode_enter"].normalizedTime = 0f;
        this.menuAnim.Sample();
        this.menuAnim.Play("gamemode_enter");
    }

    public void StartMenuEnterAnim()
    {
        // Normalized time 1 jumps the clip to its end pose, so the menu appears fully entered
        // without replaying the motion.
        this.menuAnim["gamemode_enter"].normalizedTime = 1f;
        this.menuAnim.Play("gamemode_enter");
    }

    public void StartMenuExitAnim()
    {
        this.menuAnim["gamemode_exit"].speed = 2f;
        // The 0.1 second crossfade blends from whatever clip is playing rather than snapping to
        // the exit's first frame.
        this.menuAnim.CrossFade("gamemode_exit", 0.1f);
    }

    public void InitGameModeButtons(bool? _isConnected = null)
    {
        // With no argument the flag kept from the last EnterStartPageMenu is reused; unlike that
        // method, this one leaves the career marker and animations alone.
        if (_isConnected.HasValue)
            this.isConnected = _isConnected.Value;

        this.btSpecial.GetComponentInChildren<Text>().text = LocalizationManager.Instance.GetLocaleString("menu_extra");
        this.btFreeKicks.GetComponentInChildren<Text>().text = LocalizationManager.Instance.GetLocaleString("menu_free_kicks");
        this.btShootingRace.GetComponentInChildren<Text>().text = LocalizationManager.Instance.GetLocaleString(this.isConnected ? "menu_shooting_race" : "menu_practice");
        this.btCareer.GetComponentInChildren<Text>().text = LocalizationManager.Instance.GetLocaleString("menu_career");
        this.tfNewCareerLevelLabel.text = LocalizationManager.Instance.GetLocaleString("label_new");
    }

    public void UpdateBtnConfiguration(int config)
    {
    }

    public void ShowAttackerDefenderUnlockAnim()
    {
    }

    public void UpdateMinigamesBadge()
    {
        TutorialButton component = this.btSpecial.GetComponent<TutorialButton>();
        // The badge needs a spin, no tutorial, and a usable or unlocking button; its count is
        // daily spins plus one for a free spin, e.g. 2 daily plus a free spin shows "3". It stays
        // hidden while offline.
        if (GameManager.FreeSpinAvailable || PlayerData.Instance.GetDailySpinLeft() > 0)
        {
            if (!Manager<TutorialManager>.Get().IsInTutorial())
            {
                if (component.usable || component.isUnlocking)
                {
                    this.SpecialBadgeGo.SetActive(true && this.isConnected);
                    this.TfSpecialBadge.text = string.Empty + (PlayerData.Instance.GetDailySpinLeft() + (GameManager.FreeSpinAvailable ? 1 : 0));
                    return;
                }
            }
        }
        // Any failed condition falls through to here and hides the badge.
        this.SpecialBadgeGo.SetActive(false);
    }

    void SetupRandomAnimationsTimes()
    {
        if (this.buttonsBgAnimations != null)
        {
            for (int i = 0; i < this.buttonsBgAnimations.Length; i++)
            {
                // Each Animation plays its default clip from a random phase, so the button
                // backgrounds do not move in lockstep; a null array is skipped.
                string name = buttonsBgAnimations[i].clip.name;
                this.buttonsBgAnimations[i].Play(name);
                this.buttonsBgAnimations[i][name].normalizedTime = UnityEngine.Random.Range(0f, 1f);
                this.buttonsBgAnimations[i].Sample();
            }
        }
    }

    public void Signal_OnPlayFreeKicksRelease()
    {
        // If the active page has no UIMainPage the release is ignored; no input guards are checked
        // in this handler.
        UIMainPage activePage = UIManager.Instance.ActivePage.GetComponent<UIMainPage>();
        if (activePage != null)
        {
            activePage.PlayMultiplayerFreeKicks();
        }
    }

    public void Signal_OnPlayShootingRaceRelease()
    {
        UIMainPage activePage = UIManager.Instance.ActivePage.GetComponent<UIMainPage>();
        if (activePage != null)
        {
            activePage.PlayMultiplayerShootingRace();
        }
    }

    public void Signal_OnPlay1VS1Release()
    {
        if (!UIRoot.InputsEnabled) return;
        if (!UIRoot.IsInputValid) return;
        if (UITimedBagButton.pressed) return;
        UIMainPage activePage = UIManager.Instance.ActivePage.GetComponent<UIMainPage>();
        if (activePage != null)
        {
            activePage.PlayMultiplayer1VS1Click();
        }
    }

    public void Signal_OnPlayCareerRelease()
    {
        if (!UIRoot.InputsEnabled) return;
        if (!UIRoot.IsInputValid) return;
        if (UITimedBagButton.pressed) return;

        // The marker is hidden at once and career-entry data is stored before the main page is
        // asked to open career.
        this.newLevelCareerLabelGo.SetActive(false);
        Manager<UserPlayerPrefsHandler>.Get().SetGameDataOnCareerEnter();

        UIMainPage activePage = UIManager.Instance.ActivePage.GetComponent<UIMainPage>();
        if (activePage != null)
        {
            activePage.PlayCareerClick();
        }
    }

    public void Signal_OnTeamRelease()
    {
        if (!UIRoot.InputsEnabled) return;
        if (!UIRoot.IsInputValid) return;
        if (UITimedBagButton.pressed) return;
        UIMainPage activePage = UIManager.Instance.ActivePage.GetComponent<UIMainPage>();
        activePage.Signal_OnCustomizeRelease();
    }

    public void Signal_OnExtraRelease()
    {
        if (!UIRoot.InputsEnabled) { return; }
        if (!UIRoot.IsInputValid) { return; }
        if (UITimedBagButton.pressed) { return; }

        GameAudioManager.Instance.PlaySound("click", false);
        UIRoot.Instance.ShowMainMorePopup();
    }
    
    public void Signal_LoginFacebook()
    {
        if (!UIRoot.InputsEnabled) { return; }
        if (!UIRoot.IsInputValid) { return; }
        GameAudioManager.Instance.PlaySound("click", false);

        // Only a guest session with a live connection starts the Facebook login; otherwise the tap
        // just plays the click.
        bool isGuest = (PlayerData.Instance.loginData.realm == soccer.create_session.realm_enum.GUEST ? true : false) && ServerConnection.Instance.IsConnected();

        if (isGuest)
            this.LoginWithFacebookWithPrize();
    }

    public void LoginWithFacebookWithPrize()
    {
        if (SoccerFacebook.Instance == null) { return; }
        LoginManager.Instance.LoginWithFacebook(LoginManager.ConnectionSituation.FacebookPrize);
        // Input is disabled and the wait panel shown after the login request; nothing in this
        // class enables input again.
        UIRoot.InputsEnabled = false;
        UIRoot.Instance.ShowWaitConnectionPanel(false);
    }

    void Awake()
    {
        this.menuAnim = base.GetComponent<Animation>();
        // Playing at speed 0 and sampling at time 0 parks the menu on the enter clip's first frame
        // before the object is hidden.
        this.menuAnim.Play("gamemode_enter");
        this.menuAnim["gamemode_enter"].speed = 0f;
        this.menuAnim["gamemode_enter"].normalizedTime = 0f;
        this.menuAnim.Sample();
        base.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // Activation reapplies the race label from the current flag, since it may have changed
        // while the object was inactive.
        btShootingRace.GetComponentInChildren<Text>().text = LocalizationManager.Instance.GetLocaleString(isConnected ? "menu_shooting_race" : "menu_practice");
        UpdateMinigamesBadge();
    }

    void Update()
    {
        // The badge is polled every frame because spin counts and tutorial state change outside
        // this class.
        UpdateMinigamesBadge();
    }
}
