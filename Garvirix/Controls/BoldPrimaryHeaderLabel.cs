/*
 * A label preset to the shared primary header size, in bold black text.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class BoldPrimaryHeaderLabel : Label
	{
		public BoldPrimaryHeaderLabel()
		{
			FontSize = CommonStyleProvider.PrimaryHeaderFontSize;
			TextColor = Color.Black;
			FontAttributes = FontAttributes.Bold;
		}
	}
}
