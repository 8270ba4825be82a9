// Stand-in for Unity's UnityEngine.Analytics: a custom event is written to the log (nothing is sent) and accepted.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (string.IsNullOrEmpty(customEventName)) return AnalyticsResult.InvalidData;
            var line = new StringBuilder("Analytics event: ").Append(customEventName);
            if (eventData != null)
            {
                foreach (KeyValuePair<string, object> kv in eventData) line.Append(' ').Append(kv.Key).Append('=').Append(kv.Value);
            }
            Debug.Log(line.ToString());
            return AnalyticsResult.Ok;
        }
    }

    public enum AnalyticsResult
    {
        Ok = 0,
        InvalidData = 6
    }
}
