/*
 * Label that starts out in the shared primary font family.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
    public class LabelBase : Label
    {
        public LabelBase()
        {
            FontFamily = CommonStyleProvider.PrimaryFontFamily;
        }
    }
}
