// Stand-in for Microsoft.AppCenter (+ .Analytics, .Crashes): no service; calls are appended to the device folder's files/appcenter.log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// Ignores appSecret and contacts no service, unlike App Center; the service names are only
        /// logged.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) =>
            Log("Start " + string.Join(", ", services.Select(s => s.Name)));

        internal static void Log(string line)
        {
            lock (typeof(AppCenter))
                File.AppendAllText(Path.Combine(StandIn.DeviceFolder.Files, "appcenter.log"), $"{DateTime.UtcNow:O} {line}\n");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            AppCenter.Log("TrackError " + exception + (properties == null ? "" : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"))));
    }
}
