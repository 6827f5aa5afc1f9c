// The game's wrapper of rewarded video ads: plays a video for a placement and tells the UI the outcome (no ad to show -> the not-available path).
using SoccerAnalytics.EventsData;
using UnityEngine;
using VideoAdsService;

public class SoccerVideoAds : Manager<SoccerVideoAds>
{
	public enum Placement
	{
		None,
		FreeCoins,
		CareerLife
	}

	bool videoIsPlaying;
	string rewardToken = string.Empty;

	public static SoccerVideoAds Instance
	{
		get { return Manager<SoccerVideoAds>.Get(); }
	}

	public bool VideoIsPlaying
	{
		get { return videoIsPlaying; }
	}

	public bool VideoAdsFreeCoinsEnabled
	{
		get { return !videoIsPlaying && VideoAds.IsReady(Placement.FreeCoins.ToString()); }
	}

	public void SetUserId(string userId)
	{
		VideoAds.SetUserId(userId);
	}

	public void OnVideoAdsTokenReceived(string token)
	{
		rewardToken = token ?? string.Empty;
	}

	public void OnNewDay()
	{
		Debug.Log("Video ads: a new day of play");
	}

	public void OnCareerRefillVideoRefused()
	{
		Debug.Log("Video ads: career refill video refused");
	}

	public void ResetPortraitOrientation()
	{
	}

	public void PlayVideo(Placement placement)
	{
		if (videoIsPlaying)
			return;

		videoIsPlaying = true;
		SoccerAnalyticsEvents.Instance.OnVideoAdsRequested();
		if (placement == Placement.FreeCoins)
			UIRoot.Instance.ShowLoadingSpinnerPopup();

		Debug.Log("Video ads: play " + placement + (string.IsNullOrEmpty(rewardToken) ? string.Empty : " with a reward token"));
		VideoAds.Show(placement.ToString(), watched => OnVideoFinished(placement, watched));
	}

	void OnVideoFinished(Placement placement, bool watched)
	{
		videoIsPlaying = false;
		ResetPortraitOrientation();
		SoccerAnalyticsEvents.Instance.OnVideoAdsResult(watched ? VideoAdsEventData.VideoResult.Success : VideoAdsEventData.VideoResult.NotAvailable);

		if (watched)
			rewardToken = string.Empty;

		if (placement == Placement.FreeCoins)
		{
			if (!watched)
				UIRoot.Instance.ShowFreeCoinsNoVideoAvailableFeedbackPopup();
		}
		else if (placement == Placement.CareerLife)
		{
			UIVideoAdsCareerRefillPanel panel = FindObjectOfType<UIVideoAdsCareerRefillPanel>();
			if (panel == null)
				return;

			if (watched)
				panel.OnVideoAdsReward();
			else
				panel.OnVideoAdsNotAvailable();
		}
	}
}
