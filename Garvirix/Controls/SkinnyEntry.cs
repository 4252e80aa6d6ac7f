/*
 * A white entry with a fixed height request of 35, secondary text colour and a light grey
 * placeholder.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class SkinnyEntry : Entry
	{
		public SkinnyEntry()
		{
			BackgroundColor = Color.White;
			TextColor = CommonStyleProvider.Colors.Typography.Secondary;
			HeightRequest = 35;
			PlaceholderColor = Color.LightGray;
		}
	}
}
