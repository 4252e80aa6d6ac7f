/*
 * Common base for the app's buttons; adds nothing to Button itself.
 */
using Xamarin.Forms;
namespace Garvirix.Controls
{
    public class ButtonBase : Button
    {
        public ButtonBase()
        {
        }
    }
}
