/*
 * Code-behind whose only work is building the page's XAML-defined layout.
 */
using Xamarin.Forms;

namespace Garvirix.Views
{
    public partial class BetaLoginPage : ContentPage
    {
        public BetaLoginPage()
        {
            InitializeComponent();
        }
    }
}
