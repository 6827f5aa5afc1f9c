// Stand-in for the rewarded video ads service: it never has an ad to show.
using System;
using UnityEngine;

namespace VideoAdsService
{
	public static class VideoAds
	{
		public static string UserId { get; private set; }

		public static void SetUserId(string userId)
		{
			UserId = userId;
		}

		public static bool IsReady(string placement)
		{
			return false;
		}

		public static void Show(string placement, Action<bool> onFinished)
		{
			Debug.Log("Video ads: no ad to show for " + placement);
			onFinished(false);
		}
	}
}
