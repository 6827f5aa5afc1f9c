namespace SoccerNotification
{
	public class FriendChallangeNotifData : NotificationData
	{
		public PlayWithFriendsManager.FriendsChallengesRequestData data;

		public FriendChallangeNotifData(PlayWithFriendsManager.FriendsChallengesRequestData data, int priority = 0, float timeout = -1f)
		{
			type = NotificationType.FriendChallange;
			this.data = data;
			this.priority = priority;
			this.timeout = timeout;
		}
	}

	public class FirendOnlineNotifData : NotificationData
	{
		public soccer.friend_info data;

		public FirendOnlineNotifData(soccer.friend_info data, int priority = 0, float timeout = -1f)
		{
			type = NotificationType.FriendOnline;
			this.data = data;
			this.priority = priority;
			this.timeout = timeout;
		}
	}

	public class ChallangeSentNotifData : NotificationData
	{
		public soccer.friend_info data;

		public ChallangeSentNotifData(soccer.friend_info data, int priority = 0, float timeout = -1f)
		{
			type = NotificationType.ChallangeSent;
			this.data = data;
			this.priority = priority;
			this.timeout = timeout;
		}
	}

	public class SpecialEventNotifData : NotificationData
	{
		public string titleId;
		public string descId;
		public UnityEngine.Sprite texture;

		public SpecialEventNotifData(string titleId, string descId, UnityEngine.Sprite texture, int priority = 0, float timeout = -1f)
		{
			type = NotificationType.SpecialEvent;
			this.titleId = titleId;
			this.descId = descId;
			this.texture = texture;
			this.priority = priority;
			this.timeout = timeout;
		}
	}
}

