// Part of the engine stand-in: UnityEngine.Profiling.Profiler (sampling does nothing) and
// UnityEngine.Analytics.Analytics (events are accepted and sent nowhere).
using System.Collections.Generic;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static int maxNumberOfSamplesPerFrame { get; set; }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
        }
    }
}
