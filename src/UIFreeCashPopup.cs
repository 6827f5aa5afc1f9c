// The free cash popup: coins for watching a rewarded video, when the ads service has one to show.
using UnityEngine;
using UnityEngine.UI;

public class UIFreeCashPopup : MonoBehaviour
{
	public Button btWatchVideo;

	public void OnShow()
	{
		btWatchVideo.interactable = SoccerVideoAds.Instance != null && SoccerVideoAds.Instance.VideoAdsFreeCoinsEnabled;
		GameAudioManager.Instance.PlaySound("menu_panel", false);
	}

	public void Signal_OnWatchVideoRelease()
	{
		if (!UIRoot.IsInputValid)
			return;

		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveFreeCashPopup();
		SoccerVideoAds.Instance.PlayVideo(SoccerVideoAds.Placement.FreeCoins);
	}

	public void Signal_OnCloseRelease()
	{
		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveFreeCashPopup();
	}
}
