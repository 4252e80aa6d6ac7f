/*
 * Base view model that gives derived view models shared menu navigation through the injected Prism
 * navigation service.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Garvirix.Models;
using Prism.Navigation;
using Prism.Mvvm;
using Prism.Commands;

namespace Garvirix.ViewModels
{
    public class BaseVM : BindableBase, IImplementsNavigationActions
    {
        //Hamburger Actions
        protected INavigationService _navigation;

        public BaseVM(INavigationService navigationService)
        {
            _navigation = navigationService;
        }


        /// <summary>
        /// Uses the app-wide navigation with an absolute path, which in Prism replaces the stack
        /// with the home page; the other actions push onto the injected service's stack.
        /// </summary>
        public async Task NavigateHome()
        {
            await App.Navigation.NavigateAsync("/Nav/HomePage");
        }

        public async Task NavigateInvite()
        {
            await _navigation.NavigateAsync("FriendsListPage");
        }

        public async Task NavigateProfile()
        {
            await _navigation.NavigateAsync("ProfilePage");
        }

        public async Task NavigateNotifications()
        {
            await _navigation.NavigateAsync("MyNotifications");
        }
    }
}
