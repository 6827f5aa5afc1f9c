
/*
 * Holds the data for notifications: a shared base with type, priority and timeout, and an
 * achievement variant that resolves its localized title and description once, at construction. The
 * timeout defaults to -1 unless given.
 */
namespace SoccerNotification
{
	public abstract class NotificationData
	{
		public NotificationType type;
		public int priority;
		public float timeout;
	}

	public class AchievementNotifData : NotificationData
	{
		public Achievement data;
		public string title;
		public string desc;

		public AchievementNotifData(Achievement achievement, int priority = 0, float timeout = -1f)
		{
			type = NotificationType.Achievement;
			data = achievement;
			this.priority = priority;
			this.timeout = timeout;

			title = LocalizationManager.Instance.GetLocaleString(achievement.TagTitle);

			// With progress, an objective above 1 for the current level replaces "$" with it (e.g.
			// 5 gives "5"), and otherwise the "_single" text is used. Without progress, the number
			// is always substituted.
			if (achievement.GetIsWithProgress())
			{
				if (achievement.LevelObjectives[achievement.GetLevel()] > 1)
					desc = LocalizationManager.Instance.GetLocaleString(achievement.TagDesc).Replace("$", achievement.LevelObjectives[achievement.GetLevel()].ToString());
				else
					desc = LocalizationManager.Instance.GetLocaleString(achievement.TagDesc + "_single");
			}
			else
			{
				desc = LocalizationManager.Instance.GetLocaleString(achievement.TagDesc).Replace("$", achievement.LevelObjectives[achievement.GetLevel()].ToString());
			}
		}
	}
}
