/*
 * An image that builds an activity indicator whose IsRunning follows the image's own IsLoading,
 * through a binding that has the image as its context.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
    public class LoadingImage : Image
    {
        public LoadingImage()
        {
            var indicator = new ActivityIndicator{Color=new Color(0.5)};
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            indicator.BindingContext = this;
            indicator.IsEnabled=true;
        }
    }
}
