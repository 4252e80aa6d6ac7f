/*
 * Contract for a platform service that dismisses the on-screen keyboard.
 */
namespace Garvirix
{
	public interface IKeyboardService
	{
		void DismissKeyboard();
	}
}
