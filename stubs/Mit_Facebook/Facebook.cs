// Stand-in for the Mit Facebook library: the Facebook service, which never signs in (the game goes on as a guest).
using System;
using System.Collections.Generic;
using Mit_Facebook.Utils;
using UnityEngine;

namespace Mit_Facebook
{
	public static class Facebook
	{
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return false; }
		}

		public static Dictionary<string, FacebookUser> InvitableFriendsById
		{
			get { return new Dictionary<string, FacebookUser>(); }
		}

		public static void Init(Action onInitialized)
		{
			IsInitialized = true;
			Debug.Log("Facebook: initialized, not signed in");
			if (onInitialized != null)
			{
				onInitialized();
			}
		}

		public static void LogIn(Action<bool> callback)
		{
			Debug.Log("Facebook: sign-in refused, no Facebook here");
			if (callback != null)
			{
				callback(false);
			}
		}

		public static void LogOut()
		{
			Debug.Log("Facebook: log out");
		}

		public static void AskForPendingApprequests(Action<FacebookAppRequestResponse> callback)
		{
			callback(new FacebookAppRequestResponse());
		}

		public static void AppRequest(string title, string message, List<string> to, Action<bool, string, List<string>> callback)
		{
			Debug.Log("Facebook: app request \"" + title + "\" not sent, not signed in");
			callback(false, null, new List<string>());
		}

		public static void AppRequestWithSelector(string title, string message, Action<bool, string, List<string>> callback)
		{
			Debug.Log("Facebook: app request \"" + title + "\" not sent, not signed in");
			callback(false, null, new List<string>());
		}

		public static void Feed(string message, Action<bool> callback)
		{
			Debug.Log("Facebook: feed not posted, not signed in");
			if (callback != null)
			{
				callback(false);
			}
		}

		public static void LogPurchase(float amount, string currencyCode)
		{
			Debug.Log("Facebook: purchase event " + amount + " " + currencyCode);
		}
	}
}
