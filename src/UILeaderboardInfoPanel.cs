// The info panel of a leaderboard category: what the leaderboard ranks and how its prizes are given.
using UnityEngine;

public class UILeaderboardInfoPanel : MonoBehaviour
{
	public GameObject friendsInfoGo;
	public GameObject worldInfoGo;
	public GameObject countryInfoGo;
	public GameObject leagueInfoGo;

	public void OnShow(UILeaderboardPopup.LeaderboardCategories leaderboardCategory)
	{
		friendsInfoGo.SetActive(leaderboardCategory == UILeaderboardPopup.LeaderboardCategories.Friends);
		worldInfoGo.SetActive(leaderboardCategory == UILeaderboardPopup.LeaderboardCategories.World);
		countryInfoGo.SetActive(leaderboardCategory == UILeaderboardPopup.LeaderboardCategories.Country);
		leagueInfoGo.SetActive(leaderboardCategory == UILeaderboardPopup.LeaderboardCategories.League);
		GameAudioManager.Instance.PlaySound("menu_panel", false);
	}

	public void Signal_OnCloseRelease()
	{
		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveLeaderboardInfoPanel();
	}
}
