using UnityEngine;

public class UIFriendInviteCouple : MonoBehaviour
{
    public UIFriendInviteItem FriendInviteItem1;
    public UIFriendInviteItem FriendInviteItem2;
}
