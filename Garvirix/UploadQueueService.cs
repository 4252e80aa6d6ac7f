using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Newtonsoft.Json.Linq;
using PCLStorage;
using Plugin.Connectivity;
using Garvirix.Models;

namespace Garvirix
{
    /// <summary>
    /// Uploads pictures and recordings made on this device. Jobs are kept in the cache under
    /// "UploadQueue", so a restart resumes them, and run one at a time in the background, oldest
    /// first. A job stays queued until the server has it: a failed one is tried again by the next
    /// CheckForUploads, and a picture's later jobs (its recording) wait behind it. Offline, the run stops.
    /// </summary>
    public class UploadQueueService
    {
        public class UploadJob
        {
            public Guid AlbumId { get; set; }
            public Guid PictureId { get; set; }
            /// <summary>Null for a picture upload; the recording's id for an audio upload.</summary>
            public string AudioId { get; set; }
        }

        private const string QueueKey = "UploadQueue";
        private static readonly object gate = new object();
        private static readonly SemaphoreSlim saving = new SemaphoreSlim(1, 1);
        // Null until read from the cache; guarded by gate.
        private static List<UploadJob> jobs;
        private static bool running;

        /// <summary>
        /// Queues the upload of a local picture (its Raw_ bytes) to the album; with startNow the
        /// upload starts in the background at once.
        /// </summary>
        public static async Task QueueImage(Album album, Picture picture, bool startNow)
        {
            await Enqueue(new UploadJob { AlbumId = album.Id, PictureId = picture.Id }, startNow);
        }

        /// <summary>
        /// Queues the upload of the picture's recording (Picture_{AudioId}/SoundFile) and starts it.
        /// </summary>
        public static async Task QueueAudio(Album album, Picture picture)
        {
            // The slideshow of favorites has no real album, so the picture's own album is looked up.
            var albumId = album != null && album.Id != Guid.Empty ? album.Id
                : (await AlbumProvider.GetAlbumByPictureId(picture.Id))?.Id ?? Guid.Empty;
            await Enqueue(new UploadJob { AlbumId = albumId, PictureId = picture.Id, AudioId = picture.AudioId }, true);
        }

        /// <summary>
        /// True while a job for the album is queued or running. Reads memory only.
        /// </summary>
        public static bool HasJobs(Album album)
        {
            lock (gate)
            {
                return album != null && jobs != null && jobs.Exists(j => j.AlbumId == album.Id);
            }
        }

        /// <summary>
        /// Resumes the queued jobs; returns when each has been tried once. Safe to call
        /// repeatedly: a call made while jobs are running returns at once.
        /// </summary>
        public static async Task CheckForUploads()
        {
            await LoadQueue();
            await RunJobs();
        }

        private static async Task Enqueue(UploadJob job, bool start)
        {
            await LoadQueue();
            lock (gate)
            {
                if (jobs.Exists(j => j.PictureId == job.PictureId && j.AudioId == job.AudioId))
                {
                    return;
                }
                jobs.Add(job);
            }
            await SaveQueue();
            if (start)
            {
                Task.Run(RunJobs);
            }
        }

        private static async Task RunJobs()
        {
            lock (gate)
            {
                if (running || jobs == null) return;
                running = true;
            }
            var tried = new HashSet<UploadJob>();
            var failedPictures = new HashSet<Guid>();
            while (true)
            {
                UploadJob job;
                lock (gate)
                {
                    // Checked and cleared under the lock, so a job queued meanwhile is not left behind.
                    job = jobs.FirstOrDefault(j => !tried.Contains(j));
                    if (job == null || !CrossConnectivity.Current.IsConnected)
                    {
                        running = false;
                        return;
                    }
                }
                tried.Add(job);
                // A picture's jobs keep their order: once one fails, the rest of that picture's wait too.
                if (failedPictures.Contains(job.PictureId))
                    continue;
                if (!await Upload(job))
                {
                    failedPictures.Add(job.PictureId);
                    continue;
                }
                lock (gate) jobs.Remove(job);
                await SaveQueue();
            }
        }

