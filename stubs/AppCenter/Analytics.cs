// Stands in for App Center Analytics, which no registry here serves: each event goes to standard error as one line.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties)
        {
            var line = name;
            foreach (var property in properties)
            {
                line += " " + property.Key + "=" + property.Value;
            }
            Console.Error.WriteLine(line);
        }
    }
}
