// Stand-in for the Unity engine's analytics service and video player. Analytics is not enabled in
// this build: a custom event is not sent and the answer says so.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok,
		AnalyticsDisabled
	}

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			return AnalyticsResult.AnalyticsDisabled;
		}
	}
}

namespace UnityEngine.Video
{
	public class VideoPlayer : Behaviour
	{
	}
}
