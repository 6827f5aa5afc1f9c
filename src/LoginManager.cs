using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// Login manager.
/// </summary>
public class LoginManager : Manager<LoginManager>
{
	//indicates whether we are doing a login with Facebook or not
	[NonSerialized]
	public bool isLoggingingFacebook = false;
	
	private DateTime firstSessionDate;
	
	private double DaysFromFirstSession;
	
	[NonSerialized]
	public int DayOfGame;

	public enum ConnectionSituation	// Para poner un icono o otro en el "Cargando" según qué tipo de login se está realizando
	{
		None = -1,
		Facebook = 0,
		FacebookPrize = 1,	//As a prize
		FacebookFromOptions,//To promote sign in options from the options menu
		FacebookFromShare,  //To promote sign in options from the congrats panel on certain conditions
		Guest,
		Google,
        Norronor
	};
	
	public static LoginManager Instance
	{
		get
		{
			return Get();
		}
	}
	
	void Awake()
	{
		base.Awake();
	}
    /// <summary>
    /// Login to Facebook manually.
    /// </summary>
    public void LoginWithFacebook(ConnectionSituation connectionSituation)
	{
		UIWaitConnectionPanel.connectionSituation = connectionSituation;
		
		//reset this flag as we want to wait for the first state recieved from server
		ServerConnection.initSessionStateArrived = false;
							
		SoccerFacebook.Instance.LogIn();
	}

	public void LoginWithFacebook(ConnectionSituation connectionSituation, System.Action<bool> callback)
	{
		UIWaitConnectionPanel.connectionSituation = connectionSituation;
		
		//reset this flag as we want to wait for the first state recieved from server
		ServerConnection.initSessionStateArrived = false;

		SoccerFacebook.Instance.LogIn(callback);
	}

	private IEnumerator LoginCoroutine()
	{
		if (UIManager.Instance != null)
		{
			ConnectionSituation connectionType = ServerConnection.Instance.CheckLastLoginCredentials();

			switch (connectionType)
			{
				case ConnectionSituation.Facebook:
					// In this case, there is no need to log in again using Facebook code, the first Unity Awake for FB SDK checks for existing tokens
					UIWaitConnectionPanel.connectionSituation = ConnectionSituation.Facebook;
				break;
				default:
					UIWaitConnectionPanel.connectionSituation = ConnectionSituation.Guest;
				break;

			}
			
			UIRoot.Instance.ShowWaitConnectionPanel(false);
		}

		// One frame passes between showing the wait panel and starting the login.
		yield return null;

		if (UIManager.Instance != null)
		{
			switch (ServerConnection.Instance.CheckLastLoginCredentials())
			{
				case ConnectionSituation.Guest:
					ServerConnection.Instance.LoginWithCredentials(soccer.create_session.realm_enum.deviceid);
					break;
				case ConnectionSituation.Facebook:
					// This runs on ServerConnection, so StopCoroutine on this manager does not
					// stop it.
					ServerConnection.Instance.StartCoroutine(WaitForFacebookSingleSignOn());
					break;
				default: //por defecto uso login con deviceid
					ServerConnection.Instance.LoginWithCredentials(soccer.create_session.realm_enum.deviceid);
					break;
			}
		}
	}

	/// <summary>
	/// Called from the Preloader the first time the game must try to log in.
	/// </summary>
	/// <param name="motivation">Motivation of the login action.</param>
	public void PreloaderLogin(string motivation, bool forceCheckConnection = false)
	{
		UIRoot.Instance.RemovePanelsConnectionLost(true);

		// Stopping by name works only because the coroutine is started by the same string below,
		// so a new call cancels a pending login.
		StopCoroutine("LoginCoroutine");

		if(Application.internetReachability == NetworkReachability.NotReachable) 
		{
			// If offline during practice gameplay without forceCheckConnection, the login is still
			// attempted.
			if (!GameManager.Instance.IsInPracticeGameplay || forceCheckConnection)
			{
				UIRoot.Instance.ShowNetworkError(UINetworkError.NetworkErrorTypes.NO_NETWORK);
				GameManager.Instance.OnConnectionLost(false, false);

				UIManager.Instance.GoToPage("LoginPage");	// change page to replace "Loading" inside the NoNetwork banner system
				GameManager.Instance.OnChangingToPage("LoginPage", false);

				return;
			}
		}

		// While a Facebook login is flagged, the call returns here, after any pending
		// LoginCoroutine has already been stopped.
		if (isLoggingingFacebook)
			return;

		StartCoroutine("LoginCoroutine");
	}

