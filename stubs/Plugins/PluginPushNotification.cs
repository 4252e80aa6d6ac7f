// Stand-in for Plugin.PushNotification (CrossGeeks 1.2.x shape): this device's token kept in files/push_token; the screen's `push JSON`
// delivers a notification, an intent with extras (`open-push`) opens one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.PushNotification.Abstractions;

namespace Plugin.PushNotification.Abstractions
{
    public class PushNotificationTokenEventArgs : EventArgs
    {
        public PushNotificationTokenEventArgs(string token) { Token = token; }
        public string Token { get; }
    }

    public class PushNotificationDataEventArgs : EventArgs
    {
        public PushNotificationDataEventArgs(IDictionary<string, object> data) { Data = data; }
        public IDictionary<string, object> Data { get; }
    }

    public class PushNotificationResponseEventArgs : EventArgs
    {
        public PushNotificationResponseEventArgs(IDictionary<string, object> data, string identifier) { Data = data; Identifier = identifier; }
        public IDictionary<string, object> Data { get; }
        public string Identifier { get; }
    }

    public interface IPushNotification
    {
        event EventHandler<PushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<PushNotificationDataEventArgs> OnNotificationReceived;
        event EventHandler<PushNotificationResponseEventArgs> OnNotificationOpened;
        Task RegisterForPushNotifications();
        void UnregisterForPushNotifications();
    }
}

namespace Plugin.PushNotification
{
    public static class CrossPushNotification
    {
        public static IPushNotification Current => DevicePush.Instance;
    }

    public static class PushNotificationManager
    {
        // An intent with extras is a tapped notification; it is raised now, or (delayed response) once a handler is attached.
        public static void ProcessIntent(Android.App.Activity activity, Android.Content.Intent intent, bool enableDelayedResponse = true)
        {
            var extras = intent?.Extras;
            if (extras == null || extras.KeySet().Count == 0) return;
            DevicePush.Instance.Opened(extras.KeySet().ToDictionary(k => k, k => (object)extras.GetString(k)), enableDelayedResponse);
        }
    }

    class DevicePush : IPushNotification
    {
        public static readonly DevicePush Instance = new DevicePush();
        bool registered;
        EventHandler<PushNotificationResponseEventArgs> opened;
        PushNotificationResponseEventArgs pending;

        // `push {"albumId":"..."}`: the notification's data are the object's top-level properties, as strings (as FCM delivers them).
        DevicePush() => StandIn.Screen.AddCommand("push", json =>
        {
            var data = JObject.Parse(json).Properties().ToDictionary(p => p.Name,
                p => (object)(p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None)));
            if (registered) OnNotificationReceived?.Invoke(this, new PushNotificationDataEventArgs(data));
        });

        public event EventHandler<PushNotificationTokenEventArgs> OnTokenRefresh;
        public event EventHandler<PushNotificationDataEventArgs> OnNotificationReceived;

        public event EventHandler<PushNotificationResponseEventArgs> OnNotificationOpened
        {
            add
            {
                opened += value;
                var p = pending;
                pending = null;
                if (p != null) opened?.Invoke(this, p);
            }
            remove { opened -= value; }
        }

        internal void Opened(IDictionary<string, object> data, bool delayed)
        {
            var args = new PushNotificationResponseEventArgs(data, string.Empty);
            if (opened != null) opened(this, args);
            else if (delayed) pending = args;
        }

        // This device's token: made once at random and kept in the device folder.
        public Task RegisterForPushNotifications()
        {
            var file = Path.Combine(StandIn.DeviceFolder.Files, "push_token");
            // The token is random and local, not issued by Firebase Cloud Messaging as in the
            // plugin, so no push server can reach this device.
            if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N"));
            var token = File.ReadAllText(file).Trim();
            registered = true;
            OnTokenRefresh?.Invoke(this, new PushNotificationTokenEventArgs(token));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only stops the screen's push command from raising OnNotificationReceived; nothing is
        /// unregistered with a push service.
        /// </summary>
        public void UnregisterForPushNotifications() => registered = false;
    }
}
