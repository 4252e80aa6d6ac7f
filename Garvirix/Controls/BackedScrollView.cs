/*
 * A scroll view that paints its background with the shared container background colour.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class BackedScrollView : ScrollView
	{
		public BackedScrollView()
		{
			BackgroundColor = CommonStyleProvider.Colors.Containers.Background;
		}
	}
}