        /// <summary>
        /// True when the job is finished: uploaded, or nothing is left on the device to upload.
        /// </summary>
        private static async Task<bool> Upload(UploadJob job)
        {
            try
            {
                var data = job.AudioId == null ? await ReadPicture(job.PictureId) : await ReadRecording(job.AudioId);
                if (data == null)
                {
                    Debug.error($"Upload dropped, no local data for picture {job.PictureId} audio {job.AudioId}");
                    return true;
                }

                var form = new MultipartFormDataContent();
                JObject reply;
                if (job.AudioId == null)
                {
                    form.Add(new StringContent(job.PictureId.ToString()), "imageId");
                    form.Add(new StringContent(job.AlbumId.ToString()), "albumId");
                    form.Add(new ByteArrayContent(data), "item_upload", $"{job.PictureId}.jpg");
                    reply = await NetworkProvider.Post<JObject>("images/upload", form);
                }
                else
                {
                    form.Add(new ByteArrayContent(data), "item_upload", $"{job.AudioId}{App.AudioFileExtension}");
                    reply = await NetworkProvider.Post<JObject>($"Images/addaudio/{job.PictureId}", form);
                }
                if (reply == null)
                {
                    return false;
                }

                await SaveResult(job, reply);
                return true;
            }
            catch (Exception e)
            {
                Debug.error($"Upload failed for picture {job.PictureId}: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Stores the server's URL on the cached picture; a picture no longer cached is left alone.
        /// </summary>
        private static async Task SaveResult(UploadJob job, JObject reply)
        {
            Picture picture;
            try
            {
                picture = await BlobCache.UserAccount.GetObject<Picture>(job.PictureId.ToString());
            }
            catch (Exception)
            {
                return;
            }
            if (job.AudioId == null)
            {
                picture.Url = (string)reply["url"];
            }
            else
            {
                picture.AudioStreamUrl = (string)reply["audio"];
            }
            await PictureProvider.UpdatePicture(picture);
        }

        private static async Task<byte[]> ReadPicture(Guid pictureId)
        {
            try
            {
                return (await BlobCache.UserAccount.GetObject<PictureSource>($"Raw_{pictureId:N}"))?.Data;
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        private static async Task<byte[]> ReadRecording(string audioId)
        {
            var rootFolder = FileSystem.Current.LocalStorage;
            if (await rootFolder.CheckExistsAsync($"Picture_{audioId}") != ExistenceCheckResult.FolderExists)
                return null;
            var folder = await rootFolder.GetFolderAsync($"Picture_{audioId}");
            if (await folder.CheckExistsAsync($"SoundFile{App.AudioFileExtension}") != ExistenceCheckResult.FileExists)
                return null;
            return File.ReadAllBytes((await folder.GetFileAsync($"SoundFile{App.AudioFileExtension}")).Path);
        }

        private static async Task LoadQueue()
        {
            lock (gate)
            {
                if (jobs != null) return;
            }
            List<UploadJob> stored = null;
            try
            {
                stored = await BlobCache.UserAccount.GetObject<List<UploadJob>>(QueueKey);
            }
            catch (Exception e)
            {
                // Nothing queued yet (a missing key throws), or an unreadable queue: start empty.
                if (!(e is KeyNotFoundException)) Debug.error("Upload queue unreadable: " + e.Message);
            }
            lock (gate)
            {
                if (jobs == null) jobs = stored ?? new List<UploadJob>();
            }
        }

        private static async Task SaveQueue()
        {
            // One write at a time, each of the queue as it is then, so an older copy never lands last.
            // A failed write is only logged: the queue in memory still runs.
            await saving.WaitAsync();
            try
            {
                List<UploadJob> copy;
                lock (gate) copy = jobs.ToList();
                await BlobCache.UserAccount.InsertObject(QueueKey, copy);
            }
            catch (Exception e)
            {
                Debug.error("Upload queue not saved: " + e.Message);
            }
            finally
            {
                saving.Release();
            }
        }
    }
}
