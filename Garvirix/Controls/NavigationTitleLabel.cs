/*
 * Label in the primary font and primary typography color, at a fixed size of 14.
 */
using Xamarin.Forms;
namespace Garvirix.Controls
{
    public class NavigationTitleLabel: LabelBase
    {
        public NavigationTitleLabel()
        {
            FontFamily = CommonStyleProvider.PrimaryFontFamily;
            TextColor = CommonStyleProvider.Colors.Typography.Primary;
            FontSize = 14;
        }
    }
}
