// Stand-in for Plugin.Media: the camera and the gallery offer the image files in the device folder's DCIM/ on the screen.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice { Rear, Front }
    /// <summary>
    /// Plugin.Media also has Medium, Large, Custom and MaxWidthHeight, and even Full and Small
    /// change nothing here.
    /// </summary>
    public enum PhotoSize { Full, Small }

    public class StoreCameraMediaOptions
    {
        public CameraDevice DefaultCamera { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public bool? AllowCropping { get; set; }
        public PhotoSize PhotoSize { get; set; }
    }

    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; } = 100;
        public PhotoSize PhotoSize { get; set; }
    }

    // The picked file; GetStream opens it for reading.
    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; AlbumPath = path; }
        public string Path { get; }
        public string AlbumPath { get; }
        public Stream GetStream() => File.OpenRead(Path);
        public void Dispose() { }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new DcimMedia();
    }

    // Sizes and quality are not applied: the file is handed over as it is.
    class DcimMedia : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Pick("Camera: take a photo");
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Pick("Gallery: pick a photo");

        static async Task<MediaFile> Pick(string line)
        {
            var dir = StandIn.DeviceFolder.DCIM;
            var names = Directory.Exists(dir) ? Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToList() : new System.Collections.Generic.List<string>();
            var picked = await StandIn.Screen.Ask(line, names.Append("Cancel").ToArray());
            return names.Contains(picked) ? new MediaFile(Path.Combine(dir, picked)) : null;
        }
    }
}
