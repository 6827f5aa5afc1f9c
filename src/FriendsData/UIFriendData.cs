/*
 * Pairs a soccer.friend_info record with a Facebook user and an isFbSpamInvite flag in one value.
 */
namespace FriendsData
{
	public struct UIFriendData
	{
		public soccer.friend_info friendInfo;
		public Dalvitix_Facebook.Utils.FacebookUser facebookUser;
		public bool isFbSpamInvite;
	}
}
