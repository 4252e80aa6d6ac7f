/*
 * A black label in the primary font family at the shared primary header size.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class PrimaryHeaderLabel : Label
	{
		public PrimaryHeaderLabel()
		{
			FontFamily = CommonStyleProvider.PrimaryFontFamily;
			FontSize = CommonStyleProvider.PrimaryHeaderFontSize;
			TextColor = Color.Black;
		}
	}
}
