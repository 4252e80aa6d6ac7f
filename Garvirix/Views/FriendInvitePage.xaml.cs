/*
 * Code-behind that builds the XAML layout, then shows the navigation bar.
 */
using Prism.Navigation;
using Garvirix.ViewModels;
using Xamarin.Forms;

namespace Garvirix.Views
{
    public partial class FriendInvitePage : ContentPage
    {
        public FriendInvitePage()
        {
            InitializeComponent();
            // This setting only takes effect when the page sits inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, true);
        }
    }
}
