/*
 * Runs a password-reset flow on the login page by switching which of three panels is visible:
 * login, request code and verify code. Forgot moves from login to the email step. A successful
 * post of the email to auth/forgotPassword opens the verify step. There, the auth code and new
 * password go to auth/changepassword, and success returns to login. Each post treats a null result
 * as failure.
 */
using System;
using System.Reactive.Linq;
using Acr.UserDialogs;
using Akavache;
using Newtonsoft.Json.Linq;
using Plugin.PushNotification;
using Garvirix.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Garvirix.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage {
        public LoginPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        async void Handle_AuthCodeReqest(object sender, EventArgs e)
        {
            var email = new { email = AuthEmail.Text };

            UserDialogs.Instance.ShowLoading("Requesting Reset");
            var result = await NetworkProvider.Post<JObject>("auth/forgotPassword", email);
            // The loading overlay is hidden before the null check, so it is dismissed whether the
            // request succeeds or fails.
            UserDialogs.Instance.HideLoading();
            // On failure the request panel stays visible, so the user can fix the email and retry.
            if (result == null)
            {
                UserDialogs.Instance.Alert("Sorry, We couldn't process the reset request");
                return;
            }
            RequestAuthCode.IsVisible = false;
            VerifyAuthCode.IsVisible = true;
        }

        async void Handle_PasswordReset(object sender, EventArgs e)
        {
            // Checks run in order (code present, password present, passwords match), and the first
            // one that fails shows a two-second error and returns before any network call.
            string password1 = Password1.Text;
            if (string.IsNullOrEmpty(AuthCode.Text))
            {
                UserDialogs.Instance.ShowError("Invalid Auth Code", 2000);
                return;
            }
            if (string.IsNullOrEmpty(password1))
            {
                UserDialogs.Instance.ShowError("Please Enter A Password", 2000);
                return;
            }
            // password1 is known to be non-empty here, so a null Password2.Text just counts as a
            // mismatch.
            if (!password1.Equals(Password2.Text))
            {
                UserDialogs.Instance.ShowError("Passwords Must Match", 2000);
                return;
            }
            UserDialogs.Instance.ShowLoading("Changing Password");
            var result = await NetworkProvider.Post<JObject>("auth/changepassword", new { authCode = AuthCode.Text, password = Password1.Text });
            UserDialogs.Instance.HideLoading();
            // A null response is reported as a bad code, and the verify panel stays open for
            // another try.
            if (result == null)
            {
                UserDialogs.Instance.ShowError("Invalid Auth Code", 2000);
                return;
            }
            else
            {
                RequestAuthCode.IsVisible = false;
                VerifyAuthCode.IsVisible = false;
                LoginView.IsVisible = true;
                UserDialogs.Instance.ShowSuccess("Success!", 2000);
            }
        }

        void Handle_Cancel(object sender, EventArgs e)
        {
            RequestAuthCode.IsVisible = false;
            VerifyAuthCode.IsVisible = false;
            LoginView.IsVisible = true;
        }

        void Handle_ResendCode(object sender, EventArgs e)
        {
            VerifyAuthCode.IsVisible = false;
            RequestAuthCode.IsVisible = true;
        }

        /// <summary>
        /// Skips the email step when the user already has a code.
        /// </summary>
        void Handle_AlreadyHaveCode(object sender, EventArgs e)
        {
            RequestAuthCode.IsVisible = false;
            VerifyAuthCode.IsVisible = true;
        }

        void Handle_Forgot(object sender, EventArgs e)
        {
            LoginView.IsVisible = false;
            RequestAuthCode.IsVisible = true;
        }
    }
}
