/*
 * A white, black-bordered rounded button in the primary font at body size, with a height request
 * of 60 on iOS and 40 on Android, while other platforms keep the default.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class PrimaryButton : ButtonBase
	{
		public PrimaryButton()
		{
			FontFamily = CommonStyleProvider.PrimaryFontFamily;
			TextColor = Color.Black;
            BorderColor = Color.Black;
            BorderWidth = 1;
            BorderRadius = 5;
            BackgroundColor = Color.White;
			FontSize = CommonStyleProvider.BodyFontSize;

			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					HeightRequest = 60;
					break;
				case Device.Android:
					HeightRequest = 40;
					break;
			}
		}
	}
}
