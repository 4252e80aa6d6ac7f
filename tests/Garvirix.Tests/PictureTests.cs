/*
 * Drives the app through its rendered screen text to check album pictures end to end: adding
 * photos from the library or camera, uploads queued while the server is unreachable, the slideshow
 * with its stars and deletion, audio notes, comments, and a picture confirmed before any album is
 * chosen. Each test writes sample photos into the device folder, signs up a new account, and
 * OpenNewAlbum stores the new album's server id in the album field. Images reads that album's
 * pictures back from the server store through that field. Assertions compare the screen with
 * server state, and Until waits for conditions the app reaches asynchronously.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Garvirix.Models;
using Garvirix.ViewModels;
using Prism.Navigation;
using SkiaSharp;
using StandIn;
using Xamarin.Forms;
using Xunit;
using Store = GarvirixServer.Store;

namespace Garvirix.Tests
{
    public class PictureTests : AppTest
    {
        public PictureTests(ServerFixture server) : base(server) { }

        /// <summary>
        /// Server id of the album that OpenNewAlbum made; Images filters on it, so OpenNewAlbum
        /// must run before Images is called.
        /// </summary>
        Guid album;

        // Signs up, makes an album through the app and opens its grid.
        void OpenNewAlbum(string name = "Trip")
        {
            // Ids present before this album exists, so an older album with the same name is never
            // taken for this one.
            var known = State(() => Server.Store.Albums.Select(a => a.Id).ToList());
            Start();
            SignUp(NewEmail());
            Do("tap My Albums", "tap Add Album", "type Album Name " + name, "tap Save To Albums");
            Launcher.WaitFor("Label: " + name);
            // The label can show before the server holds the album; once a new album with this
            // name exists, the following Single fails the test if two of them match.
            Until(() => State(() => Server.Store.Albums.Any(a => a.Name == name && !known.Contains(a.Id))));
            album = State(() => Server.Store.Albums.Single(a => a.Name == name && !known.Contains(a.Id)).Id);
            // The '== AlbumPictureGridPage' heading confirms that tapping the name opened the
            // grid.
            Assert.Contains("== AlbumPictureGridPage", Do("tap " + name));
        }

        // Adds DCIM/file with the sheet's option (permissions allowed on first use); waits for its thumbnail.
        string AddPhoto(string file, int count, string option = "Add From Library")
        {
            Do("tap Add Photo");
            while (Launcher.Text.Contains("Permission:")) Do("tap Allow");
            Do("tap " + option, "tap " + file);
            // count is the total number of thumbnails expected after this add, earlier ones
            // included, so the second photo passes 2.
            return WaitForCount("Image: StreamImageSource 200x", count);
        }

        /// <summary>
        /// Checks the screen every 100 ms until exactly count lines contain the text, or 20 seconds
        /// pass; on timeout it returns the last screen without failing, so the caller's assertion
        /// reports the mismatch.
        /// </summary>
        static string WaitForCount(string line, int count)
        {
            var end = DateTime.UtcNow.AddSeconds(20);
            string screen;
            while ((screen = Launcher.Text).Split('\n').Count(l => l.Contains(line)) != count && DateTime.UtcNow < end) Thread.Sleep(100);
            return screen;
        }

        // The pictures of this test's album on the server.
        Store.Image[] Images() => State(() => Server.Store.Images.Where(i => i.AlbumId == album).ToArray());

        // True while the app's cache (the Akavache stand-in's files) holds the key.
        bool Cached(string key) => Directory.GetFiles(Path.Combine(Device, "files", "Garvirix", "UserAccount"))
            .Any(f => File.ReadLines(f).First().Contains($"\"Key\":\"{key}\""));

        /// <summary>
        /// Pixel width of the JPEG, used to tell the 600-wide tower photo from the 1200-wide beach
        /// photo.
        /// </summary>
        static int Width(byte[] jpeg) { using var b = SKBitmap.Decode(jpeg); return b.Width; }

        /// <summary>
        /// Binding context of the top page on the navigation stack; the cast throws if the main
        /// page is not a NavigationPage.
        /// </summary>
        static object ViewModel() => ((NavigationPage)Application.Current.MainPage).CurrentPage.BindingContext;

        [Fact]
        public void AddPhotoFromLibraryAndCameraUploadsIt()
        {
            Photo("beach.jpg", 1200, 900);
            Photo("tower.jpg", 600, 900);
            OpenNewAlbum();
            var screen = AddPhoto("beach.jpg", 1);
            // Thumbnails are 200 wide and keep the aspect ratio: 1200x900 becomes 200x150, and
            // 600x900 becomes 200x300.
            Assert.Contains("Image: StreamImageSource 200x150", screen);
            Assert.Contains("Image: StreamImageSource 200x300", AddPhoto("tower.jpg", 2, "Take Photo"));
            // Both raw uploads must reach the server before their bytes can be compared.
            Until(() => Images().Count(i => i.Raw != null) == 2);
            // The uploaded raw bytes match the library file exactly, so the photo is not
            // re-encoded before upload.
            Assert.Contains(Images(), i => i.Raw.SequenceEqual(File.ReadAllBytes(Path.Combine(Device, "DCIM", "beach.jpg"))));
            // Once the refresh icon shows, the syncing label must be gone.
            Assert.DoesNotContain("Syncing Images", Launcher.WaitFor("Image: refresh.png"));
        }

        [Fact]
        public void AddPhotoDeniedOrCancelledAddsNothing()
        {
            Photo("beach.jpg", 1200, 900);
            OpenNewAlbum();
            Do("tap Add Photo", "tap Allow");
            // The second Allow answers the remaining prompt and leads to the photo source sheet.
            Assert.Contains("Add New Photo", Do("tap Allow"));
            Do("tap Add From Library");
            // Cancelling the picker must leave the grid without any thumbnail.
            var screen = Do("tap Cancel");
            Assert.DoesNotContain("StreamImageSource", screen);
            // Rewriting permissions.json denies the camera but allows storage, so the next Add
            // Photo shows the denial alert.
            File.WriteAllText(Path.Combine(Device, "files", "permissions.json"), "{\"Camera\": false, \"Storage\": true}");
            screen = Do("tap Add Photo");
            Assert.Contains("Alert: Permission Denied / Unable to take photos. Please check your system settings.", screen);
            Assert.DoesNotContain("StreamImageSource", Do("tap OK"));
            Assert.Empty(Images());
        }

        // Offline, the failed upload's "Could not connect" alert is answered; the upload stays queued.
        string AddPhotoOffline(string file, int count)
        {
            // A closed port makes the upload fail, so it stays queued.
            Environment.SetEnvironmentVariable("GARVIRIX_SERVER", ClosedPort());
            AddPhoto(file, count);
            Launcher.WaitFor("Could not connect to garvirix server");
            while (Launcher.Text.Contains("Could not connect")) Do("tap OK");
            var screen = Launcher.WaitFor("Label: Syncing Images");
            // The real URL is restored before returning, but the queued upload is only sent on a
            // later retry.
            Environment.SetEnvironmentVariable("GARVIRIX_SERVER", Server.Url);
            return screen;
        }

        [Fact]
        public void UploadQueuedOfflineIsSentWhenHomeShowsAgainAndAfterRestart()
        {
            Photo("beach.jpg", 1200, 900);
            Photo("tower.jpg", 600, 900);
            OpenNewAlbum();
            Assert.Contains("Label: Syncing Images", AddPhotoOffline("beach.jpg", 1));
            Assert.Empty(Images());
            // Going back twice shows home again, and that reappearance sends the queue.
            Do("back", "back");
            Until(() => Images().Length == 1);
            Assert.DoesNotContain("Syncing Images", Do("tap My Albums", "tap Trip"));

            Assert.Contains("Label: Syncing Images", AddPhotoOffline("tower.jpg", 2));
            Do("quit");
            // A new process starts with no queue in memory: it is read back from the cache.
            typeof(UploadQueueService).GetField("jobs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            Assert.Contains("== HomePage", Start());
            // After the restart, the queue read back from the cache sends the second photo as
            // well.
            Until(() => Images().Length == 2);
            Assert.DoesNotContain("Syncing Images", Do("tap My Albums", "tap Trip"));
        }

        [Fact]
        public void SlideshowSwipesBetweenWebSizeImagesEachWithItsOwnStar()
        {
            Photo("beach.jpg", 1200, 900);
            Photo("tower.jpg", 600, 900);
            OpenNewAlbum();
            AddPhoto("beach.jpg", 1);
            AddPhoto("tower.jpg", 2);
            // The second thumbnail is the tower photo.
            Do("tap StreamImageSource 2");
            // Slideshow images are 640 wide: 600x900 scales to 640x960 and 1200x900 to 640x480.
            Assert.Contains("Image: StreamImageSource 640x960", Launcher.WaitFor("== AlbumSlideshowPage"));
            Do("tap Star.png");
            // Swiping right shows the beach photo with an empty star, so starring the tower did
            // not mark it.
            var screen = Do("swipe right");
            Assert.Contains("Image: StreamImageSource 640x480", screen);
            Assert.Contains("Image: Star.png", screen);
            screen = Do("swipe left");
            Assert.Contains("Image: StreamImageSource 640x960", screen);
            // Back on the tower, its star is still filled.
            Assert.Contains("Image: StarFilled.png", screen);
            Do("tap StarFilled.png");
            // Unstarring sends a favourite record with On false for a picture of this album.
            Until(() => State(() => Server.Store.Favorites.Any(f => !f.On && Images().Any(i => i.Id == f.ImageId))));
        }

        [Fact]
        public void DeletePhotoFromSlideshowAndFromTheGridsDetails()
        {
            Photo("beach.jpg", 1200, 900);
            Photo("tower.jpg", 600, 900);
            OpenNewAlbum();
            AddPhoto("beach.jpg", 1);
            AddPhoto("tower.jpg", 2);
            // The server ids are only known once both pictures are stored there.
            Until(() => Images().Count(i => i.Thumb != null) >= 2);
            var images = Images().TakeLast(2).ToArray();
            // The album holds only these two pictures; the tower is the one whose raw image is 600
            // wide.
            var tower = images.Single(i => Width(i.Raw) == 600);
            Do("tap StreamImageSource 2");
            Launcher.WaitFor("Image: StreamImageSource 640x960");
            Assert.Contains("Confirm: Are you sure you want to delete [OK] [Cancel]", Do("tap icon_delete.png"));
            Assert.Contains("Image: StreamImageSource 640x960", Do("tap Cancel"));
            Do("tap icon_delete.png");
            // Confirming deletes the tower, and the slideshow moves to the beach photo.
            Assert.Contains("Image: StreamImageSource 640x480", Do("tap OK"));
            Until(() => tower.Deleted);
            // No cache entry remains under the picture's id or under its Raw_ and Thumb_ keys,
            // which use the 32-hex-digit N format without hyphens.
            Assert.False(Cached(tower.Id.ToString()) || Cached($"Raw_{tower.Id:N}") || Cached($"Thumb_{tower.Id:N}"));
            // Only one thumbnail is left in the grid.
            Assert.Single(Do("back").Split('\n'), l => l.Contains("StreamImageSource"));

            // The long press that opens the Details sheet is behind the MR.Gestures licence: its handler's call.
            var beach = images.Single(i => i != tower);
            // Run on the main thread because the handler shows UI; the first remaining picture is
            // the beach photo.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => ((AlbumPictureGridPageViewModel)ViewModel()).OnLongPressClicked(((AlbumPictureGridPageViewModel)ViewModel()).Album.Pictures[0]));
            Assert.Contains("ActionSheet: Details [Delete Image] [Make Album Cover] [Cancel]", Launcher.WaitFor("ActionSheet: Details"));
            // Deleting from the sheet leaves the grid empty.
            Assert.DoesNotContain("StreamImageSource", Do("tap Delete Image"));
            Until(() => beach.Deleted);
        }

        [Fact]
        public void FavouriteAndUnfavouriteFromTheSlideshowAndMyFavorites()
        {
            Photo("beach.jpg", 1200, 900);
            OpenNewAlbum();
            AddPhoto("beach.jpg", 1);
            Until(() => Images().Count(i => i.Thumb != null) >= 1);
            var image = Images().Last();
            Do("tap StreamImageSource");
            // Tapping the empty star fills it at once, before the server is reached.
            Assert.Contains("Image: StarFilled.png", Do("tap Star.png"));
            Until(() => State(() => Server.Store.Favorites.Any(f => f.ImageId == image.Id && f.On)));
            Assert.Contains("Image: Star.png", Do("tap StarFilled.png"));
            Until(() => State(() => Server.Store.Favorites.Any(f => f.ImageId == image.Id && !f.On)));

            // The picture is starred again so that it shows under My Favorites.
            Do("tap Star.png", "back", "back", "back");
            // Exactly the starred picture is listed, at thumbnail size.
            Assert.Single(Do("tap My Favorites").Split('\n'), l => l.Contains("Image: StreamImageSource 200x150"));
            Do("tap StreamImageSource");
            var screen = Launcher.WaitFor("Image: StreamImageSource 640x480");
            Assert.Contains("Image: StarFilled.png", screen);
            // Opened from favourites, the slideshow offers no microphone.
            Assert.DoesNotContain("microphone.png", screen);
            Do("tap StarFilled.png");
            Until(() => State(() => Server.Store.Favorites.Any(f => f.ImageId == image.Id && !f.On)));
            // After unstarring, the favourites list is empty on return.
            Assert.DoesNotContain("StreamImageSource", Do("back"));
        }

        // Records an audio note on the slideshow's picture: microphone, countdown, permissions, tap to stop.
        string Record()
        {
            // A 3000-byte recording source; tests later check that the uploaded audio has this
            // length.
            File.WriteAllBytes(Path.Combine(Device, "microphone.aac"), Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray());
            Do("tap microphone.png");
            // The countdown begins with the three image, and only then are permissions asked.
            Assert.Contains("Image: three_image.png", Launcher.WaitFor("three_image.png"));
            Launcher.WaitFor("Permission:");
            while (Launcher.Text.Contains("Permission:")) Do("tap Allow");
            Assert.Contains("Label: Tap to Stop", Launcher.WaitFor("Label: Recording"));
            Do("tap Tap to Stop");
            // The play icon appears once the recording is saved.
            return Launcher.WaitFor("Image: icon_play.png");
        }

        /// <summary>
        /// Shared setup for the audio and comment tests: one 1200x900 photo, uploaded with its
        /// thumbnail and opened in the slideshow at 640x480. Returns that picture's server record.
        /// </summary>
        Store.Image PhotoInSlideshow()
        {
            Photo("beach.jpg", 1200, 900);
            OpenNewAlbum();
            AddPhoto("beach.jpg", 1);
            Until(() => Images().Count(i => i.Thumb != null) >= 1);
            Do("tap StreamImageSource");
            Launcher.WaitFor("Image: StreamImageSource 640x480");
            return Images().Last();
        }

        [Fact]
        public void RecordAudioNoteUploadsIt()
        {
            var image = PhotoInSlideshow();
            Assert.Contains("Image: icon_play.png", Record());
            // The returned record is read again on every check, so this waits until the server
            // sets its audio file name.
            Until(() => image.AudioFile != null);
            Assert.Equal(3000, State(() => Server.Store.Audio[image.AudioFile].Length));
            // Builds the picture's JSON with a placeholder base URL; only the path end is checked.
            var since = State(() => Server.Store.ImageJson(image, "http://x"));
            Assert.EndsWith("/Audio/" + image.AudioFile, (string)since["audio"]);
        }

        [Fact]
        public void RecordAudioWithMicrophoneDenied()
        {
            PhotoInSlideshow();
            File.WriteAllText(Path.Combine(Device, "files", "permissions.json"), "{\"Camera\": true, \"Storage\": true, \"Microphone\": false}");
            Do("tap microphone.png");
            Assert.Contains("Alert: Permission Denied / Unable to record audio. Please check your system settings.",
                Launcher.WaitFor("Unable to record audio"));
        }

        [Fact]
        public void PlayAudioLocalThenDownloadedThenFailing()
        {
            var image = PhotoInSlideshow();
            Record();
            Until(() => image.AudioFile != null);
            // The first play uses the local copy under files/Picture_<id>/SoundFile.aac.
            Assert.Matches(@"Playing: files/Picture_[0-9a-f-]+/SoundFile.aac \(3000 bytes\)", Do("tap icon_play.png"));

            // Removing every local picture folder forces the next play to download the audio.
            foreach (var d in Directory.GetDirectories(Path.Combine(Device, "files"), "Picture_*")) Directory.Delete(d, true);
            Do("back", "tap StreamImageSource");
            Launcher.WaitFor("Image: icon_play.png");
            // Downloaded again ("Downloading sound file" shows meanwhile) into a new local copy, then played.
            Assert.Matches(@"Playing: files/Picture_[0-9a-f-]+/SoundFile.aac \(3000 bytes\)", Do("tap icon_play.png"));
            // The download recreates exactly one picture folder.
            Assert.Single(Directory.GetDirectories(Path.Combine(Device, "files"), "Picture_*"));

            foreach (var d in Directory.GetDirectories(Path.Combine(Device, "files"), "Picture_*")) Directory.Delete(d, true);
            // With no local copy and the server unreachable, playing has to fail with an alert.
            Environment.SetEnvironmentVariable("GARVIRIX_SERVER", ClosedPort());
            Assert.Contains("Alert: Oops! / Sorry There was and error playing your audio",
                Do("tap icon_play.png") + Launcher.WaitFor("Sorry There was"));
        }

        [Fact]
        public void DeleteAudioFromDetails()
        {
            var image = PhotoInSlideshow();
            Record();
            Until(() => image.AudioFile != null);
            // Delete Audio is offered only once the picture has audio, and it is placed after Make
            // Album Cover.
            Assert.Contains("ActionSheet: Details [Make Album Cover] [Delete Audio] [Cancel]", Do("tap icon_3dots.png"));
            Assert.DoesNotContain("icon_play.png", Do("tap Delete Audio"));
            // The server clears the record's audio file name.
            Until(() => image.AudioFile == null);
        }

        [Fact]
        public void CommentsShowAndPost()
        {
            var image = PhotoInSlideshow();
            var screen = Do("tap Comments.png");
            Assert.Contains("== PictureDetailsPage", screen);
            Do("tap Post");
            // Posting with empty text sends nothing.
            Assert.Empty(State(() => Server.Store.Comments.Where(c => c.ImageId == image.Id).ToList()));
            Do("type Add Comment Nice light");
            screen = Do("tap Post");
            // The posted comment shows at once under the author's name.
            Assert.Contains("- Label: Ann Lee", screen);
            Assert.Contains("Label: Nice light", screen);
            Until(() => State(() => Server.Store.Comments.Any(c => c.ImageId == image.Id && c.Text == "Nice light")));
            // Closing the page shows a comment count of 1.
            Assert.Contains("Label: 1", Do("tap icon_close.png"));

            // Opened again, the comment comes from the server.
            Assert.Contains("Label: Nice light", Do("tap Comments.png") + Launcher.WaitFor("Nice light"));
        }

        [Fact]
        public void ConfirmImageAddLaterThenChooseAnAlbum()
        {
            Photo("beach.jpg", 1200, 900);
            OpenNewAlbum();
            // Back twice returns home before the confirm page is opened.
            Do("back", "back");
            var bytes = File.ReadAllBytes(Path.Combine(Device, "DCIM", "beach.jpg"));
            var app = Application.Current;
            // The navigation service is read by reflection from the app's non-public
            // NavigationService instance property.
            var nav = (INavigationService)app.GetType().GetProperty("NavigationService", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(app);
            // The raw bytes are passed under the key "picture"; navigation runs on the main
            // thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => nav.NavigateAsync("ConfirmImagePage", new NavigationParameters { { "picture", bytes } }));
            var screen = Launcher.WaitFor("Add Later");
            // The preview shows the picture at its full 1200x900 size.
            Assert.Contains("Image: StreamImageSource 1200x900", screen);
            Do("tap Add Later");
            // Add Later leads to the album chooser, which lists the album made earlier.
            Assert.Contains("Choose an album below", Launcher.WaitFor("Label: Trip"));
            Do("tap Trip");
            Assert.Contains("Image: StreamImageSource 200x150", Launcher.WaitFor("== AlbumPictureGridPage"));
            // The upload is byte-identical to the file passed in.
            Until(() => Images().Any(i => i.Raw != null && i.Raw.SequenceEqual(bytes)));
        }

        [Fact]
        public void AudioTestPageAndMyImagesPage()
        {
            Start();
            Do("open AudioRecordTestPage", "tap Start", "tap Stop");
            // On the test page, Play shows a downloading indicator and nothing starts playing.
            Assert.Contains("Loading: Downloading", Do("tap Play"));
            Assert.DoesNotContain("Playing:", Launcher.Text);

            // The images page opens on the sixth of its sample pictures, and one swipe left moves
            // to the seventh.
            var screen = Do("open MyImagesPage");
            Assert.Contains("Image: http://lorempixel.com/400/800/sports/6/Pic6", screen);
            Assert.Contains("Image: http://lorempixel.com/400/800/sports/7/Pic7", Do("swipe left"));
            Do("open AudioRecordTestPage", "back"); // shown again: the same nine pictures, not eighteen
            Assert.Contains("Pic9", Do("swipe left", "swipe left", "swipe left", "swipe left"));
        }
    }
}
