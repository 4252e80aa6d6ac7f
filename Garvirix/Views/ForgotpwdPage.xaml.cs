/*
 * Xamarin.Forms page whose constructor does nothing beyond loading its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Garvirix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ForgotpwdPage : ContentPage
	{
		public ForgotpwdPage ()
		{
			InitializeComponent ();
		}
	}
}
