// Stand-in for VoxelBusters.NativePlugins.NotificationService (Cross Platform Native Plugins): local notifications kept in a list; nothing is shown.
using System.Collections.Generic;

namespace VoxelBusters.NativePlugins
{
	[System.Flags]
	public enum NotificationType { Badge = 1, Sound = 2, Alert = 4 }

	public class NotificationService
	{
		// Host/test-facing: copies of the notifications scheduled and not cancelled.
		public readonly List<CrossPlatformNotification> ScheduledNotifications = new List<CrossPlatformNotification>();
		int lastId;

		public void RegisterNotificationTypes(NotificationType _notificationTypes) { }

		// Clears delivered notifications from the tray; scheduled ones stay.
		public void ClearNotifications() { }

		public string ScheduleLocalNotification(CrossPlatformNotification _notification)
		{
			_notification.id = (++lastId).ToString();
			ScheduledNotifications.Add(_notification.Copy());
			return _notification.id;
		}

		public void CancelLocalNotification(string _notificationID)
		{
			ScheduledNotifications.RemoveAll(n => n.id == _notificationID);
		}
	}
}
