/*
 * Xamarin.Forms page code-behind; the constructor only builds the XAML-compiled layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Garvirix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FacebookSiginup : ContentPage
	{
		public FacebookSiginup ()
		{
			InitializeComponent ();
		}
	}
}
