/*
 * Navigation page with a black bar and white bar text, otherwise behaving as
 * StandardNavigationPage.
 */
using Xamarin.Forms;
using Garvirix.Controls;

namespace Garvirix.Views
{
    public class PrimaryNavigationPage : StandardNavigationPage
    {
        public PrimaryNavigationPage()
        {         
            BarBackgroundColor = Color.Black;
            BarTextColor = Color.White;
        }
    }
}
