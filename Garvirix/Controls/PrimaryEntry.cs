/*
 * A white entry with secondary text colour and a light grey placeholder, with a height request of
 * 50 on iOS, 40 on Android and the default elsewhere.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class PrimaryEntry : Entry
	{
		public PrimaryEntry()
		{
			BackgroundColor = Color.White;
			TextColor = CommonStyleProvider.Colors.Typography.Secondary;
			PlaceholderColor = Color.LightGray;

			switch (Device.RuntimePlatform)
            {
				case Device.iOS:
					HeightRequest = 50;
					break;
				case Device.Android:
					HeightRequest = 40;
					break;
            }
		}
	}
}
