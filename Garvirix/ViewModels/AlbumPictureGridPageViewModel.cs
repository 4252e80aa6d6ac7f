/*
 * Backs a page that shows one album's pictures as a grid. The constructor sets up message
 * subscriptions, starts a background poll and builds the commands. OnNavigatingTo then picks the
 * album from the navigation parameters, and ReloadAlbum fetches that album, the current user and
 * the pictures with their thumbnails. Edits made here (new photo, delete, cover, leave) go through
 * the album and picture providers and are then announced by sending "UpdatedAlbum" to the
 * album-list view model held in callback. IsSyncVisible, IsOrderVisible and NoInternet are view
 * flags, set both by the commands and by the poll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Mvvm;
using Prism.Navigation;
using Garvirix.Providers;
using Garvirix.Models;
using Garvirix.ViewModels;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
namespace Garvirix.ViewModels
{
    /// <summary>
    /// Destroy, from IDestructible, is what ends the polling loop started in the constructor; the
    /// navigation callbacks manage IsNavigating and load the album.
    /// </summary>
    public class AlbumPictureGridPageViewModel : BaseVM, INavigationAware, IDestructible
    {
        private String permission;
        private Album _album;
        public Album Album
        {
            get { return _album; }
            set
            {
                // SetProperty only raises a change for Album, so HasPictures is raised by hand.
                // Assigning Album.Pictures alone, as ReloadAlbum and the constructor do, does not
                // pass through here.
                SetProperty(ref _album, value);
                OnPropertyChanged(nameof(HasPictures));
            }
        }
        public bool HasPictures
        {
            get
            {
                // False when Album is null, when its Pictures is null, or when Pictures is empty.
                return Album?.Pictures != null && Album.Pictures.Count > 0;
            }
        }
        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        private bool _isSyncVisible;
        public bool IsSyncVisible
        {
            get { return _isSyncVisible; }
            set { SetProperty(ref _isSyncVisible, value); }
        }

        public AlbumPictureGridPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            // A new Messaging object is assigned on every construction, and the "UpdatedAlbum" and
            // "ImageRefreshed" handlers below are registered with that object as their subscriber
            // key.
            App.Messaging = new Messaging();
            // The loading dialog covers construction and is hidden again at the end of the
            // constructor.
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading();

            IsLoading = false;
            // The poll starts before the placeholder Album is assigned further down, so its first
            // pass may find Album null; the inner wait loop in ListenForJobs covers that window.
            ListenForJobs();
            // Unsubscribing first for the same subscriber key and message keeps that key from
            // holding two copies of the handler.
            MessagingCenter.Unsubscribe<object, Album>(App.Messaging, "UpdatedAlbum");
            // The album from the message is reloaded from the provider and is not used as is. The
            // returned Task is not awaited, so the forward to the list view model happens right
            // away, before the reload finishes.
            MessagingCenter.Subscribe<object, Album>(App.Messaging, "UpdatedAlbum", (arg1, album) =>
            {
                ReloadAlbum(album);
                if (callback != null)
                {
                    MessagingCenter.Send(callback, "UpdatedAlbum");
                }
            });
            MessagingCenter.Unsubscribe<AlbumPictureGridPageViewModel, Guid>(this, "RemovePicture");
            // Messages reach this handler when the sender is typed as this view model class and
            // the argument is the removed picture's Guid.
            MessagingCenter.Subscribe<AlbumPictureGridPageViewModel, Guid>(this, "RemovePicture", (arg1, pictureId) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // FirstOrDefault gives null when no picture has that id, and Remove(null) then
                    // removes nothing, so an unknown id leaves the grid as it is.
                    Album.Pictures.Remove(Album.Pictures.Where(p => p.Id == pictureId).FirstOrDefault());
                    IsOrderVisible = Album.Pictures.Count() > 0;
                    MessagingCenter.Send(callback, "UpdatedAlbum");
                });

            });

            MessagingCenter.Unsubscribe<object, Guid>(this, "ImageRefreshed");
            MessagingCenter.Subscribe<object, Guid>(App.Messaging, "ImageRefreshed",
                (object arg1, Guid albumId) =>
            {
                // A refresh for another album is ignored; when Album is null every refresh is
                // acted on.
                if (Album != null && albumId != Album.Id) return;
                Device.BeginInvokeOnMainThread(async () => {
                    // The sync indicator stays on for the whole awaited reload and is switched off
                    // only after it.
                    IsSyncVisible = true;
                    await ReloadAlbum(this.Album);
                    IsSyncVisible = false;
                });
            });
            // A placeholder album with an empty collection gives the bindings and commands a
            // non-null Album and Pictures until navigation loads the real album.
            this.Album = new Album();
            this.Album.Pictures = new ObservableCollection<Picture>();
            PictureSelectedCommand = new Prism.Commands.DelegateCommand<Picture>
                    (async (obj) =>
                    {
                        // The guard stops repeated taps from pushing several slideshow pages.
                        // IsNavigating is cleared only in OnNavigatedFrom.
                        if (IsNavigating) return;
                        IsNavigating = true;
                        NavigationParameters param = new NavigationParameters();
                        // The slideshow receives the ids as strings, plus two callbacks: the list
                        // view model and this grid view model.
                        param.Add("albumId", Album.Id.ToString());
                        param.Add("pictureId", obj.Id.ToString());
                        param.Add("callback", callback);
                        param.Add("picturecallback", this);
                        await _navigation.NavigateAsync("AlbumSlideshowPage", param, useModalNavigation: false, animated: true);
                    }
                     );
            SettingsCommand = new Prism.Commands.DelegateCommand(async () =>
            {
                // The album id goes to the settings page as a query-string parameter instead of
                // through NavigationParameters.
                await
                _navigation.NavigateAsync($"AlbumSettingsPage?albumId={Album.Id.ToString()}");
            }
            );

            RefreshCommand = new Prism.Commands.DelegateCommand(async () =>
            {
                // The indicator shows while every refresh runs, not only this album's.
                IsSyncVisible = true;
                await RefreshProvider.RefreshAll();
                IsSyncVisible = false;
            }
            );

            LeaveAlbum = new Prism.Commands.DelegateCommand(async () =>
            {
              
                // Leaving happens only after the user confirms; the list view model is then told
                // to update, and the page pops.
                if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("Are you sure you want to leave the album"))
                {
                    await AlbumProvider.LeaveAlbum(Album);
                    MessagingCenter.Send(callback, "UpdatedAlbum");
                    await _navigation.GoBackAsync();
                }
            });

            ShareCommand = new Prism.Commands.DelegateCommand(async () =>
             {
                 // The id is read before the await so the provider lookup and the share link use
                 // the same album, even if Album is replaced during the call.
                 var albumId = this.Album.Id;
                 // check if the album is public
                 var album = await AlbumProvider.GetAlbum(albumId.ToString());

                 // A non-public album is never shared; the user is offered the settings page
                 // instead, and the command returns either way.
                 if (!album.IsPublic)
                 {
                     var result = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("Your album is not public and may not be viewable by non-freinds");
                     if (result) await _navigation.NavigateAsync($"AlbumSettingsPage?albumId={Album.Id.ToString()}");
                     return;
                 }

                 // The link embeds the album id in "D" format, which is 32 hex digits in
                 // hyphenated groups with no braces.
                 var shareMessage = new Plugin.Share.Abstractions.ShareMessage
                 {
                     Title = "GarviRix Album",
                     Text = $"Checkout my GarviRix Album {Album.Title}",
                     Url = $"https://app.photobook.example/album/{albumId.ToString("D")}"
                 };
                  
                 await Plugin.Share.CrossShare.Current.Share(shareMessage);
             });

            OrderCommand = new Prism.Commands.DelegateCommand(async () =>
            {
                // Ordering needs at least one picture and no queued uploads for this album; each
                // unmet condition shows its own alert and stops.
                if (Album.Pictures.Count() <= 0)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("You need at least one picture", "Heads Up!!!", "OK, Thanks");
                    return;
                }
                else if (UploadQueueService.HasJobs(Album))
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("We are still sending your images to our server.  It shouldn't be much longer.", "Heads Up!!!", "OK, Thanks");
                    return;
                }
                // The checkout page in the browser gets both the album id and the current user's
                // id, formatted with "D".
                var currentUser = await UserProvider.GetCurrentUser();

                var baseUri = $"https://app.photobook.example/payment/loadCheckoutPage?albumId={Album.Id.ToString("D")}&userId={currentUser.Id.ToString("D")}";

                // The color with A=255 and R=G=B=0 is opaque black, used as the Chrome toolbar
                // color; the Safari view controller is turned off.
                await Plugin.Share.CrossShare.Current.OpenBrowser(baseUri, new Plugin.Share.Abstractions.BrowserOptions { UseSafariWebViewController = false, ChromeShowTitle = true, ChromeToolbarColor = new Plugin.Share.Abstractions.ShareColor() { A = 255, R = 0, G = 0, B = 0 } });
            });
            NewPictureCommand = new Prism.Commands.DelegateCommand(async () =>
            {
                await NewPicture();
            });

            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Performs the same navigation as PictureSelectedCommand, but takes the picture id already
        /// as a string. It is async void, so callers cannot await it or catch its errors.
        /// </summary>
        public async void GotoPicture(string imageid)
        {
            if (IsNavigating) return;
            IsNavigating = true;
            NavigationParameters param = new NavigationParameters();
            param.Add("albumId", Album.Id.ToString());
            param.Add("pictureId", imageid);
            param.Add("callback", callback);

            param.Add("picturecallback", this);
            await _navigation.NavigateAsync("AlbumSlideshowPage", param, useModalNavigation: false, animated: true);
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            // Clearing IsNavigating here makes picture taps work again once the user comes back
            // from the slideshow.
            IsNavigating = false;
            App.HideMenu();
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            Appeared = false;
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
            // A returning page that passes "UpdatedAlbum" only refreshes the title here; the
            // pictures are not reloaded. The list view model is then notified.
            if (parameters.ContainsKey("UpdatedAlbum"))
            {
                var a = parameters["UpdatedAlbum"] as Album;
                this.Title = a.Title;

                MessagingCenter.Send(callback, "UpdatedAlbum");
            }
        }



        public void ListenForJobs()
        {
            // Polls every 500 ms until the page is destroyed, so the sync indicator follows the
            // upload queue and the offline banner follows connectivity without any event from
            // either service.
            Task.Run(async () =>
            {
                while (!destroyed)
                {
                    // This loop spins without any delay while Album is null, and stops when Album
                    // is set or the page is destroyed.
                    while (Album == null && !destroyed)
                    {

                    }
                    // Both properties are set from the thread-pool thread that runs this loop, not
                    // from the main thread.
                    IsSyncVisible = UploadQueueService.HasJobs(Album);
                    NoInternet = !Plugin.Connectivity.CrossConnectivity.Current.IsConnected;
                    await Task.Delay(500);
                }
            });
        }

        /// <summary>
        /// Volatile makes the write in Destroy visible to the polling thread, so the loop condition
        /// sees it on a later pass.
        /// </summary>
        volatile bool destroyed;

        /// <summary>
        /// Stops the polling that ListenForJobs started.
        /// </summary>
        public void Destroy()
        {
            destroyed = true;
        }

        public async void OnNavigatingTo(NavigationParameters parameters)
        {
            // The "goBackAgain" parameter pops this page at once, before anything is loaded. The
            // GoBackAsync task is not awaited.
            if (parameters.ContainsKey("goBackAgain"))
            {
                _navigation.GoBackAsync();
                return;
            }
            IsLoading = true;
            // The list view model passed here becomes the target of every later "UpdatedAlbum"
            // send on this page.
            if (parameters.ContainsKey("callback"))
            {
                callback = parameters["callback"] as AlbumListPageViewModel;
            }
            Album album = null;
            // A passed Album object takes priority over an "albumId" lookup. With neither
            // parameter, the method returns without loading anything.
            if (parameters.ContainsKey("album"))
            {
                album = parameters["album"] as Album;

            }else if (parameters.ContainsKey("albumId"))
            {
                album = (await AlbumProvider.GetAlbum((String)parameters["albumId"]));
            }
            else
            {
                return;
            }

            // The album is reloaded only when its id differs from the one already shown, so
            // navigating back to the same album keeps the grid that is already loaded.
            if (album != null && Album != null && !album.Id.Equals(Album.Id))
            {
                await ReloadAlbum(album);
            }
            IsLoading = false;
        }

        private bool Reloading;
        private async Task ReloadAlbum(Album album)
        {
            if (album == null) { return; }
            // When Reloading is true, the call returns at once and does nothing.
            if (Reloading)
            {
                return;
            }
            // The album is always fetched fresh by id, so the object passed in serves only for its
            // Id and CreatorId.
            this.Album = await AlbumProvider.GetAlbum(album.Id.ToString());
            User = await UserProvider.GetCurrentUser();
            // Ownership compares the CreatorId of the passed-in album, not of the fetched one,
            // with the current user's id. IsNotOwner is kept as its negation for bindings.
            IsOwner = album.CreatorId == User.Id;
            IsNotOwner = !IsOwner;
            Title = Album.Title;

            var newPictures = new ObservableCollection<Picture>(await PictureProvider.GetPicturesForAlbum(this.Album));

            // Thumbnails load one after another before the collection is swapped in. With 10
            // pictures that is 10 awaits in a row, after which the grid changes in a single
            // assignment.
            foreach (var pic in newPictures)
            {
                await pic.LoadThumbImageAsync();
            }

            Album.Pictures = newPictures;
          
            // IsOrderVisible tracks a non-empty collection here, as it does after the add and
            // delete paths.
            IsOrderVisible = Album.Pictures.Count() > 0;
            Reloading = false;
        }


        
        private async Task NewPicture()
        {
            
                // Both camera and storage permission are needed. If either one is missing, both
                // are requested in a single call, and the statuses are then read back from the
                // result dictionary.
                var cameraStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                var photoStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);

                if (cameraStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted || photoStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(new[] { Plugin.Permissions.Abstractions.Permission.Camera, Plugin.Permissions.Abstractions.Permission.Storage });
                    cameraStatus = results[Plugin.Permissions.Abstractions.Permission.Camera];
                    photoStatus = results[Plugin.Permissions.Abstractions.Permission.Storage];
                }

                if (cameraStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted && photoStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // The action sheet is shown without being awaited, so NewPicture returns while
                    // the sheet is still open, and the chosen option runs later in its own
                    // callback.
                    Acr.UserDialogs.UserDialogs.Instance.ActionSheet(new Acr.UserDialogs.ActionSheetConfig
                    {
                        Title = "Add New Photo",
                        Cancel = new Acr.UserDialogs.ActionSheetOption("Cancel"),
                        Options = new System.Collections.Generic.List<Acr.UserDialogs.ActionSheetOption>
                        {
                            new Acr.UserDialogs.ActionSheetOption
                            (
                                    "Take Photo",
                                    async () =>
                                    {
                                        // The camera call is made on the main thread, and the try
                                        // block runs inside that callback so its errors are caught.
                                        Device.BeginInvokeOnMainThread(async () => {
                                            try
                                            {
                                                var photo = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                                                {
                                                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear,
                                                    CompressionQuality = 100
                                                });


                                                if (photo != null)
                                                {
                                                    TakePhoto(photo);
                                                }
                                            }
                                            catch (System.Exception ex)
                                            {
                                                Acr.UserDialogs.UserDialogs.Instance.Alert(
                                                   "Please check the app's permissions in settings", 
                                                    "Permission error", null);
                                            }
                                        });
                                    
                                }
                                , null
                            ),
                            new Acr.UserDialogs.ActionSheetOption
                            (
                                    "Add From Library",
                                    async () =>
                                    {
                                            try {
                                        // The media plugin is initialized before picking, and any
                                        // failure in this path is reported with the same
                                        // permission alert.
                                        await Plugin.Media.CrossMedia.Current.Initialize();
                                        var photo = await Plugin.Media.CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions { CompressionQuality = 100 });
                                        if (photo != null)
                                        {
                                            TakePhoto(photo);
                                    } } catch (Exception e)
                                    {
                                                Acr.UserDialogs.UserDialogs.Instance.Alert(
                                                        "Please check the app's permissions in settings",
                                                        "Permission error", null);

                                            }
                                    }
                            )
                        }
                    });
                }
                else
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Unable to take photos. Please check your system settings.", "Permission Denied");
                }
            
            
        }

        private void TakePhoto(Plugin.Media.Abstractions.MediaFile photo)
        {
            // A null photo does nothing. Both callers already check for null, but this makes the
            // method stand alone.
            if (photo == null) { return; }
            // section records the last step that started, so the error alert's title names where
            // the failure happened. For example, a failure while loading the thumbnail shows
            // "LoadThumbImageAsync".
            var section = "start";

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    section = "CreateAndSavePictureFromFile";
                    var pic = await PictureProvider.CreateAndSavePictureFromFile(photo);
                    section = "LoadThumbImageAsync";
                    await pic.LoadThumbImageAsync();
                    section = "Album.Pictures.Add";
                    // The picture appears in the grid before the provider adds it to the album, so
                    // it is visible even while the upload is still queued.
                    this.Album.Pictures.Add(pic);
                    IsOrderVisible = Album.Pictures.Count() > 0;
                    section = "AddPictureToAlbum";
                    await AlbumProvider.AddPictureToAlbum(this.Album.Id.ToString(), pic, true);
                    // The indicator is refreshed right after queuing, so it shows without waiting
                    // for the next poll.
                    IsSyncVisible = UploadQueueService.HasJobs(Album);
                    MessagingCenter.Send(callback, "UpdatedAlbum");
                }
                catch (Exception e)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(e.ToString(), section);
                }
            });
        }

        /// <summary>
        /// Opens a details sheet for one picture, with choices to delete it or make it the album
        /// cover; each choice calls the providers with the captured picture id.
        /// </summary>
        public async Task OnLongPressClicked(Picture pic)
        {
            NavigationParameters param = new NavigationParameters();

            param.Add("albumId", Album.Id.ToString());

            var imageid = pic.Id;

            Acr.UserDialogs.UserDialogs.Instance.ActionSheet(new Acr.UserDialogs.ActionSheetConfig
            {
                Title = "Details",
                Cancel = new Acr.UserDialogs.ActionSheetOption("Cancel"),
                Options = new System.Collections.Generic.List<Acr.UserDialogs.ActionSheetOption>
                {
                    new Acr.UserDialogs.ActionSheetOption
                    (
                            "Delete Image",
                            async () =>
                            {
                                try
                                {
                                    // The album-side delete runs first; the picture leaves the
                                    // grid only if that call did not throw.
                                    await AlbumProvider.DeletePictureFromAlbum(this.Album.Id, imageid);
                                    this.Album.Pictures.Remove(pic);
                                    // The task is not awaited: updating the order flag, deleting
                                    // the stored picture and notifying the list run in the
                                    // background, after the sheet option has returned.
                                    var task = Task.Run(async () =>
                                    {
                                        IsOrderVisible = Album.Pictures.Count() > 0;
                                        await PictureProvider.DeletePicture(imageid, true);

                                        MessagingCenter.Send(callback, "UpdatedAlbum");
                                    });

                                }
                                catch (Exception ex)
                                {
                                    Acr.UserDialogs.UserDialogs.Instance.Alert(
                                            "Error while deleting Image",
                                            "Error Message", null);
                                }
                            }

                        , null
                    ),
                    new Acr.UserDialogs.ActionSheetOption
                    (
                            "Make Album Cover",
                            async () =>
                            {
                                try
                                {
                                    // The loading dialog is hidden on both the success path and
                                    // the error path, so a failed call does not leave it on
                                    // screen.
                                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading();
                                    await AlbumProvider.SetCoverPhoto(this.Album.Id, imageid);

                                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                                    // The success toast stays on screen for 2000 ms.
                                    Acr.UserDialogs.UserDialogs.Instance.ShowSuccess("Updated Cover Image", 2000);

                                    MessagingCenter.Send(callback, "UpdatedAlbum");
                                }
                                catch (Exception ex)
                                {
                                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                                    Acr.UserDialogs.UserDialogs.Instance.Alert(
                                            "Error Image while set make as cover picture",
                                            "Error Message", null);
                                }
                            }

                        , null
                    )
                }
            });
        }

        /// <summary>
        /// The commands are created once in the constructor and only read by the view after that.
        /// </summary>
        public Prism.Commands.DelegateCommand<Picture> PictureSelectedCommand { get; private set; }
        public Prism.Commands.DelegateCommand NewPictureCommand { get; private set; }
        public Prism.Commands.DelegateCommand SettingsCommand { get; set; }
        public Prism.Commands.DelegateCommand RefreshCommand { get; set; }
        public Prism.Commands.DelegateCommand OrderCommand { get; set; }
        public Prism.Commands.DelegateCommand LeaveAlbum { get; set; }
        public Prism.Commands.DelegateCommand ShareCommand { get; set; }
        private bool _isOrderVisible;
        public bool IsOrderVisible
        {
            get { return _isOrderVisible; }
            set { SetProperty(ref _isOrderVisible, value); }
        }
        private ObservableCollection<Picture> Pictures = new ObservableCollection<Picture>();

        private bool _noInternet;
        public bool NoInternet
        {
            get { return _noInternet; }
            set { SetProperty(ref _noInternet, value); }
        }
        private bool Appeared;
        private User User { get; set; }
        private bool _IsOwner;
        /// <summary>
        /// IsOwner and IsNotOwner are set together in ReloadAlbum, so the view can bind to either
        /// one without a converter.
        /// </summary>
        public bool IsOwner { get { return _IsOwner; } set { SetProperty(ref _IsOwner, value); } }
        private bool _IsNotOwner;
        public bool IsNotOwner { get { return _IsNotOwner; } set { SetProperty(ref _IsNotOwner, value); } }

        /// <summary>
        /// IsNavigating is set before pushing the slideshow and cleared in OnNavigatedFrom.
        /// </summary>
        private bool IsNavigating;
        /// <summary>
        /// callback holds the list view model from the "callback" navigation parameter; each
        /// "UpdatedAlbum" send on this page uses it as the sender.
        /// </summary>
        private AlbumListPageViewModel callback;
    }
}
