// Stand-in for FFImageLoading (2.2.x shape): ImageService's configuration, the CachedImage control (an Image) and the Android renderer's Init.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using FFImageLoading.Config;
using FFImageLoading.Work;

namespace FFImageLoading
{
    public interface IImageService
    {
        Configuration Config { get; }
        void Initialize(Configuration configuration);
    }

    public static class ImageService
    {
        public static IImageService Instance { get; } = new Service();

        class Service : IImageService
        {
            public Configuration Config { get; private set; } = new Configuration();

            // A configuration without its own HttpClient keeps the current one (and its headers).
            public void Initialize(Configuration configuration)
            {
                configuration.HttpClient ??= Config.HttpClient;
                Config = configuration;
            }
        }
    }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public HttpClient HttpClient { get; set; } = new HttpClient();
        public int MaxMemoryCacheSize { get; set; }
        public TimeSpan DiskCacheDuration { get; set; }
        public bool BitmapOptimizations { get; set; }
        public InterpolationMode DownsampleInterpolationMode { get; set; }
    }
}

namespace FFImageLoading.Work
{
    public enum InterpolationMode { None }

    // A bitmap transformation applied when an image is drawn (the headless screen draws none).
    public interface ITransformation { }
}

namespace FFImageLoading.Cache
{
    public enum CacheType { All }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Xamarin.Forms.Image
    {
        public bool DownsampleToViewSize { get; set; }
        public bool? BitmapOptimizations { get; set; }
        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();

        // The headless platform keeps no decoded images, so there is nothing cached to drop.
        public static Task InvalidateCache(Xamarin.Forms.ImageSource source, CacheType cacheType, bool removeSimilar = false) => Task.CompletedTask;
    }
}

namespace FFImageLoading.Forms.Droid
{
    public static class CachedImageRenderer
    {
        // Registers the renderer on Android; the headless platform lays CachedImage out as the Image it is.
        public static void Init() { }
    }
}
