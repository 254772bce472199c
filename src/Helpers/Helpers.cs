/*
 * Sends one analytics event named after the type, carrying the title and message as its only
 * property.
 */
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;

namespace syberia.Helpers
{
    public static class Helpers
    {
        public static void TrackEvent(string title, string message, AnalyticType type)
        {
            Analytics.TrackEvent(type.ToString(), new Dictionary<string, string> { { title, message } });
        }
    }
}
