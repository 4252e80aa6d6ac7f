/*
 * Code-behind for a Xamarin.Forms page that builds its controls from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Garvirix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderAlbumPage : ContentPage
    {
        public OrderAlbumPage()
        {
            InitializeComponent();
            // Hides the top bar while this page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
