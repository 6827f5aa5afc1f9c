// Stand-in for the Mit Facebook library, a sign-in service (not the real Facebook): it signs in when the game asks, as a local
// Facebook user kept with the player data (facebook_user.txt under Application.persistentDataPath: the user's id and name and
// whether it is signed in), so two players with their own data are two Facebook users; LogOut signs it out. Its access token, which
// the game hands to its server, is the user's id and name ("id|name"). It knows no other Facebook user: no invitable friends and
// no app requests pending for this user; an app request (an invite, a gift or a gift request) is answered as sent to the ids the
// game gives, a request through the friend selector as sent to no one (there is no friend to choose).
using System;
using System.Collections.Generic;
using System.IO;
using Mit_Facebook.Utils;
using UnityEngine;

namespace Mit_Facebook
{
	public static class Facebook
	{
		const string UserFile = "facebook_user.txt";

		static string userId;
		static string userName;
		static bool signedIn;
		static string loadedFrom;
		static int requests;

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get
			{
				Load();
				return signedIn;
			}
		}

		// The signed-in user's token for the game server: its id and name.
		public static string AccessToken
		{
			get
			{
				Load();
				return signedIn ? userId + "|" + userName : string.Empty;
			}
		}

		public static Dictionary<string, FacebookUser> InvitableFriendsById
		{
			get { return new Dictionary<string, FacebookUser>(); }
		}

		public static void Init(Action onInitialized)
		{
			IsInitialized = true;
			Debug.Log("Facebook: initialized, " + (IsLoggedIn ? "signed in as " + userName : "not signed in"));
			if (onInitialized != null)
			{
				onInitialized();
			}
		}

		// Signs in the local user, made on its first sign-in.
		public static void LogIn(Action<bool> callback)
		{
			Load();
			if (userId == null)
			{
				userId = (100000000000000L + new System.Random().Next(0, int.MaxValue)).ToString();
				userName = "Facebook user " + userId.Substring(userId.Length - 4);
			}
			signedIn = true;
			Save();
			Debug.Log("Facebook: signed in as " + userName + " (" + userId + ")");
			if (callback != null)
			{
				callback(true);
			}
		}

		public static void LogOut()
		{
			Load();
			signedIn = false;
			if (userId != null)
			{
				Save();
			}
			Debug.Log("Facebook: signed out");
		}

		public static void AskForPendingApprequests(Action<FacebookAppRequestResponse> callback)
		{
			callback(new FacebookAppRequestResponse());
		}

		public static void AppRequest(string title, string message, List<string> to, Action<bool, string, List<string>> callback)
		{
			if (!IsLoggedIn)
			{
				Debug.Log("Facebook: app request \"" + title + "\" not sent, not signed in");
				callback(false, null, new List<string>());
				return;
			}
			string requestId = userId + "_" + (++requests);
			Debug.Log("Facebook: app request " + requestId + " \"" + title + "\" sent to " + string.Join(", ", to));
			callback(true, requestId, new List<string>(to));
		}

		public static void AppRequestWithSelector(string title, string message, Action<bool, string, List<string>> callback)
		{
			Debug.Log("Facebook: app request \"" + title + "\" not sent, " + (IsLoggedIn ? "no friend to choose" : "not signed in"));
			callback(false, null, new List<string>());
		}

		public static void Feed(string message, Action<bool> callback)
		{
			Debug.Log("Facebook: feed " + (IsLoggedIn ? "posted" : "not posted, not signed in"));
			if (callback != null)
			{
				callback(IsLoggedIn);
			}
		}

		public static void LogPurchase(float amount, string currencyCode)
		{
			Debug.Log("Facebook: purchase event " + amount + " " + currencyCode);
		}

		// The user of this player data: read again when the data's place changes (each run, or each test, has its own).
		static void Load()
		{
			string path = Path.Combine(Application.persistentDataPath, UserFile);
			if (loadedFrom == path)
			{
				return;
			}
			loadedFrom = path;
			userId = userName = null;
			signedIn = false;
			if (File.Exists(path))
			{
				string[] lines = File.ReadAllLines(path);
				if (lines.Length >= 3)
				{
					userId = lines[0];
					userName = lines[1];
					signedIn = lines[2] == "signed in";
				}
			}
		}

		static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(loadedFrom, new[] { userId, userName, signedIn ? "signed in" : "signed out" });
		}
	}
}
