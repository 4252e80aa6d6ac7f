/*
 * Transparent button with white text in the primary font at the header font size.
 */
using Xamarin.Forms;
namespace Garvirix.Controls
{
    public class TitleButton: ButtonBase
    {
        public TitleButton()
        {
            FontFamily = CommonStyleProvider.PrimaryFontFamily;
            TextColor = Color.White;
            BackgroundColor = Color.Transparent;
            FontSize = CommonStyleProvider.PrimaryHeaderFontSize;
            
        }
    }
}
