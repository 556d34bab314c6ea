// Stand-in for Firebase.Analytics.FirebaseAnalytics (Firebase Unity SDK): events logged while collection is enabled are kept in LoggedEvents; nothing is sent.
using System.Collections.Generic;

namespace Firebase.Analytics
{
	public static class FirebaseAnalytics
	{
		public const string EventSpendVirtualCurrency = "spend_virtual_currency";
		public const string ParameterItemCategory = "item_category";
		public const string ParameterItemName = "item_name";
		public const string ParameterVirtualCurrencyName = "virtual_currency_name";
		public const string ParameterValue = "value";

		// Host/test-facing: the events logged so far.
		public static readonly List<(string name, Parameter[] parameters)> LoggedEvents = new List<(string, Parameter[])>();
		static bool collectionEnabled = true;

		public static void SetAnalyticsCollectionEnabled(bool enabled)
		{
			lock (LoggedEvents) collectionEnabled = enabled;
		}

		public static void LogEvent(string name)
		{
			LogEvent(name, new Parameter[0]);
		}

		public static void LogEvent(string name, params Parameter[] parameters)
		{
			lock (LoggedEvents)
				if (collectionEnabled) LoggedEvents.Add((name, parameters));
		}

		public static void SetCurrentScreen(string screenName, string screenClass) { }
	}
}
