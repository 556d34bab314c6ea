// Stand-in for VoxelBusters.NativePlugins.CrossPlatformNotification (Cross Platform Native Plugins): a local notification's text, time and id.
using System;
using System.Text.Json.Serialization;

namespace VoxelBusters.NativePlugins
{
	public class CrossPlatformNotification
	{
		public class iOSSpecificProperties
		{
			public string AlertAction { get; set; }
			public bool HasAction { get; set; }
		}

		public class AndroidSpecificProperties
		{
			public string ContentTitle { get; set; }
			public string TickerText { get; set; }
			public string LargeIcon { get; set; }
		}

		[JsonInclude] internal string id;

		public string AlertBody { get; set; }
		public DateTime FireDate { get; set; }
		public iOSSpecificProperties iOSProperties { get; set; }
		public AndroidSpecificProperties AndroidProperties { get; set; }

		public string GetNotificationID() { return id; }
	}
}
