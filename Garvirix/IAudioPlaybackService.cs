/*
 * Contract for playing audio from a URL and stopping it, with Play reporting a boolean outcome.
 */
using System.Threading.Tasks;

namespace Garvirix
{
	public interface IAudioPlaybackService
	{
		Task<bool> Play(string url);
		void Stop();
	}
}
