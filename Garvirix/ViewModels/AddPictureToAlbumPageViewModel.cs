/*
 * Lets the user choose an album for a picture that arrives as raw bytes. OnNavigatingTo reads the
 * bytes from the "pictureData" parameter into Data, builds a preview Source over them and loads
 * every album in the background. Picking an album saves the bytes as a new picture, adds it to
 * that album, and then navigates with an absolute URI to that album's picture grid, so Prism
 * rebuilds the navigation stack.
 */
using Acr.UserDialogs;
using DLToolkit.Forms.Controls;
using Prism.Commands;
using Prism.Navigation;
using Garvirix.Models;
using Garvirix.Providers;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Garvirix.ViewModels
{
    public class AddPictureToAlbumPageViewModel : BaseVM, INavigationAware
    {
       
        public AddPictureToAlbumPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            // Data starts as an empty array rather than null until OnNavigatingTo replaces it.
            this.Data = new byte[]{ };
            Albums = new ObservableCollection<Album>();
            ItemSelectedCommand = new DelegateCommand<Album>(async (obj) =>
            {
                var id = obj.Id.ToString();
                // The picture is saved before it is attached, so the album receives the stored
                // picture returned by the provider.
                var picture = await PictureProvider.CreateAndSavePicture(Data);
                await AlbumProvider.AddPictureToAlbum(id, picture, true);
                await this._navigation.NavigateAsync(string.Format("/Nav/HomePage/AlbumListPage/AlbumPictureGridPage?albumId={0}", id));
            });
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
             this.Data = (byte[])parameters["pictureData"];
             // The factory reads this.Data each time it runs, so every image load gets a fresh
             // stream over the current bytes.
             Source  = ImageSource.FromStream(() => { return new System.IO.MemoryStream(this.Data); });
            Task.Run(async () => {
                var albums = await AlbumProvider.GetAllAlbums();
                // The whole collection is replaced, so the view learns of the albums through the
                // Albums property change rather than through item additions.
                Albums = new ObservableCollection<Album>(albums);
            });
        }

        byte[] _picture;
        public byte[] Data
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


        ObservableCollection<Album> _albums;
        public ObservableCollection<Album> Albums
        {
            get { return _albums; }
            set { SetProperty(ref _albums, value); }
        }

        public DelegateCommand<Album> ItemSelectedCommand { get; private set; }
    }
}
