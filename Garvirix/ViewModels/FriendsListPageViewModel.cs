/*
 * Shows the current user's friend list, which is fetched from the server each time the page is
 * shown. It also offers commands to open the invite page or close the modal.
 */
using System;
using Prism.Commands;
using Garvirix.Models;
using Garvirix.Helpers;
using Garvirix.Views;
using Prism.Navigation;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace Garvirix.ViewModels
{
    public class FriendsListPageViewModel : BaseVM, INavigationAware
    {
        #region properties

        private ObservableCollection<MyFriend> _friends;

        public ObservableCollection<MyFriend> Friends
        {
            get
            {
                return _friends;
            }
            set
            {
                SetProperty(ref _friends, value);
            }
        }

        public DelegateCommand InviteCommand { get; set; }
        public DelegateCommand CloseModalCommand { get; private set; }
        #endregion

        #region constructors

        public FriendsListPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            // Starts with an empty collection so bindings have a list before the fetch completes.
            Friends = new ObservableCollection<MyFriend>();

            InviteCommand = new DelegateCommand(async () =>
            {
                await _navigation.NavigateAsync("SharedInvitePage?type=friends");
            });

            // Going back is dispatched to the main thread because page navigation touches the UI.
            CloseModalCommand = new DelegateCommand(() => {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await navigationService.GoBackAsync();
                });
                return;
            });
        }

        #endregion

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            // Hides the menu whenever the user leaves this page.
            App.HideMenu();
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
            // The fetch runs on a background task and replaces Friends as a whole when it returns;
            // HideLoading runs right away without waiting for it.
            Task.Run(async () =>
            {
                Friends =
                    await NetworkProvider.Get<ObservableCollection<MyFriend>>("/relationships/getmyvalidfriends");
            });

            UserDialogs.Instance.HideLoading();
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
        }
    }
}
