/*
 * A white label in the primary font family at the shared hero size.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class SecondaryHeroLabel : Label
	{
		public SecondaryHeroLabel()
		{
			FontFamily = CommonStyleProvider.PrimaryFontFamily;
			FontSize = CommonStyleProvider.HeroFontSize;
			TextColor = Color.White;
		}
	}
}
