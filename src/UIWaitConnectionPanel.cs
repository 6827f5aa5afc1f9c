/*
 * Drives the panel shown while the client connects and loads player data, and moves the player on
 * to the next page when that work ends. OnShow picks a title from the static connectionSituation.
 * Server and login callbacks then rewrite the title or schedule a close through CloseDelayed. When
 * player data arrives, TryToGoToMainPage waits for the config upload, the customization bundles
 * and, in the hard tutorial, its loading. It then removes the panel and opens MainPage. The
 * spinner angle is shared with other panels through UIRoot.loadingRotZ.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using soccer;
using System;

public class UIWaitConnectionPanel : MonoBehaviour
{
    public Text tfWaitConnectionTitle;
    public GameObject loadingIcon;
    public bool comingFromLogin = false;
    public UIBar progressBar;

    /// <summary>
    /// Static, so other code can set it before the panel is shown. OnShow, OnHide,
    /// OnPlayerDataReceived and CloseDelayed all branch on it.
    /// </summary>
    public static LoginManager.ConnectionSituation connectionSituation;
    private string connectingTxt;
    private string connectingToGoogleTxt;
    private string connectingToFacebookTxt;
    private string connectToFacebookFailedTxt;
    private string loadPlayerDataTxt;
    private string disconnectedTxt;
    private string updateAssetBundlesTxt;
    private string loadingTxt;

    /// <summary>
    /// Holds the title from before a pack download started. A non-null value means a download is in
    /// progress.
    /// </summary>
    private string prevWaitTxt;
    private UIManager uiManager;
    private bool pageInitialized;

    /// <summary>
    /// Runs once, on the first OnShow. It resets connectionSituation to None, so a situation set
    /// before that first showing is replaced and the title starts empty.
    /// </summary>
    private void PageInitialize()
    {
        uiManager = Manager<UIManager>.Get();
        connectionSituation = LoginManager.ConnectionSituation.None;
        pageInitialized = true;
    }

    private void Update()
    {
        if (loadingIcon.activeInHierarchy)
        {
            // Turns at 150 degrees per second of master-clock time. The modulo applies to each
            // frame's step, not to the stored total.
            UIRoot.loadingRotZ += (TimeManager.Instance.MasterSource.DeltaTime * 150f) % 360f;
            loadingIcon.transform.eulerAngles = new Vector3(0, 0, -UIRoot.loadingRotZ);
        }
    }

    public void OnShow()
    {
        if (!pageInitialized)
        {
            PageInitialize ();
        }

        WclManager.MainPageLoaded = false;

        // The strings are fetched again on every show, so a language change made between showings
        // is picked up.
        connectingTxt = LocalizationManager.Instance.GetLocaleString("waiting_connecting");
        connectingToGoogleTxt = LocalizationManager.Instance.GetLocaleString("waiting_connecting_google");
        connectingToFacebookTxt = LocalizationManager.Instance.GetLocaleString("waiting_connecting_facebook");
        connectToFacebookFailedTxt = LocalizationManager.Instance.GetLocaleString("waiting_connecting_facebook_failed");
        loadPlayerDataTxt = LocalizationManager.Instance.GetLocaleString("waiting_loading_player_data");
        disconnectedTxt = LocalizationManager.Instance.GetLocaleString("waiting_disconnected_from_server");
        updateAssetBundlesTxt = LocalizationManager.Instance.GetLocaleString("menu_updating");
        loadingTxt = LocalizationManager.Instance.GetLocaleString("menu_loading").Capitalize();

        // A situation with no case here leaves the title text from the previous showing.
        switch (connectionSituation)
        {
            case LoginManager.ConnectionSituation.Guest:
                tfWaitConnectionTitle.text = connectingTxt;
                break;

            case LoginManager.ConnectionSituation.Facebook:
            case LoginManager.ConnectionSituation.FacebookPrize:
            case LoginManager.ConnectionSituation.FacebookFromOptions:
            case LoginManager.ConnectionSituation.FacebookFromShare:
                // Facebook logins clear open popups first, so none stays above the waiting panel.
                uiManager.ClearPopups();
                tfWaitConnectionTitle.text = connectingToFacebookTxt;
                break;

            case LoginManager.ConnectionSituation.Google:
                tfWaitConnectionTitle.text = connectingToGoogleTxt;
                break;

            case LoginManager.ConnectionSituation.None:
                tfWaitConnectionTitle.text = string.Empty;
                break;
        }

        UIRoot.Instance.ActivateAlphaBG(false);
        loadingIcon.SetActive(true);

        FakeServer.Instance.ActivateBot(false);
    }

    public void OnBeginPacksDownload()
    {
        // Only the first of several overlapping begin calls saves the title, so a nested call
        // cannot overwrite it with the "updating" text.
        if (prevWaitTxt == null)
        {
            prevWaitTxt = tfWaitConnectionTitle.text;
            tfWaitConnectionTitle.text = LocalizationManager.Instance.GetLocaleString("menu_updating") + " ...";
        }
    }

    public void OnEndPacksDownload()
    {
        // Restores the saved title and clears the marker, so a second end call does nothing.
        if (prevWaitTxt != null)
        {
            tfWaitConnectionTitle.text = prevWaitTxt;
            prevWaitTxt = null;
        }
    }

    public void OnHide()
    {
        // A failed Facebook login leaves this title on the panel, and CloseDelayed then chooses
        // the page. Any other hide after a share login returns straight to MainPage.
        if (connectionSituation == LoginManager.ConnectionSituation.FacebookFromShare && tfWaitConnectionTitle.text != connectToFacebookFailedTxt)
        {
            uiManager.GoToPage("MainPage");
            GameManager.Instance.OnChangingToPage ("MainPage", false);
            UIRoot.Instance.RemoveAllPanels();
        }
    }

    public void OnConnectionToServerDone()
    {
        tfWaitConnectionTitle.text = loadPlayerDataTxt;

        if (SoccerRateIt.Instance != null)
        {
            SoccerRateIt.Instance.OnConnectedToServer();
        }
    }

	public void OnClientDisconnectReceived(disconnect.reason_enum reason)
	{
		loadingIcon.SetActive(false);

        // An upgrade request opens the upgrade panel, whose reward is taken from
        // ConfigurationManager, and blanks the title.
        if (reason == disconnect.reason_enum.upgrade_client_request)
		{
			UIRoot.Instance.ShowUpgradeGamePanel(false, LocalizationManager.Instance.GetLocaleString("upgrade_title"), LocalizationManager.Instance.GetLocaleString("upgrade_prize_descr"), LocalizationManager.Instance.GetLocaleString("upgrade_footer"), ConfigurationManager.Instance.GetUpgradeCashReward());
			tfWaitConnectionTitle.text = string.Empty;
		}
        else if (reason == disconnect.reason_enum.why_am_i_here)
        {
            tfWaitConnectionTitle.text = string.Empty;
        }
        else
        {
            // Shows the disconnect text with the enum member's name on a second line, for example
            // "…\nserver_shutdown".
            tfWaitConnectionTitle.text = disconnectedTxt + "\n" + reason.ToString ();

            // Unity cannot start a coroutine on an inactive object, so the delayed close, two
            // seconds by default, only runs while the panel is visible.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(CloseDelayed());
            }
        }
	}

    public void OnFacebookLoginError()
    {
        tfWaitConnectionTitle.text = connectToFacebookFailedTxt;

        // Enum.IsDefined with a string matches member names exactly, so a missing or unknown saved
        // realm skips the cleanup and Enum.Parse never throws here.
        string savedRealm = PlayerPrefs.GetString(ServerConnection.realmID);
        if (Enum.IsDefined(typeof(create_session.realm_enum), savedRealm))
        {
            create_session.realm_enum realmDefault = (create_session.realm_enum)Enum.Parse(typeof(create_session.realm_enum), savedRealm);

            // Only a saved Facebook session is forgotten. Other realms keep their stored login.
            if (realmDefault == create_session.realm_enum.facebook)
            {
                PlayerPrefs.DeleteKey(ServerConnection.tokenFBID);
                PlayerPrefs.DeleteKey(ServerConnection.realmID);
            }
        }

        // After one second the panel closes to MainPage, or to LoginPage when it was opened from
        // the login flow.
        if(!comingFromLogin)
            StartCoroutine(CloseDelayed(1f, "MainPage"));
        else
            StartCoroutine(CloseDelayed(1f, "LoginPage"));
    }

    void  OnPlayerDataReceived()
	{
		if(!ServerConnection.disableServerConnectionTimeout)
			ServerConnection.Instance.StopPlayerStateCheck();

        // Put simply, this continues unless the login came from a share and Facebook is still not
        // logged in.
        if (connectionSituation != LoginManager.ConnectionSituation.FacebookFromShare ||
            (connectionSituation == LoginManager.ConnectionSituation.FacebookFromShare && SoccerFacebook.Instance.IsLoggedIn))
        {
            // While an upgrade retry or a guest update is running, the move to MainPage is
            // skipped.
            bool willUpdate = ServerConnection.retryUpgrade || ServerConnection.Instance.isUpdatingGuest;

            if(!willUpdate)
                StartCoroutine(TryToGoToMainPage());
        }
	}

	IEnumerator TryToGoToMainPage()
	{
		// Polls every frame until the config upload ends, and keeps the progress bar hidden
		// meanwhile.
		while (ConfigurationManager.IsUploadingConfig)
		{
			if (this.progressBar.gameObject.activeSelf)
			{
				this.progressBar.gameObject.SetActive (false);
			}
			
			yield return new WaitForEndOfFrame ();
		}

        AssetBundleDownloadsManager.ResumeAssetBundles();

        //GET NEW CUSTOMIZATION
        yield return new WaitForEndOfFrame();

        //WAIT CUSTOMIZATION TO FINISH TO DOWNLOAD
        while (!CheckAssetBundleMandatoryState(CustomizationDownloadsManager.Get())) {
            yield return new WaitForEndOfFrame();
        }

        // Only a hard tutorial at the Camp state and step -1 advances the tutorial and shows its
        // loading progress here.
        if (Manager<TutorialManager>.Get().IsInHardTutorial() && Manager<TutorialManager>.Get().IsInState(TutorialManager.TutorialState.Camp) && Manager<TutorialManager>.Get().IsInStep(-1))
        {//HARD TUTORIAL LOADING
            Manager<TutorialManager>.Get().Step();

            this.tfWaitConnectionTitle.text = this.loadingTxt + "...";
            if (!this.progressBar.gameObject.activeSelf)
            {
                this.progressBar.gameObject.SetActive(true);
            }
            this.progressBar.SetValue(0f, 1f);

            // A do-while, so the bar is set at least once even if the tutorial loading has already
            // finished.
            do
            {
                this.progressBar.SetValue(ShootingRaceTutorial.loadingPerc, 1f);
                yield return new WaitForEndOfFrame();
            }while(ShootingRaceTutorial.loading);
        }

        if (this.progressBar.gameObject.activeSelf)
        {
            this.progressBar.gameObject.SetActive(false);
        }
        UIRoot.Instance.RemoveWaitConnectionPanel();
        // During a reconnection from the shop or Spin and Win, only the exception flag is cleared,
        // and the player stays on the current page.
        if (ServerConnection.Instance.keepReconnectionOnShop || ServerConnection.Instance.keepReconnectionOnSpinAndWin)
        {
            ServerConnection.Instance.exceptionCatched = false;
        }
        else
        {
            UIManager.Instance.PopPopup();

            // Everything is set
            ServerConnection.initPlayerDataArrived = true;

            // MainPage opens only when the session state has also arrived. It is skipped while the
            // player is in the hard tutorial at Camp, step 0.
            if (ServerConnection.initSessionStateArrived)
            {
                // Is the user in the Hard tutorial with no matches played?
                if (!Manager<TutorialManager>.Get().IsInHardTutorial() || !Manager<TutorialManager>.Get().IsInState(TutorialManager.TutorialState.Camp) || !Manager<TutorialManager>.Get().IsInStep(0))
                {
                    // Back to MainPage, go back to the menu
                    GameManager.Instance.OnChangingToPage("MainPage", false);
                    uiManager.GoToPage("MainPage");
                    WclManager.MainPageLoaded = true;
                }
            }
        }
    }


    /// <summary>
    /// Returns true when every manager is either not in mandatory activity or has timed out.
    /// Otherwise it shows the average progress of those still busy. Example: two busy managers at
    /// 0.4 and 0.8 give a total of 1.2 and an average of 0.6, so the title ends in "60%" and the
    /// bar is set to 0.6 of 1.
    /// </summary>
    private bool CheckAssetBundleMandatoryState(params AssetBundleDownloadsManager[] allManagersToWaitFor)
    {
        bool allManagersAreDone = true;
        float totalValue = 0f;
        int totalManagersMandatory = 0;
        for (int i = 0; i < allManagersToWaitFor.Length; i++)
        {
            if (allManagersToWaitFor [i].GetState () == AssetBundleDownloadsManager.DownloadManagerState.MandatoryActivity)
            {
                // A timed-out manager counts as done, so it can no longer block the move to
                // MainPage.
                if (allManagersToWaitFor [i].HasTimeouted ())
                {
                    //timeouted. Do nothing
                } else
                {
                    allManagersAreDone = false;
                    totalManagersMandatory++;
                    totalValue += allManagersToWaitFor [i].GetMandatoryPercentage ();

                }
            }
        }

        if (!allManagersAreDone)
        {
            // While every busy manager still reports 0, the title is blanked and the bar hidden
            // instead of showing "0%".
            if (totalValue > 0f)
            {
                tfWaitConnectionTitle.text = updateAssetBundlesTxt + " " + ((totalValue / ((float)totalManagersMandatory)) * 100f).ToString ("0") + "%";
                if (!progressBar.gameObject.activeSelf)
                    progressBar.gameObject.SetActive (true);

                progressBar.SetValue (totalValue / totalManagersMandatory, 1f);
            }
            else
            {
                tfWaitConnectionTitle.text = string.Empty;
                if (progressBar.gameObject.activeSelf)
                    progressBar.gameObject.SetActive (false);
            }
        }

        return allManagersAreDone;
    }

    public void OnConnectionFailed()
    {
        // Does nothing while a network error is already showing or a practice match is running.
        // Otherwise it shows the error and returns to LoginPage.
        if (!UIRoot.Instance.networkErrorGo.activeInHierarchy && !GameManager.Instance.IsInPracticeGameplay)
        {
            UIRoot.Instance.ShowNetworkError(UINetworkError.NetworkErrorTypes.SERVER_PROBLEMS);
            uiManager.GoToPage("LoginPage");
			GameManager.Instance.OnChangingToPage ("LoginPage", false);
        }
    }

    /// <summary>
    /// With page left null, the coroutine only removes the panel and turns input back on.
    /// </summary>
    IEnumerator CloseDelayed(float delay = 2f, string page = null)
    {
        yield return new WaitForSeconds(delay);

        UIRoot.Instance.RemoveWaitConnectionPanel();
        UIRoot.InputsEnabled = true;
        
        if (!string.IsNullOrEmpty(page))
        {
            uiManager.GoToPage(page);

            // A login started from Options reopens OptionsPopup on top of the new page.
            if (connectionSituation == LoginManager.ConnectionSituation.FacebookFromOptions)
                uiManager.PushPopup("OptionsPopup");

            GameManager.Instance.OnChangingToPage (page, false);
        }
    }
}
