/*
 * Xamarin.Forms page with no logic beyond loading its XAML-defined layout.
 */
using Xamarin.Forms;

namespace Garvirix.Views
{
	public partial class ProfilePage : ContentPage
	{
		public ProfilePage ()
		{
			InitializeComponent ();
		}
	}
}
