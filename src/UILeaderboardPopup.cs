// The leaderboards popup: the category shown (friends, world, country, league) and its entries from the server, whose friends' online status it keeps current.
using System.Collections.Generic;
using UnityEngine;

public class UILeaderboardPopup : MonoBehaviour
{
	public enum LeaderboardCategories
	{
		Friends,
		World,
		Country,
		League
	}

	public static bool NoEnterAnim;

	public Animator anim;
	public Transform itemsContainer;
	public GameObject itemPrefab;
	public LeaderboardCategories category = LeaderboardCategories.World;

	private void OnShow(UIPopup popup)
	{
		if (!NoEnterAnim && anim != null)
			anim.Play("PopupStart");
		NoEnterAnim = false;
		ServerConnection.Instance.GetLeaderboardRequest();
	}

	// The server's answer (ServerConnection sends it to the front popup): one item per entry, the player's own marked.
	public void OnLeaderboardReceived(List<soccer.leaderboard_entry> entries)
	{
		Debug.Log("Leaderboard: " + entries.Count + " entries");
		foreach (UILeaderboardItem old in itemsContainer.GetComponentsInChildren<UILeaderboardItem>(true))
			Destroy(old.gameObject);
		foreach (soccer.leaderboard_entry entry in entries)
		{
			GameObject go = Instantiate(itemPrefab);
			go.transform.SetParent(itemsContainer, false);
			go.SetActive(true);
			go.GetComponent<UILeaderboardItem>().Setup(entry, entry.user_id == PlayerData.Instance.userData.id, category == LeaderboardCategories.Friends);
		}
	}

	public LeaderboardCategories CurrentLeaderboardCategory()
	{
		return category;
	}

	public void UpdateFriendStatus(soccer.friend_info friendInfo)
	{
		if (friendInfo == null)
			return;

		foreach (UILeaderboardItem item in itemsContainer.GetComponentsInChildren<UILeaderboardItem>())
		{
			soccer.friend_info itemFriend = item.ItemFriendInfo();
			if (itemFriend != null && itemFriend.user_id == friendInfo.user_id)
				item.UpdateFriendStatus(friendInfo);
		}
	}
}
