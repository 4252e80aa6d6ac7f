/*
 * A black label in the primary font family at the shared hero size.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class HeroLabel : Label
	{
		public HeroLabel()
		{
			FontFamily = CommonStyleProvider.PrimaryFontFamily;
			FontSize = CommonStyleProvider.HeroFontSize;
			TextColor = Color.Black;
		}
	}
}
