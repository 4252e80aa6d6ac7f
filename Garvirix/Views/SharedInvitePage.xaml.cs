/*
 * Code-behind that only loads the page's XAML markup.
 */
using Xamarin.Forms;

namespace Garvirix.Views
{
    public partial class SharedInvitePage : ContentPage
    {
        public SharedInvitePage()
        {
            InitializeComponent();
        }
    }
}
