using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Prism.Navigation;
using Garvirix.Models;
using Prism.Commands;
using Prism.Events;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;

namespace Garvirix.ViewModels
{
    /// <summary>
    /// Drives a full-screen picture slideshow for either an album or the user's favorites.
    /// OnNavigatingTo fills Album and Pictures, and AlbumPosition is the index that paging,
    /// deleting and the menu act on. The commands record, play, like, delete and comment on the
    /// picture at that index. Once loaded, Pictures and Album.Pictures refer to the same
    /// collection, so a change made through either is seen by both.
    /// </summary>
    public class AlbumSlideshowPageViewModel : BaseVM, INavigationAware, INavigatedAware, INavigatingAware, IDestructible
    {
        /// <summary>
        /// Cleared during the recording countdown so the page can't be used until the last digit
        /// has shown. The explicit notification below is raised on every set, including sets that
        /// leave the value unchanged.
        /// </summary>
        private bool _isPageEnable = true;
        public bool IsPageEnable {
            get => _isPageEnable;
            set {
                SetProperty(ref _isPageEnable, value);
                OnPropertyChanged("IsPageEnable");
            }
        }
        /// <summary>
        /// Set to false only in favorites mode, where the slides come from many albums rather than
        /// one.
        /// </summary>
        private bool _isAlbum = true;
        public bool IsAlbum {
            get => _isAlbum;
            set => SetProperty(ref _isAlbum, value);
        }

        private bool _isFavoriteAlbum = false;
        public bool IsFavoriteAlbum
        {
            get => _isFavoriteAlbum;
            set => SetProperty(ref _isFavoriteAlbum, value);
        }

        /// <summary>
        /// The three timer flags form a countdown display; OnCountingStart3, 2 and 1 set them so
        /// that at most one is true at a time.
        /// </summary>
        private bool _isTimer3Visible = false;
        public bool IsTimer3Visible {
            get => _isTimer3Visible;
            set {
                SetProperty(ref _isTimer3Visible, value);
                OnPropertyChanged("IsTimer3Visible");
            }
        }

        private bool _isTimer2Visible = false;
        public bool IsTimer2Visible
        {
            get => _isTimer2Visible;
            set
            {
                SetProperty(ref _isTimer2Visible, value);
                OnPropertyChanged("IsTimer2Visible");
            }
        }

        private bool _isTimer1Visible = false;
        public bool IsTimer1Visible
        {
            get => _isTimer1Visible;
            set
            {
                SetProperty(ref _isTimer1Visible, value);
                OnPropertyChanged("IsTimer1Visible");
            }
        }

        private string _title;
        public string Title {
          get => _title;
          set => SetProperty(ref _title, value);
        }

        private Album _album;
        public Album Album {
            get => _album;
            set => SetProperty(ref _album, value);
        }

        /// <summary>
        /// Plain auto-property: changing it raises no change notification.
        /// </summary>
        public bool CarouselViewEnabled { get; set; }

        private ObservableCollection<Picture> _pictures = new ObservableCollection<Picture>();
        public ObservableCollection<Picture> Pictures {
            get => _pictures;
            set => SetProperty(ref _pictures, value);
        }

        private bool _fromFriends;
        public bool FromFriends {
            get => _fromFriends;
            set => SetProperty(ref _fromFriends, value);
        }

        private bool _showMicrophone;
        public bool ShowMicrophone
        {
            get => _showMicrophone;
            set => SetProperty(ref _showMicrophone, value);
        }

        private bool _CanDelete;
        public bool CanDelete
        {
            get => _CanDelete;
            set => SetProperty(ref _CanDelete, value);
        }

        /// <summary>
        /// The getter falls back to the picture at AlbumPosition while no picture has been
        /// assigned, as long as the position lies within Pictures; otherwise it can return null.
        /// </summary>
        private Picture _selectedPicture;
        public Picture SelectedPicture
        {
            get 
            {
                if (_selectedPicture == null && Pictures.Count() > AlbumPosition)
                {
                    return Pictures[AlbumPosition];
                }
                return _selectedPicture;
            }
            set
            {
                // Copying the count goes through CommentCount, which also sets HasComments. The
                // value must be non-null, since its CommentCount is read unconditionally.
                SetProperty(ref _selectedPicture, value);
                CommentCount = value.CommentCount;
            }
        }

