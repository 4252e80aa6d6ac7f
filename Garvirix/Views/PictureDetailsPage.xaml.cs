using System;
using Garvirix.ViewModels;
using Xamarin.Forms;

namespace Garvirix.Views
{
	public partial class PictureDetailsPage : Garvirix.Controls.KeyboardSizingAwareContainer
	{
		public PictureDetailsPage ()
		{
			InitializeComponent ();

			NavigationPage.SetHasNavigationBar(this, false);

			if(Device.RuntimePlatform == Device.iOS)
			{
				IosClose.IsVisible = true;
			}
			else
			{
				AndroidClose.IsVisible = true;
			}

			// When the view model sends this message, the comments list scrolls with animation
			// until its last item sits at the bottom.
			MessagingCenter.Subscribe<Garvirix.ViewModels.PictureDetailsPageViewModel>(this, "ForceListToBottom", (obj) => { 

				var items = CommentsList.ItemsSource as System.Collections.IList;
				CommentsList.ScrollTo (items [items.Count - 1], ScrollToPosition.End, true);
			});

		}

		/// <summary>
		/// Clearing the selection at once lets rows respond to taps without staying highlighted;
		/// the reset itself raises ItemSelected again with a null item.
		/// </summary>
		void Handle_ItemSelected (object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
		{
			((ListView)sender).SelectedItem = null;
		}


	}
}
