// Stand-in for the install attribution service: records each tracked event and purchase and logs it.
using System.Collections.Generic;
using UnityEngine;

namespace AttributionService
{
	public static class Attribution
	{
		static readonly List<string> recorded = new List<string>();

		public static IReadOnlyList<string> Recorded
		{
			get { return recorded; }
		}

		public static void TrackEvent(string eventToken)
		{
			Record("event " + eventToken);
		}

		public static void TrackPurchase(string productId, double price, string currencyCode, string receipt)
		{
			Record("purchase " + productId + " " + price + " " + currencyCode + (string.IsNullOrEmpty(receipt) ? string.Empty : " with receipt"));
		}

		static void Record(string entry)
		{
			recorded.Add(entry);
			Debug.Log("Attribution: " + entry);
		}
	}
}
