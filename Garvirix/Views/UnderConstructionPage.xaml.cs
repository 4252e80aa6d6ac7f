/*
 * Code-behind that builds the XAML layout, then hides the navigation bar.
 */
using Xamarin.Forms;

namespace Garvirix.Views
{
    public partial class UnderConstructionPage : ContentPage
    {
        public UnderConstructionPage()
        {
            InitializeComponent();
            // Inside a NavigationPage, this removes the bar's title and back button.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
