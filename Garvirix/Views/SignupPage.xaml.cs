/*
 * Code-behind for the signup screen; the hardware back button goes to the login page instead of
 * the default back navigation.
 */
using Prism.Navigation;
using Garvirix.Services;
using Xamarin.Forms;

namespace Garvirix.Views
{
    public partial class SignupPage : ContentPage
    {
        private INavigationService navigationService;

        public SignupPage()
        {
            InitializeComponent();
		}

        protected override bool OnBackButtonPressed()
        {
            App.Navigation.NavigateAsync("/LoginPage", null, true);

            // Returning true marks the back press as handled, so Xamarin.Forms skips its own
            // default back action.
            return true;
        }
    }
}
