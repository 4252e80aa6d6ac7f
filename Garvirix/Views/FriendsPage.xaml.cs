/*
 * Xamarin.Forms page that loads its XAML layout, then passes itself to App.AddMenuItems.
 */
using Xamarin.Forms;

namespace Garvirix.Views
{
	public partial class FriendsPage : ContentPage
	{
		public FriendsPage()
		{
			InitializeComponent();

			// Runs after InitializeComponent, so the page's XAML content already exists.
			App.AddMenuItems(this);
		}

	}
}