	private IEnumerator WaitForFacebookSingleSignOn()
	{
		if (SoccerFacebook.Instance == null)
		{
			ServerConnection.Instance.LoginWithCredentials(soccer.create_session.realm_enum.deviceid);
			yield break;
		}
		
		// The loop polls at each end of frame until the SDK is initialized or 5 units of
		// MasterSource.TotalTime have passed.
		float startTime = TimeManager.Instance.MasterSource.TotalTime;

		//we force to a minimum time of wait for Single signon
		while (TimeManager.Instance.MasterSource.TotalTime - startTime < 5)
		{
			if (SoccerFacebook.Instance.IsInitialized)
				break;

			yield return new WaitForEndOfFrame();
		}
		
		if (SoccerFacebook.Instance.IsInitialized)
		{
			if (SoccerFacebook.Instance.IsLoggedIn)
			{
				ServerConnection.Instance.LoginWithCredentials(soccer.create_session.realm_enum.facebook);
			}
			//User is not logged o login/share token does not has required permssions
			else
			{
				// When not logged in, server state checks are stopped and the session logged out
				// before asking for a manual Facebook login.
				ServerConnection.Instance.ForceStopStateChecks();

				SoccerFacebook.Instance.LogOut();

				UIRoot.Instance.ShowWaitConnectionPanel(true);
				LoginWithFacebook(ConnectionSituation.FacebookPrize);
			}
		}
		else
		{
			UIRoot.Instance.RemoveWaitConnectionPanel();
			// LOGGED IN WITH FACEBOOK, SOMETHING HAPPENED AND FACEBOOK IS NOT INITIALIZED - SHOULD NOT HAPPEN
			// Go to Login Page so player can choose a method
			UIManager.Instance.GoToPage("LoginPage");
			GameManager.Instance.OnChangingToPage("LoginPage", false);
		}
	}
	
	public void OnLogin()
	{
		string playerId = PlayerData.Instance.userData.id;
		
		DateTime currentDate = DateTime.Now;
		bool firstSessionFound = false;
		
		string firstSessionDateStr = PlayerPrefs.GetString(playerId + "_first_play", string.Empty);
		
		if(string.IsNullOrEmpty(firstSessionDateStr))
			firstSessionFound = true;
		else
		{
			firstSessionDate = GameUtils.DateStrToDateTime(firstSessionDateStr);
			// Correct the date if it is in the future from this moment
			if(firstSessionDate > currentDate)
				firstSessionFound = true;
		} 		
		
		// The first session was not saved or it was in the future
		if(firstSessionFound == true)
		{
			// A missing or future first-session date is reset to now, making DaysFromFirstSession
			// 0.
			firstSessionDate = currentDate;
			PlayerPrefs.SetString(playerId + "_first_play", GameUtils.DateTimeToDateStr(firstSessionDate));
		}
		
		DaysFromFirstSession = (currentDate - firstSessionDate).TotalDays;
		
		// Check if the day has changed from the last time the player played
		string lastDaysFromFirstSessionStr = PlayerPrefs.GetString(playerId + "_days_from_first_session", "0");
		double lastDaysFromFirstSession = Double.Parse(lastDaysFromFirstSessionStr);
		
		// Whole days since the first session are compared. For example, 2.3 against a stored 1.9
		// gives 2 > 1, so OnNewDay fires and 2.3 is stored.
		int currentDaysFromFirstSessionInt = (int)Mathf.Floor((float)DaysFromFirstSession);
		int lastDaysFromFirstSessionInt = (int)Mathf.Floor((float)lastDaysFromFirstSession);
		
		if(currentDaysFromFirstSessionInt > lastDaysFromFirstSessionInt)
		{
			PlayerPrefs.SetString(playerId + "_days_from_first_session", DaysFromFirstSession.ToString());
			PlayerPrefs.Save();
			SoccerVideoAds.Instance.OnNewDay();
		}
		
		// Check if it is a new day of game

		DayOfGame = PlayerPrefs.GetInt(playerId + "_day_of_game", 1);
		string lastDayOfGame = PlayerPrefs.GetString(playerId + "_last_day_of_game", string.Empty);

		bool mustSetLastTimeDayOfGame = false;
		
		// If there is no last day of game save it
		if(string.IsNullOrEmpty(lastDayOfGame))
		{
			mustSetLastTimeDayOfGame = true;
		}
		else
		{
			DateTime prevLoginDate = GameUtils.DateStrToDateTime(lastDayOfGame);
			
			// Correct the last day of game if it is in the future
			if(currentDate < prevLoginDate)
			{
				// A future last day is reset to now without counting a new day.
				mustSetLastTimeDayOfGame = true;
			}
			else if ( (currentDate - prevLoginDate).TotalDays >= 1 )
			{
				// This counts 24-hour spans from the stored time, not calendar days, and adds one
				// however many days passed. With logins at 0 h, 20 h and 30 h, the count rises at
				// 30 h and the stored time moves to 30 h.
				DayOfGame++;
				PlayerPrefs.SetInt(playerId + "_day_of_game", DayOfGame);
				mustSetLastTimeDayOfGame = true;
			}
		}
		
		// Mark this day as last day of play, now
		if(mustSetLastTimeDayOfGame)
		{
			PlayerPrefs.SetString(playerId + "_last_day_of_game", GameUtils.DateTimeToDateStr(currentDate));
			PlayerPrefs.Save();
		}
	}
}
