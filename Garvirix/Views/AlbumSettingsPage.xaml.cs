using Xamarin.Forms;

namespace Garvirix.Views
{
    public partial class AlbumSettingsPage : ContentPage
    {
        public AlbumSettingsPage()
        {
            // Must run first, because LoadingBackground and LoadingIndicator are created from the
            // XAML here and are null before it.
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, true);

            if (Device.RuntimePlatform == Device.Android)
            {
                // A black spinner stays visible against the white page.
                LoadingBackground.BackgroundColor = Color.White;
                LoadingIndicator.Color = Color.Black;
            }
            else
            {
                LoadingBackground.BackgroundColor = Color.White;
                LoadingIndicator.Color = Color.Black;
            }

        }



    }
}
