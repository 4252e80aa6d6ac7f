/*
 * Builds a page from its XAML layout with the navigation bar hidden.
 */
using Xamarin.Forms;

namespace Garvirix.Views
{
	public partial class AddPictureToAlbumPage : ContentPage
	{
		public AddPictureToAlbumPage ()
		{
			InitializeComponent ();
			NavigationPage.SetHasNavigationBar (this, false);
		}
	}
}
