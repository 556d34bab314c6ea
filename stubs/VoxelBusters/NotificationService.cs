// Stand-in for VoxelBusters.NativePlugins.NotificationService (Cross Platform Native Plugins): local notifications kept in a list; each one scheduled or cancelled is printed.
using System.Collections.Generic;
using UnityEngine;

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
			Debug.Log("Notification " + _notification.id + " scheduled for " + _notification.FireDate.ToString("yyyy-MM-dd HH:mm") + ": " + _notification.AlertBody);
			return _notification.id;
		}

		public void CancelLocalNotification(string _notificationID)
		{
			Debug.Log("Notification " + _notificationID + " cancelled: " + ScheduledNotifications.Find(n => n.id == _notificationID)?.AlertBody);
			ScheduledNotifications.RemoveAll(n => n.id == _notificationID);
		}
	}
}
