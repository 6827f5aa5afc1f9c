// The game's wrapper of the social platform (games service): sign-in at boot, achievements; not signed in, the game goes on without it.
using System;
using LorreLio.Platforms;
using UnityEngine;

namespace LorreLio
{
	public class SoccerSocialPlatformManager : Manager<SoccerSocialPlatformManager>
	{
		bool initialized;

		public static SoccerSocialPlatformManager Instance
		{
			get { return Manager<SoccerSocialPlatformManager>.Get(); }
		}

		public bool IsLoggedIn
		{
			get { return SocialPlatform.IsLoggedIn; }
		}

		public void Initialize()
		{
			if (initialized)
				return;

			SocialPlatform.Init(true, false);
			initialized = true;
		}

		public void PreloaderLogin()
		{
			SocialPlatform.LogIn(success => Debug.Log("Social platform sign-in at boot: " + (success ? "signed in" : "not signed in")));
		}

		public void ShowAchievementsUI()
		{
			if (IsLoggedIn)
			{
				SocialPlatform.ShowAchievementsUI(null);
				return;
			}

			SocialPlatform.LogIn(success =>
			{
				if (success)
					SocialPlatform.ShowAchievementsUI(null);
			});
		}

		public void ProgressAchievement(string achievementId, float progress, Action<bool> callback)
		{
			if (!IsLoggedIn)
			{
				callback(false);
				return;
			}

			SocialPlatform.ProgressAchievement(achievementId, progress, callback);
		}

		public void UnlockAchievement(string achievementId, Action<bool> callback)
		{
			if (!IsLoggedIn)
			{
				callback(false);
				return;
			}

			SocialPlatform.UnlockAchievement(achievementId, callback);
		}
	}
}
