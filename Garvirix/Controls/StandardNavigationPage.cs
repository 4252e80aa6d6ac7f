/*
 * Navigation page whose bar uses the shared navigation background color with white bar text;
 * OnAppearing only defers to the base page.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Garvirix.Controls;

namespace Garvirix.Controls
{
    public class StandardNavigationPage : NavigationPage
    {
        public StandardNavigationPage() : base()
        {
            BarBackgroundColor = CommonStyleProvider.Colors.Navigation.Background;
            BarTextColor = Color.White;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
