/*
 * Wraps raw image bytes for the cache and stream factories.
 */
namespace Garvirix.Models
{
    public class PictureSource
    {
        public byte[] Data { get; set; }
    }
}
