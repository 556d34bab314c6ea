// Stand-in for UnityEngine.Analytics.AnalyticsEvent (Unity Analytics): standard events recorded through Analytics.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
	public static class AnalyticsEvent
	{
		public static void ScreenVisit(string screenName)
		{
			Analytics.CustomEvent("screen_visit", new Dictionary<string, object> { { "screen_name", screenName } });
		}
	}
}
