/*
 * Code-behind for a XAML-defined page that hides the navigation bar when it is shown.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Garvirix.Views
{
    public partial class ConfirmImagePage : ContentPage
    {
        public ConfirmImagePage()
        {
            InitializeComponent();

            // Has effect only when the page is hosted inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
            
        }


    }
}
