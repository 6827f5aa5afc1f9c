// Stand-in for the push and local notifications service: records each notification asked for and logs it; nothing is delivered.
using System.Collections.Generic;
using UnityEngine;

namespace PushNotificationsService
{
	public static class PushNotifications
	{
		public class LocalNotification
		{
			public readonly int id;
			public readonly string title;
			public readonly string message;
			public readonly int delaySeconds;

			public LocalNotification(int id, string title, string message, int delaySeconds)
			{
				this.id = id;
				this.title = title;
				this.message = message;
				this.delaySeconds = delaySeconds;
			}
		}

		static readonly List<LocalNotification> scheduled = new List<LocalNotification>();

		public static string RemoteToken
		{
			get { return string.Empty; }
		}

		public static IReadOnlyList<LocalNotification> Scheduled
		{
			get { return scheduled; }
		}

		public static void Schedule(int id, string title, string message, int delaySeconds)
		{
			Cancel(id);
			scheduled.Add(new LocalNotification(id, title, message, delaySeconds));
			Debug.Log("Notifications: scheduled " + id + " \"" + title + "\" in " + delaySeconds + " s");
		}

		public static void Cancel(int id)
		{
			scheduled.RemoveAll(n => n.id == id);
		}

		public static void CancelAll()
		{
			scheduled.Clear();
			Debug.Log("Notifications: all cancelled");
		}
	}
}
