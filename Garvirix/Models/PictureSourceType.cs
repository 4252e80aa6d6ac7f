/*
 * Enumerates three picture source kinds, numbered by default from 0.
 */
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Garvirix.Models
{
	public enum PictureSourceType
    {
        Thumb,
        Web,
        Raw
    }
}
