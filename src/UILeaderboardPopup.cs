// The leaderboards popup: the category shown (friends, world, country, league) and its entries, whose friends' online status it keeps current.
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
	public LeaderboardCategories category = LeaderboardCategories.World;

	private void OnShow(UIPopup popup)
	{
		if (!NoEnterAnim && anim != null)
			anim.Play("PopupStart");
		NoEnterAnim = false;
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
