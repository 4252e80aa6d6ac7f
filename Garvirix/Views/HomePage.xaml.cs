/*
 * Home screen logic: a refresh action reloads all data behind a loading overlay. Each time the
 * page appears, it re-adds menu items, shows the app version, listens for invitation messages,
 * checks push registration and starts a background upload check.
 */
using System;
using Microsoft.AppCenter.Crashes;
using Acr.UserDialogs;
using Xamarin.Forms;
using System.Threading.Tasks;
using Garvirix.Helpers;
using Garvirix.Models;
using Garvirix.Providers;
using Garvirix.Controls;
using Garvirix.Services;

namespace Garvirix.Views
{
    public partial class HomePage : ContentPage
    {
        public HomePage()
        {
            InitializeComponent();
            App.AddMenuItems(this);
        }

        async void Handle_Refresh(object sender, EventArgs e)
        {
            UserDialogs.Instance.ShowLoading("Refreshing");
            await RefreshProvider.RefreshAll();
            UserDialogs.Instance.HideLoading();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            App.AddMenuItems(this);
            VersionText.Text = AppData.Version;
            // While invitations wait, the monitor's "NewInvite" brings their prompt (OnDisappearing drops it).
            MessagingCenter.Subscribe<object, Guid>(App.Messaging, "NewInvite", (s, id) => Device.BeginInvokeOnMainThread(() => RefreshProvider.RequestInvitations()));
            var user = await UserProvider.GetCurrentUser();

            // The provider registers the user when the token or stored user is missing, or when
            // the stored user differs from the current user's id. Otherwise, if no
            // "NewDeviceToken" property exists, the plugin unregisters and re-registers.
            if (string.IsNullOrEmpty(Settings.NotificationToken) || string.IsNullOrEmpty(Settings.NotificationUser)
                   || !(Settings.NotificationUser.Equals(user.Id.ToString())))
            {
                NotificationProvider.RegisterUser();

            }

            else if (!Application.Current.Properties.ContainsKey("NewDeviceToken"))
            {
                //Ensure we refresh every time we open the app
                Plugin.PushNotification.CrossPushNotification.Current.UnregisterForPushNotifications();
                await Plugin.PushNotification.CrossPushNotification.Current.RegisterForPushNotifications();
            }

            // This task is not awaited, so the upload check runs on the thread pool and
            // OnAppearing can finish first.
            Task.Run(async () =>
            {
                await UploadQueueService.CheckForUploads();
            });
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Runs on every layout pass that assigns a size, such as after rotation, so App always
            // holds the latest width.
            App.screenWidth = width;
        }

        protected override void OnDisappearing()
        {
            // Matches the subscription in OnAppearing, so repeated appearances do not stack
            // invitation handlers.
            MessagingCenter.Unsubscribe<object, Guid>(App.Messaging, "NewInvite");
            base.OnDisappearing();
        }
    }

  
}
