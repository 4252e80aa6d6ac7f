/*
 * Contract for audio recording in three calls, with a boolean from preparation and a string
 * returned on stop.
 */
using System.Threading.Tasks;

namespace Garvirix
{
	public interface IAudioRecordingService
	{
		Task<bool> PrepareForRecording();
		Task StartRecording(string path, string key);
		Task<string> StopRecording();
	}
}
