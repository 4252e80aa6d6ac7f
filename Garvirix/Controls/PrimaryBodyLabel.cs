/*
 * Label for body text: primary font family and typography color at a fixed size of 12.
 */
using Xamarin.Forms;
namespace Garvirix.Controls
{
    public class PrimaryBodyLabel: LabelBase
    {
        public PrimaryBodyLabel()
        {
            FontFamily = CommonStyleProvider.PrimaryFontFamily;
            FontSize = 12;
            TextColor = CommonStyleProvider.Colors.Typography.Primary;
        }
    }
}
