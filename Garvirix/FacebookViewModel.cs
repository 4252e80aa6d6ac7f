/*
 * Fetches a Facebook profile for an access token and stores it in a bindable property. It then
 * either logs the user in against the backend or sends them to the Facebook sign-up page, passing
 * the profile fields as navigation parameters. Login_fb is filled from the incoming navigation
 * parameters in OnNavigatedTo, so that method must run before SetFacebookUserProfileAsync for the
 * login branch to be taken. On a successful login the token and user are stored, albums are
 * synchronised, and the app navigates to the home page.
 */
using System;
using Garvirix.Providers;
using Prism.Navigation;
using Xamarin.Forms;
using System.Threading.Tasks;
using FFImageLoading.Transformations;
using Acr.UserDialogs;
using Garvirix.Models;
using Newtonsoft.Json;
using Garvirix.Helpers;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Garvirix.Services.Facebook;

namespace Garvirix
{
    public class FacebookViewModel : INotifyPropertyChanged, INavigationAware
    {
        private FacebookProfile _facebookProfile;
        /// <summary>
        /// Mode marker read from the navigation parameter of the same name; it decides whether the
        /// fetched profile is used to log in or to sign up.
        /// </summary>
        private string Login_fb;
       
        public FacebookProfile FacebookProfile
        {
            get
            {
                return _facebookProfile;
            }
            set
            {
                _facebookProfile = value;
                // Raises the change notification with the literal property name so bound views
                // refresh once the profile arrives.
                OnPropertyChanged("FacebookProfile");
            }
        }
      
        public async Task SetFacebookUserProfileAsync(string accessToken)
        {
            FacebookProfile = await new FacebookServices().GetFacebookProfileAsync(accessToken);

            // The same parameter set goes to the sign-up page on every path, so it carries each
            // profile field that page can read.
            var paras = new NavigationParameters();
            paras.Add("Id", FacebookProfile.Id);
            paras.Add("email", FacebookProfile.email);
            // The Facebook id read back here serves as both username and password for the backend
            // login; the as-cast yields null if Id is not a string.
            var facebookId = paras["Id"] as string;

            paras.Add("FirstName", FacebookProfile.FirstName);
            paras.Add("LastName", FacebookProfile.LastName);
            paras.Add("Login_fb", Login_fb);

            if (paras["Login_fb"] == (object)"Login_fb")
            {
                // The loading indicator covers only the login request and is hidden before the
                // response is checked.
                UserDialogs.Instance.ShowLoading();


                var loginResponse = await NetworkProvider.Post<JObject>("Auth/login",
                    new { username = facebookId, password = facebookId, email = FacebookProfile.email });

                UserDialogs.Instance.HideLoading();

                // A null login response sends the user to sign-up with the collected profile
                // parameters instead of logging them in.
                if (loginResponse == null || loginResponse == null)
                {
                    // Login failure
                    await App.Navigation.NavigateAsync("/Nav/FacebookSiginup", paras);
                }

                else if (loginResponse != null)
                {
                    // The token is stored before the user and album calls and is cleared again
                    // below if the album sync fails.
                    Settings.Token = (string)loginResponse["token"];
                    await UserProvider.SetCurrentUser(JsonConvert.DeserializeObject<User>(loginResponse["user"].ToString()));

                    UserDialogs.Instance.ShowLoading("Downloading Albums");
                    // resetLastSync is awaited first, so NewSynchronize starts only after the
                    // reset has finished.
                    await AlbumProvider.resetLastSync();
                    var res = await AlbumProvider.NewSynchronize();
                    UserDialogs.Instance.HideLoading();
                    if (res == false)
                    {
                        // Clearing the token leaves the user logged out, and the early return
                        // keeps them off the home page.
                        Settings.Token = string.Empty;
                        await UserDialogs.Instance.AlertAsync("Error fetching albums, please try again later", "Error", null);
                        return;
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                    });

                    await App.Navigation.NavigateAsync("/Nav/HomePage");
                }

            }
            else
            {
                // Without the login marker the profile goes straight to sign-up.
                await App.Navigation.NavigateAsync("/Nav/FacebookSiginup", paras);
            }
        }

       
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name when no name is passed; FacebookProfile
        /// passes its own name explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
            // Captures the marker before SetFacebookUserProfileAsync reads it.
            Login_fb = (string)parameters["Login_fb"];
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
        }
    
    }
    }
