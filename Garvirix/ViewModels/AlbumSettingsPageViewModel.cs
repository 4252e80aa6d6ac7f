/*
 * Backs an album settings page that lists who shares an album. ReloadCollaborators fetches the
 * album, its invite records and its accepted users, then merges them into Collaborators as
 * InviteTemp rows, with users first and pending invites after. RemoveCommand deletes one row on
 * the server and drops it from both Collaborators and InvitedCollaborators. When the last row
 * goes, it turns the album's collaborative flag off and broadcasts "UpdatedAlbum", which the
 * constructor's subscription answers with another reload. OnNavigatingTo captures the album id and
 * starts the first reload, and SaveCommand pushes the settings to the server and the local store
 * before going back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using Akavache;
using Newtonsoft.Json.Linq;
using Plugin.Permissions;
using Plugin.Share;
using Plugin.Media;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Garvirix.Models;
using Xamarin.Forms;
using Plugin.Contacts;
using Plugin.Contacts.Abstractions;
using Acr.UserDialogs;
using System.Threading.Tasks;

namespace Garvirix.ViewModels
{
	/// <summary>
	/// One row of the collaborator list, wrapping either an accepted User or a pending Collaborator
	/// invite; ReloadCollaborators sets only one of the two, and if both were set the User side
	/// would win for name, email, image and Type.
	/// </summary>
	public class InviteTemp
	{
		public Collaborator Collaborator { get; set; }
		public User User { get; set; }

		public string FullName
		{
			get
			{
				// A pending invite has no User, so the name and the image fall back to empty
				// strings rather than null.
				if (!IsUser)
				{
					return "";
				}

				return User.FullName;
			}
		}

		public string Email
		{
			get
			{
				if (!IsUser)
				{
					return Collaborator.Email;
				}

				return User.Email;
			}
		}

		public string Image
		{
			get
			{
				if (!IsUser)
				{
					return "";
				}

				return User.Image;
			}
		}

		public bool IsUser
		{
			get
			{
				return User != null;
			}
		}

		public bool IsCollaborator
		{
			get
			{
				return Collaborator != null;
			}
		}

		public string Type
		{
			get
			{
				if (IsUser)
				{
					return "User";
				}

				return "Collaborator";
			}
		}

		public string InvitedAt
		{
			// Only invite records carry an invite time; it is converted to local time and
			// formatted with the "D" long-date pattern, and a row without an invite shows "?".
			get
			{
				if (!IsCollaborator)
				{
					return "?";
				}

				return Collaborator.InvitedAt.ToLocalTime().ToString("D");
			}
		}
	}
	public class AlbumSettingsPageViewModel : BaseVM, INavigationAware,  INavigatedAware, INavigatingAware, IDestructible
    {
		bool _isCollab = false;
        public bool IsCollaborative
        {
            get { return _isCollab; }
            set { SetProperty(ref _isCollab, value); }
        }

        bool _loading = false;
        public bool Loading
        {
            get { return _loading; }
            set { SetProperty(ref _loading, value); }
        }

        /// <summary>
        /// Every place that sets Loading keeps this as its inverse, so views can bind to either
        /// flag without a converter.
        /// </summary>
        bool _notloading = false;
        public bool NotLoading
        {
            get { return _notloading; }
            set { SetProperty(ref _notloading, value); }
        }

        List<User> _acceptCollaborators;
        public List<User> AcceptCollaborators
		{
			get { return _acceptCollaborators; }
            set { SetProperty(ref _acceptCollaborators, value); }
        }

		/// <summary>
		/// Holds the invites whose status is "invited" or "accepted"; it stays null until the first
		/// reload finishes, and both RemoveCommand and InviteCommand read it.
		/// </summary>
		List<Collaborator> _invitedCollaborators = null;
        public List<Collaborator> InvitedCollaborators
		{
			get { return _invitedCollaborators; }
            set { SetProperty(ref _invitedCollaborators, value); }
        }

        public Album _album = null;
        public Album Album
		{
			get { return _album; }
            set { SetProperty(ref _album, value); }
        }

		/// <summary>
		/// Each reload clears and refills this same collection instead of replacing it, so bindings
		/// keep pointing at one object.
		/// </summary>
		ObservableCollection<InviteTemp> _collaborators = new ObservableCollection<InviteTemp>();
		public ObservableCollection<InviteTemp> Collaborators 
		{
			get { return _collaborators; }
            set { SetProperty(ref _collaborators, value); }
        }

		public DelegateCommand InviteCommand { get; set; }
        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand<InviteTemp> RemoveCommand { get; set; }

        public string AlbumId { get; set; } // Pulled from navigation params

        public AlbumSettingsPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            AcceptCollaborators = new List<User>();

            // Any album update, including the one this page sends itself when the last
            // collaborator is removed, reloads the list.
            // Subscribed as this view model, so Destroy removes this subscription alone.
            MessagingCenter.Subscribe<object, Album>(this, "UpdatedAlbum", (arg1, album) => {
                ReloadCollaborators();
            });
            

            // Opens the invite page for this album in "collab" mode and hands it the current
            // invite list; the album id comes from Album, which the reload sets.
            InviteCommand = new DelegateCommand(async () =>
            {
                var nav = new NavigationParameters();
                nav.Add("albumId", Album.Id.ToString());
                nav.Add("type", "collab");
                nav.Add("InvitedCollaborators", InvitedCollaborators);
                await _navigation.NavigateAsync("SharedInvitePage", nav);
            });

            // Asks for confirmation first, worded by whether the row is a pending invite or an
            // accepted user; declining either dialog leaves everything unchanged.
            RemoveCommand = new DelegateCommand<InviteTemp>(async (arg) =>
            {
                if(arg.IsCollaborator)
                {
                    if (!await UserDialogs.Instance.ConfirmAsync(string.Format("Are you sure you want to cancel invite for {0}", arg.Email))) return;
                }
                if(arg.IsUser)
                {
                    if (!await UserDialogs.Instance.ConfirmAsync(string.Format("Are you sure you want to remove {0}", arg.FullName))) return;
                }

                UserDialogs.Instance.ShowLoading("Removing");

                // Pending invites are removed by invite id in the URL and accepted users by email
                // in the body, and the local InvitedCollaborators entry is matched the same way,
                // by id or by email.
                if(arg.IsCollaborator)
                {
                    var res = await NetworkProvider.Post(string.Format("collaborators/rm/{0}", arg.Collaborator.Id), new { email = arg.Email, albumId = Album.Id });
                    var item = InvitedCollaborators.FirstOrDefault((a) => a.Id == arg.Collaborator.Id);
                    if (item != null) InvitedCollaborators.Remove(item);
                } else {
                    var res = await NetworkProvider.Post("collaborators/rm", new { email = arg.Email, albumId = Album.Id });
                    var item = InvitedCollaborators.FirstOrDefault((a) => a.Email == arg.Email);
                    if (item != null) InvitedCollaborators.Remove(item);
                }

                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert("Removed Collaborator");


                
                // The row is dropped locally after the server call, without waiting for a reload.
                this.Collaborators.Remove(arg);

                // With no rows left nobody shares the album, so the stored album is fetched fresh,
                // marked non-collaborative and saved before the broadcast.
                if(this.Collaborators.Count == 0)
                {
                    var album = await AlbumProvider.GetAlbum(Album.Id.ToString());
                    album.IsCollaborative = false;
                    await AlbumProvider.UpdateAlbum(album);

                    MessagingCenter.Send<object, Album>(App.Messaging, "UpdatedAlbum", album);
                }
            });

            SaveCommand = new DelegateCommand(async () => // Save the changes, go to local, go back a page
            {
                UserDialogs.Instance.ShowLoading("Saving Album Settings");

                // Only permission, collaborative flag and title go to the server; the full local
                // copy is then saved through AlbumProvider.
                var result = await NetworkProvider.Post<JObject>(string.Format("albums/{0}", Album.Id), new
                {
                    Permission = Album.Permission,
                    IsCollaborative = Album.IsCollaborative,
                    Title = Album.Title
                });

                UserDialogs.Instance.HideLoading();

                await AlbumProvider.SaveAlbum(Album);

                await Task.Run(() =>
                {
                    UserDialogs.Instance.ShowLoading("Data Saved successfully");
                    UserDialogs.Instance.HideLoading();
                });

                // The previous page receives both the album id and the edited Album object under
                // "UpdatedAlbum".
                var navigationParams = new NavigationParameters();
                navigationParams.Add("albumId", Album.Id.ToString());
                navigationParams.Add("UpdatedAlbum", Album);
                UserDialogs.Instance.HideLoading();
                await _navigation.GoBackAsync(navigationParams);
            });
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            App.HideMenu();
        }

        /// <summary>
        /// Removes the "UpdatedAlbum" handler registered in the constructor, so a discarded view
        /// model no longer reloads on album updates.
        /// </summary>
        public void Destroy()
        {
            MessagingCenter.Unsubscribe<object, Album>(this, "UpdatedAlbum");
        }

        public void OnNavigatedTo(NavigationParameters parameters) {

    	}

		public void OnNavigatingTo(NavigationParameters parameters)
		{
            // AlbumId is taken only once: after it is set, later navigations to this page return
            // here without reloading.
            if (!String.IsNullOrEmpty(AlbumId))
            {
                return;
            }

            if (parameters != null)
            {
                if (parameters["albumId"] != null)
                {
                    AlbumId = (string)parameters["albumId"];
                }
            }

            if (String.IsNullOrEmpty(AlbumId))
            {
                return;
            }

			// Queued on the UI thread, which the bound Collaborators list needs; it is not awaited,
			// so navigation is not held up by the network calls.
			Device.BeginInvokeOnMainThread(async () => {
                await ReloadCollaborators();
			});
		}

        public async Task ReloadCollaborators()
        {
            // Guards against overlapping reloads; the flag is cleared at the end of a pass, or
            // when building the list fails.
            if (Loading) return;
            Loading = true;
            NotLoading = !Loading;

			// The three fetches run one after another, and the album is assigned before the rows
			// are cleared.
			Album = await AlbumProvider.GetAlbum(AlbumId);
            var cs = await NetworkProvider.Get<List<Collaborator>>(string.Format("collaborators?albumId={0}", AlbumId));
            var us = await NetworkProvider.Get<List<User>>(string.Format("collaborators/getMyAlbumCollaborators/{0}", AlbumId));

            Collaborators.Clear();

            try {
                // Accepted users are added first, and each add has its own try block so one
                // failing row does not stop the rest.
                foreach (var it in us)
                {
                    try
                    {
                        Collaborators.Add(new InviteTemp() { User = it });
                    } catch (Exception e) {
            
                    }
                }

                // Only invites still in "invited" status that have an email become rows; accepted
                // invites are left out of the rows but kept in InvitedCollaborators below.
                foreach (var item in cs.Where((a) => a.Status == "invited"))
                {
                    if (!string.IsNullOrEmpty(item.Email))
                    {
                        Collaborators.Add(new InviteTemp() { Collaborator = item });
                    }
                }

                // Clearing the flag and publishing InvitedCollaborators are queued on the UI
                // thread, so Loading can still read true briefly after the rows are filled.
                Device.BeginInvokeOnMainThread(() => {
                    Loading = false;
                    NotLoading = !Loading;
                    this.InvitedCollaborators = cs.Where((a) => a.Status == "invited" || a.Status == "accepted").ToList();
                });
        
            } catch (Exception e) { 
                // A failed fetch leaves null lists; the flag is cleared so later reloads still run.
                Loading = false;
                NotLoading = !Loading;
            }
        }
    }
}
