using System;
using System.Threading.Tasks;
using SkiaSharp;
using Garvirix.Droid.Services;

[assembly: Xamarin.Forms.Dependency(typeof(ImageResizer))]
namespace Garvirix.Droid.Services
{
    /// <summary>
    /// Scales an image to the given width and height and returns it as JPEG. A side given as 0
    /// follows the other one, keeping the aspect ratio (both 0 keeps the size).
    /// </summary>
    public class ImageResizer : IImageResizer
    {
        public Task<byte[]> ResizeImage(byte[] imageData, float width = 0, float height = 0)
        {
            return Task.Run(() =>
            {
                using (var original = SKBitmap.Decode(imageData) ?? throw new ArgumentException("Not an image"))
                {
                    float scale = width > 0 ? width / original.Width : height > 0 ? height / original.Height : 1;
                    int newWidth = Math.Max(1, (int)Math.Round(width > 0 ? width : original.Width * scale));
                    int newHeight = Math.Max(1, (int)Math.Round(height > 0 ? height : original.Height * scale));

                    using (var resized = original.Resize(new SKImageInfo(newWidth, newHeight), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)))
                    using (var image = SKImage.FromBitmap(resized))
                    using (var jpeg = image.Encode(SKEncodedImageFormat.Jpeg, 90))
                    {
                        return jpeg.ToArray();
                    }
                }
            });
        }
    }
}
