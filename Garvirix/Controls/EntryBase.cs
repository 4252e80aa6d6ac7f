/*
 * Entry subclass that adds no behavior; a shared base for text entries.
 */
using Xamarin.Forms;
namespace Garvirix.Controls
{
    public class EntryBase : Entry
    {
        public EntryBase()
        {
        }
    }
}
