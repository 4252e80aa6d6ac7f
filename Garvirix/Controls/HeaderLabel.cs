/*
 * A black label in the shared primary font family at the primary header size.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class HeaderLabel : Label
	{
		public HeaderLabel()
		{
			FontFamily = CommonStyleProvider.PrimaryFontFamily;
			FontSize = CommonStyleProvider.PrimaryHeaderFontSize;
			TextColor = Color.Black;
		}
	}
}
