/*
 * Lets the user pick a device contact and send it an invite. When the page is shown, a background
 * task asks for contacts permission and loads every contact that has a display name into
 * allcontacts. It then fills SearchContacts with the contacts that have a first name and a phone,
 * sorted by last name. Each change to SearchQuery refilters allcontacts into SearchContacts.
 * Selecting a contact dismisses the keyboard on iOS, and InviteCommand posts one of its numbers
 * and goes back on success.
 */
using System;
using System.Collections.Generic;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Garvirix.Models;
using Acr.UserDialogs;
using System.Collections.ObjectModel;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Plugin.Settings;
using System.Linq;
using Plugin.Contacts.Abstractions;
using Plugin.Contacts;
using System.Threading.Tasks;

namespace Garvirix.ViewModels
{
	public class FriendInvitePageViewModel : BaseVM, INavigationAware, INavigatedAware, INavigatingAware
    {
		/// <summary>
		/// The setter refilters on every assignment, including the constructor's initial empty
		/// string.
		/// </summary>
		public string SearchQuery { get { return _searchQuery; } set { SetProperty(ref _searchQuery, value); SearchForContact(); } }
		public ObservableCollection<Contact> SearchContacts { get { return _searchContacts; } set { SetProperty(ref _searchContacts, value); } }
		public Contact SelectedContact { get { return _selectedContact; } set { SetProperty(ref _selectedContact, value); OnContactSelected(); } }

		public DelegateCommand InviteCommand { get; set; }
		public DelegateCommand CloseModalCommand { get; private set; }

		string _searchQuery;
		ObservableCollection<Contact> _searchContacts;
		Contact _selectedContact;
		/// <summary>
		/// Full contact list that every search filters, filled in OnNavigatedTo.
		/// </summary>
		IList<Contact> allcontacts;

		public FriendInvitePageViewModel(INavigationService navigationService) : base(navigationService)
		{
			// Must be set before SearchQuery below, because the SearchQuery setter reads
			// allcontacts.
			allcontacts = new List<Contact>();
			SearchQuery = "";
			SearchContacts = new ObservableCollection<Contact>();
			SelectedContact = null;

			InviteCommand = new DelegateCommand(async () => {
				string number = "";
				// A contact without a phone number has nothing to invite.
				if (SelectedContact.Phones.Count == 0)
					return;
				// With several numbers the user picks one; cancelling the sheet returns the
				// "Cancel" text, and then nothing is sent.
				if (SelectedContact.Phones.Count > 1)
				{
					number = await UserDialogs.Instance.ActionSheetAsync("Select a phone number", "Cancel", null, null, SelectedContact.Phones.Select(arg => arg.Number).ToArray());
					if (number == "Cancel")
						return;
				}
				else
				{
					// Picks the only number.
					number = SelectedContact.Phones[0].Number;
				}

				// The chosen number is posted as stored, with any brackets or spaces it holds, and
				// the bool result picks the toast.
				bool result = await NetworkProvider.Post("relationships/invite", new
				{
					reciever = number
				});

				if (result)
				{
					UserDialogs.Instance.ShowSuccess("Invite sent", 2000);
					// Navigation is queued on the main thread and starts right after the toast is
					// shown, not after its 2000 ms.
					Device.BeginInvokeOnMainThread(async () => {
						await _navigation.GoBackAsync();
					});
				}
				else
				{
					UserDialogs.Instance.ShowError("There was an error sending the invite", 2000);
				}
			});

			CloseModalCommand = new DelegateCommand(async () => {
				await navigationService.GoBackAsync();
			});
		}

		/// <summary>
		/// Only iOS dismisses the keyboard, through the platform IKeyboardService resolved by
		/// DependencyService.
		/// </summary>
		void OnContactSelected()
		{
			if (Device.RuntimePlatform == Device.iOS)
			{
				DependencyService.Get<IKeyboardService>().DismissKeyboard();
			}
		}

		#region INavigated
		public void OnNavigatedFrom(NavigationParameters parameters)
		{
			App.HideMenu();
		}

		/// <summary>
		/// The loading runs on a thread-pool task that is not awaited, so the page appears without
		/// waiting for the permission prompt or the contact read.
		/// </summary>
		public async void OnNavigatedTo(NavigationParameters parameters)
		{
			var p = Task.Run(async () => {
				// Any failure in the permission request or the contact read is swallowed. This
				// leaves allcontacts as it was, which is an empty list on a first visit.
				try
				{
					if (await CrossContacts.Current.RequestPermission())
					{
						CrossContacts.Current.PreferContactAggregation = false;
						if (CrossContacts.Current.Contacts != null)
						{
							allcontacts = CrossContacts.Current.Contacts.ToList();
						}
					}
				}
				catch (Exception)
				{

				}

				// Dropping contacts without a DisplayName keeps the search's DisplayName.ToLower
				// call from meeting null.
				allcontacts = allcontacts.Where(arg => arg.DisplayName != null).ToList();
				if(allcontacts != null)
				{
					// The first list is stricter than the search results: it needs a first name
					// and at least one phone.
					SearchContacts = new ObservableCollection<Contact>(allcontacts.Where(arg => !string.IsNullOrEmpty(arg.FirstName) && arg.Phones.Count > 0).OrderBy(arg => arg.LastName));
				}
			});
		}

		private void SearchForContact()
		{
			// An empty query shows all of allcontacts, without the first-name and phone filter
			// used on load.
			if (!string.IsNullOrEmpty(SearchQuery))
			{
				//lookup the contact
				var found = allcontacts.Where(arg => arg.DisplayName.ToLower().Contains(SearchQuery.ToLower()) || arg.Phones.Any(arg1 => arg1.Number.Replace("(", "").Replace(")", "").Replace(" ", "").Replace("-", "").Contains(SearchQuery)));
				SearchContacts = new ObservableCollection<Contact>(found);
			}
			else
			{
				SearchContacts = new ObservableCollection<Contact>(allcontacts);
			}
		}

		public void OnNavigatingTo(NavigationParameters parameters)
		{

		}
        #endregion
    }
}
