/*
 * Opens the album checkout page when StripePageViewModel sends an "Open" message carrying the
 * album's Guid, formatted with "D".
 */
using System;

using Xamarin.Forms;
using CarouselView.FormsPlugin.Abstractions;
using PCLStorage;
using FFImageLoading.Forms;
using Garvirix.Models;
using Garvirix;
using System.Reactive.Linq;
using Plugin.Share;
using Garvirix.ViewModels;

namespace Garvirix.Views
{
	public class StripePage : ContentPage
	{

		public StripePage ()
		{
			MessagingCenter.Subscribe<StripePageViewModel, Guid> (this, "Open",
				(sender, albumId) => {
					var url = $"https://app.albumshop.example/checkout?albumId={albumId.ToString("D")}";
			// Uses an external browser instead of the Safari view controller, with a black Chrome
			// toolbar that shows the page title.
			CrossShare.Current.OpenBrowser(url, new Plugin.Share.Abstractions.BrowserOptions { UseSafariWebViewController = false,
				ChromeShowTitle = true, ChromeToolbarColor = new Plugin.Share.Abstractions.ShareColor { B=0,G=0,R=0, A=255 } } );

		});

		}


	}
}
