/*
 * Drives the app through scripted commands and checks two things for each album job: the screen
 * text that Do returns, and the test server's in-memory store. Accounts are made either in the app
 * (SignUpAnn) or straight on the API (Api with true), so the app can log in to albums that were
 * built beforehand. For gestures or pages no button reaches, commands are registered that call the
 * current page's view model directly. Server.Store is shared with the running server, so every
 * read or write of it takes its lock.
 */
using System;
using System.Linq;
using Garvirix.Controls;
using Garvirix.ViewModels;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace Garvirix.Tests
{
    public class AlbumTests : AppTest
    {
        public AlbumTests(ServerFixture server) : base(server) { }

        // ---- helpers ----

        /// <summary>Signs up the app user in the app and returns the same account on the API.</summary>
        Api SignUpAnn()
        {
            Start();
            var email = NewEmail();
            SignUp(email);
            return new Api(Server.Url, email, false);
        }

        /// <summary>Logs the app user in (a full sync runs) and opens My Albums.</summary>
        string LogInToAlbums(string email)
        {
            Start();
            Do("type Email " + email, "type Password secret1", "tap Login");
            Launcher.WaitFor("== HomePage");
            return Do("tap My Albums");
        }

        /// <summary>The album list's long press (MR.Gestures, never delivered): the call its handler makes.</summary>
        static void AddLongPress() => Screen.AddCommand("longpress", title =>
        {
            var vm = (AlbumListPageViewModel)HeadlessPlatform.CurrentPage.BindingContext;
            vm.OnLongPressClicked(vm.MyAlbums.Concat(vm.SharedByMe).Concat(vm.SharedAlbums).First(a => a.Title == title));
        });

        string CreateAlbum(string name)
        {
            Do("tap My Albums", "tap Add Album", "type Album Name " + name);
            return Do("tap Save To Albums");
        }

        /// <summary>
        /// LastOrDefault gives the most recently added album with that name, or null if there is
        /// none. It returns the store's own object, so later reads of fields such as Deleted or
        /// Cover see the server's current values.
        /// </summary>
        GarvirixServer.Store.Album ServerAlbum(string name) { lock (Server.Store) return Server.Store.Albums.LastOrDefault(a => a.Name == name); }

        /// <summary>
        /// Gives the character offset of the first match and fails with the whole screen in the
        /// message. Comparing two offsets checks on-screen order, e.g. an album label must come
        /// before the Add Album button.
        /// </summary>
        static int Pos(string screen, string line) { var i = screen.IndexOf(line); Assert.True(i >= 0, line + " not in\n" + screen); return i; }

        // ---- jobs ----

        [Fact] // J10
        public void CreateAlbum_EmptyNameRefused_NamedAlbumOnListAndServer()
        {
            var ann = SignUpAnn();
            Do("tap My Albums", "tap Add Album");
            // The empty save shows the message and leaves the form open, so the name typed next
            // goes into the same form.
            Assert.Contains("You must name your album", Do("tap Save To Albums"));
            Do("type Album Name Holidays");
            var screen = Do("tap Save To Albums");
            Assert.Contains("== AlbumListPage", screen);
            // The label coming before the Add Album button places the new album inside the My
            // Albums section.
            Assert.True(Pos(screen, "Label: Holidays") < Pos(screen, "Button: Add Album"));
            var a = ServerAlbum("Holidays");
            Assert.NotNull(a);
            lock (Server.Store) Assert.Equal(Server.Store.UserByEmail(ann.Email).Id, a.OwnerId);
        }

        [Fact] // J9, J11
        public void BrowseAlbums_SectionsAndGrids()
        {
            var ann = new Api(Server.Url, NewEmail(), true);
            var bob = new Api(Server.Url, NewEmail(), true);
            ann.Album("Mine");
            ann.Share(ann.Album("Ours"), bob);
            var bobs = bob.Album("Bobs");
            bob.Share(bobs, ann);
            var pic = bob.Upload(bobs);
            var screen = LogInToAlbums(ann.Email);
            // This chain of offsets pins each album to its section: Mine under My Albums before
            // the Add button, Ours under Shared By Me, and Bobs under Shared With Me.
            Assert.True(Pos(screen, "Label: My Albums") < Pos(screen, "Label: Mine"));
            Assert.True(Pos(screen, "Label: Mine") < Pos(screen, "Button: Add Album"));
            Assert.True(Pos(screen, "Button: Add Album") < Pos(screen, "Label: Shared By Me"));
            Assert.True(Pos(screen, "Label: Shared By Me") < Pos(screen, "Label: Ours"));
            Assert.True(Pos(screen, "Label: Ours") < Pos(screen, "Label: Shared With Me"));
            Assert.True(Pos(screen, "Label: Shared With Me") < Pos(screen, "Label: Bobs"));

            // An album the user owns shows the settings icon, with no leave icon and no
            // collaborative note.
            screen = Do("tap Mine");
            Assert.Contains("== AlbumPictureGridPage \"Mine\"", screen);
            Assert.Contains("Image: settings.png", screen);
            Assert.DoesNotContain("leave.png", screen);
            Assert.DoesNotContain("This album is collaborative", screen);

            Do("back");
            screen = Do("tap Bobs");
            Assert.Contains("== AlbumPictureGridPage \"Bobs\"", screen);
            // The uploaded picture is shown by its thumbnail address and comes before the Add
            // Photo tile.
            Assert.True(Pos(screen, "Image: https://images.example/Images/thumb/" + pic) < Pos(screen, "Button: Add Photo"));
            Assert.Contains("Image: leave.png", screen);
            Assert.DoesNotContain("settings.png", screen);
            Assert.Contains("This album is collaborative", screen);
        }

        [Fact] // J18
        public void RenameAlbumInSettings()
        {
            SignUpAnn();
            CreateAlbum("Draft");
            Do("tap Draft", "tap settings.png", "type Draft Final");
            var screen = Do("tap Save Title");
            Assert.Contains("== AlbumPictureGridPage \"Final\"", screen);
            Assert.NotNull(ServerAlbum("Final"));
            // Going back, the list also shows the new title, so the rename reached the list as
            // well as the grid.
            Assert.Contains("Label: Final", Do("back"));
        }

        /// <summary>The grid's picture tiles (the images before the Add Photo tile).</summary>
        static string[] Tiles(string screen) => screen.Split('\n').TakeWhile(l => !l.StartsWith("Button: Add Photo")).Where(l => l.StartsWith("Image: ")).ToArray();

        [Fact] // J14
        public void MakeAlbumCoverFromSlideshowDetails()
        {
            SignUpAnn();
            CreateAlbum("Covers");
            Photo("a.jpg");
            Photo("b.jpg");
            // The two Allow taps answer permission prompts; the second add below needs none.
            Do("tap Covers", "tap Add Photo", "tap Allow", "tap Allow", "tap Add From Library", "tap a.jpg");
            Assert.Equal(2, Tiles(Do("tap Add Photo", "tap Add From Library", "tap b.jpg")).Length);
            Launcher.WaitFor("Image: refresh.png"); // the uploads are done
            Guid second;
            // Takes the newest image in the album by Created. The test expects the second grid
            // tile to be that image, since its slideshow makes the cover.
            lock (Server.Store) second = Server.Store.Images.Where(i => i.AlbumId == ServerAlbum("Covers").Id).OrderBy(i => i.Created).Last().Id;
            Do("tap StreamImageSource 2", "tap icon_3dots.png");
            Assert.Contains("Updated Cover Image", Do("tap Make Album Cover"));
            Assert.Equal(second, ServerAlbum("Covers").Cover);
            Assert.Contains("Label: Covers", Do("back", "back"));
            var list = (AlbumListPageViewModel)HeadlessPlatform.CurrentPage.BindingContext;
            // The list's view model must carry the new cover too, not only the server.
            Assert.Equal(second, list.MyAlbums.Single().CoverPhoto);
        }

        [Fact] // J15
        public void DeleteAlbumFromAlbumOptions_RefusalShowsProblem()
        {
            SignUpAnn();
            CreateAlbum("Old");
            CreateAlbum("Gone");
            AddLongPress();
            // For an album the user owns, the options sheet offers Delete Album.
            Assert.Contains("Album Options [Delete Album] [Cancel]", Do("longpress Old"));
            Assert.Contains("Are you sure you want to delete", Do("tap Delete Album"));
            var screen = Do("tap OK");
            Assert.DoesNotContain("Label: Old", screen);
            // The server keeps the album, flagged Deleted, rather than removing it, so ServerAlbum
            // still finds it.
            Assert.True(ServerAlbum("Old").Deleted);

            // Taking the album out of the store makes the server's delete fail, which must give
            // the problem alert instead of a silent removal.
            lock (Server.Store) Server.Store.Albums.Remove(ServerAlbum("Gone"));
            Assert.Contains("We had a problem deleting this album", Do("longpress Gone", "tap Delete Album", "tap OK"));
        }

        [Fact] // J16
        public void LeaveSharedAlbumFromGridAndFromAlbumOptions()
        {
            var ann = new Api(Server.Url, NewEmail(), true);
            var bob = new Api(Server.Url, NewEmail(), true);
            var one = bob.Album("LeaveOne"); bob.Share(one, ann);
            var two = bob.Album("LeaveTwo"); bob.Share(two, ann);
            LogInToAlbums(ann.Email);
            // The first album is left from its grid through the leave icon; the second is left
            // from the options sheet below.
            Assert.Contains("Are you sure you want to leave the album", Do("tap LeaveOne", "tap leave.png"));
            var screen = Do("tap OK");
            Assert.Contains("== AlbumListPage", screen);
            Assert.DoesNotContain("LeaveOne", screen);
            AddLongPress();
            Assert.Contains("Album Options [Leave Album] [Cancel]", Do("longpress LeaveTwo"));
            Assert.DoesNotContain("LeaveTwo", Do("tap Leave Album", "tap OK"));
            // Do("") reads the screen without acting. With both shared albums gone, the Shared
            // With Me header is gone as well.
            Assert.DoesNotContain("Shared With Me", Do(""));
            foreach (var id in new[] { one, two })
                Assert.Empty(bob.Call("GET", "collaborators/getMyAlbumCollaborators/" + id).AsArray());
        }

        [Fact] // J17
        public void RefreshListAndGridFetchOtherUsersChanges()
        {
            var ann = new Api(Server.Url, NewEmail(), true);
            var bob = new Api(Server.Url, NewEmail(), true);
            var trips = bob.Album("Trips"); bob.Share(trips, ann);
            LogInToAlbums(ann.Email);
            // A refresh that fails offline says so, and the next one runs.
            Environment.SetEnvironmentVariable("GARVIRIX_SERVER", ClosedPort());
            Assert.Contains("Alert: Error / Error fetching albums, please try again later", Do("tap refresh.png"));
            // After the alert is dismissed no loading indicator is left, so a failed refresh does
            // not block the next one.
            Assert.DoesNotContain("Loading:", Do("tap OK"));
            Environment.SetEnvironmentVariable("GARVIRIX_SERVER", Server.Url);
            bob.Share(bob.Album("Fresh"), ann);
            // A share made on the server does not appear until a refresh.
            Assert.DoesNotContain("Fresh", Do(""));
            Assert.Contains("Label: Fresh", Do("tap refresh.png"));

            Assert.Empty(Tiles(Do("tap Trips")));
            bob.Upload(trips);
            Assert.Single(Tiles(Do("tap refresh.png")));

            // The grid's polling stops with its page: nothing resets what a closed grid shows.
            var grid = (AlbumPictureGridPageViewModel)HeadlessPlatform.CurrentPage.BindingContext;
            Do("back");
            grid.IsSyncVisible = true;
            // The sleep gives any still-running poll time to reset the flag; the assert holds only
            // if none does.
            System.Threading.Thread.Sleep(1200);
            Assert.True(grid.IsSyncVisible);
        }

        [Fact] // J39
        public void ResumeAndStartWithStoredTokenSyncAlbumsPicturesAndFavourites()
        {
            var ann = new Api(Server.Url, NewEmail(), true);
            var bob = new Api(Server.Url, NewEmail(), true);
            var before = bob.Album("Before"); bob.Share(before, ann);
            var doomed = ann.Album("Doomed");
            LogInToAlbums(ann.Email);
            // The app goes to the background; the share, upload, favourite and delete below happen
            // while it is paused, and resume must bring in all four.
            Do("back", "pause");
            bob.Share(bob.Album("During"), ann);
            var pic = bob.Upload(before);
            ann.Call("POST", "favorites/add/" + pic, new { });
            ann.Call("DELETE", "albums/" + doomed);
            Do("resume");
            var screen = Do("tap My Albums");
            Assert.Contains("Label: During", screen);
            Assert.DoesNotContain("Doomed", screen);
            Assert.Single(Tiles(Do("tap Before")));
            // Result blocks on the provider's task, so the favourite must already be stored
            // locally.
            Assert.Contains(Garvirix.FavoritesProvider.GetFavoritePictures().Result, p => p.Id == pic);

            Do("quit");
            bob.Share(bob.Album("After"), ann);
            // A cold start reaches My Albums without logging in, so the stored token is used and a
            // sync still runs.
            Start();
            Assert.Contains("Label: After", Do("tap My Albums"));
        }

        [Fact] // J41
        public void SyncPreloadsMissingThumbnailsFromContentPath()
        {
            var ann = new Api(Server.Url, NewEmail(), true);
            var bob = new Api(Server.Url, NewEmail(), true);
            var album = bob.Album("Thumbs"); bob.Share(album, ann);
            var pic = bob.Upload(album);
            LogInToAlbums(ann.Email);
            // Before a sync, the tile loads the thumbnail from its remote address.
            Assert.Contains("Image: https://images.example/Images/thumb/" + pic, Do("tap Thumbs"));
            // After refresh, reopening the grid shows a stream source, meaning the thumbnail now
            // comes from the local cache.
            Assert.StartsWith("Image: StreamImageSource", Assert.Single(Tiles(Do("tap refresh.png", "back", "tap Thumbs"))));
            // The cache key is Thumb_ plus the id in N format (32 hex digits, no hyphens); Wait
            // blocks until the cached object arrives.
            var thumb = System.Reactive.Linq.Observable.Wait(Akavache.BlobCacheExtensions.GetObject<Garvirix.Models.PictureSource>(Akavache.BlobCache.UserAccount, "Thumb_" + pic.ToString("N")));
            lock (Server.Store) Assert.Equal(Server.Store.ImageById(pic).Thumb, thumb.Data);
        }
    

        /// <summary>`navigate PAGE` (no UI reaches it): the shown view model's navigation service opens PAGE with the
        /// parameters the grid's album gives (`album` as the Album, `albumId` as its Guid).</summary>
        static void AddNavigate() => Screen.AddCommand("navigate", page =>
        {
            var vm = (AlbumPictureGridPageViewModel)HeadlessPlatform.CurrentPage.BindingContext;
            // The service is read through reflection on BaseVM's non-public instance field
            // _navigation. If that field is renamed, GetField gives null and the command throws.
            var nav = (Prism.Navigation.INavigationService)typeof(BaseVM).GetField("_navigation", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(vm);
            // The task is not awaited; the next Do call reads whatever page the navigation opened.
            nav.NavigateAsync(page, new Prism.Navigation.NavigationParameters { { "album", vm.Album }, { "albumId", vm.Album.Id } });
        });

        [Fact] // J21 A
        public void OrderPrintsFromCartIcon_NeedsAPictureAndFinishedUploads()
        {
            var ann = SignUpAnn();
            CreateAlbum("Prints");
            Photo("a.jpg");
            // An album with no pictures answers the cart icon with an alert instead of a checkout.
            Assert.Contains("Alert: Heads Up!!! / You need at least one picture [OK, Thanks]", Do("tap Prints", "tap icon_shopping_cart.png"));
            lock (Server.Store) ServerAlbum("Prints").Deleted = true; // the upload is refused and stays queued
            Do("tap OK, Thanks", "tap Add Photo", "tap Allow", "tap Allow", "tap Add From Library", "tap a.jpg");
            // While an upload is still queued, the cart refuses and says images are still being
            // sent.
            Assert.Contains("We are still sending your images to our server.", Do("tap icon_shopping_cart.png"));

            var album = ServerAlbum("Prints");
            lock (Server.Store) album.Deleted = false;
            Do("tap OK, Thanks", "back", "back"); // Home resumes the queued upload
            // Polls until the resumed upload lands in the store, after which the cart opens a
            // checkout carrying both the album id and the user id.
            Until(() => { lock (Server.Store) return Server.Store.Images.Any(i => i.AlbumId == album.Id); });
            Guid me;
            lock (Server.Store) me = Server.Store.UserByEmail(ann.Email).Id;
            Assert.Contains($"Browser: https://app.photobook.example/payment/loadCheckoutPage?albumId={album.Id}&userId={me}",
                Do("tap My Albums", "tap Prints", "tap icon_shopping_cart.png"));
        }

        [Fact] // J21 B, C
        public void OrderAlbumPageAndStripePage_OpenTheirCheckouts()
        {
            SignUpAnn();
            CreateAlbum("Book");
            AddNavigate();
            var id = ServerAlbum("Book").Id;
            var screen = Do("tap Book", "navigate OrderAlbumPage");
            Assert.Contains("Label: Order Album: Book", screen);
            // The Order Album button stays hidden until a product is picked.
            Assert.DoesNotContain("Button: Order Album", screen);
            Assert.Contains("Button: Order Album", Do("tap 4 x 6 Cards"));
            Assert.Contains($"Browser: https://app.photo-albums.example/payment/loadCheckoutPage?albumId={id}&type=cards", Do("tap Order Album"));
            // Picking Book after coming back from the cards checkout switches the type in the next
            // checkout.
            Assert.Contains($"Browser: https://app.photo-albums.example/payment/loadCheckoutPage?albumId={id}&type=book", Do("tap Book", "tap Order Album")); // back from an unpaid checkout
            Assert.Contains("== AlbumPictureGridPage", Do("tap ExitIcon.png"));

            // From the grid, StripePage opens a checkout carrying only the album id.
            Assert.Contains($"Browser: https://app.albumshop.example/checkout?albumId={id}", Do("navigate StripePage"));
        }

        [Fact] // J22
        public void ShareCommand_PrivateAlbumOffersSettings_PublicAlbumSharesLink()
        {
            var ann = new Api(Server.Url, NewEmail(), true);
            ann.Album("Closed");
            var open = ann.Album("Open", "public");
            LogInToAlbums(ann.Email);
            // The share command runs ShareCommand on the grid's view model directly.
            Screen.AddCommand("share", _ => ((AlbumPictureGridPageViewModel)HeadlessPlatform.CurrentPage.BindingContext).ShareCommand.Execute());
            Assert.Contains("Your album is not public and may not be viewable by non-freinds", Do("tap Closed", "share"));
            // Confirming the warning for a private album opens its settings instead of sharing.
            Assert.Contains("== AlbumSettingsPage", Do("tap OK"));
            // Two backs return to the album list. A public album's share text carries a link with
            // the album's id.
            Assert.Contains($"Share: GarviRix Album Checkout my GarviRix Album Open https://app.photobook.example/album/{open}", Do("back", "back", "tap Open", "share"));
        }
    }
}
