/*
 * Notification kinds with explicit values 0 to 4; because every value is set, reordering the
 * members keeps each number.
 */
namespace SoccerNotification
{
	public enum NotificationType
	{
		Achievement = 0,
		FriendChallange = 1,
		FriendOnline = 2,
		ChallangeSent = 3,
		SpecialEvent = 4
	}
}
