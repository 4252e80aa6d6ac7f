/*
 * An empty ViewCell subclass that adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class NoSelectViewCell : ViewCell
    {
    }
}
