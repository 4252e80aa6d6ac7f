/*
 * Handles push notifications. It parses each payload's app data, drops a message whose id repeats
 * the last one seen, shows and records new notifications in a shared static dictionary mirrored to
 * the BlobCache user-account store, and triggers invite or album refreshes. Opening a notification
 * routes by its type to comment or image screens through MessagingCenter. Device registration runs
 * once both a device token and a login token exist: it creates an SNS platform endpoint, reports
 * it to the backend, falls back to a token update, and caches the user and device pair so later
 * calls can skip the work.
 */
using System;
using Xamarin.Forms;
using Plugin.PushNotification;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Garvirix.Helpers;
using Prism.Navigation;
using System.Linq;
using Garvirix.Models;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using Prism.Commands;
using Akavache;
using System.Reactive.Linq;
using System.Reactive;

namespace Garvirix.Providers
{
    public class NotificationProvider
    {
        /// <summary>
        /// Platform application ARNs used when creating SNS endpoints; the iOS value is the default
        /// and Android devices switch to the Android one.
        /// </summary>
        public static string platformIOSARN = "YOUR_IOS_PLATFORM_APPLICATION_ARN";
        public static string platformAndroidARN = "YOUR_ANDROID_PLATFORM_APPLICATION_ARN";
        /// <summary>
        /// Ids of the most recently received and opened notifications; a message whose id equals
        /// the stored one is ignored, so only back-to-back repeats are dropped.
        /// </summary>
        public static string LastOpenedMessageId = "";
        public static string LastMessageId = "";

        /// <summary>
        /// In-memory notifications keyed by notification id, filled from pushes and from the
        /// persisted cache, and also used as the lock object for the last-id checks.
        /// </summary>
        public static Dictionary<Guid, PushNotification> Notifications = new Dictionary<Guid, PushNotification>();

        public static CognitoAWSCredentials credentials;
        /// <summary>
        /// Plain static flag that makes RegisterUser return early while a registration task is
        /// running.
        /// </summary>
        public static bool Registering = false;

        public NotificationProvider()
        {
            
        }

        /// <summary>
        /// The payload is read from jsondata first and appdata second; both hold JSON text that is
        /// parsed here.
        /// </summary>
        public static void OnNotificationReceived(JObject parameters)
        {
            string errorStack = null;
            JObject appdata = null;

            try
            {
                // A fresh GUID is the id when the payload has no notificationId, so such messages
                // never match the last id.
                var NotificationId = Guid.NewGuid().ToString();

                if (parameters["jsondata"] != null)
                {
                    appdata = JObject.Parse((string)parameters["jsondata"]);
                }
                else if (parameters["appdata"] != null)
                {
                    appdata = JObject.Parse((string)parameters["appdata"]);
                }

                // Locked on the dictionary, not on the id string that the block replaces.
                lock (Notifications)
                {
                    // If neither key was present appdata is null here; the access throws, and the
                    // catch together with the null check below end the call without displaying
                    // anything.
                    NotificationId = appdata["notificationId"] != null ? (string)appdata["notificationId"] : NotificationId;
                    // See if we've already seen this message
                    if (NotificationId.Equals(LastMessageId))
                    {
                        return;
                    }
                    else
                    {
                        // Example: ids A, A, B, A arriving in order; the second A is skipped,
                        // while B and the final A are handled.
                        LastMessageId = NotificationId;
                    }
                }

                var message = (string)appdata["message"];
                
                App.DisplayNotification(message);

                // errorStack is still null at this point, because it is only assigned in the
                // catch.
                NetworkProvider.RequestBin(new
                {
                    Function = "OnNotificationReceived",
                    Message = message,
                    Data = parameters.ToString(),
                    UUID = LastMessageId,
                    Error = errorStack
                });

                // AddNotification parses the payload again and rejects ids already in the
                // dictionary; the menu is refreshed only when something was added.
                if (!AddNotification(parameters))
                {
                    return;
                }

                App.ResetMenuNotificationItems();

            }
            catch (Exception e)
            {
                // The exception is swallowed; if appdata was parsed before the failure, the
                // refreshes below still run.
                errorStack = e.StackTrace;
            }

            if (appdata == null)
            {
                return;
            }


            // Refreshes run on a background task that is not awaited, so the handler returns
            // before they finish; a repeat that returned inside the try never gets here.
            Task.Run(async() => {

                if (appdata["type"] != null)
                {

                    if ("invite".Equals((string)appdata["type"]))
                    {
                        await Providers.RefreshProvider.RefreshInvites();
                    }
                }

                if (appdata["albumId"] != null)
                {
                    // refresh just this album if album id specified
                    await RefreshProvider.RefreshAlbum(Guid.Parse((string)appdata["albumId"]));
                }

            });


        }

