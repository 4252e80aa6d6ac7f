/*
 * Lets the user pick a print type for an album and order it. SelectOrderType sets OrderType, whose
 * setter refreshes the derived flags the view binds to, and OrderAlbumCommand opens a checkout web
 * page for the album in the browser. The album arrives as the "album" navigation parameter.
 * Closing returns to the previous page with the album id, and so does the address-based order in
 * AlbumOrdered.
 */
using System;
using System.Reactive.Linq;
using Akavache;
using Plugin.Share;
using Prism.Commands;
using Prism.Navigation;
using Garvirix.Models;
using Xamarin.Forms;
using Acr.UserDialogs;
using System.Threading.Tasks;

namespace Garvirix.ViewModels
{
	public class OrderAlbumPageViewModel : BaseVM, INavigationAware, INavigatedAware, INavigatingAware
	{
		Album _album;
		public Album Album
		{
			get { return _album; }
			set { SetProperty(ref _album, value); }
		}

		string _orderType;
		public string OrderType
		{
			get { return _orderType; }
            // FourBySixSelected, FlipBookSelected and Selected are computed from OrderType, so
            // each change must raise their notifications here.
            set { 
                SetProperty(ref _orderType, value);
                OnPropertyChanged("FourBySixSelected");
                OnPropertyChanged("FlipBookSelected");
                OnPropertyChanged("Selected");
            }
		}

        public bool Selected
        {
            get
            {
                return !string.IsNullOrEmpty(OrderType);
            }
        }

        string _street;
        public string Street
		{
			get { return _street; }
			set { SetProperty(ref _street, value); }
		}

		string _state;
		public string State
		{
			get { return _state; }
			set { SetProperty(ref _state, value); }
		}

		string _zip;
		public string Zip
		{
			get { return _zip; }
			set { SetProperty(ref _zip, value); }
		}


		string _city;
		public string City
		{
			get { return _city; }
			set { SetProperty(ref _city, value); }
		}

        /// <summary>
        /// Set while an order is in progress so that repeated taps are ignored.
        /// </summary>
        bool isOrdering;

		/// <summary>
		/// Reads App.inAppPurchaseEnabled on each get, and no change notification is raised for it.
		/// </summary>
		public bool PurchaseEnabled
		{
			get { return App.inAppPurchaseEnabled; }
		}

		public bool FourBySixSelected
		{
			get
			{
				return OrderType == "4x6";
			}
		}

        public bool FlipBookSelected
		{
			get
			{
				return OrderType == "book";
			}
		}

		public DelegateCommand <string> SelectOrderType { get; private set; }
		public DelegateCommand OrderAlbumCommand { get; private set; }
		public DelegateCommand CloseModalCommand { get; private set; }

		public OrderAlbumPageViewModel(INavigationService navigationService)
			: base (navigationService)
		{
			Album = null;
			// Starting empty leaves Selected and both type flags false until the user picks a
			// type.
			OrderType = string.Empty;


			SelectOrderType = new DelegateCommand<string>(arg => {
				OrderType = arg;
			});

            OrderAlbumCommand = new DelegateCommand(async () => {
                if (isOrdering) return;
                isOrdering = true;

                if (string.IsNullOrEmpty(OrderType))
                {
                    await UserDialogs.Instance.AlertAsync("Please select a print type");
                    // Reset on this early return, and again once the browser has opened.
                    isOrdering = false;
                    return;
                }
                // The checkout page takes two types: "book" passes through, and any other value,
                // such as "4x6", is sent as "cards".
                string type = OrderType == "book" ? "book" : "cards"; 

                string url = string.Format("https://app.photo-albums.example/payment/loadCheckoutPage?albumId={0}&type={1}", Album.Id.ToString("D"), type);
                // Opens outside a Safari view controller, shows the page title, and uses an opaque
                // black Chrome toolbar (all colour channels 0, alpha 0xff).
                await CrossShare.Current.OpenBrowser(url, new Plugin.Share.Abstractions.BrowserOptions
                {
                    UseSafariWebViewController = false,
                    ChromeShowTitle = true,
                    ChromeToolbarColor = new Plugin.Share.Abstractions.ShareColor { R = 0x00, B = 0x00, G = 0x00, A = 0xff }
                });
                isOrdering = false;
            });

			CloseModalCommand = new DelegateCommand(async () => {
				var navigationParams = new NavigationParameters();
                navigationParams.Add("albumId", Album.Id.ToString());
                await _navigation.GoBackAsync(navigationParams);
			});
		}

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            App.HideMenu();
        }

        public void OnNavigatedTo(NavigationParameters parameters) {

        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            // Album is replaced on every navigation to this page, and the order and close commands
            // read its Id.
            Album = (Album)parameters["album"];
        }

        /// <summary>
        /// Posts the album id, print type and shipping address, shows an alert for success or
        /// failure, and in both cases returns to the previous page with the album id.
        /// </summary>
        async Task AlbumOrdered()
		{
            UserDialogs.Instance.ShowLoading("Contacting Garvirix Servers");
            bool success = await NetworkProvider.Post("orders/order", new
            {
                AlbumId = Album.Id.ToString(),
				PrintType = OrderType,
                Street = Street,
                City = City,
                State = State,
                Zip = Zip
            });

            // Keeps the loading dialog up for 200 ms after the response before hiding it.
            await Task.Delay(200);
            UserDialogs.Instance.HideLoading();
            // Clears the same guard that OrderAlbumCommand sets, so another order can start.
            isOrdering = false;

			if (success)
			{
				await UserDialogs.Instance.AlertAsync("Your order is on its way!", "Success!");
				var navigationParams = new NavigationParameters();
				navigationParams.Add("albumId", Album.Id.ToString());
				await _navigation.GoBackAsync(navigationParams);
			}
			else
			{
				await UserDialogs.Instance.AlertAsync("We were unable to connect to our servers. Please contact support to receive your album.", "Error!");

				var navigationParams = new NavigationParameters();
				navigationParams.Add("albumId", Album.Id.ToString());
				await _navigation.GoBackAsync(navigationParams);
			}
		}
	}
}