        private int _commentCount;
        public int CommentCount {
            get => _commentCount;
            set {
                SetProperty(ref _commentCount, value);
                // Derived flag: a count of 0 gives false and 3 gives true, so the comment badge
                // follows every count change.
                HasComments = _commentCount > 0;
            }
        }

        private bool _hasComments;
        public bool HasComments
        {
            get => _hasComments;
            set => SetProperty(ref _hasComments, value);
        }

        /// <summary>
        /// Picture id requested by the caller, held as a string and reset to empty on each load. It
        /// is compared against Picture.Id.ToString() to pick the starting slide.
        /// </summary>
        private string picId;
        private int _albumPosition = 0;
        /// <summary>
        /// The single index that paging, deleting and the menu act on. Example: with 5 pictures,
        /// moving from 2 to 3 clears Pictures[2].IsCurrentPicture, stores 3, then PictureChanged
        /// flags Pictures[3] and reselects it.
        /// </summary>
        public int AlbumPosition {
            get => _albumPosition;
            set {
                // Negative values are dropped with no notification, so paging back from 0 leaves
                // the slideshow on the first picture.
                if (value < 0)
                {
                    return;
                }
                // Paging to a picture in range clears the flag of the one being left.
                if (Pictures.Count() > AlbumPosition && value < Pictures.Count())
                {
                    
                    Pictures[AlbumPosition].IsCurrentPicture = false;
                }
                SetProperty(ref _albumPosition, value);
                // SelectedPicture and IsFavorite are computed from the position, so they must be
                // raised by hand. PictureChanged runs between them to update the picture and start
                // its media load.
                OnPropertyChanged("SelectedPicture");
                PictureChanged();
                OnPropertyChanged("IsFavorite");
            }
        }

        private bool _fromFavorites = false;
        public bool FromFavorites {
            get => _fromFavorites;
            set => SetProperty(ref _fromFavorites, value);
        }

        /// <summary>
        /// Pages that opened this one, taken from navigation parameters. Each is used only as the
        /// sender of a MessagingCenter message so that page's subscription can refresh it; when one
        /// is null, no message is sent.
        /// </summary>
        private AlbumListPageViewModel callback;
        private FavoritesPageViewModel favoritesCallback;
        private AlbumPictureGridPageViewModel pictureCallback;
        private IEventAggregator _ea;

