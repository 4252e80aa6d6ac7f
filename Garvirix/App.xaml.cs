/*
 * Starts the app and keeps its session-wide behaviour running. OnInitialized sets up fonts, the
 * cache name and the audio extension, then opens the home page if a stored token exists and the
 * login page if not. OnStart and OnResume do one-time setup guarded by the static Active flag:
 * they subscribe to "NewNotification" toasts, register for push, start the refresh monitor and
 * reload the user and data in the background. OnSleep clears the flag and drops the toast
 * subscription. Push events go to NotificationProvider, and the "NavigateToImage" and
 * "NavigateToComment" messages open the slideshow or the picture details through the static
 * Navigation.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using Plugin.PushNotification;
using Plugin.PushNotification.Abstractions;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Unity;
using Garvirix.Controls;
using Garvirix.Models;
using Garvirix.Providers;
using Garvirix.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Garvirix.Helpers;
using Akavache;
using System.Reactive.Linq;
using Newtonsoft.Json;

namespace Garvirix
{
	public partial class App : PrismApplication
	{
        /// <summary>
        /// Set in OnInitialized to ".m4a" on iOS and ".aac" on every other platform, so it is null
        /// before that runs.
        /// </summary>
        public static string AudioFileExtension;
		public App() : base() 
		{
            InitializeComponent();
        }

		/// <summary>
		/// This constructor does not call InitializeComponent itself, but OnInitialized does, so
		/// the XAML resources are still loaded on this path.
		/// </summary>
		public App(IPlatformInitializer initializer = null) : base(initializer) { }

        /// <summary>
        /// True from a start or resume until the next sleep; it stops start and resume setup from
        /// running twice, and while it is false DisplayNotification shows nothing.
        /// </summary>
        public static bool Active = false;

        /// <summary>
        /// Assigned at the end of OnInitialized so the static navigation helpers can navigate; it
        /// is null before then.
        /// </summary>
        public static INavigationService Navigation {get;set;}

        /// <summary>
        /// Shared key object for the "NewNotification" subscription; Subscribe and Unsubscribe must
        /// pass this same instance to match.
        /// </summary>
        public static object Messaging = new object();

        public static bool inAppPurchaseEnabled { get; set; }
        /// <summary>
        /// Page whose toolbar gets the menu button; set by AddMenuItems and read by
        /// ResetMenuNotificationItems.
        /// </summary>
        static ContentPage ActivePage = null;

        public static double screenWidth { get; set; }

        protected override void OnInitialized()
		{
            Active = false;
            InitializeComponent();

            // Sets the Akavache application name before any cache is used.
            BlobCache.ApplicationName = "Garvirix";

            // Runs before any page is created, so pages read the font sizes already adjusted for
            // the platform.
            CommonStyleProvider.Init();

            if(Device.RuntimePlatform == "iOS")
            {
                AudioFileExtension = ".m4a";
            }
            else
            {
                AudioFileExtension = ".aac";
            }

            // With a token, the absolute "/Nav/HomePage" path replaces the whole stack; without
            // one, only LoginPage is pushed; neither call is awaited.
            if (!String.IsNullOrEmpty(Helpers.Settings.Token))
            {
                NavigationService.NavigateAsync("/Nav/HomePage", useModalNavigation: true);
            }
            else
            {

                NavigationService.NavigateAsync("LoginPage");
            }

            Navigation = NavigationService;
        }

        /// <summary>
        /// Clearing Active lets the next OnResume run its setup again; unsubscribing here stops
        /// that resume from adding a second toast handler.
        /// </summary>
        protected override void OnSleep()
        {
            App.Active = false;
            NetworkProvider.RequestBin(new { Event = "OnSleep" });
            MessagingCenter.Unsubscribe<object, string>(App.Messaging, "NewNotification");
            base.OnSleep();
        }

        protected override void OnResume()
        {
            NetworkProvider.RequestBin(new { Event = "OnResume", Platform = Device.RuntimePlatform });
            // A resume that arrives while Active is still true, with no sleep in between, skips
            // all setup below.
            if (App.Active == true)
                return;
            else
                App.Active = true;

            MessagingCenter.Subscribe<object, string>(App.Messaging, "NewNotification", (s, msg) => DisplayNotification(msg));
            NotificationProvider.RegisterUser();
            RefreshProvider.startMonitor();

            if(!String.IsNullOrEmpty(Garvirix.Helpers.Settings.Token))
            {
				// Runs off the UI thread; the user is loaded before RefreshAll starts.
				Task.Run(async () =>
				{
					await UserProvider.LoadUser();
                    await RefreshProvider.RefreshAll();
                });
            }

            base.OnResume();
        }

        protected override void OnStart()
        {
            base.OnStart();
            // OnStart and OnResume share the same guard, so whichever runs first while inactive
            // does the setup.
            if (Active == true)
                return;
            else
                Active = true;

            if (!String.IsNullOrEmpty(Garvirix.Helpers.Settings.Token))
            {
                // A token "abc" gives the header value "JWT abc" on every image request
                // FFImageLoading sends.
                var tokenString = String.Format("JWT {0}", Garvirix.Helpers.Settings.Token);
                // Clearing first keeps a single Authorization header when this runs again.
                FFImageLoading.ImageService.Instance.Config.HttpClient.DefaultRequestHeaders.Clear();
                FFImageLoading.ImageService.Instance.Config.HttpClient.DefaultRequestHeaders.Add("Authorization", tokenString);
            }

            RefreshProvider.startMonitor();

            // Only OnStart attaches the push and navigation handlers; OnResume does not.
            HandleNotifications();
            MessagingCenter.Subscribe<object, string>(App.Messaging, "NewNotification", (s, msg) => DisplayNotification(msg));
			NotificationProvider.RegisterUser();

			if (!String.IsNullOrEmpty(Garvirix.Helpers.Settings.Token))
			{
                Task.Run(async () =>
                {
                    await UserProvider.LoadUser();
                    await RefreshProvider.RefreshAll();
                });
			}
        }

        public static void ShowMenu()
        {
            // Casts Application.Current to App, so this assumes the running application is this
            // class.
            MessagingCenter.Send<App>((App)Application.Current, "ShowMenu");
        }

        public static void HideMenu()
        {
            MessagingCenter.Send<App>((App)Application.Current, "HideMenu");
        }

        /// <summary>
        /// A message is dropped while the app is inactive; otherwise it is shown as a 5-second
        /// toast on the main thread.
        /// </summary>
        public static void DisplayNotification(string message)
        {
            if (App.Active == false)
                return;

            Device.BeginInvokeOnMainThread(() =>
            {
                UserDialogs.Instance.Toast(new ToastConfig(message).SetDuration(TimeSpan.FromSeconds(5)));
            });
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The names "Nav", "ClearNav" and "Root" are the path segments used in NavigateAsync;
            // pages registered without a name use their type name.
            containerRegistry.RegisterForNavigation<PrimaryNavigationPage>("Nav");
            containerRegistry.RegisterForNavigation<TransparentNavigationPage>("ClearNav");
            // Resolved once from DependencyService at registration, and that single instance is
            // then served by the container.
            containerRegistry.RegisterInstance<IAudioRecordingService>(DependencyService.Get<IAudioRecordingService>());

            //FRONT PAGES
            containerRegistry.RegisterForNavigation<GarvirixRootPage>("Root");
            containerRegistry.RegisterForNavigation<LoginPage>();
            containerRegistry.RegisterForNavigation<BetaLoginPage>();
            containerRegistry.RegisterForNavigation<SignupPage>();

            containerRegistry.RegisterForNavigation<HomePage>();

            containerRegistry.RegisterForNavigation<NewAlbumPage>();
            containerRegistry.RegisterForNavigation<AlbumListPage>();
            containerRegistry.RegisterForNavigation<AlbumSlideshowPage>();
            containerRegistry.RegisterForNavigation<AlbumPictureGridPage>();
            containerRegistry.RegisterForNavigation<PictureDetailsPage>();
            containerRegistry.RegisterForNavigation<AlbumSettingsPage>();
            containerRegistry.RegisterForNavigation<OrderAlbumPage>();

            containerRegistry.RegisterForNavigation<SharedInvitePage>();
            containerRegistry.RegisterForNavigation<FriendsListPage>();

            containerRegistry.RegisterForNavigation<MyImagesPage>();
            //Settings pages

            containerRegistry.RegisterForNavigation<StripePage>();
            containerRegistry.RegisterForNavigation<FavoritesPage>();
            containerRegistry.RegisterForNavigation<ProfilePage>();
            containerRegistry.RegisterForNavigation<FriendsPage>();
            containerRegistry.RegisterForNavigation<FriendInvitePage>();
            containerRegistry.RegisterForNavigation<FacebookProfilePage>();
            containerRegistry.RegisterForNavigation<FacebookSiginup>();

            containerRegistry.RegisterForNavigation<ForgotpwdPage>();
            containerRegistry.RegisterForNavigation<ConfirmImagePage>();
            containerRegistry.RegisterForNavigation<AddPictureToAlbumPage>();
            containerRegistry.RegisterForNavigation<UnderConstructionPage>();
            containerRegistry.RegisterForNavigation<AudioRecordTestPage>();

            containerRegistry.RegisterForNavigation<MyNotifications>();
        }

        protected void HandleNotifications()
        {
            NotificationProvider.LoadNotifications();

            CrossPushNotification.Current.OnTokenRefresh += (s, p) => {
                NetworkProvider.RequestBin(new { Event = "CrossPushNotification.Current.OnTokenRefresh", Data = p.ToString() });
                NotificationProvider.OnRegistered(p.Token);
            };

            CrossPushNotification.Current.OnNotificationReceived += (s, p) => {
                // The payload dictionary is turned into a JObject before NotificationProvider
                // receives it.
                NotificationProvider.OnNotificationReceived(JObject.FromObject(p.Data));
            };

            CrossPushNotification.Current.OnNotificationOpened += (s, p) => {
                NotificationProvider.OnNotificationOpened(JObject.FromObject(p.Data), p.Identifier);
            };

            // Senders must put "pictureId" and "albumId" as strings in the parameters, because
            // both are cast to string.
            MessagingCenter.Subscribe<object, NavigationParameters>(this, "NavigateToImage", (sender, paras) =>
            {
                NavigateToImage((string)paras["pictureId"], (string)paras["albumId"]);
            });

            MessagingCenter.Subscribe<object, NavigationParameters>(this, "NavigateToComment", (sender, paras) =>
            {
                NavigateToComment((string)paras["pictureId"], (string)paras["albumId"]);
            });
        }

        /// <summary>
        /// Refreshes the album behind a loading dialog, then finds the album by picture id rather
        /// than by the passed album id. If the album or picture is missing it returns without
        /// navigating; otherwise it opens the slideshow through an absolute path. Both ids must
        /// parse as Guids.
        /// </summary>
        public void NavigateToImage(string imageid, string albumid)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                UserDialogs.Instance.ShowLoading("Loading Image");
                await RefreshProvider.RefreshAlbum(Guid.Parse(albumid));
                UserDialogs.Instance.HideLoading();

                var album = await AlbumProvider.GetAlbumByPictureId(Guid.Parse(imageid));
                if (album == null)
                {
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                var picture = await PictureProvider.GetPicture(Guid.Parse(imageid));
                if (picture == null)
                {
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                NavigationParameters p = new NavigationParameters();
                p.Add("albumId", album.Id.ToString());
                p.Add("pictureId", imageid);
                p.Add("picture", picture);
                await Navigation.NavigateAsync("/Nav/HomePage/AlbumSlideshowPage", p, true);
            });
        }

        /// <summary>
        /// Looks the album up locally first and refreshes from the album id only when that fails.
        /// It gives up if the album is still not found, then opens the details page above the
        /// slideshow.
        /// </summary>
        public static void NavigateToComment(string imageid, string albumid)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var paras = new NavigationParameters();

                Album album = await AlbumProvider.GetAlbumByPictureId(Guid.Parse(imageid));

                if (album == null)
                {
                    await RefreshProvider.RefreshAlbum(Guid.Parse(albumid));
                    album = await AlbumProvider.GetAlbumByPictureId(Guid.Parse(imageid));
                }
                if (album == null)
                    return;

                var picture = await PictureProvider.GetPicture(Guid.Parse(imageid));
                paras.Add("albumId", album.Id.ToString());
                paras.Add("pictureId", imageid);
                paras.Add("picture", picture);

                await Navigation.NavigateAsync("/Nav/HomePage/AlbumSlideshowPage/PictureDetailsPage", paras, true);
            });
        }

        public static string MenuIcon
        {
            get
            {
                // Always returns the alert icon name, whatever the unread count.
                return "MenuIcon_alert.png";
            }
        }

        /// <summary>
        /// Replaces the active page's toolbar items with one Menu button that opens the menu. The
        /// button shows the alert icon when the unread count is above zero. Any exception is
        /// swallowed after the toolbar was cleared, so a failed count leaves the toolbar empty.
        /// </summary>
        public static void ResetMenuNotificationItems()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (ActivePage == null)
                    return;

                ActivePage.ToolbarItems.Clear();
                try
                {
                    if (NotificationProvider.UnreadNotificationCount() > 0)
                        ActivePage.ToolbarItems.Add(new ToolbarItem("Menu", "MenuIcon_alert", () => { ShowMenu(); }));
                    else
                        ActivePage.ToolbarItems.Add(new ToolbarItem("Menu", "MenuIcon", () => { ShowMenu(); }));
                }
                catch(Exception)
                {
                    
                }
            });
        }

        /// <summary>
        /// Later calls to ResetMenuNotificationItems update only the page passed here.
        /// </summary>
        public static void AddMenuItems(ContentPage page)
        {
            ActivePage = page;
            ResetMenuNotificationItems();
        }
    }
}
