/*
 * Transparent button with white text in the primary font at body font size.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
    public class TextButton: ButtonBase
    {
        public TextButton()
        {
            FontFamily = CommonStyleProvider.PrimaryFontFamily;
            TextColor = Color.White;
            BackgroundColor = Color.Transparent;
            FontSize = CommonStyleProvider.BodyFontSize;
        }

    }


}
