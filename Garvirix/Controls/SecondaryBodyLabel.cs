/*
 * A LabelBase in the primary font family at a fixed size of 12, using the secondary text colour.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class SecondaryBodyLabel : LabelBase
	{
		public SecondaryBodyLabel()
		{
			FontFamily = CommonStyleProvider.PrimaryFontFamily;
			FontSize = 12;
			TextColor = CommonStyleProvider.Colors.Typography.Secondary;
		}
	}
}
