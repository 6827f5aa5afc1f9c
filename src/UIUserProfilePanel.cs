using UnityEngine;
using UnityEngine.UI;
using soccer;

/// <summary>
/// Popup for the local player's own profile. It pauses 3D and background rendering while open and
/// resumes them when closing starts.
/// </summary>
public class UIUserProfilePanel : MonoBehaviour
{
	public static bool ShowXpCheat = false;
	public static bool panelStillOpened = false; //this is needed to avoid closing the profile panel by going back

	[Header("SubComponents")]
	public UIUserDataContent userDataContent;
	public UIUserDataHeader userDataHeader;
	
    [Header("Top Bar")]
    public GameObject currencyBarPrefab;
    public RectTransform currencyBarPlaceholder;
	public Animator anim;
	
	[Header("Achievements")]
	public GameObject achievementsBadgeGo;
	public Text tfAchievementsLabel;
	public Text tfAchievementsTotal;
	public Text tfAchievementsBadgeValue;
	public GameObject AchiGoogleButton;
	public GameObject AchievementsButton;
		
	[Header("Footer")]
	[SerializeField] private GameObject FooterBar;
	public Button btBack;
	
    public UICurrencyBar currencyBar { get; private set; }

    
    private static int pageEnterId = Animator.StringToHash("Base Layer.PopupEnter");
	/// <summary>
	/// Exit counts as done when the animator is back in PopupStart. This works only because
	/// Signal_OnShow plays PopupStart while exiting is false.
	/// </summary>
	private static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");
    
	private bool exiting = false;
	private bool checkIfEnterFinished = false;

	protected void OnBackButtonAction()
	{
		// this damn function is only called AFTER the back button processing is done
		// we have to use the signal function to handle the back button in the way we want
		Signal_OnBackRelease();
	}	
	
	void Start()
	{
		{
			bool canShowAchievements = false;

			canShowAchievements = true;
			
			if(AchiGoogleButton != null)
				AchiGoogleButton.SetActive(canShowAchievements);
			
			// center button if platform not supported
			if(!canShowAchievements)
				CenterAchievementsButton();
		}		
	}

    //Centers the Achievements button when the platform not is not supported because there isn't a GooglePlay button
    private void CenterAchievementsButton()
    {
        if (AchievementsButton == null)
            return;

        RectTransform rt = AchievementsButton.GetComponent<RectTransform>();
        if (rt != null)
        {
            Vector2 pos = rt.anchoredPosition;
            rt.anchoredPosition = new Vector2(23f, pos.y);
        }
    }
	
	public void Signal_OnBallsRelease()
    {
        if (!UIRoot.IsInputValid) return; //this is needed because of the rotate screen
        if (!UIRoot.InputsEnabled) return;		// there can be an opened popup over this
		if (exiting) return;

        GameAudioManager.Instance.PlaySound("click");
		
		// Navigates to HubPage before setting the background and closing, so the close runs with
		// the hub page already requested.
		UICustomizePage.prevPage = "MainPage";
		
        // WARNING: this a hack needed to avoid the goto ball page button to go to the player page after a hv is done through this profile panel
		GoToBallPage();
		UIBackgroundController.Instance.State = UIBackgroundController.States.Offgame_HubPage;
		Signal_OnBackRelease();
	}
	
    public void Signal_OnAchievementsGooglePlayRelease()
    {
        GameAudioManager.Instance.PlaySound("click");
        if (LorreLio.SoccerSocialPlatformManager.Instance != null)
        {
            LorreLio.SoccerSocialPlatformManager.Instance.ShowAchievementsUI();
        }
    }
	
	public void Signal_OnAchiRelease()
    {
        if (!UIRoot.InputsEnabled) return;		// there can be an opened popup over this
		
        // Back presses are ignored while the achievements menu is over this panel. Signal_OnShow
        // clears the flag, and RestoreBtns or ActivateChildren bring back the hidden buttons.
        panelStillOpened = true;
        GameAudioManager.Instance.PlaySound("click");

		UIRoot.Instance.ShowAchievementsMenu();
		
		btBack.gameObject.SetActive(false);
		FooterBar.SetActive(false);
	}

    void OnEnable()
    {
        RestoreBtns();
    }

    public void ActivateChildren()
    {
	    btBack.gameObject.SetActive(true);
	    FooterBar.SetActive(true);
    }

