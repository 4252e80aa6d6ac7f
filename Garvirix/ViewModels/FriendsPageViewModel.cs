/*
 * Lists albums shared by the user's friends and opens a chosen one in the slideshow page. Each
 * time the page is being navigated to, a background task posts to relationships/myfriendsalbums.
 * It replaces Albums with the result while a loading indicator and IsLoading are shown.
 * InviteCommand opens the friend invite page.
 */
using System;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Garvirix.Models;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Garvirix.ViewModels
{
    public class FriendsPageViewModel : BaseVM, INavigationAware, INavigatedAware, INavigatingAware
    {
        /// <summary>
        /// HasAlbums is computed from Albums, so its change is raised here by name.
        /// </summary>
        public  List<FriendAlbumCover> Albums { get { return _albums; } set { SetProperty(ref _albums, value); OnPropertyChanged("HasAlbums"); } }
        /// <summary>
        /// False while Albums is null, as it is before the first fetch, and also when the list is
        /// empty.
        /// </summary>
        public bool HasAlbums { get { return Albums != null && Albums.Count > 0; } }
        public bool IsLoading { get { return _isLoading; } set { SetProperty(ref _isLoading, value); } }

        public DelegateCommand<FriendAlbumCover> AlbumClickCommand { get; private set; }
        public DelegateCommand InviteCommand { get; private set; }

        List<FriendAlbumCover> _albums;
        bool _isLoading;

        public FriendsPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            Albums = null;
            IsLoading = false;

            // The full album is fetched by id before navigating, with the loading indicator shown
            // meanwhile.
            AlbumClickCommand = new DelegateCommand<FriendAlbumCover>(async arg =>
            {
                var albumId = arg.Id;
                UserDialogs.Instance.ShowLoading();
                var album = await AlbumProvider.FetchAlbum(albumId);

                NavigationParameters param = new NavigationParameters();
                param.Add("album", album);
                param.Add("fromFriends", true);
                // The slideshow shows its pictures from the one named here, so the first is named.
                param.Add("pictureId", album.PictureIds.Count > 0 ? album.PictureIds[0].ToString() : "");

                // An empty PictureIds list sends "" as pictureId.
                UserDialogs.Instance.HideLoading();
                await _navigation.NavigateAsync("AlbumSlideshowPage", param, false);
            });

            InviteCommand = new DelegateCommand(async () => {
                await _navigation.NavigateAsync("FriendInvitePage", null, true);
            });
        }

        #region INavigated
        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            App.HideMenu();
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            UserDialogs.Instance.ShowLoading();
            IsLoading = true;
            // The fetch is not awaited. Albums, HideLoading and IsLoading are updated from the
            // background task once the post returns.
            Task.Run(async () =>
            {
                Albums = await NetworkProvider.Post<List<FriendAlbumCover>>("relationships/myfriendsalbums", new { });
                UserDialogs.Instance.HideLoading();
                IsLoading = false;
            });
        }
        #endregion


        /// <summary>
        /// With OptIn, only the properties marked JsonProperty are read from or written to JSON, so
        /// FullAlbumName is left out.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class FriendAlbumCover
        {
            [JsonProperty("albumId")]
            public string Id { get; set; }

            [JsonProperty("name")]
            public string Title { get; set; }

            [JsonProperty("image")]
            public ImageSource Image { get; set; }

            [JsonProperty("firstName")]
            public string OwnerFirstName { get; set; }

            [JsonProperty("lastName")]
            public string OwnerLastName { get; set; }

            [JsonProperty("createdAt")]
            public DateTime CreatedAt { get; set; }

            /// <summary>
            /// For example, first name "A", last name "B" and title "Trip" give "A B / Trip".
            /// </summary>
            public string FullAlbumName => string.Format("{0} {1} / {2}", OwnerFirstName, OwnerLastName, Title);

        }
    }
}
