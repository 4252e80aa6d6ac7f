/*
 * Sharing levels with explicit values: Edit is 0 and View is 1.
 */
namespace Garvirix.Models
{
	public enum ShareSettings
	{
		Edit = 0,
		View = 1
	}
}
