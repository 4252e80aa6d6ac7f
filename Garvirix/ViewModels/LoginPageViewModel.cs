/*
 * Drives the login screen: credentials, a random background, the app version label and navigation
 * to sign-up, password reset and the social-login profile page. LoginCommand posts the
 * credentials. On success it stores the token and current user, resets sync state, preloads
 * thumbnails and synchronizes albums before moving to the home page. A failed sync clears the
 * token and stays on this page, and a null response shows a login error.
 */
using System;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Garvirix.Helpers;
using Garvirix.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Microsoft.AppCenter.Crashes;

namespace Garvirix.ViewModels
{
    public class LoginPageViewModel : BindableBase
    {
        #region variables

        private string _username;
        private string _password;

        private ImageSource _SeasonalBackground;
        private string _versionNumber;
        private INavigationService _nav;

        #endregion

        #region properties

        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                SetProperty(ref _username, value);
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                SetProperty(ref _password, value);
            }
        }

        public ImageSource SeasonalBackground
        {
            get { return _SeasonalBackground; }
            set { SetProperty(ref _SeasonalBackground, value); }
        }

        public string VersionNumber
        {
            get { return _versionNumber; }
            set { SetProperty(ref _versionNumber, value); }
        }
        public DelegateCommand FbCommand { get; private set; }
        public DelegateCommand LoginCommand { get; private set; }
        public DelegateCommand SignupCommand { get; private set; }
        public DelegateCommand ForgotCommand { get; private set; }
        public DelegateCommand SwitchBackgroundCommand { get; private set; }
        #endregion
        public LoginPageViewModel(INavigationService navigationService)
        {
            _nav = navigationService;
            /* reset notification-token as we have only started the app and not touched a notification */
            Helpers.Settings.NotificationUser = "";
            // The version comes from a platform service registered with DependencyService and is
            // shown with a "v" prefix.
            VersionNumber = "v" + (DependencyService.Get<IDeviceInfoService>().AppVersion);

            SwitchBackgroundCommand = new DelegateCommand(() =>
            {
                SeasonalBackground = $"winter_{new Random().Next(1, 7)}.jpg";
            });
            // Runs once so a background is set before the page first draws; later runs pick a new
            // random image among six names.
            SwitchBackgroundCommand.Execute();

            ForgotCommand = new DelegateCommand(async () => {
                await _nav.NavigateAsync("/ForgotpwdPage");
            });

            LoginCommand = new DelegateCommand(async () =>
            {
                UserDialogs.Instance.ShowLoading();

                var response = await NetworkProvider.Post<JObject>("Auth/login", new { username = Username, password = Password});
                UserDialogs.Instance.HideLoading();
                // A null response is the failed-login signal here.
                if (response != null)
                {
                    Helpers.Settings.Token = (string)response["token"];
                    await UserProvider.SetCurrentUser(JsonConvert.DeserializeObject<User>(response["user"].ToString()));
                    UserDialogs.Instance.ShowLoading("Downloading Albums");
                    await AlbumProvider.resetLastSync();
                    // Thumbnails are preloaded after the sync state reset and before the album
                    // sync.
                    await PictureProvider.PreloadThumbs(true);
                    bool success = await AlbumProvider.NewSynchronize();
                    UserDialogs.Instance.HideLoading();

                    if (!success)
                    {
                       // Clearing the token on a failed sync leaves no stored session behind after
                       // the error.
                       Helpers.Settings.Token = string.Empty;
                       await UserDialogs.Instance.AlertAsync("Error fetching albums, please try again later", "Error");
                       return;

                    }

                    // The notification setting is cleared again on the main thread once login
                    // succeeds, as the constructor did at startup.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        /* Resetting the notification param */
                        Helpers.Settings.NotificationUser = "";
                    });

                    // An absolute path replaces the stack, so back navigation can't return to the
                    // login page.
                    await _nav.NavigateAsync("/Nav/HomePage");
                } else
                {
                    UserDialogs.Instance.Alert("Error logging in", null, null);
                }

            });

            SignupCommand = new DelegateCommand( async () =>
            {
                await _nav.NavigateAsync("/SignupPage");
            });
            FbCommand = new DelegateCommand(async () =>
            {
                // Passes a Login_fb marker parameter to the profile page so it can tell how it was
                // opened.
                NavigationParameters TempParameters = new NavigationParameters();
                TempParameters.Add("Login_fb", "Login_fb");
                await _nav.NavigateAsync("/FacebookProfilePage", TempParameters);
            });
         }

    }
}
