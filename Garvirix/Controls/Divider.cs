/*
 * Draws a black bar one unit tall, usable as a horizontal rule between other views.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class Divider : Xamarin.Forms.BoxView
	{
		public Divider()
		{
			HeightRequest = 1;
			BackgroundColor = Color.Black;
		}
	}
}
