/*
 * Drives a hub menu page: on show it sets up the footer, badges, localized labels, currency bar,
 * light fade and entry animation, and on hide it tears down panels and the 3D-animation
 * subscription. Button handlers are ignored while the entry animation runs, during exit, or while
 * another panel is opening or closing. The skills, balls and kits buttons store a target in the
 * static panelToShow and play a popup animation. ChangePanel opens that target when the 3D manager
 * reports the end_hub_striker animation ended. Page changes are queued in pageToGo and carried out
 * through UIManager in the next Update.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIHubPage : MonoBehaviour, FooterHandlerInterface
{
    /// <summary>
    /// These static flags are shared by all instances and shape how the next show behaves.
    /// </summary>
    public static bool enterWithPopup = false;
    public static bool forceReShow = false;
    public static bool NoEnterAnim = false;

    /// <summary>
    /// Full-path hash compared in Update against the current animator state to detect when the
    /// entry animation has finished.
    /// </summary>
    public static int pageEnterId = Animator.StringToHash("Base Layer.HubPageEnter");
    public static int pageExitId = Animator.StringToHash("Base Layer.HubPageStart");
    
    public static bool goingToCustomizePanel = false;
    /// <summary>
    /// True from a page change request until the next full show; blocks button handlers and the
    /// entry check in Update.
    /// </summary>
    [NonSerialized] public bool exiting;
    public Animator anim;
    public Text tfTitle;

    public GameObject currencyBarPrefab;
    public RectTransform currencyBarPlaceholder;

    public Button customizeButton;
    public Button playWithFriendButton;
    public Button homeButton;
    public Button shopButton;

    public Text tfStatsButtonLabel;
    public Text tfBallsButtonLabel;
    public Text tfKitsButtonLabel;

    public Text badgeStatsText;
    public Text badgeBallsText;
    public Text badgeKitsText;

    /// <summary>
    /// While true, every button handler returns at once. Update clears it when the HubPageEnter
    /// state reaches normalized time 1. The skip-animation path, the immediate-balls path and
    /// EnableElementsAfterPanel clear it directly.
    /// </summary>
    private bool checkIfEnterFinished = true;

    /// <summary>
    /// Empty means no page change is pending; any other value is the page UIManager is sent to in
    /// the next Update.
    /// </summary>
    private string pageToGo = string.Empty;

    public PlayerStatsIndicatorUI statsIndicator;

    [HideInInspector]
    public UICurrencyBar currencyBar;

    public Color lightColor;
    public Color gradientColor;

    [HideInInspector]
    public bool goToBallPageImmediate = false;

    /// <summary>
    /// Holds the panel ChangePanel opens; "skills", "balls" and "kits" are the only values it acts
    /// on. It is cleared after a normal entry and in EnableElementsAfterPanel.
    /// </summary>
    [HideInInspector]
    public static string panelToShow;
    public static bool forcePanel = false;

    #region UIElement

    /// <summary>
    /// A second request is dropped while one is pending. Sets exiting, ends the entering state,
    /// hides the 3D scene and informs GameManager; Update performs the switch. Analytics records
    /// leaving customization for every target except CustomizePage.
    /// </summary>
    private void GoToPageInternal( string pageName )
    {
        if( pageToGo != string.Empty )
            return;

        pageToGo = pageName;
        exiting = true;
        anim.SetBool( "entering", false );
        
        UI3DManager.Get().HideScene(true);
        
        GameManager.Instance.OnChangingToPage(pageName, false);

        if ( pageToGo != "CustomizePage" && SoccerAnalyticsEvents.Instance != null )
            SoccerAnalyticsEvents.Instance.OnUICustomizationExit();
    }

    public void OnShow()
    {
        Signal_OnShow( GetComponent<UIPage>() );
    }

    /// <summary>
    /// Labels, badges, footer and the light fade are refreshed on every show. The setup inside the
    /// branch below runs only when forceReShow is set or the animator is not already entering.
    /// </summary>
    private void Signal_OnShow( UIPage page )
    {
        UI3DManager.Get().HideScene(true);
        Soccer.Lighting.LightingManager.Instance.SetState(Soccer.Lighting.LightStates.None);
        
        SetupBadge();

        goingToCustomizePanel = false;

        tfStatsButtonLabel.text = LocalizationManager.Instance.GetLocaleString( "skills_title" );
        tfBallsButtonLabel.text = LocalizationManager.Instance.GetLocaleString( "menu_balls" );
        tfKitsButtonLabel.text = LocalizationManager.Instance.GetLocaleString( "menu_kits" );
        
        StartCoroutine(PrepareCanvas());
        
        UIBackgroundController.Instance.logoCanvasGroup.gameObject.SetActive(false);
        
        // Popup entry needs a stored panel plus either forcePanel or the active page equalling the
        // previous one; the panel is then opened directly instead of playing the normal entry.
        enterWithPopup = (forcePanel || UIManager.Instance.ActivePage == UIManager.Instance.PreviousPage) &&
                         !string.IsNullOrEmpty(panelToShow);
        
        // Removed again in Signal_OnHide, so ChangePanel reacts to 3D animations only while this
        // page is shown.
        UI3DManager.Get().OnAnimationEnded += UIHubPage_OnAnimationEnded;

        ((FooterHandlerInterface)this).Setup();

        if( forceReShow || !anim.GetBool( "entering" ) )
        {
            forceReShow = false;

            // The currency bar is instantiated once into its placeholder and reused on later
            // shows.
            if ( currencyBar == null )
            {
                GameObject obj = Instantiate( currencyBarPrefab ) as GameObject;
                RectTransform trans = obj.GetComponent<RectTransform>();

                trans.SetParent( currencyBarPlaceholder, false );

                trans.localPosition = Vector3.zero;
                trans.localScale = Vector3.one;

                currencyBar = obj.GetComponent<UICurrencyBar>();
            }

            currencyBar.gameObject.SetActive( true );
            currencyBar.UpdateCurrencyBar( false );
            
            
            if( !enterWithPopup )
            {
                checkIfEnterFinished = true;
                anim.SetBool( "entering", true );
                
                // Playing HubPageEnter at normalized time 1 jumps straight to its end, so buttons
                // are enabled at once instead of waiting for Update to detect the end.
                if (NoEnterAnim)
                {
                    checkIfEnterFinished = false;
                    anim.Play("HubPageEnter", 0, 1);
                }
                else
                {
                    anim.Play("HubPageStart", 0, 0);
                    // Advancing the animator by 0.1 seconds applies the start pose in this frame
                    // rather than the next.
                    anim.Update(0.1f);
                }
                
                // reset pageToPanel values
                panelToShow = string.Empty;
                forcePanel = false;

                // show 3d scene after animations.
                UI3DManager.Get().ShowScene("Hub", true, false);
            }
            else
            {
                UI3DManager.Get().HideScene( true );
                anim.Play( "HubPagePopupEnterOtherPage", 0, 0 );

                // reset pageToPanel values
                forcePanel = false;
            }

            tfTitle.text = LocalizationManager.Instance.GetLocaleString( "menu_customize" );

            statsIndicator.UpdateSkillsValues();
            statsIndicator.LocalizeTexts();

            // Clears any page request left from the previous visit so GoToPageInternal accepts new
            // ones.
            pageToGo = string.Empty;

            exiting = false;

            // An immediate ball request skips the entry animation: it opens the balls panel
            // directly and leaves entering false.
            if ( goToBallPageImmediate )
            {
                anim.Play( "HubPagePopupEnter" );
                checkIfEnterFinished = false;
                anim.SetBool( "entering", false );

                panelToShow = "balls";
                ChangePanel();
                goToBallPageImmediate = false;
            }
            else if ( enterWithPopup )
            {
                ChangePanel();
                enterWithPopup = false;
            }
            else
            {
                SoccerAnalyticsEvents.Instance.OnUICustomizationEnter( "HubPage" );
            }
        }
    }

    /// <summary>
    /// Each badge is shown only for a count above zero; with zero pending ball upgrades the balls
    /// badge is hidden while its text still reads 0.
    /// </summary>
    private void SetupBadge()
    {
        int pendingBallUpgradesCount = Manager<BallsManager>.Get().GetPossibleBallUpgradeCount();

        badgeBallsText.transform.parent.gameObject.SetActive( pendingBallUpgradesCount > 0 );
        badgeBallsText.text = pendingBallUpgradesCount.ToString();

        int pendingSkillsCount = Soccer.SkillsManager.Instance.GetPossibleStatUpgradeCount();

        badgeStatsText.transform.parent.gameObject.SetActive( pendingSkillsCount > 0 );
        badgeStatsText.text = pendingSkillsCount.ToString();

        int newKitsCount = Manager<UserPlayerPrefsHandler>.Get().GetNewItemsCount();
        badgeKitsText.transform.parent.gameObject.SetActive( newKitsCount > 0 );
        badgeKitsText.text = newKitsCount.ToString();
    }

    /// <summary>
    /// Undoes the show: NoEnterAnim lasts for one show, the logo returns, the footer hides, both
    /// side panels are removed and the 3D animation handler is detached.
    /// </summary>
    private void Signal_OnHide( UIPage page )
    {
        NoEnterAnim = false;
        
        UIBackgroundController.Instance.logoCanvasGroup.gameObject.SetActive(true);

        ((FooterHandlerInterface)this).OnHide();
        
        UI3DManager.Get().HideScene(true);

        UIRoot.Instance.RemoveSkillsPanel();
        UIRoot.Instance.RemoveBallsPanel();

        anim.SetBool( "entering", false );
        
        UI3DManager.Get().OnAnimationEnded -= UIHubPage_OnAnimationEnded;
    }

    /// <summary>
    /// Called when a side panel closes, and does nothing while a popup is in front. Otherwise it
    /// re-enables buttons, restores the footer, 3D scene and light fade, plays the popup exit and
    /// refreshes badges.
    /// </summary>
    public void EnableElementsAfterPanel()
    {
        if ( UIManager.Instance.FrontPopup == null )
        {
            checkIfEnterFinished = false;
            SoccerAnalyticsEvents.Instance.OnUICustomizationEnter( "HubPage" );
            ((FooterHandlerInterface)this).Setup();
            UI3DManager.Get().ShowScene("Hub", true, false);
            anim.Play("HubPagePopupExit");
            StartCoroutine(PrepareCanvas());
            SetupBadge();
            panelToShow = string.Empty;
        }
    }

    #endregion

    #region FACEBOOK

    /// <summary>
    /// Players not logged in through the Facebook realm get the invite login panel instead of the
    /// friends page.
    /// </summary>
    public void PlayWithFriendsClick()
    {
        // && binds tighter than ||, so the last clause blocks only when the balls panel is active
        // in the hierarchy and UIBallsPanel.exiting is set; the same guard appears in the handlers
        // below.
        if ( checkIfEnterFinished || goingToCustomizePanel || exiting || UIRoot.Instance.ballsPanel.activeInHierarchy && UIBallsPanel.exiting )
            return;

        GameAudioManager.Instance.PlaySound( "click" );

        var isFacebook = PlayerData.Instance.loginData.realm == soccer.create_session.realm_enum.FACEBOOK;

        if ( !isFacebook ) 
        {
            GameAudioManager.Instance.PlaySound( "menu_click" );
            UIRoot.Instance.ShowFacebookInviteLoginPanel();
        } 
        else 
        {
            GoToPageInternal("PlayWithFriendsPage");
        }
    }

    #endregion

    #region BUTTONS

    public void Signal_OnCustomizeRelease()
    {
    }
    
    public void Signal_OnHomeRelease()
    {
        if( checkIfEnterFinished || goingToCustomizePanel || exiting || UIRoot.Instance.ballsPanel.activeInHierarchy && UIBallsPanel.exiting)
            return;
        if (!UIRoot.IsInputValid)
            return;
        // Equipped items are sent to the server before the page change is requested.
        ServerConnection.Instance.SendEquippedItems();

        GameAudioManager.Instance.PlaySound( "click" );
        GoToPageInternal( "MainPage" );
    }

    /// <summary>
    /// Opens the shop as a popup over this page without a page change; it also requires
    /// UIRoot.InputsEnabled.
    /// </summary>
    public void Signal_OnShopRelease()
    {
        if( checkIfEnterFinished || goingToCustomizePanel || !UIRoot.InputsEnabled || !UIRoot.IsInputValid || exiting || UIRoot.Instance.ballsPanel.activeInHierarchy && UIBallsPanel.exiting)
            return;

        GameAudioManager.Instance.PlaySound( "click" );
        UIManager.Instance.PushPopup("ShopScrollerPage");
    }

    /// <summary>
    /// Only records the target and starts the popup animation; the panel itself opens in
    /// ChangePanel once the 3D end_hub_striker animation ends. goingToCustomizePanel then blocks
    /// further presses until the next show.
    /// </summary>
    public void Signal_OnSkillsRelease()
    {
        if( checkIfEnterFinished || goingToCustomizePanel || !UIRoot.IsInputValid || exiting|| UIRoot.Instance.ballsPanel.activeInHierarchy && UIBallsPanel.exiting )
            return;

        panelToShow = "skills";

        UI3DManager.Get().HideScene( false );

        anim.Play( "HubPagePopupEnter" );

        GameAudioManager.Instance.PlaySound( "click" );
        goingToCustomizePanel = true;
    }

    public void Signal_OnBallsRelease()
    {
        if( checkIfEnterFinished || goingToCustomizePanel || !UIRoot.IsInputValid || exiting || UIRoot.Instance.ballsPanel.activeInHierarchy && UIBallsPanel.exiting )
            return;

        panelToShow = "balls";
        UI3DManager.Get().HideScene( false );

        anim.Play( "HubPagePopupEnter" );

        GameAudioManager.Instance.PlaySound( "click" );
        goingToCustomizePanel = true;
    }

    /// <summary>
    /// This overload also stores the wanted slot on the customize page before recording the kits
    /// target.
    /// </summary>
    public void Signal_OnKitsRelease( UICustomizePage.SlotEnum wantedSlot )
    {
        if( checkIfEnterFinished || goingToCustomizePanel || !UIRoot.IsInputValid || exiting || UIRoot.Instance.ballsPanel.activeInHierarchy && UIBallsPanel.exiting )
            return;

        UIRoot.Instance.CustomizePage.slotId = wantedSlot;
        panelToShow = "kits";
        UI3DManager.Get().HideScene( false );
        anim.Play( "HubPagePopupEnter" );

        GameAudioManager.Instance.PlaySound( "click" );
        goingToCustomizePanel = true;
    }

    public void Signal_OnKitsRelease()
    {
        if( checkIfEnterFinished || goingToCustomizePanel || !UIRoot.IsInputValid || exiting || UIRoot.Instance.ballsPanel.activeInHierarchy && UIBallsPanel.exiting )
            return;

        panelToShow = "kits";
        UI3DManager.Get().HideScene( false );
        anim.Play( "HubPagePopupEnter" );

        GameAudioManager.Instance.PlaySound( "click" );
        goingToCustomizePanel = true;
    }

    #endregion
    
    #region Private methods

    /// <summary>
    /// skills and balls open panels over this page, kits leaves for CustomizePage through
    /// GoToPageInternal, and any other value does nothing.
    /// </summary>
    private void ChangePanel()
    {
        if ( panelToShow == "skills" )
        {
            UIRoot.Instance.ShowSkillsPanel( null );
        }
        else if ( panelToShow == "balls" )
        {
            UIRoot.Instance.ShowBallsPanel();
        }
        else if ( panelToShow == "kits" )
        {
            GoToPageInternal( "CustomizePage" );
        }
    }
    
    #endregion
    
    #region UI3D Events
    
    /// <summary>
    /// Ignores every 3D animation except end_hub_striker.
    /// </summary>
    void UIHubPage_OnAnimationEnded(object sender, UI3DManagerBase.OnAnimationEndedEventArgs e)
    {
        if (e.animationName != "end_hub_striker")
            return;
        
        ChangePanel();
    }
    
    #endregion

    /// <summary>
    /// Waits a frame, then for about 0.4 seconds lerps the hub light toward lightColor with factor
    /// 1 - t/0.4: at t = 0.3 the factor is 0.25. Once t reaches zero the clamped factor of 1 leaves
    /// the light exactly at lightColor.
    /// </summary>
    private IEnumerator PrepareCanvas()
    {
        yield return null;
        
        var light = UIBackgroundController.Instance.hubElementsGO.transform.GetChild(0).Find("light").GetComponent<Image>();
        float t = 0.4f;
        while (t > 0)
        {
            t -= Time.smoothDeltaTime;
            light.color = Color.Lerp(light.color, lightColor, 1 - t / 0.4f);
            yield return null;
        }
        
        yield break;
    }

    /// <summary>
    /// Two jobs each frame: clear checkIfEnterFinished once the enter animation completes, and
    /// carry out a queued page change.
    /// </summary>
    void Update()
    {
        if (checkIfEnterFinished && !exiting)
        {
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageEnterId)
            {
                if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                    checkIfEnterFinished = false;
            }
        }

        if (pageToGo != string.Empty)
        {
            // Cleared before the call, so each queued request is handed to UIManager once.
            var pt = pageToGo;
            pageToGo = string.Empty;
            UIManager.Instance.GoToPage(pt);
        }
    }

    #region FooterHandler
    void FooterHandlerInterface.Initialize()
    {
    }

    /// <summary>
    /// Skipped when no FooterManager exists; otherwise the button fields are replaced by the
    /// footer's own buttons.
    /// </summary>
    void FooterHandlerInterface.Setup()
    {
        if (FooterManager.Instance)
        {
            FooterManager.Instance.Setup(gameObject, FooterBar.FooterStatus.customize);
            customizeButton = FooterManager.Instance.Footer.BtnCustomize;
            playWithFriendButton = FooterManager.Instance.Footer.BtnFriend;
            homeButton = FooterManager.Instance.Footer.BtnMain;
            shopButton = FooterManager.Instance.Footer.BtnShop;
        }
            
    }

    void FooterHandlerInterface.OnHide()
    {
        FooterManager.Instance.HideBar();
    }

    void FooterHandlerInterface.OnFriendClick(object sender, EventArgs e)
    {
        PlayWithFriendsClick();
    }

    void FooterHandlerInterface.OnCustomizeClick(object sender, EventArgs e)
    {
        Signal_OnCustomizeRelease();
    }

    void FooterHandlerInterface.OnHomeClick(object sender, EventArgs e)
    {
        Signal_OnHomeRelease();
    }

    void FooterHandlerInterface.OnShopClick(object sender, EventArgs e)
    {
        // Marks the shop as opened from the footer before the usual shop checks run.
        UIShopScrollerPage.shopOpenedFromFooter = true;
        Signal_OnShopRelease();
    }
    #endregion
}
