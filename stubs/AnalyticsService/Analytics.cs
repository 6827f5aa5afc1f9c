// Stand-in for the analytics service: records each event and logs it.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace AnalyticsService
{
	public static class Analytics
	{
		public class Event
		{
			public readonly string name;
			public readonly Dictionary<string, object> parameters;

			public Event(string name, Dictionary<string, object> parameters)
			{
				this.name = name;
				this.parameters = parameters;
			}
		}

		static readonly List<Event> recorded = new List<Event>();

		public static string UserId { get; private set; }

		public static IReadOnlyList<Event> Recorded
		{
			get { return recorded; }
		}

		public static void SetUserId(string userId)
		{
			UserId = userId;
		}

		public static void LogEvent(string name, Dictionary<string, object> parameters)
		{
			Dictionary<string, object> copy = parameters != null ? new Dictionary<string, object>(parameters) : new Dictionary<string, object>();
			recorded.Add(new Event(name, copy));
			StringBuilder text = new StringBuilder("Analytics: ").Append(name);
			foreach (KeyValuePair<string, object> parameter in copy)
			{
				text.Append(' ').Append(parameter.Key).Append('=').Append(parameter.Value);
			}
			Debug.Log(text.ToString());
		}
	}
}
