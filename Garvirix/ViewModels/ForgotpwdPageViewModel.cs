/*
 * Sends a password-reset request for the entered email address and returns to the login page. Only
 * emptiness is checked locally. The server response is not inspected, so any post that completes
 * without throwing leads back to LoginPage, while a thrown exception shows a network error
 * instead.
 */
using Prism.Commands;
using Prism.Mvvm;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Garvirix.Helpers;
using Garvirix.Models;
using Xamarin.Forms;
using System;
using Prism.Navigation;

namespace Garvirix.ViewModels
{
    public class ForgotpwdPageViewModel : BindableBase
    {
        private ImageSource _SeasonalBackground;
        private string _email;

        public DelegateCommand ForgotpwdCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }
        public ImageSource SeasonalBackground
        {
            get { return _SeasonalBackground; }
            set { SetProperty(ref _SeasonalBackground, value); }
        }

        public string Email_id
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }
       

        public ForgotpwdPageViewModel()
        {
            SeasonalBackground = $"winter_{new Random().Next(1, 7)}.jpg";

            ForgotpwdCommand = new DelegateCommand(async () =>
            {
                try
                {
                    await HandleForgotpwd();
                }
                catch (Exception)
                {
                    // Hides an indicator that may still be showing if the post threw.
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.Alert("Could not connect to garvirix server", "Network Error");
                }
            });
            // Cancel returns by navigating to LoginPage rather than popping the current page.
            CancelCommand = new DelegateCommand(async () =>
            {
                await App.Navigation.NavigateAsync("LoginPage");
            });

        }
        private async System.Threading.Tasks.Task HandleForgotpwd()
        {

            // A null or empty address stops here with a validation alert, before any network call.
            if(String.IsNullOrEmpty(Email_id))
            {
                UserDialogs.Instance.Alert("Email must be filled out correctly", "Validation Error");
                return;
            }
            
            UserDialogs.Instance.ShowLoading();
            var response = await NetworkProvider.Post<JObject>("/auth/forgotPassword", new { email = Email_id });
            UserDialogs.Instance.HideLoading();

            await App.Navigation.NavigateAsync("LoginPage");
        }
        
    }
}
