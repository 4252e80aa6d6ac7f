/*
 * Shows the newest stored push notifications and lets the user mark them read or open them. Each
 * time the page appears it rebuilds the list from the provider's store, so read flags set
 * elsewhere show up. Tapping or selecting an item flags it read in both the bound list and the
 * provider, and selecting can also navigate.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Garvirix.Models;
using Garvirix.Providers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Garvirix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyNotifications
    {
        private ObservableCollection<PushNotification> notifications = new ObservableCollection<PushNotification>();
        private bool HasNotifications;

        public MyNotifications()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Newest first by Recieved, capped at 50, and a fresh collection replaces the old one.
            notifications = new ObservableCollection<PushNotification>(NotificationProvider.Notifications.Values.OrderByDescending(a => a.Recieved).Take(50));
            NotificationList.ItemsSource = notifications;
            HasNotifications = notifications.Count > 0;
            NotificationList.IsVisible = HasNotifications;
            NoNotifications.IsVisible = !HasNotifications;
        }
        private void Handle_MarkRead(object sender, EventArgs e)
        {
            if (e == null) return;
            try
            {
                // Any failure in the cast, lookup or provider call is swallowed by the catch
                // below.
                var notification = ((TappedEventArgs)e).Parameter as PushNotification;
                var indexOfNotification = notifications.IndexOf(notification);

                notification.IsRead = true;
                // Setting the item back at its own index raises a Replace change, so the row
                // redraws with its new read state.
                notifications[indexOfNotification] = notification;

                NotificationProvider.MarkNotificationRead(notification.NotificationId);
            }
            catch(Exception)
            {
            }
        }
        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var notification = ((PushNotification)e.SelectedItem);
            var indexOfNotification = notifications.IndexOf(notification);
            
            notification.IsRead = true;
            notifications[indexOfNotification] = notification;

            NotificationProvider.MarkNotificationRead(notification.NotificationId);

            // Only the comment, image_add and audio_add types navigate, and only when
            // HasNavigation is true.
            if (notification.HasNavigation == false) return;
            else if (notification.Type == "comment") NotificationProvider.NavigateToComment(notification.ImageId.ToString(), notification.AlbumId.ToString());
            else if (notification.Type == "image_add" || notification.Type == "audio_add") NotificationProvider.NavigateToImage(notification.ImageId.ToString(), notification.AlbumId.ToString());
        }
    }
}
