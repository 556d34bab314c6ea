// Stand-in for UnityEngine.Analytics.Analytics (Unity Analytics): records the events in a list, sends nothing.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		public static readonly List<(string name, IDictionary<string, object> data)> Events = new List<(string, IDictionary<string, object>)>();

		public static void CustomEvent(string customEventName)
		{
			CustomEvent(customEventName, null);
		}

		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			Events.Add((customEventName, eventData));
		}

		/// <summary>
		/// Drops receipt and signature; Unity sends a transaction, not a custom event.
		/// </summary>
		public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
		{
			CustomEvent("transaction", new Dictionary<string, object> { { "productId", productId }, { "amount", amount }, { "currency", currency } });
		}
	}
}