        private bool _isLoading = false;
        public bool IsLoading {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        /// <summary>
        /// No backing field: bindings only see changes when IsFavorite is raised explicitly, as the
        /// position setter, LikeImage, UnlikeImage and Destroy do.
        /// </summary>
        public bool IsFavorite {
            get 
            {
                if (SelectedPicture == null)
                {
                    return false;
                }
                return SelectedPicture.IsFavorite;
            }
        }

        private IAudioRecordingService audioRecorder;
        private IAudioPlaybackService audioPlayer;
        private ImageSource _playSource;
        public ImageSource PlaySource {
          get => _playSource;
          set => SetProperty(ref _playSource, value);
        }
        /// <summary>
        /// True while PlayCommand awaits playback. The play button toggles on it, and
        /// PictureChanged stops playback and resets it when the slide changes.
        /// </summary>
        private bool isPlayingAudio;

        public AlbumSlideshowPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            this.Pictures.Clear();
            // Platform audio services are resolved once from the Xamarin.Forms DependencyService
            // and kept for the view model's lifetime.
            audioRecorder = Xamarin.Forms.DependencyService.Get<IAudioRecordingService>();
            audioPlayer = Xamarin.Forms.DependencyService.Get<IAudioPlaybackService>();
            this.picId = "";
            // Album must exist before AlbumPosition is set, because the setter's PictureChanged
            // reads Album.Pictures in its background task.
            Album = new Album();
            Album.Pictures = new ObservableCollection<Picture>();
            AlbumPosition = 0;
            IsLoading = false;
            // The string converts implicitly to a file-based ImageSource; the play and listen
            // icons are switched through this property.
            PlaySource = "icon_play.png";
            isPlayingAudio = false;

      // Commands 
      DismissCommand = new DelegateCommand(() =>
      {
        // The back navigation is started but not awaited, so the command returns at once.
        _navigation.GoBackAsync();
      });

      LikeCommand = new DelegateCommand(async () =>
      {
        await this.LikeImage();
      });

      UnlikeCommand = new DelegateCommand(async () =>
      {
        await this.UnlikeImage();
      });

      // The countdown runs its three steps strictly in sequence, each on a pool thread. The digit
      // 3 shows at 1 s, 2 at 2 s and 1 at 3 s, and the page is re-enabled at about 3.3 s. Only
      // then is the recording UI shown, CreateAudioId called on the picture and recording started.
      StartRecordingCommand = new DelegateCommand(async () =>
      {
        if (SelectedPicture == null) 
        {
            return;
        }
        await Task.Run(async() => {
            await this.OnCountingStart3();
        });
        await Task.Run(async() => {
            await this.OnCountingStart2();
        });
        await Task.Run(async() => {
            await this.OnCountingStart1();
        });
        MessagingCenter.Send<AlbumSlideshowPageViewModel>(this, "ShowRecordingUI");
        SelectedPicture.CreateAudioId();
        await SoundProvider.StartRecording(SelectedPicture);
      });

      StopRecordingCommand = new DelegateCommand(async () =>
      {
        
        
        if (SelectedPicture == null) 
        {
            return;
        }
        // Order matters here. The recorder is stopped before LoadSoundFileAsync so the picture
        // reads the finished file, and the picture is saved before the upload is queued. Nothing
        // is queued when no sound file was produced.
        MessagingCenter.Send<AlbumSlideshowPageViewModel>(this, "HideRecordingUI");
        await SoundProvider.StopRecording(SelectedPicture);
        await SelectedPicture.LoadSoundFileAsync();
        await PictureProvider.UpdatePicture(SelectedPicture);
        if (SelectedPicture.SoundFile != null)
        {
            await UploadQueueService.QueueAudio(Album, SelectedPicture);
        }
      });

      // Toggle: a press while playing stops the player at once. Otherwise the icon switches to the
      // listen image for as long as PlayAudio is awaited, then switches back when it ends.
      this.PlayCommand = new DelegateCommand(async () =>
      {
        if (this.SelectedPicture == null)
        {
            return;
        }
        if (this.isPlayingAudio)
        {
            PlaySource = "icon_play.png";
            audioPlayer.Stop();
            isPlayingAudio = false;
        }
        else
        {
            isPlayingAudio = true;
            PlaySource = "icon_listen.png";
            await PlayAudio();
            PlaySource = "icon_play.png";
            isPlayingAudio = false;
        }
      });

      this.ShowCommentsCommand = new DelegateCommand(async () =>
      {
        var parameters = new NavigationParameters();
        parameters.Add("picture", SelectedPicture);
        // The current picture is passed to the details page, and the final true requests modal
        // navigation. OnNavigatingTo separately accepts a "refreshPicture" parameter to update the
        // comment count.
        await _navigation.NavigateAsync("PictureDetailsPage", parameters, true);
      });

      this.DeleteCommand = new DelegateCommand(async () =>
      {
        
            if (await UserDialogs.Instance.ConfirmAsync("Are you sure you want to delete"))
            {
                
            
                // The id and index are read before removal, because the picture is gone from the
                // list afterwards.
                var pictureId = Album.Pictures[AlbumPosition].Id;
                var index = AlbumPosition;
                // The picture leaves the local list first so the slideshow updates immediately. If
                // the grid page opened this one, it is told to drop the same id.
                this.Album.Pictures.Remove(this.Album.Pictures[index]);
                if (pictureCallback != null)
                {
                    MessagingCenter.Send<AlbumPictureGridPageViewModel, Guid>(pictureCallback, "RemovePicture", pictureId);
                }
                // Server deletion runs in the background without being awaited. The picture is
                // unlinked from the album before the picture itself is deleted, and no error from
                // this task surfaces here.
                Task.Run(async () =>
                {
                    await AlbumProvider.DeletePictureFromAlbum(Album.Id, pictureId);
                    await PictureProvider.DeletePicture(pictureId, true);
                });
                
                // Choosing the next slide: an empty album returns to the previous page with its
                // id. Deleting the last slide steps back one: with 4 pictures, deleting index 3
                // leaves a count of 3 equal to the position, so the position becomes 2. Otherwise
                // the same index is assigned again, so the setter selects and flags the picture
                // that slid into it; deleting index 1 of 4 makes index 1 show the former index 2.
                if (this.Album.Pictures.Count() == 0)
                {
                    var navParams = new NavigationParameters();
                    navParams.Add("albumId", Album.Id.ToString());
                    navParams.Add("callback", callback);
                    await _navigation.GoBackAsync(navParams);
                }
                else if (AlbumPosition == Album.Pictures.Count())
                {
                    this.AlbumPosition = AlbumPosition - 1;
                }
                else
                {
                    this.AlbumPosition = AlbumPosition;
                }
            }
      });

      this.MenuOptionsCommand = new DelegateCommand(async () =>
      {
        // MenuOptions reads SelectedPicture.Id immediately, so it expects a current picture.
        await this.MenuOptions();
      });
    }

