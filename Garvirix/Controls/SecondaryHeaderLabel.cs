/*
 * A white label in the primary font family at the shared primary header size.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class SecondaryHeaderLabel : Label
	{
		public SecondaryHeaderLabel()
		{
			FontFamily = CommonStyleProvider.PrimaryFontFamily;
			FontSize = CommonStyleProvider.PrimaryHeaderFontSize;
			TextColor = Color.White;
		}
	}
}
