/*
 * Sorts the current user's albums into three bound lists: albums they own that are not
 * collaborative, owned collaborative albums, and albums owned by others. ReloadAlbum is the hub
 * that the refresh command, navigation callbacks, message subscriptions and long-press actions all
 * end in. A shared Reloading flag keeps a second load from starting while one is in flight. Each
 * load fetches from AlbumProvider on a background task, then merges into the existing collections
 * on the main thread by album Id, adding, removing and replacing entries in place, and finally
 * derives the three section visibility flags from the list counts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Navigation;
using Garvirix.Helpers.Controls.Views;
using Garvirix.Models;
using Garvirix.Providers;
using Xamarin.Forms;

namespace Garvirix.ViewModels
{
    public class AlbumListPageViewModel : BaseVM, INavigationAware, IConfirmNavigation
    {
        private bool _isLoadingCollaborationAlbums;
        public bool IsLoadingCollaborationAlbums
        {
            get { return _isLoadingCollaborationAlbums; }
            set { SetProperty(ref _isLoadingCollaborationAlbums, value); }
        }
        public DelegateCommand<Album> AlbumSelected { get; set; }
        public DelegateCommand NewAlbum { get; set; }
        public DelegateCommand RefreshAlbums { get; set; }
        /// <summary>
        /// Albums holds the flat combined list from the last reload; the next three are the grouped
        /// lists the view binds to, and they are kept as the same instances and edited item by
        /// item.
        /// </summary>
        private ObservableCollection<Album> _albums = new ObservableCollection<Album>();
        private ObservableCollection<Album> _MyAlbums = new ObservableCollection<Album>();
        private ObservableCollection<Album> _SharedByMe = new ObservableCollection<Album>();
        private ObservableCollection<Album> _SharedAlbums = new ObservableCollection<Album>();
        private List<Album> _collaborativeAlbums = new List<Album>();
        /// <summary>
        /// Gates CanNavigate and CanGoBack; within this class it is only assigned false, in the
        /// constructor.
        /// </summary>
        private bool _isLoadingAlbums = false;
        /// <summary>
        /// Guards against overlapping reloads: set at the start of ReloadAlbum and cleared either
        /// at the end of the main-thread merge or by the faulted continuation.
        /// </summary>
        public bool Reloading = false;

        public ObservableCollection<Album> Albums
        {
            get { return _albums; }
            set { SetProperty(ref _albums, value); }
        }

        public ObservableCollection<Album> MyAlbums
        {
            get { return _MyAlbums; }
            set { SetProperty(ref _MyAlbums, value); }
        }
        public ObservableCollection<Album> SharedByMe
        {
            get { return _SharedByMe; }
            set { SetProperty(ref _SharedByMe, value); }
        }
        public ObservableCollection<Album> SharedAlbums
        {
            get { return _SharedAlbums; }
            set { SetProperty(ref _SharedAlbums, value); }
        }
        public List<Album> CollaborativeAlbums
        {
            get { return _collaborativeAlbums; }
            set { SetProperty(ref _collaborativeAlbums, value); }
        }
        public bool IsLoadingAlbums
        {
            get { return _isLoadingAlbums; }
            set { SetProperty(ref _isLoadingAlbums, value); }
        }
        /// <summary>
        /// These three flags are recomputed at the end of every reload from their list's count, so
        /// an empty section is hidden.
        /// </summary>
        bool _MyAlbumsIsVisible = false;
        public bool MyAlbumsIsVisible
        {
            get { return _MyAlbumsIsVisible; }
            set { SetProperty(ref _MyAlbumsIsVisible, value); }
        }
        bool _SharedByMeIsVisible = false;
        public bool SharedByMeIsVisible
        {
            get { return _SharedByMeIsVisible; }
            set { SetProperty(ref _SharedByMeIsVisible, value); }
        }
        bool _SharedWithMeIsVisible = false;
        public bool SharedWithMeIsVisible
        {
            get { return _SharedWithMeIsVisible; }
            set { SetProperty(ref _SharedWithMeIsVisible, value); }
        }
        bool IsSynchronizing = false;
        /// <summary>
        /// Debounces AlbumSelected so a double tap pushes only one page; cleared again in
        /// OnNavigatedTo when this page is shown once more.
        /// </summary>
        bool IsNavigating = false;

        /// <summary>
        /// Current user, read by every ownership filter in the merge and by OnLongPressClicked;
        /// refreshed in OnNavigatedTo and at the start of each background reload.
        /// </summary>
        public User User { get; set; }
        bool ShouldReload = false;


        public AlbumListPageViewModel(INavigationService navigationService)
       : base(navigationService)
        {
            this.IsLoadingAlbums = false;
            this.IsSynchronizing = false;
            this.ShouldReload = false;
            Reloading = false;
            // Opens the picture grid for the tapped album, passing its Id as a string, a null
            // permission and this view model as the callback parameter; later taps are ignored
            // until IsNavigating is reset.
            AlbumSelected = new DelegateCommand<Album>(obj =>
            {
                if (IsNavigating == false)
                {
                    IsNavigating = true;
                    ShouldReload = true;
                    NavigationParameters toPass = new NavigationParameters();
                    toPass.Add("albumId", obj.Id.ToString());
                    toPass.Add("permission", null);
                    toPass.Add("callback", this);
                    _navigation.NavigateAsync("AlbumPictureGridPage", toPass);
                }

            });
            NewAlbum = new DelegateCommand(() =>
            {
                _navigation.NavigateAsync("NewAlbumPage");
            });
            // Each of these messages triggers a full ReloadAlbum, and the payload is ignored
            // because the reload fetches every album again.
            MessagingCenter.Unsubscribe<Album, string>(this, "UpdatedAlbum");
            MessagingCenter.Subscribe<AlbumListPageViewModel>(this, "UpdatedAlbum", (arg1) =>
            {
                ReloadAlbum();
            });
            // Unsubscribing with the same sender and types before subscribing means a second
            // construction does not stack another handler on App.Messaging for this message.
            MessagingCenter.Unsubscribe<object, Guid>(App.Messaging, "UpdatedAlbum");
            MessagingCenter.Subscribe<object, Guid>(App.Messaging, "UpdatedAlbum", (obj, albumId) =>
            {
                ReloadAlbum();
            });
            MessagingCenter.Unsubscribe<Album, string>(this, "AlbumUpdate");
            MessagingCenter.Subscribe<Album, string>(this, "AlbumUpdate", (sender, albumid) =>
            {
                ReloadAlbum();
            });

            // Resetting the last sync before RefreshAll forces a full pull instead of an
            // incremental one. ReloadAlbum only starts a background task and returns, so the
            // spinner closes before the lists finish merging; HideLoading sits outside the try so
            // it runs on success and on failure.
            RefreshAlbums = new DelegateCommand(async () =>
            {
                UserDialogs.Instance.ShowLoading("Loading Albums");
                try
                {
                    await AlbumProvider.resetLastSync();
                    await RefreshProvider.RefreshAll();
                    ReloadAlbum();
                }
                catch (Exception)
                {
                    UserDialogs.Instance.Alert("Error fetching albums, please try again later", "Error");
                }
                UserDialogs.Instance.HideLoading();
            });
        }

        /// <summary>
        /// Prism calls this before leaving the page; returning false keeps the user here while
        /// IsLoadingAlbums is true.
        /// </summary>
        public bool CanNavigate(NavigationParameters parameters)
        {
            return !IsLoadingAlbums;
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            
            App.HideMenu();
        }

        /// <summary>
        /// async void because Prism calls it as an event; the user is awaited first so the
        /// ownership filters see a current Id. OnNavigatingTo has usually started a reload already,
        /// and while that one runs the Reloading guard turns this call into a no-op.
        /// </summary>
        public async void OnNavigatedTo(NavigationParameters parameters)
        {
            IsNavigating = false;
            User = await UserProvider.GetCurrentUser();
            App.HideMenu();
            ReloadAlbum();

        }
        /// <summary>
        /// A "goBackAgain" parameter pops this page straight away; the reload is still requested
        /// either way.
        /// </summary>
        public void OnNavigatingTo(NavigationParameters parameters)
        {
            if (parameters.ContainsKey("goBackAgain"))
            {
                _navigation.GoBackAsync();
            }
            ReloadAlbum();
        }
        /// <summary>
        /// Does nothing while another reload runs or while App.Active is false, so a request made
        /// in either state is dropped rather than queued.
        /// </summary>
        public void ReloadAlbum()
        {
            if (!Reloading && App.Active)
            {
                Reloading = true;
                // Loading runs off the UI thread. The ObservableCollections bound to the view are
                // changed only inside BeginInvokeOnMainThread, because collection-changed events
                // must be raised on the main thread. A fetch that throws never reaches the merge,
                // so the continuation clears the flag instead.
                Task.Run(async () =>
                {
                    User = await UserProvider.GetCurrentUser();
                    // Non-collaborative albums come first and collaborative ones are appended, so
                    // albs is the full fetched set that every pass below compares against.
                    List<Album> albs = await AlbumProvider.GetNonCollaborativeAlbums();
                    albs.AddRange(await AlbumProvider.GetCollaborativeAlbums());
                    Albums = new ObservableCollection<Album>(albs);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // Add pass: an owned non-collaborative album goes to MyAlbums, an
                            // owned collaborative one to SharedByMe, any album owned by someone
                            // else to SharedAlbums. An Id already present is skipped, so repeated
                            // reloads add no duplicates, and each add has its own try so one
                            // failure does not stop the loop.
                            foreach (Album album in albs.Where(a => a.IsOwner(User.Id) && !a.IsCollaborative))
                            {
                                try
                                {
                                    if (MyAlbums.FirstOrDefault(a => a.Id == album.Id) == null)
                                    {
                                        MyAlbums.Add(album);
                                    }
                                }
                                catch (Exception) { }
                            }
                            foreach (Album album in albs.Where(a => a.IsOwner(User.Id) && a.IsCollaborative))
                            {
                                try
                                {
                                    if (SharedByMe.FirstOrDefault(a => a.Id == album.Id) == null)
                                    {
                                        SharedByMe.Add(album);
                                    }
                                }
                                catch (Exception) { }
                            }
                            foreach (Album album in albs.Where(a => !a.IsOwner(User.Id)))
                            {
                                try
                                {
                                    if (SharedAlbums.FirstOrDefault(a => a.Id == album.Id) == null)
                                    {
                                        SharedAlbums.Add(album);
                                    }
                                }
                                catch (Exception) { }
                            }
                            // Removal iterates a ToList snapshot because removing from a
                            // collection while enumerating it throws. A MyAlbums entry is dropped
                            // when its Id is no longer fetched or it is now collaborative.
                            foreach (Album album in MyAlbums.ToList())
                            {
                                try
                                {
                                    if (albs.FirstOrDefault(a => a.Id == album.Id) == null || album.IsCollaborative)
                                    {
                                        MyAlbums.Remove(album);
                                    }
                                }
                                catch (Exception) { }
                            }
                            // SharedAlbums entries whose Id is no longer fetched are dropped, for
                            // example after leaving an album.
                            foreach (Album album in SharedAlbums.ToList())
                            {
                                try
                                {
                                    if (albs.FirstOrDefault(a => a.Id == album.Id) == null)
                                    {
                                        SharedAlbums.Remove(album);
                                    }
                                }
                                catch (Exception) { }
                            }
                            try
                            {
                                // Update pass for owned albums: an entry that became collaborative
                                // or deleted leaves MyAlbums. Otherwise it is replaced by the
                                // fresh object when cover photo, title or collaborative flag
                                // differ; the index assignment raises a Replace notification, so a
                                // title change from "Trip" to "Trip 2" on the same Id refreshes
                                // that one row in place. A null CoverPhoto or Title on the
                                // existing entry throws, and the outer catch then ends this pass
                                // for the remaining albums.
                                foreach (var album in albs.Where(a => a.IsOwner(User.Id)))
                                {
                                    var toUpdate = MyAlbums.FirstOrDefault(a => a.Id == album.Id);
                                    if (toUpdate != null)
                                    {
                                        if (album.IsCollaborative == true || album.IsDeleted == true)
                                        {
                                            MyAlbums.RemoveAt(MyAlbums.IndexOf(toUpdate));
                                        }
                                        else
                                            if (
                                                toUpdate.CoverPhoto.Equals(album.CoverPhoto) == false ||
                                                toUpdate.Title.Equals(album.Title) == false ||
                                                (toUpdate.IsCollaborative != album.IsCollaborative)
                                                )
                                        {
                                            MyAlbums[MyAlbums.IndexOf(toUpdate)] = album;
                                        }
                                    }
                                }
                            }
                            catch (Exception e) { }
                            try
                            {
                                // Albums shared with the user are only refreshed here, never
                                // removed; removal happened in the pruning pass above.
                                foreach (var album in albs.Where(a => !a.IsOwner(User.Id)))
                                {
                                    var toUpdate = SharedAlbums.FirstOrDefault(a => a.Id == album.Id);
                                    if (toUpdate != null)
                                    {
                                        if (
                                          toUpdate.CoverPhoto.Equals(album.CoverPhoto) == false ||
                                            toUpdate.Title.Equals(album.Title) == false ||
                                            (toUpdate.IsCollaborative != album.IsCollaborative)
                                            )
                                        {
                                            SharedAlbums[SharedAlbums.IndexOf(toUpdate)] = album;
                                        }
                                    }
                                }
                            }
                            catch (Exception e) { }
                            try
                            {
                                // SharedByMe entries leave the list when the album is no longer
                                // collaborative or is deleted, and are replaced when cover photo
                                // or title change.
                                foreach (var album in albs.Where(a => a.IsOwner(User.Id)))
                                {
                                    var toUpdate = SharedByMe.FirstOrDefault(a => a.Id == album.Id);
                                    if (toUpdate != null)
                                    {
                                        if (album.IsCollaborative == false || album.IsDeleted == true)
                                        {
                                            SharedByMe.RemoveAt(SharedByMe.IndexOf(toUpdate));
                                        }
                                        else if (toUpdate.CoverPhoto.Equals(album.CoverPhoto) == false ||
                                                toUpdate.Title.Equals(album.Title) == false)
                                        {
                                            SharedByMe[SharedByMe.IndexOf(toUpdate)] = album;
                                        }
                                    }
                                }
                            }
                            catch (Exception e) { }
                        }
                        catch (Exception) { }

                        // Reloading is cleared only here, after the merge, so a reload requested
                        // while the merge is still queued on the main thread is dropped.
                        MyAlbumsIsVisible = (MyAlbums.Count() > 0);
                        SharedByMeIsVisible = (SharedByMe.Count() > 0);
                        SharedWithMeIsVisible = (SharedAlbums.Count() > 0);
                        Reloading = false;
                    });
                }).ContinueWith(t => Reloading = false, TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Builds an action sheet with a single option: "Leave Album" for an album owned by someone
        /// else, "Delete Album" for one the user owns. Both ask for confirmation first, and Cancel
        /// has no action. Reads User.Id, so User must already be loaded.
        /// </summary>
        public void OnLongPressClicked(Album album)
        {
            List<ActionSheetOption> options = new List<ActionSheetOption>();
            if (!album.IsOwner(User.Id))
            {
                options.Add(new ActionSheetOption("Leave Album", async () =>
                {
                    if (await UserDialogs.Instance.ConfirmAsync("Are you sure you want to leave"))
                    {
                        await AlbumProvider.LeaveAlbum(album);
                        ReloadAlbum();
                    }

                }, null));
            }
            else
            {
                options.Add(new ActionSheetOption("Delete Album", async () =>
                {
                    if (await UserDialogs.Instance.ConfirmAsync("Are you sure you want to delete"))
                    {
                        await DeleteAlbum(album);
                    }
                }, null));
            }
            UserDialogs.Instance.ActionSheet(new ActionSheetConfig()
            {
                Title = "Album Options",
                Cancel = new ActionSheetOption("Cancel", null, null),
                Options = options
            });

        }
        /// <summary>
        /// AlbumProvider.DeleteAlbum reports success as a bool: false shows an alert, true starts a
        /// background reload, and an exception shows its own alert. Each path hides the loading
        /// dialog.
        /// </summary>
        async Task DeleteAlbum(Album album)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Deleting Album");
                if (!await AlbumProvider.DeleteAlbum(album, true))
                {
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.Alert("We had a problem deleting this album", "Oops!");
                }
                else
                {
                    ReloadAlbum();
                    UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception e)
            {
                UserDialogs.Instance.Alert("Error while deleting Image", "Error Message");
                UserDialogs.Instance.HideLoading();
            }
            // After the provider call, whatever its result, the album is removed locally from the
            // first list holding its Id, checked in the order SharedByMe, MyAlbums, SharedAlbums,
            // so the row disappears at once rather than waiting for the background reload.
            if (SharedByMe.FirstOrDefault(a => a.Id.Equals(album.Id)) != null)
            {
                SharedByMe.RemoveAt(SharedByMe.IndexOf(SharedByMe.FirstOrDefault(a => a.Id.Equals(album.Id))));
            }
            else if (MyAlbums.FirstOrDefault(a => a.Id.Equals(album.Id)) != null)
            {
                MyAlbums.RemoveAt(MyAlbums.IndexOf(MyAlbums.FirstOrDefault(a => a.Id.Equals(album.Id))));
            }
            else if (SharedAlbums.FirstOrDefault(a => a.Id.Equals(album.Id)) != null)
            {
                SharedAlbums.RemoveAt(SharedAlbums.IndexOf(SharedAlbums.FirstOrDefault(a => a.Id.Equals(album.Id))));
            }
        }
        /// <summary>
        /// Brings Albums in line with the non-collaborative fetch and CollaborativeAlbums in line
        /// with the collaborative fetch: it adds fetched items that are missing, then removes held
        /// items that were not fetched, iterating snapshots. Matching uses Contains, so it depends
        /// on Album's equality rather than on Id.
        /// </summary>
        async Task CompareChanges()
        {
            var albs = await AlbumProvider.GetNonCollaborativeAlbums();
            var collab = await AlbumProvider.GetCollaborativeAlbums();
            foreach (var alb in albs)
            {
                if (Albums.Contains(alb) == false)
                {
                    Albums.Add(alb);
                }
            }
            foreach (var alb in collab)
            {
                if (CollaborativeAlbums.Contains(alb) == false)
                {
                    CollaborativeAlbums.Add(alb);
                }

            }

            foreach (var alb in Albums.ToList())
            {
                if (albs.Contains(alb) == false)
                {
                    Albums.Remove(alb);
                }
            }

            foreach (var alb in CollaborativeAlbums.ToList())
            {
                if (collab.Contains(alb) == false)
                {
                    CollaborativeAlbums.Remove(alb);
                }
            }
        }
        /// <summary>
        /// Same gate as CanNavigate: back navigation is refused while IsLoadingAlbums is true.
        /// </summary>
        public bool CanGoBack()
        {
            return !IsLoadingAlbums;
        }


    }

}
