// The leaderboards popup: the category shown (friends, world, country, league), switched by its tabs, and its entries from the server, whose friends' online status it keeps current; its info button shows the category's info panel; its close leaves by its exit animation.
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

	private static readonly int pageExitId = Animator.StringToHash("Base Layer.PopupStart");
	private bool exiting;

	private void OnShow(UIPopup popup)
	{
		if (!NoEnterAnim)
			anim.Play("PopupStart");
		anim.SetBool("entering", true);
		exiting = false;
		NoEnterAnim = false;
		ServerConnection.Instance.GetLeaderboardRequest(category);
	}

	// A category's tab: that category's entries from the server.
	public void Signal_OnCategoryRelease(LeaderboardCategories newCategory)
	{
		GameAudioManager.Instance.PlaySound("click");
		category = newCategory;
		ServerConnection.Instance.GetLeaderboardRequest(category);
	}

	// Its info button: the info panel of the category shown.
	public void Signal_OnInfoRelease()
	{
		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.ShowLeaderboardInfoPanel(category);
	}

	// Its close button: the exit animation, then the popup goes.
	public void Signal_OnCloseRelease()
	{
		if (exiting)
			return;
		GameAudioManager.Instance.PlaySound("click");
		exiting = true;
		anim.SetBool("entering", false);
	}

	private void Update()
	{
		if (exiting && anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
		{
			exiting = false;
			UIManager.Instance.PopPopup();
		}
	}

	// The server's answer (ServerConnection sends it to the front popup): one item per entry, the player's own marked.
	public void OnLeaderboardReceived(List<soccer.leaderboard_entry> entries)
	{
		Debug.Log("Leaderboard: " + category + ", " + entries.Count + " entries");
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