        /// <summary>
        /// Opens are tracked separately from receipts through LastOpenedMessageId, so one message
        /// can be both received and opened.
        /// </summary>
        public static void OnNotificationOpened(JObject parameters, string identifier)
        {
            JObject appdata = null;
            if (parameters["jsondata"] != null)
            {
                appdata = JObject.Parse((string)parameters["jsondata"]);
            }
            else if (parameters["appdata"] != null)
            {
                appdata = JObject.Parse((string)parameters["appdata"]);
            }
            // A notification without app data has nothing to open.
            if (appdata == null)
            {
                return;
            }

            lock (Notifications)
            {
                // Without a notificationId a new GUID is used, so an id-less payload always passes
                // the repeat check.
                var NotificationId = appdata["notificationId"] != null ? (string)appdata["notificationId"] : Guid.NewGuid().ToString();

                // See if we've already seen this message
                if (NotificationId.Equals(LastOpenedMessageId))
                {
                    return;
                }
                else
                {
                    LastOpenedMessageId = NotificationId;
                }
            }

            var type = (string)appdata["type"];
            // A null or unknown type does nothing; image and audio additions both lead to the
            // image screen.
            switch (type)
            {
                case "comment":
                    NavigateToComment((string)appdata["imageId"], (string)appdata["albumId"]);
                    break;
                case "image_add":
                case "audio_add":
                    NavigateToImage((string)appdata["imageId"], (string)appdata["albumId"]);
                    break;
                case "invite":
                    // RefreshInvites is started without being awaited.
                    RefreshProvider.RefreshInvites();
                    break;

            }
        }

        /// <summary>
        /// Navigation is left to whichever MessagingCenter subscriber listens for
        /// NavigateToComment, with the ids passed as albumId and pictureId.
        /// </summary>
        public static void NavigateToComment(string imageid, string albumid)
        {
            // Navigate to specific picture and show comments page open

            var param = new NavigationParameters();
            param.Add("albumId", albumid);
            param.Add("pictureId", imageid);

            MessagingCenter.Send<object, NavigationParameters>(App.Messaging, "NavigateToComment", param);
        }

        /// <summary>
        /// Same parameters as NavigateToComment, but sent under the NavigateToImage message.
        /// </summary>
        public static void NavigateToImage(string imageid, string albumid)
        {

            // Navigate to specific picture and dont show comments page

            var param = new NavigationParameters();
            param.Add("albumId", albumid);
            param.Add("pictureId", imageid);

            MessagingCenter.Send<object, NavigationParameters>(App.Messaging, "NavigateToImage", param);
        }

        public static void OnRegistered(string Token)
        {
            // Save new deviceToken
            String newToken = Token;
            if (!String.IsNullOrWhiteSpace(newToken))
            {
                // Trim removes the characters from both ends, e.g. "<ab cd>" becomes "ab cd"; a
                // null or blank token is stored unchanged.
                newToken = newToken.Trim(new Char[] { '<' }).Trim(new Char[] { '>' });
            }

            // Kept in application properties so RegisterUser can use it later, including after a
            // login that happens once the token is already known.
            Application.Current.Properties["NewDeviceToken"] = newToken;


            // Take action based on whether we're logged in yet
            if (!String.IsNullOrEmpty(Settings.Token))
            {
                RegisterUser();
            }
        }

        public static void RegisterUser()
        {
            // A missing device token or login token ends the call before any background work
            // starts.
            string DeviceToken = (Application.Current.Properties.ContainsKey("NewDeviceToken")) ? (string)Application.Current.Properties["NewDeviceToken"] : "";
            string userId = Settings.NotificationUser;

            if (String.IsNullOrEmpty(DeviceToken))
            {
                return;
            }

            if (String.IsNullOrEmpty(Settings.Token))
            {
                return;
            }

            // Don't register simultaneously
            if (Registering)
            {
                return;
            }

            // Set before the task starts; it is cleared when the cached pair matches and again
            // when the task reaches its end.
            Registering = true;

            Task.Run(async () => {

                    var user = await UserProvider.GetCurrentUser();

                    // Skip if cached user and device match
                    if (!String.IsNullOrEmpty(Settings.NotificationToken) &&
                        DeviceToken.Equals(Settings.NotificationToken) &&
                        !String.IsNullOrEmpty(userId) &&
                        user.Id.ToString().Equals(userId))
                    {
                        // The cached pair is written only after a successful registration, so a
                        // match means this user and device were already registered.
                        Registering = false;
                        return;
                    }

                    // Platform endpoint ARN
                    
                    string endpointArn = platformIOSARN;
                    // Only Android switches both the ARN and the platform name sent to the server;
                    // every other platform uses the iOS values.
                    string platform = "iphone";

                    switch (Device.RuntimePlatform)
                    {
                        case "Android":
                            endpointArn = platformAndroidARN;
                            platform = "android";
                            break;
                    }

                    // Create endpoint
                    bool success = false;
                    try
                    {   
                        // The key and secret come from the SDK's own settings (AWS_ACCESS_KEY_ID,
                        // AWS_SECRET_ACCESS_KEY), not from this code.
                        AmazonSimpleNotificationServiceClient snsClient = new AmazonSimpleNotificationServiceClient(RegionEndpoint.USEast1);
                        // Custom data is the first and last name separated by a space, followed by
                        // email and id separated by commas.
                        string customData = String.Format("{0} {1},{2},{3}", user.FirstName, user.LastName, user.Email, user.Id);
                        var createPlatformEndpointResponse = await snsClient.CreatePlatformEndpointAsync(new CreatePlatformEndpointRequest
                        {
                            Token = DeviceToken,
                            PlatformApplicationArn = endpointArn,
                            CustomUserData = customData
                        });

                        // Send to server
                        if (createPlatformEndpointResponse != null)
                        {
                            // The server receives the new endpoint ARN; an exception from SNS or
                            // from this post leaves success false.
                            success = await NetworkProvider.Post("pushNotificationDevices/create", new
                            {
                                Platform = platform,
                                DeviceToken = DeviceToken,
                                DeviceArn = createPlatformEndpointResponse.EndpointArn,
                            });
                        }
                    }
                    catch (Exception)
                    {
                    }

                    if (!success)
                    {
                        // Fallback when endpoint creation or the create post did not succeed: only
                        // the device token is sent to the update route.
                        success = await NetworkProvider.Post("pushNotificationDevices/updateToken", new
                        {
                            DeviceToken = DeviceToken,
                        });
                    }
                    if (success)
                    {
                        // Recording the user id and device token lets later calls skip
                        // registration until either of them changes.
                        Settings.NotificationUser = user.Id.ToString();
                        Settings.NotificationToken = DeviceToken;
                    }

                Registering = false;
            });
        }
        
