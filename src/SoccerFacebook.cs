// The game's Facebook wrapper over the Facebook library: sign-in (its token kept as the facebook realm's credential; a failure leaves the game on as a guest), like button, feed, invites, app requests, purchase events.
using System;
using System.Collections.Generic;
using Mit_Facebook;
using Mit_Facebook.Utils;
using UnityEngine;

public class SoccerFacebook : Manager<SoccerFacebook>
{
	bool likeIsVisible;
	bool likeDisabledThisSession;

	public static SoccerFacebook Instance
	{
		get { return Manager<SoccerFacebook>.Get(); }
	}

	public bool IsInitialized
	{
		get { return Facebook.IsInitialized; }
	}

	public bool IsLoggedIn
	{
		get { return Facebook.IsLoggedIn; }
	}

	public bool LikeIsVisible
	{
		get { return likeIsVisible; }
	}

	public Dictionary<string, FacebookUser> InvitableFriendsById
	{
		get { return Facebook.InvitableFriendsById; }
	}

	public void Initialize()
	{
		if (!Facebook.IsInitialized)
			Facebook.Init(null);
	}

	public void LogIn()
	{
		LogIn(null);
	}

	public void LogIn(Action<bool> callback)
	{
		LoginManager.Instance.isLoggingingFacebook = true;
		Facebook.LogIn(success =>
		{
			// The sign-in is over: the session state that answers the login below is the Facebook user's (while the flag is on,
			// ServerConnection.SessionStateReceived logs in again instead of taking it).
			LoginManager.Instance.isLoggingingFacebook = false;
			if (success)
			{
				// The facebook realm's credential, which LoginWithCredentials sends and CheckLastLoginCredentials finds on the next start.
				PlayerPrefs.SetString(ServerConnection.tokenFBID, Facebook.AccessToken);
				ServerConnection.Instance.LoginWithCredentials(soccer.create_session.realm_enum.facebook);
			}
			else
			{
				UIWaitConnectionPanel waitPanel = FindObjectOfType<UIWaitConnectionPanel>();
				if (waitPanel != null && waitPanel.gameObject.activeInHierarchy)
					waitPanel.OnFacebookLoginError();
			}

			if (callback != null)
				callback(success);
		});
	}

	public void LogOut()
	{
		Facebook.LogOut();
	}

	public void ShowFBLikeButton()
	{
		likeIsVisible = !likeDisabledThisSession;
	}

	public void HideFBLikeButton()
	{
		likeIsVisible = false;
	}

	public void DisableLikeForFirstSessionAfterFirstLogin()
	{
		likeDisabledThisSession = true;
		likeIsVisible = false;
	}

	public void LogPurchase(float amount, string currencyCode)
	{
		Facebook.LogPurchase(amount, currencyCode);
	}

	public static void SafeFeed(string message, Action<bool> callback)
	{
		if (Instance == null || !Instance.IsLoggedIn)
		{
			if (callback != null)
				callback(false);
			return;
		}

		Facebook.Feed(message, callback);
	}

	public void InviteFriends(string title, string message, List<string> facebookIds, Action<bool, string, List<string>> callback)
	{
		Facebook.AppRequest(title, message, facebookIds, callback);
	}

	public void InviteFriendsByNativeSelector(string title, string message, bool filterPlayingFriends, Action<bool, string, List<string>> callback)
	{
		Facebook.AppRequestWithSelector(title, message, callback);
	}

	public void AskForPendingApprequests(Action<FacebookAppRequestResponse> callback)
	{
		Facebook.AskForPendingApprequests(callback);
	}
}
