/*
 * Shows and hides a recording overlay and a play button when AlbumSlideshowPageViewModel sends
 * named messages through MessagingCenter. The constructor subscribes one handler per message. The
 * recording handlers swap the idle and active record buttons and fade the overlay, its backdrop
 * and the play button together over 250 ms. The play-button handlers only switch visibility on the
 * main thread. Destroy removes all six subscriptions, so a destroyed page stops reacting to the
 * view model.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Garvirix.ViewModels;
using Garvirix.Controls;
using Garvirix.Materials;
using Akavache;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Services;
using Prism.Navigation;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using FFImageLoading.Work;
using ImageCircle.Forms.Plugin.Abstractions;
using CarouselView.FormsPlugin.Abstractions;


namespace Garvirix.Views
{    
    public partial class AlbumSlideshowPage : ContentPage, IDestructible
    {     
        bool CommentsVisible = false;

        public AlbumSlideshowPage()
        {
            InitializeComponent();

            App.AddMenuItems(this);

            // Only messages sent by an AlbumSlideshowPageViewModel reach these handlers, keyed to
            // this page; Destroy unsubscribes each by the same name and type arguments.
            MessagingCenter.Subscribe<AlbumSlideshowPageViewModel>(this, "ShowRecordingUI", async (obj) => {
                await FadeInRecordingUI();
            });

            MessagingCenter.Subscribe<AlbumSlideshowPageViewModel>(this, "HidePlayButton", async (obj) => {
                await HidePlayButtonUI();
            });

            MessagingCenter.Subscribe<AlbumSlideshowPageViewModel>(this, "ShowPlayButton", async (obj) => {
                await ShowPlayButtonUI();
            });

            MessagingCenter.Subscribe<AlbumSlideshowPageViewModel>(this, "HideRecordingUI", async (obj) => {
                await FadeOutRecordingUI();
            });

            MessagingCenter.Subscribe<AlbumSlideshowPageViewModel>(this, "Cleanup", (obj) => {

            });

            // This message carries an int, so it needs the two-type-argument overload, and the
            // matching Unsubscribe form in Destroy.
            MessagingCenter.Subscribe<AlbumSlideshowPageViewModel,int>(this, "SetPosition", (arg1, arg2) => {

            });

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            App.AddMenuItems(this);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public async Task FadeInRecordingUI()
        {
            // Clearing input transparency lets the overlay take taps again after the play-button
            // handlers set it.
            recording_ui.InputTransparent = false;
            recording_ui.IsVisible = true;
            recording_ui.IsEnabled = true;
            recording_button.IsEnabled = false;
            recording_button.IsVisible = false;
            is_recording_button.IsVisible = true;
            is_recording_button.IsEnabled = true;
            recording_background.IsVisible = true;
            recording_background.IsEnabled = true;

            // The fades run at once, each 250 ms; the backdrop stops at 0.7 so the slideshow stays
            // faintly visible behind it.
            await Task.WhenAll(
                    is_recording_button.FadeTo(1, 250),
                    recording_background.FadeTo(0.7, 250),
                    recording_ui.FadeTo(1, 250)
                    );

        }

        public async Task FadeOutRecordingUI()
        {
            // An already hidden active button means the overlay is down, so repeated hide messages
            // return without animating.
            if (!is_recording_button.IsVisible)
                return;

            recording_button.IsEnabled = true;
            recording_button.IsVisible = true;
            is_recording_button.IsVisible = false;
            is_recording_button.IsEnabled = false;
            play_button.IsVisible = true;

            await Task.WhenAll(
                    is_recording_button.FadeTo(0, 250),
                    recording_background.FadeTo(0, 250),
                    recording_ui.FadeTo(0, 250),
                    play_button.FadeTo(1, 250)
                    );

            // Visibility is cleared only after the fades finish; hiding these first would cut the
            // fade-out short.
            recording_ui.IsVisible = false;
            recording_background.IsVisible = false;
        }

        public async Task HidePlayButtonUI()
        {
            try
            {
                // The change is queued to the UI thread and this call returns before it runs.
                Device.BeginInvokeOnMainThread(() => {
                    recording_ui.InputTransparent = true;
                    play_button.IsVisible = false;
                });
            }
            catch (Exception)
            {
            }
        }

        public async Task ShowPlayButtonUI()
        {
            Device.BeginInvokeOnMainThread(() => {
                recording_ui.InputTransparent = true;
                play_button.IsVisible = true;
            });
        }

        public void Destroy()
        {
            // These names must match the constructor's subscriptions exactly, or that handler
            // stays registered.
            foreach (var message in new[] { "ShowRecordingUI", "HidePlayButton", "ShowPlayButton", "HideRecordingUI", "Cleanup" })
                MessagingCenter.Unsubscribe<AlbumSlideshowPageViewModel>(this, message);
            MessagingCenter.Unsubscribe<AlbumSlideshowPageViewModel, int>(this, "SetPosition");
        }
    }
}
