/*
 * Home screen view model. The constructor starts a background fetch of the "config/app" settings,
 * registers the user for notifications, wires the menu, refresh and navigation commands, and sets
 * the three tile images. Albums and Favorites are opened with relative navigation. The friends
 * command only sends a fixed test notification message. Leaving the page hides the side menu.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.PushNotification;
using Prism.Commands;
using Prism.Navigation;
using Garvirix.Helpers;
using Garvirix.Models;
using Garvirix.Providers;
using Garvirix.ViewModels;
using Garvirix.Views;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Garvirix.ViewModels
{
    public class HomePageViewModel : BaseVM, INavigationAware
    {
        public HomePageViewModel(INavigationService navigationService) : base(navigationService)
        {

            Task.Run(async () => {
                var resp = await NetworkProvider.Get<JObject>("config/app");

                // The JToken is explicitly converted to bool, and the result is stored in a static
                // App field that the whole app reads.
                App.inAppPurchaseEnabled = (bool)resp["inappPurchase"];
            });
            NotificationProvider.RegisterUser();
            ShowMenuCommand = new Command(OnMenuIconClick);
            RefreshCommand = new DelegateCommand(async () =>
            {
                // The loading dialog covers the full refresh, and it is hidden once RefreshAll
                // completes.
                UserDialogs.Instance.ShowLoading("Refreshing");
                await RefreshProvider.RefreshAll();
                UserDialogs.Instance.HideLoading();
            });

            ViewAlbumsCommand = new DelegateCommand(async () =>
           {
               await NavigateToAlbums();
           });

            ViewFavoritesCommand = new DelegateCommand(async () =>
            {
                await NavigateToFavorites();
            });

            ViewFriendsCommand = new DelegateCommand(async () =>
            {
                // The message goes out with App.Messaging as the sender, "NewNotification" as the
                // message and a fixed text argument, and no page is opened.
                MessagingCenter.Send<object, string>(App.Messaging, "NewNotification", "This is a test notification");
            });


            // Plain file names are assigned to ImageSource properties through Xamarin.Forms'
            // implicit string conversion, which creates file image sources.
            FirstImage = "AlbumsImage.png";
            SecondImage = "StoriesImage.png";
            ThirdImage = "FriendsImage.png";
        }

        public ICommand ShowMenuCommand { get; private set; }
        public DelegateCommand ViewAlbumsCommand { get; private set; }
        public DelegateCommand ViewFavoritesCommand { get; private set; }
        public DelegateCommand ViewFriendsCommand { get; private set; }

        public DelegateCommand RefreshCommand { get; private set; }

        public void OnMenuIconClick()
        {
            App.ShowMenu();
        }

        ImageSource _firstImage;
        public ImageSource FirstImage
        {
            get { return _firstImage; }
            set { SetProperty(ref _firstImage, value); }
        }

        ImageSource _secondImage;
        public ImageSource SecondImage
        {
            get { return _secondImage; }
            set { SetProperty(ref _secondImage, value); }
        }

        ImageSource _thirdImage;
        public ImageSource ThirdImage
        {
            get { return _thirdImage; }
            set { SetProperty(ref _thirdImage, value); }
        }

        async Task NavigateToAlbums()
        {
            // A relative name, so the page is pushed on top of the home page.
            await _navigation.NavigateAsync("AlbumListPage");
        }
        async Task NavigateToFavorites()
        {

            await _navigation.NavigateAsync("FavoritesPage");
        }
        async Task NavigateFriends()
        {

            await _navigation.NavigateAsync("FriendsPage");
        }

        bool loading;
        public void OnNavigatedTo(NavigationParameters parameters)
        {
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            App.HideMenu();
            App.HideMenu();
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
        }

        public bool CanNavigate(NavigationParameters parameters)
        {
            return true;
        }

        bool active;
    }
}