    public void UpdateAchievementsBadge()
    {
		const int kAchievementBadgeMaxValue = 9;
		
		int achievements = Mathf.Clamp(AchievementsManager.Instance.GetCollectableAchievementsCount(), 0, kAchievementBadgeMaxValue);
		int achievementsCollected = AchievementsManager.Instance.GetCompletedAchievementsCount();
		
		string achievementsText = "<color=#FEFE01>" + achievementsCollected.ToString() 
							+ "</color> / <color=#FFFFFF>" + AchievementsManager.Instance.GetTotalAchievementsCount().ToString()+"</color>";
		
		tfAchievementsTotal.text = achievementsText;
		tfAchievementsLabel.text = LocalizationManager.Instance.GetLocaleString("achievements");
		
		achievementsBadgeGo.SetActive(achievements > 0);
		tfAchievementsBadgeValue.text = achievements.ToString();
	}
	
	public void RestoreBtns()
    {
		btBack.gameObject.SetActive(true);
        FooterBar.SetActive(true);
	}

    public void Signal_OnShow()
    {
		GameAudioManager.Instance.PlaySound("menu_big_panel_open");
        panelStillOpened = false; //when the panel is open you can close it
        #region onShow
        // The currency bar is instantiated once and reused. It is parented without keeping world
        // position, then reset to zero offset and unit scale.
        if (currencyBar == null)
        {
            GameObject currencyBarGo = Instantiate(currencyBarPrefab) as GameObject;
            RectTransform currencyBarRect = currencyBarGo.GetComponent<RectTransform>();

            currencyBarRect.SetParent(currencyBarPlaceholder, false);
            currencyBarRect.localPosition = Vector3.zero;
            currencyBarRect.localScale = Vector3.one;
            currencyBar = currencyBarGo.GetComponent<UICurrencyBar>();
        }

        currencyBar.gameObject.SetActive(true);
        currencyBar.UpdateCurrencyBar();
        currencyBar.DisableHardCurrencyPlusButton();
        currencyBar.DisableSoftCurrencyPlusButton();
		
		btBack.gameObject.SetActive(true);
		btBack.interactable = true;
        FooterBar.SetActive(true);

		anim.Play("PopupStart");		
		anim.SetBool(Animator.StringToHash("entering"), true);
		
		userDataContent.ResetData();
		userDataHeader.ResetData();
		
		user_data temp = PlayerData.Instance.GetAsUser_data();
		userDataContent.FillData(temp);
        userDataHeader.FillData(temp);
		
		exiting = false;
		checkIfEnterFinished = true;

        // Each show must be followed by ClosePopupInternal, or 3D and background rendering stay
        // paused. The exiting guard there keeps the resume from running twice.
        UI3DManager.Get().PauseRendering();
        
        UIBackgroundController.Instance.PauseRendering();

		UpdateAchievementsBadge();
        #endregion
    }

    public void Signal_OnBackRelease(bool forced = false)
    {		
        // The header is hidden before the panelStillOpened check, so a forced close does this even
        // while back presses are blocked.
        if (forced)
        {
            userDataHeader.OnHide();
        }   

        if(panelStillOpened) //this is needed to avoid closing the profile panel by going back
            return;          

        if (!forced) GameAudioManager.Instance.PlaySound("click");

        if (userDataHeader.ZoomedImageOpen)
        {            
            userDataHeader.Signal_OnZoomObjectClosed();
        }
        else
            ClosePopupInternal(forced);
    }

    private void ClosePopupInternal(bool force = false)
    {
        if (exiting) return;
        
		UI3DManager.Get().ResumeRendering();
        
        UIBackgroundController.Instance.ResumeRendering();

        if (!force) GameAudioManager.Instance.PlaySound("menu_big_panel_close");
        
        // WARNING: this is a hack to update the main page changes when user uses the back button.
        if( UIManager.Instance.ActivePageName == "MainPage" )
            UIRoot.Instance.MainPage.SendMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);

        btBack.interactable = false;
        exiting = true;
        anim.SetBool(Animator.StringToHash("entering"), false);
    }

    #region navigation
	
    private void GoToBallPage()
    {
        UIRoot.Instance.HubPage.goToBallPageImmediate = true;
        UIManager.Instance.GoToPage("HubPage");
    }
	
	#endregion
	
	void Update()
	{
        if( checkIfEnterFinished && !exiting ){     
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageEnterId)
            {
                // A normalizedTime of 1 means the enter clip has played through once.
                if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                {                 
                    checkIfEnterFinished = false;
                }
            }
        }

		if (exiting)
        {      
            // Checked every frame while exiting. Removal is requested as long as the animator
            // stays in PopupStart.
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
            {  
				userDataHeader.OnHide();
                UIRoot.Instance.RemoveUserProfile(true);
            }
		}
	}

}
