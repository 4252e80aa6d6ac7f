/*
 * Shows and edits the current user's profile: names, phone, password and profile image. When the
 * page is being navigated to, loadUser reads the stored user on the UI thread. It then uses the
 * user's image or a default URL and clears the cached copy of that image. AddImageCommand checks
 * camera and storage permissions, offers camera or library, and TakePhoto turns the photo into
 * resized bytes held in imageData and shown in Image. SaveCommand runs Save, which updates the
 * password, the image and the profile, in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Navigation;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Garvirix.Models;
using Xamarin.Forms;

namespace Garvirix.ViewModels
{
    public class ProfilePageViewModel : BaseVM, INavigationAware, INavigatedAware, INavigatingAware
    {
        public User User { get { return _user; } set { SetProperty(ref _user, value); } }
        public string Password { get { return _password; } set { SetProperty(ref _password, value); } }
        public string Password2 { get { return _password2; } set { SetProperty(ref _password2, value); } }
        public ImageSource Image { get { return _image; } set { SetProperty(ref _image, value); } }
        public bool IsEditing { get { return _isEditing; } set { SetProperty(ref _isEditing, value); } }

        public DelegateCommand CancelCommand { get; private set; }
        public DelegateCommand EditCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand AddImageCommand { get; set; }

        /// <summary>
        /// Both are captured in OnNavigatingTo.
        /// </summary>
        User saveUser;
        ImageSource saveImage;

        User _user;
        string _password;
        string _password2;
        ImageSource _image;
        bool _isEditing;

        public ProfilePageViewModel(INavigationService navigationService) : base(navigationService)
        {
            saveUser = null;
            saveImage = null;
            imageData = null;

            // Edit mode ends whether or not Save succeeded, for example after a password mismatch
            // alert. Only a successful save shows the toast.
            SaveCommand = new DelegateCommand(async () =>
            {
                UserDialogs.Instance.ShowLoading("Saving");
                bool s = await Save();
                UserDialogs.Instance.HideLoading();
                IsEditing = false;
                if (s)
                {
                    UserDialogs.Instance.ShowSuccess("Profile Succesfully Updated", 2000);
                }
            });

            // Only leaves edit mode. It does not touch User, Image or imageData.
            CancelCommand = new DelegateCommand(() =>
            {
                IsEditing = false;
            });

            EditCommand = new DelegateCommand(() =>
            {
                IsEditing = true;
            });

            AddImageCommand = new DelegateCommand(async () =>
            {
                await GetImage();
            });
        }



        /// <summary>
        /// Permissions are checked before the action sheet, and the sheet appears only when both
        /// camera and storage are granted.
        /// </summary>
        private async Task GetImage()
        {
            var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

            // Both permissions are requested together if either is missing, and the returned
            // statuses replace the checked ones.
            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Storage);
                cameraStatus = results[Permission.Camera];
                storageStatus = results[Permission.Storage];
            }

            if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
            {
                // The sheet is not awaited, and each option runs its own async handler when
                // tapped.
                UserDialogs.Instance.ActionSheet(new ActionSheetConfig()
                    .SetTitle("Add New Photo")
                    .Add("Take Photo", async () =>
                    {
                        try
                        {
                            // Front camera, quality 70, cropping allowed and a small photo size. A
                            // null result means the capture was cancelled.
                            var cameraOptions = new StoreCameraMediaOptions()
                            {
                                DefaultCamera = CameraDevice.Front,
                                CompressionQuality = 70,
                                AllowCropping = true,
                                PhotoSize = PhotoSize.Small,
                            };
                            var photo = await CrossMedia.Current.TakePhotoAsync(cameraOptions);
                            if (photo == null)
                                return;
                            await TakePhoto(photo);
                        }
                        catch (Exception)
                        {
                            // Any exception from taking or processing the photo is reported as a
                            // permission problem.
                            UserDialogs.Instance.Alert("Please check the app's permissions in settings", "Permission error");
                        }
                    })
                    .Add("Add From Library", async () =>
                    {
                        try
                        {
                            // The media plugin is initialized before picking from the library.
                            await CrossMedia.Current.Initialize();
                            var pickOptions = new PickMediaOptions()
                            {
                                CompressionQuality = 70,
                                PhotoSize = PhotoSize.Small
                            };
                            var photo = await CrossMedia.Current.PickPhotoAsync(pickOptions);
                            if (photo == null)
                                return;
                            await TakePhoto(photo);
                        }
                        catch (Exception)
                        {
                            UserDialogs.Instance.Alert("Please check the app's permissions in settings", "Permission error");
                        }
                    })
                    .SetCancel("Cancel"));
            }
            else
            {
                await UserDialogs.Instance.AlertAsync("Unable to take photos. Please check your system settings.", "Permission Denied");
            }
        }

        /// <summary>
        /// Makes the same check-then-request as GetImage and returns whether both permissions ended
        /// up granted.
        /// </summary>
        async Task<bool> getPermissions()
        {
            var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Storage);
                cameraStatus = results[Permission.Camera];
                storageStatus = results[Permission.Storage];
            }

            return (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted);
        }

        /// <summary>
        /// Returns false for a password mismatch or a null profile response. A pending image is
        /// uploaded before the profile post, and the stored user is updated before the post as
        /// well.
        /// </summary>
        async Task<bool> Save()
        {
            if (!string.IsNullOrEmpty(this.Password))
            {
                // Equals is case-sensitive, and a null Password2 counts as a mismatch.
                if (this.Password.Equals(this.Password2))
                {
                    // The password is posted alone to users/{Id}, and the response is not
                    // inspected.
                    JObject response = await NetworkProvider.Post<JObject>(string.Format("users/{0}", User.Id), new { Password = this.Password });
                }
                else
                {
                    // Hides the loading shown by SaveCommand so the alert is visible. Returning
                    // here skips the image upload and the profile save.
                    UserDialogs.Instance.HideLoading();
                    await UserDialogs.Instance.AlertAsync("Please make sure your passwords match", "Heads Up");
                    return false;
                }
            }

            if (imageData != null)
            {
                MultipartFormDataContent form = new MultipartFormDataContent();
                ByteArrayContent fileContent = new ByteArrayContent(imageData);
                // The quotes are part of the header values as set, naming the form part
                // item_upload and the file profile.jpg.
                fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                {
                    Name = "\"item_upload\"",
                    FileName = "\"profile.jpg\""
                };
                form.Add(fileContent, "item_upload");

                await NetworkProvider.Post<User>("users/addimage", form);
                // Cleared after the upload so the next Save does not send the same image again.
                imageData = null;
            }

            // The stored user gets the edited names, image and phone before the server post. If
            // the post returns null, this local copy is what remains.
            var saveuser = await UserProvider.GetCurrentUser();
            saveuser.FirstName = User.FirstName;
            saveuser.LastName = User.LastName;
            saveuser.Image = User.Image;
            saveuser.PhoneNumber = User.PhoneNumber;
            await UserProvider.SetCurrentUser(saveuser);

            // Sends Email as well as the edited fields, and the phone goes under the key Phone.
            User userResponse = await NetworkProvider.Post<User>(string.Format("users/{0}", User.Id), new
            {
                Id = User.Id,
                FirstName = User.FirstName,
                LastName = User.LastName,
                Phone = User.PhoneNumber,
                Email = User.Email,
            });

            // A non-null response replaces the stored user with the server's version.
            if (userResponse != null)
            {
                await UserProvider.SetCurrentUser(userResponse);
            }

            return userResponse != null;
        }
        async Task loadUser()
        {
            User = await UserProvider.GetCurrentUser();
            // A missing or empty image falls back to the default URL.
            if (!string.IsNullOrEmpty(User.Image))
            {
                Image = User.Image;
            }
            else
            {
                Image = "https://images.example/defaults/default.jpg";
            }

            // Clears every cached copy of this image so a changed picture at the same address is
            // fetched again.
            await CachedImage.InvalidateCache(Image, CacheType.All, true);
        }

        /// <summary>
        /// Copies the photo into memory and disposes it. The bytes then go through the platform
        /// IImageResizer with arguments 200 and 0.
        /// </summary>
        async Task TakePhoto(MediaFile photo)
        {
            if (photo == null) return;
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                using (var stream = photo.GetStream())
                    stream.CopyTo(ms);
                photo.Dispose();
                var data = ms.ToArray();
                var resizer = DependencyService.Get<IImageResizer>();
                var thumbData = await resizer.ResizeImage(data, 200, 0);

                // The lambda builds a fresh stream from thumbData each time the image source is
                // read, so it can be read more than once.
                Image = ImageSource.FromStream(() => new MemoryStream(thumbData));
                imageData = thumbData;
            }
        }


        /// <summary>
        /// Resized photo bytes waiting for upload by Save, or null when none is pending.
        /// </summary>
        byte[] imageData;


        #region INavigated
        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            App.HideMenu();
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            // Runs on the UI thread because loadUser sets the bound User and Image, and it is not
            // awaited.
            Device.BeginInvokeOnMainThread(async () => {
                await loadUser();
            });
            saveUser = User;
            saveImage = Image;
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
        }
        #endregion
    }
}
