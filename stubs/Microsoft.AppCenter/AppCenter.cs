// Stand-in for Microsoft.AppCenter, .Analytics and .Crashes (not served): telemetry that only logs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// Ignores appSecret and starts nothing, unlike the SDK; it only writes the service names
        /// to standard error.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) =>
            Console.Error.WriteLine($"[appcenter] start {string.Join(", ", services.Select(s => s.Name))}");
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Console.Error.WriteLine($"[analytics] {name} {string.Join(", ", properties ?? new Dictionary<string, string>())}");
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params object[] attachments) =>
            Console.Error.WriteLine($"[crashes] {exception.GetType().Name}: {exception.Message}");
    }
}
