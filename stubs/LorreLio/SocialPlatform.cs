// Stand-in for the LorreLio social platforms library: the platform's games service (achievements, leaderboards), which never signs in.
using System;
using UnityEngine;

namespace LorreLio.Platforms
{
	public static class SocialPlatform
	{
		public static bool IsLoggedIn
		{
			get { return false; }
		}

		public static void Init(bool enableGooglePlayGames, bool enableSavedGames)
		{
			Debug.Log("Social platform: initialized (games service " + enableGooglePlayGames + ", saved games " + enableSavedGames + "), not signed in");
		}

		public static void LogIn(Action<bool> callback)
		{
			Debug.Log("Social platform: sign-in refused, no games service here");
			callback(false);
		}

		public static void ShowAchievementsUI(Action onDismissedCallback)
		{
			ShowUI("achievements", onDismissedCallback);
		}

		public static void ShowLeaderboardsUI(Action onDismissedCallback)
		{
			ShowUI("leaderboards", onDismissedCallback);
		}

		static void ShowUI(string what, Action onDismissedCallback)
		{
			Debug.Log("Social platform: no " + what + " page to show, not signed in");
			if (onDismissedCallback != null)
			{
				onDismissedCallback();
			}
		}

		public static void RevealAchievement(string achievementId, Action<bool> callback)
		{
			Refuse("reveal achievement " + achievementId, callback);
		}

		public static void UnlockAchievement(string achievementId, Action<bool> callback)
		{
			Refuse("unlock achievement " + achievementId, callback);
		}

		public static void ProgressAchievement(string achievementId, float value, Action<bool> callback)
		{
			Refuse("progress achievement " + achievementId + " to " + value, callback);
		}

		public static void ReportScore(string leaderboardId, long score, Action<bool> callback)
		{
			Refuse("report score " + score + " to " + leaderboardId, callback);
		}

		static void Refuse(string what, Action<bool> callback)
		{
			Debug.Log("Social platform: " + what + " refused, not signed in");
			if (callback != null)
			{
				callback(false);
			}
		}
	}
}
