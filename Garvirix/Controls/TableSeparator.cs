/*
 * Box view drawn in the shared azure typography color, for use as a separator.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
    public class TableSeparator : BoxView
    {
        public TableSeparator()
        {
            BackgroundColor = CommonStyleProvider.Colors.Typography.Azure;
        }
    }
}
