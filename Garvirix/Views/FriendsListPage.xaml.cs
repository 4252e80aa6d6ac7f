/*
 * Xamarin.Forms page whose layout comes entirely from its XAML markup.
 */
using Xamarin.Forms;

namespace Garvirix.Views
{
    public partial class FriendsListPage : ContentPage
    {
		public FriendsListPage ()
		{
			// Creates the controls that the XAML declares for this page.
			InitializeComponent ();
		}
    }
}