    /// <summary>
    /// Each counting step waits one second, then shows only its own digit and keeps the page
    /// disabled; the recording command chains 3, 2 and 1.
    /// </summary>
    public async Task OnCountingStart3()
    {
        await Task.Delay(1000);
        IsPageEnable = false;
        IsTimer3Visible = true;
        IsTimer2Visible = false;
        IsTimer1Visible = false;
        return;
    }

    public async Task OnCountingStart2()
    {
        await Task.Delay(1000);
        IsPageEnable = false;
        IsTimer3Visible = false;
        IsTimer2Visible = true;
        IsTimer1Visible = false;
        return;
    }

    public async Task OnCountingStart1()
    {
        await Task.Delay(1000);
        IsPageEnable = false;
        IsTimer3Visible = false;
        IsTimer2Visible = false;
        IsTimer1Visible = true;
        // The last digit stays for 300 ms before the page is re-enabled and the countdown hidden,
        // which is when recording begins.
        await Task.Delay(300);
        IsPageEnable = true;
        IsTimer1Visible = false;
        return;
    }

    public void OnNavigatedFrom(NavigationParameters parameters)
    {
        App.HideMenu();
    }

    public async void OnNavigatedTo(NavigationParameters parameters)
    {
       
    }

    /// <summary>
    /// Prepares the slideshow before the page appears and takes one of three paths based on the
    /// parameters: a comment-count refresh for the current picture, favorites mode, or album mode.
    /// The details dictionary records the last step reached, so a crash report shows how far
    /// loading got.
    /// </summary>
    public async void OnNavigatingTo(NavigationParameters parameters)
    {
        var details = new Dictionary<string, string>();
        details.Add("step", "0");
        try
        {
            details["step"] = "1";
            // No parameters means nothing to load, so the loading indicator is hidden to keep it
            // from staying on screen.
            if (parameters == null || parameters.Count == 0)
            {
                IsLoading = false;
                UserDialogs.Instance.HideLoading();
                return;
            }
            details["step"] = "2";
            // A refresh only updates the comment count of the picture currently shown and returns
            // without reloading. Reassigning SelectedPicture on the main thread runs its setter,
            // so CommentCount and HasComments are raised for the UI.
            if (parameters.ContainsKey("refreshPicture"))
            {
                 details["step"] = "3";
                var updatedPicture = parameters["refreshPicture"] as Picture;
                if (this.Album.Pictures[AlbumPosition].Id.Equals(updatedPicture.Id))
                {
                    this.Album.Pictures[AlbumPosition].CommentCount = updatedPicture.CommentCount;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.SelectedPicture = this.Album.Pictures[AlbumPosition];
                    });
                    
                }
                return;
            }
            details["step"] = "4";
            // The callbacks are stored before the reload so the delete and cover-image actions can
            // notify the pages that opened this one.
            if (parameters.ContainsKey("callback")) {
                callback = parameters["callback"] as AlbumListPageViewModel;
            }
            if (parameters.ContainsKey("picturecallback")) {
                pictureCallback = parameters["picturecallback"] as AlbumPictureGridPageViewModel;
            }
            details["step"] = "5";
            // Pictures may share its instance with the previous Album.Pictures, so this also
            // empties that list before the new one is built.
            this.Pictures.Clear();
            IsLoading = true;
            this.picId = "";
            // Favorites mode builds an album that exists only on the device, titled "Favorites",
            // with recording hidden. Besides "fromFavorites", it reads the "favoriteCallback" and
            // "pictureId" parameters.
            if (parameters.ContainsKey("fromFavorites")) {
                details["step"] = "6";
                this.ShowMicrophone = false;
                this.IsAlbum = false;
                favoritesCallback = parameters["favoriteCallback"] as FavoritesPageViewModel;
                this.Album = new Album();
                this.Album.Title = "Favorites";
                this.Album.Pictures = new ObservableCollection<Picture>();
                var allFavorites = await FavoritesProvider.GetFavoritePictures();
                for (var i = 0; i < allFavorites.Count; i++) 
                {
                    try 
                    {
                        // Each favorite is added separately, so a failing add skips just that
                        // picture.
                        Album.Pictures.Add(allFavorites[i]);
                    }
                    catch (Exception) {}
                }
                var selectedPicture = Album.Pictures.FirstOrDefault(a => a.Id.ToString().Equals(parameters["pictureId"]));
                int idx = Album.Pictures.IndexOf(selectedPicture);
   
                // The starting picture's image is awaited before the collection is bound, so the
                // first slide shown already has its image.
                await selectedPicture.LoadWebImageAsync();
                
                // Pictures is bound first so that the position setter below indexes the new
                // collection.
                this.Pictures = Album.Pictures;
                this.SelectedPicture = Pictures[idx];
                Pictures[idx].IsCurrentPicture = true;
                this.AlbumPosition = idx;
                
                return;
            }
            details["step"] = "7";
            
