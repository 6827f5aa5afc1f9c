// A row of the invite-friends list: two Facebook friends, each with a check to invite them.
using UnityEngine;

public class UIFriendInviteCouple : MonoBehaviour
{
	public UIFriendInviteItem FriendInviteItem1;
	public UIFriendInviteItem FriendInviteItem2;
}
