using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Garvirix.Views
{
	public partial class NewAlbumPage : global::Xamarin.Forms.ContentPage
	{
		public NewAlbumPage ()
		{
			InitializeComponent ();
		}
	}
}
