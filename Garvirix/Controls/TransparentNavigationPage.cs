/*
 * Navigation page that sets nothing beyond the NavigationPage defaults.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
    public class TransparentNavigationPage : NavigationPage
    {
        public TransparentNavigationPage() : base()
        {
            
        }
    }
}
