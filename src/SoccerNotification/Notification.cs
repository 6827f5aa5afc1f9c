using UnityEngine;

namespace SoccerNotification
{
	public abstract class Notification : MonoBehaviour
	{
		public NotificationData CurrentData { get; private set; }

		public virtual void OnShow(NotificationData notifData)
		{
			CurrentData = notifData;
		}

		public virtual void OnChangeTimeOut(float newTimeout)
		{
		}

		protected void OnHide()
		{
			CurrentData = null;
			if (NotificationsManager.Instance != null)
			{
				NotificationsManager.Instance.OnNotificationHidden(this);
			}
		}
	}
}