            this.ShowMicrophone = true;
            Album album;
            // Album mode: the album object is taken from the parameters when one is passed, and
            // fetched by "albumId" otherwise.
            if (parameters.ContainsKey("album")) {
                details["step"] = "8";
                album = parameters["album"] as Album;
                var t = album.Id.ToString();
            }
            else {
                 details["step"] = "9";
                album = await AlbumProvider.GetAlbum((String)parameters["albumId"]);
            }
            if (parameters.ContainsKey("pictureId")) 
            {
                 details["step"] = "10";
                this.picId = (String)parameters["pictureId"];
            }
            // Without an album, the picture id is used to find one. If no "pictureId" was passed,
            // picId is empty, Guid.Parse throws and control goes to the outer catch.
            if (album == null)
            {
                details["step"] = "11";
                album = await AlbumProvider.GetAlbumByPictureId(Guid.Parse(this.picId));
            }

            details["step"] = "12";

            details.Add("Album", album != null ? album.Id.ToString() : "false");
            

            this.Album = album;

            details["step"] = "13";
            var user = await UserProvider.GetCurrentUser();
            details.Add("User", user != null ? user.FullName : "false");
            
            // Deleting is allowed for the album's creator, and also when there is no current user.
            CanDelete = user == null ||Album.CreatorId == user.Id;

