/*
 * Each bound field goes through Prism's SetProperty. SignupCommand runs HandleSignup inside a
 * catch-all that hides the overlay and shows a generic alert. HandleSignup checks the fields
 * locally and stops at the first failure. It then posts to validateEmail, then to signup, stores
 * the token and user, resets and runs the album sync, and finally replaces the stack with home.
 * LoginCommand and FbCommand skip all of this and open their pages modally, each as a new root.
 */
using System;
using System.Threading.Tasks;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Garvirix.Helpers;
using Garvirix.Models;
using Xamarin.Forms;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using Garvirix.Providers;

namespace Garvirix.ViewModels
{
    /// <summary>
    /// Sign-up form: checks the fields locally, checks with the server that the email is free,
    /// creates the account, then downloads albums before opening home.
    /// </summary>
    public class SignupPageViewModel : BindableBase
    {
        /// <summary>
        /// SetProperty stores the value and raises PropertyChanged only when it differs from the
        /// current one, so the page's bindings keep these fields current.
        /// </summary>
        string _firstName;
        public string FirstName
        {
            get { return _firstName; }
            set { SetProperty(ref _firstName, value); }
        }

        string _lastName;
        public string LastName
        {
            get { return _lastName; }
            set { SetProperty(ref _lastName, value); }
        }

        string _email;
        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }

        string _phone;
        public string Phone
        {
            get { return _phone; }
            set { SetProperty(ref _phone, value); }
        }

        string _password;
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        string _inviteCode;
        public string InviteCode
        {
            get { return _inviteCode; }
            set { SetProperty(ref _inviteCode, value);}
        }

        /// <summary>
        /// Assigned a file name string in the constructor, which converts implicitly to an
        /// ImageSource.
        /// </summary>
        ImageSource _SeasonalBackground;
        public ImageSource SeasonalBackground
        {
            get { return _SeasonalBackground; }
            set { SetProperty(ref _SeasonalBackground, value);}
        }
        /// <summary>
        /// Holds the same service the constructor receives; LoginCommand uses the parameter
        /// directly, while FbCommand and HandleSignup use this field.
        /// </summary>
        INavigationService _nav;

        public SignupPageViewModel(INavigationService navigationService)
        {
            _nav = navigationService;
            // Next's upper bound is exclusive, so this picks winter_1.jpg through winter_6.jpg.
            var i = new Random().Next(1, 7);
            SeasonalBackground = String.Format("winter_{0}.jpg",i);
                
            LoginCommand = new DelegateCommand(async () =>
            {

                // The leading slash makes the path absolute, so LoginPage becomes the new root
                // instead of being pushed.
                await navigationService.NavigateAsync("/LoginPage", useModalNavigation: true);
            
            });

            SignupCommand = new DelegateCommand(async () =>
            {
                // Any exception in HandleSignup ends here, including failed casts on the server
                // replies. HideLoading runs even if no overlay was shown.
                try
                {
                    await HandleSignup();
                }
                catch (Exception)
                {
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.Alert("Looks like we had a problem", "Oops!", null);
                }
            });

            FbCommand = new DelegateCommand(async () =>
            {

                NavigationParameters parameters = new NavigationParameters();
                // Sends the marker "Login_fb" under a key of the same name to the Facebook profile
                // page, which is opened as the new root.
                parameters.Add("Login_fb", "Login_fb");
                await _nav.NavigateAsync("/FacebookProfilePage", parameters, useModalNavigation: true);
                
            });
        }

        bool IsEmailValid(string value)
        {
            // Null and empty strings are rejected here, before Contains is called on the value.
            if (string.IsNullOrEmpty(value))  return false;

            if(value.Contains("@") && value.Contains(".") && value.Length > 5)
            {
                return true;
            }

            return false;
        }

        bool IsPhoneValid(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            // Strips every non-digit, so "(555) 123-4567" becomes "5551234567".
            var no = Regex.Replace(value, "[^0-9]+", "");

            // Accepts ten digits, or eleven with a leading 1; "15551234567" passes, "25551234567"
            // fails.
            if((no.Length == 10) || (no.Length == 11 && no.Substring(0,1) == "1"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each local check shows its own alert and returns before any network call. The overlay is
        /// shown only between the two requests and again during the album download.
        /// </summary>
        async Task HandleSignup()
        {
            // The invite code is not required.
            if(string.IsNullOrEmpty(FirstName)
               || string.IsNullOrEmpty(LastName)
               || string.IsNullOrEmpty(Email)
               || string.IsNullOrEmpty(Phone)
               || string.IsNullOrEmpty(Password))
            {
                UserDialogs.Instance.Alert("All fields must be filled out correctly", "Validation Error", null);
                return;
            }

            if(!IsEmailValid(Email))
            {
                UserDialogs.Instance.Alert("Invalid Email Format", "Validation Error", null);
                return;
            }

            if(!IsPhoneValid(Phone))
            {
                UserDialogs.Instance.Alert("Invalid Phone Number", "Validation Error", null);
                return;
            }

            var result = await NetworkProvider.Post<JObject>("/auth/validateEmail", new { email = Email, phone = Phone });
            // The loading overlay appears only after the email check has returned.
            UserDialogs.Instance.ShowLoading();

            // A null reply is a failed request; only the server's answer reports an existing email.
            if (result == null)
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert("Looks like we had a problem", "Oops!", null);
                return;
            }
            // The cast throws if "success" is missing or not boolean, and SignupCommand's catch
            // handles it.
            if ((bool)result["success"] == false)
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert("Email Already Exists", "Validation Error", null);
                return;
            }

            // The email is sent both as username and as email.
            var data = await NetworkProvider.Post<JObject>("/auth/signup", new {
                firstName = FirstName,
                lastName = LastName,
                username = Email,
                email = Email,
                phone = Phone,
                password = Password } );

            // Hidden before the reply is checked, so both the failure alert and the success path
            // start without the overlay.
            UserDialogs.Instance.HideLoading();
            if(data == null || data == null)
            {
                UserDialogs.Instance.Alert("Looks like we had a problem", "Oops!", null);
            }
            else
            {
                if(data != null)
                {
                    // The token comes straight from the reply. The "user" object is turned back
                    // into JSON text and deserialized into User, and a missing key throws to the
                    // catch in SignupCommand.
                    Settings.Token = (string)data["token"];
                    await UserProvider.SetCurrentUser(JsonConvert.DeserializeObject<User>(((JObject)data["user"]).ToString()));
                    UserDialogs.Instance.ShowLoading("Downloading Albums");
                    // Resetting the last sync first makes NewSynchronize fetch everything for the
                    // new account.
                    await AlbumProvider.resetLastSync();
                    var albumsFetched = await AlbumProvider.NewSynchronize();
                    UserDialogs.Instance.HideLoading();
                    if(!albumsFetched)
                    {
                        // Clearing the token when the album sync fails means the user is not left
                        // signed in without albums.
                        Settings.Token = string.Empty;
                        await UserDialogs.Instance.AlertAsync("Error fetching albums, please try again later", "Error");
                        return;
                    }
                    // Navigation is sent to the main thread because this method may resume
                    // elsewhere after its awaits.
                    Device.BeginInvokeOnMainThread(async () => {
                       // The absolute path replaces the whole stack with Nav and then HomePage, so
                       // back cannot return to sign-up.
                       await _nav.NavigateAsync("/Nav/HomePage");
                    });
                }
            }
        }

        public DelegateCommand LoginCommand { get; private set; }

        public DelegateCommand SignupCommand { get; private set; }

        public DelegateCommand FbCommand { get; private set; }
    }

}
