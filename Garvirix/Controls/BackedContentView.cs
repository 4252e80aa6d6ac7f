/*
 * Content view whose background is the shared container background color from the style provider.
 */
using Xamarin.Forms;
namespace Garvirix.Controls
{
    public class BackedContentView : ContentView
    {
        public BackedContentView()
        {
            BackgroundColor = CommonStyleProvider.Colors.Containers.Background;
        }
    }
}
