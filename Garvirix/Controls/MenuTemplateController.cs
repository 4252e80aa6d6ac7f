/*
 * Static handlers behind the app's menu actions. The new-photo handler checks camera and storage
 * permissions off the main thread and requests them if needed. It then offers taking or picking a
 * photo, copies the chosen image into a byte array and opens the add-to-album page modally with
 * it. The other handlers queue Prism navigation on the main thread, and logout clears the stored
 * token before resetting navigation to the login page.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Navigation;
using Garvirix.Controls;
using Xamarin.Forms;

namespace Garvirix.Controls
{
    public class MenuTemplateController
    {
        
        /// <summary>
        /// Returns at once; the permission checks, dialogs and navigation all happen in the
        /// background task.
        /// </summary>
        public static void Handle_NewPhoto()
        {
            Task.Run(async () =>
            {
                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                // Both permissions are requested together if either is missing, and the request
                // results replace the checked statuses.
                if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });
                    cameraStatus = results[Permission.Camera];
                    storageStatus = results[Permission.Storage];
                }

                // Both camera and storage must be granted even for picking from the library,
                // because this one check guards the whole sheet.
                if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
                {
                    UserDialogs.Instance.ActionSheet(new ActionSheetConfig
                    {
                        Title = "Add New Photo",
                        Cancel = new ActionSheetOption("Cancel"),
                        Options = new System.Collections.Generic.List<ActionSheetOption> {

                            new ActionSheetOption("Take Photo", async () =>
                                {
                                    try
                                    {
                                        await Plugin.Media.CrossMedia.Current.Initialize();
                                        // CompressionQuality 100 keeps the image at full quality,
                                        // and the rear camera is preselected.
                                        var photo = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                                        {
                                            DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear,
                                            CompressionQuality = 100
                                        });
                                        // A null photo means the user cancelled, and nothing
                                        // further happens.
                                        if (photo != null)
                                        {
                                            TakePhoto(photo);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Any exception from initializing or using the media
                                        // plugin is reported to the user as a permission problem
                                        // and is not rethrown.
                                        UserDialogs.Instance.Alert("Please check the app's permissions in settings", "Permission error");
                                    }
                                }),
                            new ActionSheetOption("Add From Library", async () =>
                                {
                                    try
                                    {
                                        await Plugin.Media.CrossMedia.Current.Initialize();
                                        var photo = await Plugin.Media.CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                                        {
                                            CompressionQuality = 100
                                        });
                                        if (photo != null)
                                        {
                                            TakePhoto(photo);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        UserDialogs.Instance.Alert("Please check the app's permissions in settings", "Permission error");
                                    }
                                }),
                        }
                    });
                }
                else
                {
                    // Reached when either permission is still not granted after the request.
                    await UserDialogs.Instance.AlertAsync("Unable to take photos. Please check your system settings.", "Permission Denied");
                }
            });
        }
        
        /// <summary>
        /// Pushes the profile page non-modally; Notifications does the same, while Friends and
        /// Invite open their pages modally.
        /// </summary>
        public static void Handle_Profile()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await App.Navigation.NavigateAsync("ProfilePage", null, useModalNavigation: false);
            });
        }
        public static void Handle_Notifications()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await App.Navigation.NavigateAsync("MyNotifications", null, useModalNavigation: false);
            });
        }
        public static void Handle_Friends()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await App.Navigation.NavigateAsync("FriendsPage", null, useModalNavigation: true);
            });
        }
        public static void Handle_Invite()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await App.Navigation.NavigateAsync("FriendsListPage", null, useModalNavigation: true);
            });
        }
        /// <summary>
        /// Turns the chosen media file into bytes and passes them on as the navigation parameter
        /// "pictureData"; the media file is disposed once its stream has been copied.
        /// </summary>
        private static void TakePhoto(Plugin.Media.Abstractions.MediaFile photo)
        {
            if (photo == null)
                return;

            using (var memoryStream = new System.IO.MemoryStream())
            {
                using (var stream = photo.GetStream())
                    stream.CopyTo(memoryStream);
                photo.Dispose();

                var paras = new Prism.Navigation.NavigationParameters();
                // ToArray copies the bytes before the memory stream is disposed at the end of the
                // using block, so the queued navigation still holds valid data after this method
                // returns.
                paras.Add("pictureData", memoryStream.ToArray());
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.Navigation.NavigateAsync("AddPictureToAlbumPage", paras, useModalNavigation: true);
                });
            }
        }

        internal static void Handle_Logout()
        {
            // The token is cleared synchronously, before the navigation is even queued, so
            // anything reading Settings.Token afterwards sees it empty.
            Garvirix.Helpers.Settings.Token = "";
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The leading slash makes this an absolute Prism navigation, which replaces the
                // navigation stack rather than pushing onto it.
                await App.Navigation.NavigateAsync("/LoginPage", null, useModalNavigation: true);
            });
        }
    }
}
