/*
 * An entry on a transparent background, with primary text colour and a light grey placeholder.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class PrimaryTransparentEntry : Entry
	{
		public PrimaryTransparentEntry()
		{
			BackgroundColor = Color.Transparent;
			TextColor = CommonStyleProvider.Colors.Typography.Primary;
			PlaceholderColor = Color.LightGray;
		}
	}
}
