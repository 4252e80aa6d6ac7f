/*
 * On arrival, forwards the navigated album id to MessagingCenter subscribers as an "Open" message,
 * and hides the menu when the page is left.
 */
using System;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Garvirix.ViewModels
{
    public class StripePageViewModel : BindableBase, INavigationAware
    {
        public StripePageViewModel()
        {
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            App.HideMenu();
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {

            // Unboxing requires albumId to be present and to be a Guid; anything else throws.
            var albumId = (Guid) parameters["albumId"];

            MessagingCenter.Send(this, "Open", albumId);
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
        }
    }
}
