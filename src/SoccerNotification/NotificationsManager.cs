using System.Collections.Generic;
using UnityEngine;

namespace SoccerNotification
{
	public class NotificationsManager : MonoBehaviour
	{
		public static NotificationsManager Instance = null;

		public GameObject[] notificationPrefabs;

		private List<NotificationData> queue = new List<NotificationData>();
		private Notification showing;

		void Awake()
		{
			Instance = this;
		}

		public void EnqueueNotification(NotificationData notifData)
		{
			int index = queue.Count;
			while (index > 0 && queue[index - 1].priority < notifData.priority)
			{
				index--;
			}
			queue.Insert(index, notifData);
			ShowNext();
		}

		public bool IsShowingNotificationOfType(NotificationType type)
		{
			return showing != null && showing.CurrentData != null && showing.CurrentData.type == type;
		}

		public void RemoveNotificationsOfType(NotificationType type)
		{
			queue.RemoveAll(n => n.type == type);
		}

		public void OnNotificationHidden(Notification notification)
		{
			if (showing == notification)
			{
				showing = null;
			}
			ShowNext();
		}

		private void ShowNext()
		{
			if (showing != null || queue.Count == 0)
			{
				return;
			}

			NotificationData next = queue[0];
			queue.RemoveAt(0);

			int index = (int)next.type;
			if (notificationPrefabs == null || index >= notificationPrefabs.Length || notificationPrefabs[index] == null)
			{
				Debug.Log("[Notifications] no notice for " + next.type);
				ShowNext();
				return;
			}

			GameObject notice = notificationPrefabs[index];
			showing = notice.GetComponent<Notification>();
			notice.SetActive(true);
			showing.OnShow(next);
			if (next.timeout > 0f)
			{
				showing.OnChangeTimeOut(next.timeout);
			}
		}
	}
}
