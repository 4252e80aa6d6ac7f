// Stand-in for ImageCircle.Forms.Plugin: CircleImage (an Image drawn in a circle) and the Android renderer's Init.
namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Xamarin.Forms.Image { }
}

namespace ImageCircle.Forms.Plugin.Droid
{
    public static class ImageCircleRenderer
    {
        // Registers the renderer on Android; the headless platform lays CircleImage out as the Image it is.
        public static void Init() { }
    }
}
