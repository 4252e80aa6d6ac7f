/*
 * Loads the device's contacts that have email addresses, filters them by search text, and emails
 * an invite for the chosen entry, either as a friend or as an album collaborator depending on the
 * "type" navigation parameter. OnNavigatingTo reads type, albumId and any already-invited
 * collaborators, LoadContacts fills GarvirixContacts from the device and marks known invitees, and
 * SearchForContact projects that list into SearchContacts for the view. The type and albumId
 * fields are shared with both commands, so navigation must set them before either command runs.
 * Every change to SearchQuery reruns the filter.
 */
namespace Garvirix.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Garvirix.Models;
    using Plugin.Contacts.Abstractions;
    using Plugin.Contacts;
    using Prism.Commands;
    using Prism.Navigation;
    using Acr.UserDialogs;
    using Xamarin.Forms;

    public class SharedInvitePageViewModel : BaseVM, INavigationAware
    {
        string _searchQuery;
        /// <summary>
        /// The setter calls SearchForContact on every assignment, not only when the value changes,
        /// so each keystroke rebuilds SearchContacts from GarvirixContacts.
        /// </summary>
        public string SearchQuery
        {
            get
            {
                return _searchQuery;
            }
            set
            {
                SetProperty(ref _searchQuery, value);
                SearchForContact();
            }
        }
        ObservableCollection<GarvirixContact> _searchContacts;
        /// <summary>
        /// Each search assigns a new collection rather than editing this one, so the setter raises
        /// the change notification.
        /// </summary>
        public ObservableCollection<GarvirixContact> SearchContacts
        {
            get
            {
                return _searchContacts;
            }
            set
            {
                SetProperty(ref _searchContacts, value);
            }
        }

        Contact _selectedContact;
        /// <summary>
        /// Selecting a contact only dismisses the keyboard; sending goes through InviteCommand.
        /// </summary>
        public Contact SelectedContact
        {
            get
            {
                return _selectedContact;
            }
            set
            {
                SetProperty(ref _selectedContact, value);
                OnContactSelected();
            }
        }
        public DelegateCommand CloseCommand
        {
            get; private set;
        }

        public DelegateCommand<GarvirixContact> InviteCommand { get; set; }
        public DelegateCommand CloseModalCommand { get; private set; }

        /// <summary>
        /// Master list with one entry per email address, so a contact with two addresses appears
        /// twice; LoadContacts appends to it without clearing it.
        /// </summary>
        public ObservableCollection<GarvirixContact> GarvirixContacts = new ObservableCollection<GarvirixContact>();
        /// <summary>
        /// Replaced from the navigation parameter when one is passed; used to mark contacts and to
        /// detect a repeat invite by email.
        /// </summary>
        public List<Collaborator> InvitedCollaborators = new List<Collaborator>();

        /// <summary>
        /// One email address of a device contact; LoadContacts sets only Email and Name, so Display
        /// falls back to Email for those entries.
        /// </summary>
        public class GarvirixContact
        {
            public string Phone;
            public string Email;
            public string Name { get; set; }
            public bool IsInvited { get; set; }
            /// <summary>
            /// Prefers Phone, then Email, then "?"; SearchForContact also matches the query against
            /// this value.
            /// </summary>
            public string Display
            {
                get
                {
                    if (!string.IsNullOrEmpty(Phone))
                    {
                        return Phone;
                    }
                    if (!string.IsNullOrEmpty(Email))
                    {
                        return Email;
                    }
                    return "?";
                }
            }
            /// <summary>
            /// Stays "none" until InviteCommand sets "invited" or LoadContacts copies a
            /// collaborator's Status.
            /// </summary>
            public string InviteStatus { get; set; } = "none";
        }

		public SharedInvitePageViewModel(INavigationService navigationService) : base(navigationService)
        {
            // Assigning the query here already runs SearchForContact on the empty master list, so
            // SearchContacts starts as an empty collection rather than null.
            SearchQuery = "";
            SelectedContact = null;
            InviteCommand = new DelegateCommand<GarvirixContact>(async (obj) =>
            {

                if (obj.IsInvited || InvitedCollaborators.FirstOrDefault(a => !string.IsNullOrEmpty(a.Email) && a.Email.Equals(obj.Email, StringComparison.OrdinalIgnoreCase)) != null)
                {
                    if (!await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(string.Format("You've Already Invited {0}", obj.Email), "Heads Up", "Resend"))
                    {
                        return;
                    }
                }
                // The flag is set before the request is sent, based on the entry's state when the
                // command started.
                if (!obj.IsInvited)
                {
                    // The no-match entry from the search is not in GarvirixContacts, so its index
                    // is -1 and nothing is flagged.
                    var ind = GarvirixContacts.IndexOf(obj);
                    if (ind > -1)
                    {
                        GarvirixContacts[ind].InviteStatus = "invited";
                        GarvirixContacts[ind].IsInvited = true;
                    }
                }
                // Stays false when type is neither "friends" nor "collab", so such a call ends at
                // the error message.
                bool success = false;

                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Sending Invite Email");

                // If the invite type is friends (add friends from the menu) then
                // call the relationships endpoint.  If the invite type is collab (invite a collab from a
                // shared album) then call the collaborators endpoint.
                if (type == "friends")
                {
                    success = await NetworkProvider.Post("relationships/inviteEmail", new { email = obj.Email });
                }
                else if (type == "collab")
                {

                    try
                    {
                        success = await NetworkProvider.Post("collaborators/inviteEmail", new { name = obj.Name, email = obj.Email, albumId = albumId });
                        // After the invite post, the album is fetched, marked collaborative, saved
                        // and broadcast as "UpdatedAlbum"; these steps run whatever the post
                        // returned, and if one throws, success keeps the value already assigned.
                        var album = await AlbumProvider.GetAlbum(albumId);
                        album.IsCollaborative = true;
                        await AlbumProvider.UpdateAlbum(album);
                        MessagingCenter.Send<object, Album>(App.Messaging, "UpdatedAlbum", album);
                    }
                    catch (Exception ex)
					{

                    }
                }
                // Reached on both branches, including after an exception in the collab steps, so
                // the loading indicator is always hidden.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();

                if (success)
                {
                    // The confirmation and the navigation back are queued on the main thread, and
                    // the page closes only after the alert is dismissed.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Invite Has Been Emailed!", "Sent");
                        await _navigation.GoBackAsync();
                    });
                }
                else
                {
                    UserDialogs.Instance.ShowError("There was an error sending the invite");
                }
            });

            // For collab the albumId is passed back to the previous page; other types go back with
            // no parameters.
            CloseModalCommand = new DelegateCommand(async () =>
            {
                if (type == "collab")
                {
                    var parameters = new NavigationParameters();
                    parameters.Add("albumId", albumId);
                    await navigationService.GoBackAsync(parameters);
                }
                else
                {
                    await navigationService.GoBackAsync(null);
                }
            });
		}

        /// <summary>
        /// Keyboard dismissal goes through the platform IKeyboardService and runs only on iOS.
        /// </summary>
        void OnContactSelected()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                DependencyService.Get<IKeyboardService>().DismissKeyboard();
            }
        }
        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            App.HideMenu();
        }

        public async void OnNavigatedTo(NavigationParameters parameters)
        {          
        }
        /// <summary>
        /// Set in OnNavigatingTo and read by both commands; albumId is read only for the collab
        /// type.
        /// </summary>
        string type;
        string albumId;
        public async void OnNavigatingTo(NavigationParameters parameters)
        {
            // Once albumId is set, later navigations return at once, so a collab page loads
            // contacts once per instance; for other types albumId stays null and the body runs
            // each time.
            if (!string.IsNullOrEmpty(albumId))
            {
                return;
            }
            type = (string)parameters["type"];
            if (type == "collab")
            {
                albumId = (string)parameters["albumId"];
            }
            // Must be read before LoadContacts, which uses it to mark already-invited contacts.
            if (parameters.ContainsKey("InvitedCollaborators"))
			{
                InvitedCollaborators = (List<Collaborator>)parameters["InvitedCollaborators"];
            }
            // Loading first and searching afterwards makes SearchContacts reflect both the
            // contacts and the current query.
            await LoadContacts();
            SearchForContact();
        }

        void SearchForContact()
        {
            try
            {
                // An empty query shows every contact ordered by name.
                if (string.IsNullOrEmpty(SearchQuery))
                {
                    SearchContacts = new ObservableCollection<GarvirixContact>(GarvirixContacts.OrderBy(a => a.Name).ToArray());
                    return;
                }
                // Otherwise the lowercased query is matched as a substring of the lowercased name
                // or display value.
                var lowerSearch = SearchQuery.ToLower();
                try
                {
                    SearchContacts = new ObservableCollection<GarvirixContact>(GarvirixContacts.Where(a =>
                                                         (!string.IsNullOrEmpty(a.Name) && a.Name.ToLower().Contains(lowerSearch)) ||
                                                         (!string.IsNullOrEmpty(a.Display) && a.Display.ToLower().Contains(lowerSearch))
                                                        ).OrderBy(a => a.Name));
                }
                catch (Exception ex)
                {

                }
                if (SearchContacts.Count() == 0)
                {
                    SearchContacts = new ObservableCollection<GarvirixContact>();
                    SearchContacts.Add(new GarvirixContact()
                    {
                        Name = "",
                        Email = SearchQuery
                    });
                }
            }
            catch (Exception ex)
            {

            }
        }


        public async Task<bool> LoadContacts()
        {
            try
            {
                // If permission is refused, nothing is loaded and the method returns false.
                if (await CrossContacts.Current.RequestPermission())
                {
                    CrossContacts.Current.PreferContactAggregation = false;
                    if (CrossContacts.Current.Contacts != null)
                    {
                        foreach (var contact in CrossContacts.Current.Contacts)
                        {
                            // Contacts without email addresses are skipped.
                            if (contact.Emails.Any())
                            {
                                // An entry without an address has nothing to invite.
                                foreach (var email in contact.Emails.Where(e => e.Address != null))
                                {
                                    var sc = new GarvirixContact()
                                    {
                                        Email = email.Address.Trim().ToLower(),
                                        Name = contact.DisplayName
                                    };

                                    var invitedCollaborator = InvitedCollaborators.FirstOrDefault(a => a.Email != null && a.Email.ToLower().Equals(sc.Email));
                                    if (invitedCollaborator != null)
                                    {
                                        sc.IsInvited = true;
                                        sc.InviteStatus = invitedCollaborator.Status;
                                    }

                                    GarvirixContacts.Add(sc);
                                }
                            }
                        }
                    }
                    // True once permission is granted, even if no contacts were added.
                    return true;
                }
            }
            catch (Exception ex)
            {

            }
            // Reached when permission is refused or loading threw.
            return false;
        }
    }
}
