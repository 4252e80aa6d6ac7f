/*
 * Transparent, margin-free button with white text in the primary font at header size, for use on
 * navigation bars.
 */
using Xamarin.Forms;
namespace Garvirix.Controls
{
    public class NavigationButton : ButtonBase
    {
        public NavigationButton()
        {
            FontFamily = CommonStyleProvider.PrimaryFontFamily;
            FontSize = CommonStyleProvider.PrimaryHeaderFontSize;
            BackgroundColor = Color.Transparent;
            TextColor = Color.White;
            Margin = new Thickness(0);
        }
    }
}
