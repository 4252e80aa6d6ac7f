/*
 * Collects a name and a collaborative flag for a new album. SaveAlbum rejects an empty name with a
 * two-second error. Otherwise it creates the album through AlbumProvider and returns to the
 * previous page. IsCollaborative is reset to false each time the page is navigated to, but
 * AlbumName is not cleared there.
 */
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Navigation;
using Garvirix.Providers;
using System;

namespace Garvirix.ViewModels
{
    public class NewAlbumPageViewModel : BaseVM, INavigationAware
    {
        string _albumName;
        public string AlbumName
        {
            get { return _albumName; }
            set { SetProperty(ref _albumName, value); }
        }
        bool _isCollaborative;
        public bool IsCollaborative
        {
            get { return _isCollaborative; }
            set { SetProperty(ref _isCollaborative, value); }
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            App.HideMenu();
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            IsCollaborative = false;
        }

        public NewAlbumPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            IsCollaborative = false;
            SaveAlbum = new DelegateCommand(async () =>
            {
                // Null and "" are rejected, but a name made only of whitespace passes this check.
                if(string.IsNullOrEmpty(AlbumName))
                {
                    // The second argument is the display time in milliseconds, so the error shows
                    // for two seconds.
                    UserDialogs.Instance.ShowError("You must name your album",2000);
                    return;
                }
                await AlbumProvider.MakeAlbum(AlbumName, this.IsCollaborative);
                // The page goes back only after the album creation has been awaited, so the
                // previous page is shown after the album exists.
                await _navigation.GoBackAsync();

            });
        }

        public DelegateCommand SaveAlbum { get; private set; }
    }
}
