/*
 * A BaseTemplate subclass with an empty constructor and no members of its own.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class TransparentTemplate : BaseTemplate
	{
		public TransparentTemplate()
		{
		}
	}
}
