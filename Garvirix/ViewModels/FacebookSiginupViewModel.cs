/*
 * Completes sign-up for a user whose profile details arrive as navigation parameters.
 * OnNavigatedTo must run before FbSignupCommand, since the command posts those stored fields
 * together with the phone number typed on the page. A successful reply stores the token and
 * current user. A fresh album sync then decides whether the app moves to the home page or clears
 * the token and reports an error.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Garvirix.Helpers;
using Garvirix.Models;
using Xamarin.Forms;
using System;
using System.Threading.Tasks;

namespace Garvirix.ViewModels
{
    public class FacebookSiginupViewModel : BindableBase,INavigationAware
    {
        private string Id;
        private string FirstName;
        private string LastName;
        private string Login_fb;
        private string email;

        private ImageSource _SeasonalBackground;
        private string _phone;

        public DelegateCommand FbSignupCommand { get; private set; }
        public ImageSource SeasonalBackground
        {
            get { return _SeasonalBackground; }
            set { SetProperty(ref _SeasonalBackground, value); }
        }

        public string Phone_no
        {
            get { return _phone; }
            set { SetProperty(ref _phone, value); }
        }
        public FacebookSiginupViewModel()
        {
            // Next(1, 7) yields 1 to 6, so one of six background file names is picked, and the
            // string converts to an image source.
            SeasonalBackground = $"winter_{new Random().Next(1, 7)}.jpg";

            FbSignupCommand = new DelegateCommand(async () =>
            {
                try
                {
                    await HandleSignup();
                }
                catch (Exception)
                {
                    // An exception can be thrown while the loading indicator is up, so it is
                    // hidden before the alert.
                    UserDialogs.Instance.HideLoading();
                    await UserDialogs.Instance.AlertAsync("There was an error sigining up", "Error");
                }
            });
        }

        private async Task HandleSignup()
        {
            UserDialogs.Instance.ShowLoading();
            var response = await NetworkProvider.Post<JObject>("auth/signup", new { first_name = FirstName, last_name = LastName, email = email, phone_number = Phone_no, uId= Id,   password = Id });
            UserDialogs.Instance.HideLoading();

            // A null response is treated as a rejected sign-up.
            if (response != null)
            {
                Helpers.Settings.Token = (string)response["token"];
                await UserProvider.SetCurrentUser(JsonConvert.DeserializeObject<User>(response["user"].ToString()));
                UserDialogs.Instance.ShowLoading("Downloading Albums");
                // Sync state is reset first, then NewSynchronize reports success as a bool that
                // gates navigation.
                await AlbumProvider.resetLastSync();
                bool success = await AlbumProvider.NewSynchronize();
                UserDialogs.Instance.HideLoading();

                if (!success)
                {
                   // Clearing the token on a failed sync leaves no stored session behind for an
                   // account whose albums didn't download.
                   Helpers.Settings.Token = string.Empty;
                   await UserDialogs.Instance.AlertAsync("Error fetching albums, please try again later", "Error");
                   return;
                }
              
                await App.Navigation.NavigateAsync("/Nav/HomePage");

            }
          else 
          {
           await UserDialogs.Instance.AlertAsync("There was an error sigining up", "Error");
          }
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
        
               // Each cast assumes the parameter holds a string; a value of another type throws
               // InvalidCastException.
               Id= (string)parameters["Id"];
               FirstName = (string)parameters["FirstName"];
               LastName = (string)parameters["LastName"];
               Login_fb = (string)parameters["Login_fb"];
               email = (string)parameters["email"];

        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            
        }
    }
}
