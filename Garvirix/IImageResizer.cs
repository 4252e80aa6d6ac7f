/*
 * Contract for resizing encoded image bytes to a width and height, both defaulting to 0.
 */
using System.Threading.Tasks;

namespace Garvirix
{
	public interface IImageResizer
	{
		Task<byte[]> ResizeImage(byte[] imageData, float width = 0, float height = 0);
	}
}
