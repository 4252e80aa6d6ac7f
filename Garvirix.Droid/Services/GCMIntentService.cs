using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.PushNotification;

namespace Garvirix.Droid.Services
{
    /// <summary>
    /// Started by MainActivity: registers this device with the push service. The token comes back
    /// through CrossPushNotification.OnTokenRefresh, which App passes on to NotificationProvider.
    /// </summary>
    [Service]
    public class GCMIntentService : Service
    {
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            CrossPushNotification.Current.RegisterForPushNotifications().ContinueWith(
                t => Garvirix.Debug.error("Push registration failed: " + t.Exception?.GetBaseException().Message),
                TaskContinuationOptions.OnlyOnFaulted);
            // Registration is one-off work, so Android need not restart the service if it stops it.
            return StartCommandResult.NotSticky;
        }

        // A started service only; nothing binds to it.
        public override IBinder OnBind(Intent intent) => null;
    }
}
