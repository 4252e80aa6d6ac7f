using System;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Akavache;
using Xamarin.Forms;
using Garvirix.Models;

namespace Garvirix
{
    /// <summary>
    /// The image bytes of pictures taken on this device, cached as "Raw_", "Thumb_" (200 wide) and
    /// "Web_" (640 wide) plus the picture id without dashes.
    /// </summary>
    public class PictureSourceProvider
    {
        /// <summary>
        /// Stores the raw bytes first, then each resize on its own, so a failed resize leaves the
        /// others in place (GetSourceForPicture builds a missing one later).
        /// </summary>
        public static async Task CreateAndSaveLocalSources(Picture pic, byte[] data)
        {
            await BlobCache.UserAccount.InsertObject(Key(PictureSourceType.Raw, pic.Id), new PictureSource { Data = data });
            await SaveResized(pic.Id, data, PictureSourceType.Thumb);
            await SaveResized(pic.Id, data, PictureSourceType.Web);
        }

        /// <summary>
        /// Returns the requested variant; a missing Thumb or Web is made from the raw bytes and
        /// cached. Never null: without any bytes the source holds an empty array.
        /// </summary>
        public static async Task<PictureSource> GetSourceForPicture(Picture pic, PictureSourceType type)
        {
            var source = await Load(type, pic.Id);
            if (source != null)
            {
                return source;
            }

            var raw = type == PictureSourceType.Raw ? null : await Load(PictureSourceType.Raw, pic.Id);
            if (raw != null)
            {
                // A failed resize still shows the picture, from its full-size bytes.
                return await SaveResized(pic.Id, raw.Data, type) ?? raw;
            }

            // No raw bytes: the nearest variant that is cached, else nothing to show.
            return await Load(PictureSourceType.Web, pic.Id) ?? await Load(PictureSourceType.Thumb, pic.Id)
                ?? new PictureSource { Data = new byte[0] };
        }

        private static async Task<PictureSource> SaveResized(Guid id, byte[] data, PictureSourceType type)
        {
            try
            {
                var resizer = DependencyService.Get<IImageResizer>();
                var source = new PictureSource { Data = await resizer.ResizeImage(data, type == PictureSourceType.Thumb ? 200 : 640, 0) };
                await BlobCache.UserAccount.InsertObject(Key(type, id), source);
                return source;
            }
            catch (Exception e)
            {
                Debug.error($"Resize to {type} failed for {id}: {e.Message}");
                return null;
            }
        }

        private static async Task<PictureSource> Load(PictureSourceType type, Guid id)
        {
            try
            {
                return await BlobCache.UserAccount.GetObject<PictureSource>(Key(type, id));
            }
            catch (Exception)
            {
                // Akavache reports a missing key by throwing.
                return null;
            }
        }

        private static string Key(PictureSourceType type, Guid id)
        {
            return $"{type}_{id:N}";
        }
    }
}
