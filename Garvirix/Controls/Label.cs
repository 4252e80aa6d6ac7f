/*
 * Three label presets that fix font family, size and colour, so text in each role looks the same
 * wherever it is placed. All use white text and the shared primary font family. The body preset is
 * also bold and takes its size from the style provider, as does the sub-header preset. The
 * navigation header preset uses a fixed size of 20 rather than a provider value.
 */
using Xamarin.Forms;

// https://developer.xamarin.com/recipes/ios/other_ios/controls/label/change_font/
// https://stackoverflow.com/questions/37272711/how-to-set-default-font-for-entire-app-android-in-xamarin-forms

namespace Garvirix.Controls
{
	public class BoldPrimaryBodyLabel : Label
	{
		public BoldPrimaryBodyLabel()
		{
			FontSize = CommonStyleProvider.BodyFontSize;
			TextColor = Color.White;
			FontAttributes = FontAttributes.Bold;
			FontFamily = CommonStyleProvider.PrimaryFontFamily;
		}
	}

	public class SecondarySubHeaderLabel : Label
	{
		public SecondarySubHeaderLabel()
		{
			FontFamily = CommonStyleProvider.PrimaryFontFamily;
			FontSize = CommonStyleProvider.SubHeaderFontSize;
			TextColor = Color.White;
		}
	}

	public class HomeNavigationHeaderLabel : Label
	{
		public HomeNavigationHeaderLabel()
		{
			FontFamily = CommonStyleProvider.PrimaryFontFamily;
			// A literal size, unlike the other presets, so changes to the provider's sizes do not
			// reach this label.
			FontSize = 20; 
			TextColor = Color.White;
		}
	}
}
