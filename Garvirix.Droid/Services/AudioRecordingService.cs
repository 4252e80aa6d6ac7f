using System;
using System.IO;
using System.Threading.Tasks;
using Android.Media;
using Garvirix.Droid.Services;

[assembly: Xamarin.Forms.Dependency(typeof(AudioRecordingService))]
namespace Garvirix.Droid.Services
{
    /// <summary>
    /// Records AAC from the microphone into a temporary file; StopRecording returns that file's
    /// path ("" when nothing was recorded) and the caller moves it where it belongs.
    /// </summary>
    public class AudioRecordingService : IAudioRecordingService
    {
        MediaRecorder recorder;
        string filePath;

        public Task<bool> PrepareForRecording()
        {
            recorder?.Release();
            recorder = new MediaRecorder();
            recorder.SetAudioSource(AudioSource.Mic);
            recorder.SetOutputFormat(OutputFormat.AacAdts);
            recorder.SetAudioEncoder(AudioEncoder.Aac);
            return Task.FromResult(true);
        }

        public Task StartRecording(string path, string key)
        {
            // A fresh name each time, so a file left from an earlier recording never passes for this one.
            filePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_" + key);
            recorder.SetOutputFile(filePath);
            recorder.Prepare();
            recorder.Start();
            return Task.CompletedTask;
        }

        public Task<string> StopRecording()
        {
            if (recorder == null)
                return Task.FromResult(string.Empty);
            try
            {
                recorder.Stop();
            }
            catch (Exception e)
            {
                // Android refuses to stop a recording that captured nothing.
                Garvirix.Debug.error("Recording not stopped: " + e.Message);
            }
            recorder.Release();
            recorder = null;
            return Task.FromResult(File.Exists(filePath) ? filePath : string.Empty);
        }
    }
}