        /// <summary>
        /// Returns true only when a new id is added to both the dictionary and the cache; missing
        /// app data or a known id returns false, and malformed GUID text throws from Guid.Parse.
        /// </summary>
        public static bool AddNotification(JObject parameters)
        {
            JObject appdata = null;
            if (parameters["jsondata"] != null)
            {
                appdata = JObject.Parse((string)parameters["jsondata"]);
            }
            else if (parameters["appdata"] != null)
            {
                appdata = JObject.Parse((string)parameters["appdata"]);
            }

            if (appdata == null)
            {
                return false;
            }

            PushNotification notification = new PushNotification();

            JToken val;
            if (appdata.TryGetValue("message", out val))
            {
                notification.Message = (string)appdata["message"];
            }
            if (appdata.TryGetValue("type", out val))
            {
                notification.Type = (string)appdata["type"];
            }
            if (appdata.TryGetValue("albumId", out val))
            {
                notification.AlbumId = Guid.Parse((string)appdata["albumId"]);
            }
            if (appdata.TryGetValue("imageId", out val))
            {
                notification.ImageId = Guid.Parse((string)appdata["imageId"]);
            }
            if (appdata.TryGetValue("notificationId", out val))
            {
                notification.NotificationId = Guid.Parse((string)appdata["notificationId"]);
            }
            else
            {
                // A notification without an id gets a fresh GUID, so it is always added.
                notification.NotificationId = Guid.NewGuid();
            }


            if (Notifications.ContainsKey(notification.NotificationId))
            {
                return false;
            }

            Notifications.Add(notification.NotificationId, notification);

            // Save to persistant
            BlobCache.UserAccount.InsertObject<PushNotification>(notification.NotificationId.ToString(), notification);

            return true;
        }


        /// <summary>
        /// Merges every persisted notification into the dictionary, keeping any in-memory entry
        /// with the same id, then returns a snapshot of all values.
        /// </summary>
        public static async Task<List<PushNotification>> LoadNotifications()
        {
            var NotificationList = await BlobCache.UserAccount.GetAllObjects<PushNotification>();
            foreach(PushNotification item in NotificationList.ToList())
            {
                if (!Notifications.ContainsKey(item.NotificationId))
                {
                    Notifications.Add(item.NotificationId, item);
                }
            }

            // The menu is refreshed only when at least one notification is held.
            if(Notifications.Count > 0)
            {
                App.ResetMenuNotificationItems();
            }

            return Notifications.Values.ToList();
        }

        /// <summary>
        /// async void, so callers cannot await it, and any exception, including one from the cache,
        /// is swallowed; the cache entry is invalidated even when the id was not in memory.
        /// </summary>
        public static async void DeleteNotification(Guid NotificationId)
        {
            try
            {
                if (Notifications.ContainsKey(NotificationId))
                {
                    Notifications.Remove(NotificationId);
                }
                await BlobCache.UserAccount.Invalidate(NotificationId.ToString());
            }
            catch (Exception) { }
        }

        public static async void MarkNotificationRead(Guid NotificationId)
        {
            try
            {
                if (Notifications.ContainsKey(NotificationId))
                {
                    // Only notifications held in memory can be marked, and the changed object is
                    // rewritten to the cache under the same key.
                    Notifications[NotificationId].IsRead = true;
                    BlobCache.UserAccount.InsertObject(NotificationId.ToString(), Notifications[NotificationId]);
                }
            }
            catch (Exception) { }
        }

        public static int UnreadNotificationCount()
        {
            // Counts only the in-memory dictionary, so persisted items are included only after
            // LoadNotifications has run.
            int cnt = 0;
            foreach (var Notification in Notifications.Values)
            {
                if (!Notification.IsRead)
                {
                    cnt++;
                }
            }

            return cnt;
        }
    }
    
}
