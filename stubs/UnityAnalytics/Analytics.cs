// Stand-in for Unity Analytics (UnityEngine.Analytics): custom events are recorded in process, in order, and
// each is printed with its data.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
        NotInitialized,
        AnalyticsDisabled,
        TooManyItems,
        SizeLimitReached,
        TooManyRequests,
        InvalidData,
        UnsupportedPlatform
    }

    public static class Analytics
    {
        public class RecordedEvent
        {
            public string Name { get; private set; }
            public Dictionary<string, object> Data { get; private set; }

            public RecordedEvent(string name, Dictionary<string, object> data)
            {
                Name = name;
                Data = data;
            }
        }

        /// <summary>Every event sent, with a copy of its data as it was when sent.</summary>
        public static readonly List<RecordedEvent> Events = new List<RecordedEvent>();

        public static bool enabled = true;

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (!enabled)
            {
                return AnalyticsResult.AnalyticsDisabled;
            }
            if (string.IsNullOrEmpty(customEventName))
            {
                return AnalyticsResult.InvalidData;
            }
            RecordedEvent recorded = new RecordedEvent(customEventName, eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData));
            Events.Add(recorded);
            Debug.Log("ANALYTICS: " + customEventName + " {" + string.Join(", ", recorded.Data.Select(p => p.Key + ": " + p.Value)) + "}");
            return AnalyticsResult.Ok;
        }
    }
}
