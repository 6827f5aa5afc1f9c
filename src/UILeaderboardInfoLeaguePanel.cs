// The info panel of the leagues: the player's league and how leagues are climbed.
using UnityEngine;
using UnityEngine.UI;

public class UILeaderboardInfoLeaguePanel : MonoBehaviour
{
	public Text tfLevel;

	public void OnShow()
	{
		tfLevel.text = PlayerData.Instance.userData.level.ToString();
		GameAudioManager.Instance.PlaySound("menu_panel", false);
	}

	public void Signal_OnCloseRelease()
	{
		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveLeaderboardInfoLeaguePanel();
	}
}