            details["step"] = "14";
            // An album that arrives without pictures has them fetched here.
            if (Album.Pictures == null || Album.Pictures.Count == 0)
            {
                 details["step"] = "15";
                Album.Pictures = new ObservableCollection<Picture>(await PictureProvider.GetPicturesForAlbum(Album));
            }
            details["step"] = "16";
            try 
            {
                // Without a matching picture id the slideshow opens on the first picture.
                var selectedPicture = Album.Pictures.FirstOrDefault(a => a.Id.ToString().Equals(picId)) ?? Album.Pictures.FirstOrDefault();
                // selectedPicture is null only for an album with no pictures, which leaves the
                // slideshow empty.
                if (selectedPicture != null)
                {
                    details["step"] = "17";
                    int idx = Album.Pictures.IndexOf(selectedPicture);
                    details["step"] = "18";
                    this.SelectedPicture = Album.Pictures[idx];
                    details["step"] = "19";
                    this.Pictures = Album.Pictures;
                    this.Pictures[idx].IsCurrentPicture = true;
                     details["step"] = "20";
                    this.AlbumPosition = idx;
                    details["step"] = "DONE";
                }
            }
            catch (Exception) {
                // Any failure above restarts the slideshow at the first picture; if that fails
                // too, the exception reaches the outer catch.
                this.Pictures = Album.Pictures;
                this.SelectedPicture = Album.Pictures[0];
                this.AlbumPosition = 0;
            }
            details["step"] = "22";
        }
        catch (Exception ex)
        {
            // Only the albumId and pictureId values go into the report; every other key is
            // recorded with the placeholder "param".
            foreach (var key in parameters.Keys)
            {
                if (key.Equals("albumId"))
                {
                    details[key] = parameters[key]?.ToString();
                }
                else if (key.Equals("pictureId"))
                {
                    details[key] = parameters[key]?.ToString();
                }
                else 
                {
                    details[key] = "param";
                }
            }
            details.Add("stacktrace", ex.StackTrace);
            // The error is reported to App Center with the step reached, the album id and user's
            // full name when known, and the stack trace; nothing is shown to the user.
            Crashes.TrackError(ex, details);
        }
    }
    
    private void PictureChanged()
    {
        // Flags the slide at the current position and reassigns SelectedPicture from it when the
        // check below calls for it, which refreshes the comment count through the setter.
        if (this.Pictures.Count() > 0)
        {
            this.Pictures[AlbumPosition].IsCurrentPicture = true;
            if (SelectedPicture == null || !SelectedPicture.Id.Equals(this.Pictures[AlbumPosition]))
            {
                this.SelectedPicture = this.Pictures[AlbumPosition];
            }
        }
        // Playback belongs to the slide being left, so on every change it is stopped and the play
        // icon reset.
        if (isPlayingAudio)
        {
            audioPlayer.Stop();
            PlaySource = "icon_play.png";
            isPlayingAudio = false;
        }
        // Media loading runs off the UI thread and isn't awaited. The image loads first, then the
        // sound file when one exists, and a message tells the page to show or hide the play
        // button.
        Task.Run(async () => 
        {
            UserDialogs.Instance.HideLoading();
            await Album.Pictures[AlbumPosition].LoadWebImageAsync();
            if (SelectedPicture.HasSoundFile)
            {
                
                await Album.Pictures[AlbumPosition].LoadSoundFileAsync();
                MessagingCenter.Send<AlbumSlideshowPageViewModel>(this, "ShowPlayButton");
            }
            else
            {
                MessagingCenter.Send<AlbumSlideshowPageViewModel>(this, "HidePlayButton");
            }
            
        });
    }
    public async Task MenuOptions()
    {
        // The id is captured when the menu opens, so "Make Album Cover" applies to that picture
        // even if the user pages before choosing.
        var imageid = SelectedPicture.Id;
        List<ActionSheetOption> options = new List<ActionSheetOption>();

        options.Add(new ActionSheetOption("Make Album Cover", async ()  =>
            {
                
                try
                {
                    UserDialogs.Instance.ShowLoading();
                    await AlbumProvider.SetCoverPhoto(this.Album.Id, imageid);
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.ShowSuccess("Updated Cover Image", 2000);
                    // If the album list opened this page, it is told the album changed so its
                    // cover can refresh.
                    if (callback != null)
                    {
                        MessagingCenter.Send<AlbumListPageViewModel>(callback, "UpdatedAlbum");
                    }
                }
                catch (Exception)
                {
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.Alert("Error Image while set make as cover picture", "Error Message");
                }
            }
        ));
        if (SelectedPicture.HasSoundFile)
        {
            // Offered only when the picture has a sound file. Unlike the cover action, it acts on
            // whatever SelectedPicture is at the time of the tap.
            options.Add(new ActionSheetOption("Delete Audio", async () =>
                {
                    
                    UserDialogs.Instance.ShowLoading("Removing Audio");
                    try {

                        // The server copy is removed first; the play button is hidden and the
                        // local audio cleared only if that succeeds.
                        await PictureProvider.DeleteAudio(SelectedPicture);
                        MessagingCenter.Send<AlbumSlideshowPageViewModel>(this, "HidePlayButton");
                        SelectedPicture.DeleteAudio();
                        UserDialogs.Instance.HideLoading();
                    }
                    catch (Exception) 
                    {
                        UserDialogs.Instance.HideLoading();
                        UserDialogs.Instance.Alert("Error while deleting Audio", "Error Message");
                    }
                }
            ));
        }
        // The sheet is shown without waiting for a choice, so this method returns before any
        // option runs.
        UserDialogs.Instance.ActionSheet(new ActionSheetConfig()
        {
            Title = "Details",
            Cancel = new ActionSheetOption("Cancel"),
            Options = options
        });
        return;
    }

    /// <summary>
    /// The picture and its binding are updated before the favorite is saved, so the control
    /// switches at once. If the favorites page opened this one, it is told to reload.
    /// </summary>
    private async Task LikeImage()
    {
        SelectedPicture.IsFavorite = true;
        OnPropertyChanged("IsFavorite");
        await FavoritesProvider.SetFavorite(SelectedPicture, true);
        if (favoritesCallback != null)
        {
            MessagingCenter.Send<FavoritesPageViewModel>(favoritesCallback, "UpdateFavorites");
        }
    }
    
    /// <summary>
    /// Mirrors LikeImage but saves false, so the picture leaves the favorites.
    /// </summary>
    private async Task UnlikeImage()
    {
        SelectedPicture.IsFavorite = false;
        OnPropertyChanged("IsFavorite");
        await FavoritesProvider.SetFavorite(SelectedPicture, false);
        if (favoritesCallback != null)
        {
            MessagingCenter.Send<FavoritesPageViewModel>(favoritesCallback, "UpdateFavorites");
        }
    }

    private async Task PlayAudio()
    {
        try
        {
            if (SelectedPicture == null)
            {
                return;
            }

            // A sound file already on the device is played from its path. Otherwise it is
            // downloaded and loaded into the picture, then played only if that yields a non-empty
            // path.
            if (await SoundProvider.CheckExists(SelectedPicture))
            {
                var sound = await SoundProvider.GetSoundFile(SelectedPicture);
                await audioPlayer.Play(sound.Path);
            }
            else
            {
                UserDialogs.Instance.ShowLoading("Downloading sound file");
                await SoundProvider.DownloadSoundFile(SelectedPicture);
                await SelectedPicture.LoadSoundFileAsync();
                UserDialogs.Instance.HideLoading();
                if (!string.IsNullOrEmpty(SelectedPicture.SoundFile.Path))
                {
                    await audioPlayer.Play(SelectedPicture.SoundFile.Path);
                }
            }
        }
        catch (Exception) 
        {
            // Any failure, including a download error, hides the loading indicator and shows an
            // alert instead of escaping the command.
            UserDialogs.Instance.HideLoading();
            await UserDialogs.Instance.AlertAsync("Sorry There was and error playing your audio", "Oops!");
        }
    }

    /// <summary>
    /// Releases each slide's web image, then resets the position while Album still exists, since
    /// the setter's PictureChanged reads Album.Pictures. Only after that are the pictures cleared
    /// and Album set to null.
    /// </summary>
    public void Destroy()
    {
        foreach (var pic in Album.Pictures)
        {
            pic.ReleaseWebImage();
        }
        this.AlbumPosition = 0;
        this.Album.Pictures.Clear();
        this.Album = null;
        // After Album is dropped, SelectedPicture and IsFavorite are raised again so bindings read
        // them anew.
        OnPropertyChanged("SelectedPicture");
        OnPropertyChanged("IsFavorite");
    }
    /// <summary>
    /// Dismiss, Like and Unlike can only be assigned inside this class; the other commands have
    /// public setters.
    /// </summary>
    public DelegateCommand DismissCommand { get; private set; }
    public DelegateCommand LikeCommand { get; private set; }
    public DelegateCommand UnlikeCommand { get; private set; }
    public DelegateCommand StartRecordingCommand { get; set; }
    public DelegateCommand StopRecordingCommand { get; set; }
    public DelegateCommand PlayCommand { get; set; }
    public DelegateCommand ShowCommentsCommand { get; set; }
    public DelegateCommand DeleteCommand { get; set; }
    public DelegateCommand MenuOptionsCommand { get; set; }
    }
}
