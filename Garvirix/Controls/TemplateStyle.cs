using Xamarin.Forms;
using FFImageLoading.Forms;

namespace Garvirix.Controls
{
    public delegate void ObjectCallbackHandler(object obj);

    /// <summary>
    /// The appearance variants a template can take.
    /// </summary>
    public enum TemplateStyle
    {
        Transparent,
        White,
        Dark
    }
}
