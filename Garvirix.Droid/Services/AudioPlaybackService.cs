/*
 * Keeps one Android MediaPlayer at a time. Play first stops any earlier sound, then prepares the
 * new player synchronously and returns a task that the completion handler or Stop settles.
 */
using System.Threading.Tasks;
using Android.Media;
using Garvirix.Droid.Services;

[assembly: Xamarin.Forms.Dependency(typeof(AudioPlaybackService))]
namespace Garvirix.Droid.Services
{
    /// <summary>
    /// Plays a local sound file. Play's task ends when the sound has played (true) or is stopped
    /// (false); a new Play stops the one before.
    /// </summary>
    public class AudioPlaybackService : IAudioPlaybackService
    {
        MediaPlayer player;
        TaskCompletionSource<bool> playing;

        public Task<bool> Play(string url)
        {
            Stop();
            var current = new MediaPlayer();
            var done = new TaskCompletionSource<bool>();
            current.Completion += (sender, e) =>
            {
                // Cleans up only if Stop or a later Play has not already replaced this player, so
                // a newer player stays in the field and a released one is not freed again.
                if (player == current)
                {
                    player = null;
                    current.Release();
                }
                done.TrySetResult(true);
            };
            try
            {
                current.SetDataSource(url);
                current.Prepare();
            }
            catch
            {
                current.Release();
                throw;
            }
            player = current;
            playing = done;
            current.Start();
            return done.Task;
        }

        public void Stop()
        {
            var current = player;
            player = null;
            if (current != null)
            {
                current.Stop();
                current.Release();
            }
            // TrySetResult leaves a task already completed with true unchanged, so only the caller
            // of a sound still playing gets false.
            playing?.TrySetResult(false);
        }
    }
}
