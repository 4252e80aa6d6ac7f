/*
 * Shows the user's favorite pictures and opens one in the slideshow. The list is fetched from
 * FavoritesProvider on the UI thread whenever the page is being navigated to, and again on each
 * "UpdateFavorites" message. Each fetch replaces Pictures and then loads the thumbnails. The
 * IsNavigating flag blocks repeated taps until the next navigation event clears it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Prism.Navigation;
using Garvirix.Models;
using System.Collections.ObjectModel;
using Garvirix.Providers;
using Prism.Commands;
using Acr.UserDialogs;

namespace Garvirix.ViewModels
{
    public class FavoritesPageViewModel : BaseVM, INavigationAware 
    {
       
        List<Picture> _pictures;
        public List<Picture> Pictures
        {
            get { return _pictures; }
            set { SetProperty(ref _pictures, value); }
        }

        /// <summary>
        /// Set when a picture is tapped and cleared in OnNavigatedFrom and OnNavigatedTo, so only
        /// the first tap of a burst navigates.
        /// </summary>
        bool IsNavigating;
        public FavoritesPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            this._navigation = navigationService;
            Pictures = new List<Picture>();

            // Delivered only for messages sent with FavoritesPageViewModel as the sender type and
            // "UpdateFavorites" as the message.
            MessagingCenter.Subscribe<FavoritesPageViewModel>(this, "UpdateFavorites", (arg1) =>
             {
                 Device.BeginInvokeOnMainThread(async () => {
                     var pics = await FavoritesProvider.GetFavoritePictures();
                     Pictures = pics;
                     for (int i = 0; i < pics.Count; i++)
                     {
                         // These calls are not awaited, so all thumbnail loads here start at once,
                         // unlike the sequential loop in OnNavigatingTo.
                         pics[i].LoadThumbImageAsync();
                     }
                 });
             });

            PictureSelectedCommand = new DelegateCommand<Picture>(async (obj) =>
            {
                if (IsNavigating)
                {
                    return;
                }
                IsNavigating = true;
                var album = new Album { Pictures = new ObservableCollection<Picture>() };

                    foreach (var pic in Pictures)
                    {
                        album.Pictures.Add(pic);
                    }


                var parameters = new NavigationParameters();
                parameters.Add("fromFavorites", true);
                parameters.Add("pictureId", obj.Id.ToString());
                // The slideshow gets the picture id as a string, a flag marking favorites as its
                // source, and this view model itself.
                parameters.Add("favoriteCallback", this);
                await navigationService.NavigateAsync("AlbumSlideshowPage", parameters, useModalNavigation: false);
            });
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            IsNavigating = false;
            App.HideMenu();
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
            IsNavigating = false;
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
                // Queued on the UI thread, which the bound Pictures and thumbnails need.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var pics = await FavoritesProvider.GetFavoritePictures();
                    Pictures = pics;
                    for(int i = 0; i < pics.Count; i++)
                    {
                        // Awaited one at a time, so each thumbnail starts loading only after the
                        // previous one finishes.
                        await pics[i].LoadThumbImageAsync();
                    }
                });

        }

        public DelegateCommand<Picture> PictureSelectedCommand { get; private set; }
    }
}
