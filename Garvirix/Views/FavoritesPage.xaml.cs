/*
 * Builds the page from its XAML, then hands it to App.AddMenuItems.
 */
using Xamarin.Forms;

namespace Garvirix.Views
{
    public partial class FavoritesPage : ContentPage
    {
        public FavoritesPage()
        {
            InitializeComponent();
			App.AddMenuItems(this);
        }
    }
}
