/*
 * Schedules and cancels local device notifications for game events through the NativePlugins
 * notification service. Awake registers badge, alert and sound types, builds one reusable template
 * per event, then calls ClearNotifications. Schedule picks a template by NotificationType, cancels
 * that type's previously saved notification, sets the fire date, schedules it and stores the
 * returned ID in PlayerPrefs, so a later call, even after a restart, can cancel it. Because every
 * schedule cancels first, each type keeps at most one saved ID.
 */
using System;
using UnityEngine;
using VoxelBusters.NativePlugins;

public class NotificationManager : MonoBehaviour
{
	public bool logEnabled;

	private static NotificationManager instance;
	/// <summary>
	/// Names the events a notification can be scheduled for; DungeonTicket and WorkshopTicket share
	/// one template but are saved under separate keys.
	/// </summary>
	public enum NotificationType
	{
		Energy,
		TimedChest,
		DailyReward,
		LastDailyReward,
		WorkshopTicket,
		TimeAttack,
		DungeonTicket
	}

	/// <summary>
	/// Returns the instance assigned in Awake, or searches the scene if read before Awake ran; it
	/// is null when no such component exists.
	/// </summary>
	public static NotificationManager Instance { 
		get {
			if (instance == null)
			{
				instance = FindObjectOfType<NotificationManager>();
			}
			return instance;
		}
	}

	/// <summary>
	/// Templates are built once in Awake and reused; Schedule writes a new FireDate into the same
	/// object each time.
	/// </summary>
	private CrossPlatformNotification notificationEnergy;
	private CrossPlatformNotification notificationDailyReward;
	private CrossPlatformNotification notificationLastDailyReward;
	private CrossPlatformNotification notificationTimedChest;
	private CrossPlatformNotification notificationWorkshopTickets;
	private CrossPlatformNotification notificationTimeAttack;

	void Awake()
	{
		instance = this;

		NPBinding.NotificationService.RegisterNotificationTypes(VoxelBusters.NativePlugins.NotificationType.Badge | VoxelBusters.NativePlugins.NotificationType.Alert | VoxelBusters.NativePlugins.NotificationType.Sound);

		notificationDailyReward = CreateNotification(Localization.Get("NotificationDailyRewardTitle", true), Localization.Get("NotificationDailyRewardMessage", true), "Notification.png");

		notificationLastDailyReward = CreateNotification(Localization.Get("NotificationLastDailyRewardTitle", true), Localization.Get("NotificationLastDailyRewardMessage", true), "Notification.png");

		notificationEnergy = CreateNotification(Localization.Get("NotificationEnergyTitle", true), Localization.Get("NotificationEnergyMessage", true), "Notification.png");

		notificationTimedChest = CreateNotification(Localization.Get("NotificationTimedChestTitle", true), Localization.Get("NotificationTimedChestMessage", true), "Notification.png");

		notificationWorkshopTickets = CreateNotification(Localization.Get("NotificationTicketsTitle", true), Localization.Get("NotificationTicketsMessage", true), "Notification.png");

		notificationTimeAttack = CreateNotification(Localization.Get("NotificationTimeAttackTitle", true), Localization.Get("NotificationTimeAttackMessage", true), "Notification.png");

		NPBinding.NotificationService.ClearNotifications();
	}

	private CrossPlatformNotification CreateNotification(string contentTitle, string alertBody, string largeIconAndroid)
	{
		// iOS shows an action labelled GET; on Android the title doubles as ticker text.
		CrossPlatformNotification.iOSSpecificProperties iOSProperties = new CrossPlatformNotification.iOSSpecificProperties();
		iOSProperties.AlertAction = "GET";
		iOSProperties.HasAction = true;
		CrossPlatformNotification.AndroidSpecificProperties androidProperties = new CrossPlatformNotification.AndroidSpecificProperties();
		androidProperties.ContentTitle = contentTitle;
		androidProperties.TickerText = contentTitle;
		androidProperties.LargeIcon = largeIconAndroid;
		return new CrossPlatformNotification()
		{
			AlertBody = alertBody,
			iOSProperties = iOSProperties,
			AndroidProperties = androidProperties
		};
	}

	public void Schedule(NotificationType type, DateTime fireDate)
	{
		CrossPlatformNotification notification = new CrossPlatformNotification();

		switch (type)
		{
			case NotificationType.Energy:
				notification = notificationEnergy;
				break;
			case NotificationType.DailyReward:
				notification = notificationDailyReward;
				break;
			case NotificationType.LastDailyReward:
				notification = notificationLastDailyReward;
				break;
			case NotificationType.TimedChest:
				notification = notificationTimedChest;
				break;
			case NotificationType.DungeonTicket:
			case NotificationType.WorkshopTicket:
				notification = notificationWorkshopTickets;
				break;
			case NotificationType.TimeAttack:
				notification = notificationTimeAttack;
				break;
		}

		// Cancel must run before SaveNotificationId below overwrites the stored ID, or the
		// previously scheduled notification of this type could no longer be found to cancel.
		CancelLocalNotification(type);

		notification.FireDate = (fireDate);
		NPBinding.NotificationService.ScheduleLocalNotification(notification);
		// The ID is read from the template after scheduling; for example, type Energy is stored
		// under the PlayerPrefs key EnergyNotificationId.
		SaveNotificationId(type, notification.GetNotificationID());

		if (logEnabled)
		{
			Debug.Log("NOTIFICATION SET: " + type.ToString() + "/ID: " + notification.GetNotificationID());
		}
	}

	public void CancelLocalNotification(NotificationType type)
	{
		// PlayerPrefs.GetString returns an empty string for a missing key, so a type never
		// scheduled or already cancelled exits here.
		if (string.IsNullOrEmpty(GetSavedNotificationId(type)))
		{
			return;
		}
		if (logEnabled)
		{
			print("Cancel notification: " + GetSavedNotificationId(type));
		}
		NPBinding.NotificationService.CancelLocalNotification(GetSavedNotificationId(type));
		// Blanking the saved ID marks the type as having nothing pending, so a repeated cancel
		// does nothing.
		SaveNotificationId(type, string.Empty);
	}

	public void SaveNotificationId(NotificationType type, string id)
	{
		// The key is the enum name plus NotificationId, so renaming an enum member leaves any ID
		// saved under the old name unreachable.
		PlayerPrefs.SetString(type.ToString() + "NotificationId", id);
	}

	public string GetSavedNotificationId(NotificationType type)
	{
		return PlayerPrefs.GetString(type.ToString() + "NotificationId");
	}
}
