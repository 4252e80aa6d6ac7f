/*
 * Plain Label with text in the shared azure typography color.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
    public class TableTitleLabel: Label
    {
        public TableTitleLabel()
        {
            TextColor = CommonStyleProvider.Colors.Typography.Azure;
        }
    }
}
