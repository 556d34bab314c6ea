// Stand-in for VoxelBusters.NativePlugins.NotificationService (Cross Platform Native Plugins): local notifications kept, as a device keeps them across runs, in Notifications.json under Application.persistentDataPath; each one scheduled or cancelled is printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
	[System.Flags]
	public enum NotificationType { Badge = 1, Sound = 2, Alert = 4 }

	public class NotificationService
	{
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "Notifications.json"); } }

		// Host/test-facing: copies of the notifications scheduled and not cancelled.
		public List<CrossPlatformNotification> ScheduledNotifications { get { return File.Exists(FilePath) ? JsonSerializer.Deserialize<List<CrossPlatformNotification>>(File.ReadAllText(FilePath)) : new List<CrossPlatformNotification>(); } }

		public void RegisterNotificationTypes(NotificationType _notificationTypes) { }

		// Clears delivered notifications from the tray; scheduled ones stay.
		public void ClearNotifications() { }

		public string ScheduleLocalNotification(CrossPlatformNotification _notification)
		{
			// Unique across runs, as a device's: a saved id names this notification only.
			_notification.id = Guid.NewGuid().ToString("N");
			List<CrossPlatformNotification> scheduled = ScheduledNotifications;
			scheduled.Add(_notification);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(scheduled));
			Debug.Log("Notification " + _notification.id + " scheduled for " + _notification.FireDate.ToString("yyyy-MM-dd HH:mm") + ": " + _notification.AlertBody);
			return _notification.id;
		}

		public void CancelLocalNotification(string _notificationID)
		{
			List<CrossPlatformNotification> scheduled = ScheduledNotifications;
			Debug.Log("Notification " + _notificationID + " cancelled: " + scheduled.Find(n => n.id == _notificationID)?.AlertBody);
			scheduled.RemoveAll(n => n.id == _notificationID);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(scheduled));
		}
	}
}
