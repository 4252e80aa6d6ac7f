// Stand-in for Android.Media (Mono.Android): MediaRecorder and MediaPlayer over the device folder: the recorder
// copies microphone.aac (what the microphone hears) when it stops; the player shows "Playing: ..." and completes.
using System;
using System.IO;

namespace Android.Media
{
    public enum AudioSource { Mic = 1 }
    public enum OutputFormat { AacAdts = 6 }
    public enum AudioEncoder { Aac = 3 }

    public class MediaRecorder
    {
        AudioSource? source; OutputFormat? format; AudioEncoder? encoder;
        string output;
        bool prepared, recording;

        public void SetAudioSource(AudioSource audioSource) => source = audioSource;
        public void SetOutputFormat(OutputFormat outputFormat) => format = outputFormat;
        public void SetAudioEncoder(AudioEncoder audioEncoder) => encoder = audioEncoder;
        public void SetOutputFile(string path) => output = path;

        // Android refuses to prepare before the source, format, encoder and file are set.
        public void Prepare()
        {
            if (source == null || format == null || encoder == null || output == null)
                throw new InvalidOperationException("MediaRecorder: not configured");
            prepared = true;
        }

        public void Start()
        {
            if (!prepared) throw new InvalidOperationException("MediaRecorder: start before prepare");
            recording = true;
        }

        // What the microphone heard is written out; with nothing heard, Android's stop fails and no file is made.
        public void Stop()
        {
            if (!recording) throw new InvalidOperationException("MediaRecorder: stop before start");
            recording = prepared = false;
            if (!File.Exists(StandIn.DeviceFolder.Microphone))
                throw new InvalidOperationException("MediaRecorder: stop failed, nothing was recorded");
            File.Copy(StandIn.DeviceFolder.Microphone, output, true);
        }

        public void Release() => recording = prepared = false;
    }

    public class MediaPlayer
    {
        string file;
        bool prepared, playing;

        public event EventHandler Completion;

        public void SetDataSource(string path) => file = path;

        // Android fails here on a file it cannot open.
        public void Prepare()
        {
            if (!File.Exists(file)) throw new FileNotFoundException("MediaPlayer: cannot open", file);
            prepared = true;
        }

        // The sound "plays" as one line on the screen; completion follows on the main loop unless stopped first.
        public void Start()
        {
            if (!prepared) throw new InvalidOperationException("MediaPlayer: start before prepare");
            playing = true;
            StandIn.Screen.Show($"Playing: {Path.GetRelativePath(StandIn.DeviceFolder.Root, file)} ({new FileInfo(file).Length} bytes)");
            StandIn.MainLoop.Post(() =>
            {
                if (!playing) return;
                playing = false;
                Completion?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Stop() => playing = false;

        public void Release() => playing = prepared = false;
    }
}
