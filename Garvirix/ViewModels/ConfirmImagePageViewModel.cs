/*
 * Shows a captured picture for confirmation and forwards it. OnNavigatedTo takes the bytes from
 * the "picture" parameter and builds an image Source that reads Picture. AddLaterCommand then
 * passes the same bytes to AddPictureToAlbumPage.
 */
using Xamarin.Forms;
using Prism.Navigation;
using Garvirix.Models;
using Garvirix.Providers;
using Prism.Commands;
using Acr.UserDialogs;

namespace Garvirix.ViewModels
{
    public class ConfirmImagePageViewModel : BaseVM, INavigationAware
    {
        byte[] _picture;
        public byte[] Picture
        {
            get { return _picture; }
            set { SetProperty(ref _picture, value); }
        }

        ImageSource _source;
        public ImageSource Source
        {
            get { return _source; }
            set { SetProperty(ref _source, value); }
        }

        IAudioRecordingService _audio;
        public DelegateCommand AddLaterCommand { get; private set; }

        public ConfirmImagePageViewModel(INavigationService navigationService, IAudioRecordingService audioService) : base(navigationService)
        {
            _audio = audioService;
            // Picture stays null until OnNavigatedTo fills it, so the command sends null if it
            // runs earlier.
            Picture = null;

            AddLaterCommand = new DelegateCommand(() =>
            {
                var parameters = new NavigationParameters();
                // Sent under the key "pictureData", which AddPictureToAlbumPageViewModel reads.
                parameters.Add("pictureData", Picture);
                // A relative page name, so the album picker is pushed onto the current stack.
                this._navigation.NavigateAsync("AddPictureToAlbumPage", parameters);
            });
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            App.HideMenu();
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {

            // The incoming key is "picture", not the "pictureData" key used when forwarding, and
            // the cast requires the value to be a byte array.
            Picture = (byte[])parameters["picture"];
            Source = ImageSource.FromStream(() => { return new System.IO.MemoryStream(this.Picture); });
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
        }
    }
}
