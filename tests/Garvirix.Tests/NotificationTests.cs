using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using StandIn;
using Xunit;

namespace Garvirix.Tests
{
    /// <summary>Issue 8: push registration (J35), receiving (J36) and opening (J37) pushes, the Notifications screen (J38).</summary>
    public class NotificationTests : AppTest
    {
        public NotificationTests(ServerFixture server) : base(server) => NewProcess();

        /// <summary>The app's notification list is static: a real start is a new process, so it starts empty.</summary>
        static void NewProcess()
        {
            Providers.NotificationProvider.Notifications.Clear();
            Providers.NotificationProvider.LastMessageId = Providers.NotificationProvider.LastOpenedMessageId = "";
        }

        void Restart()
        {
            NewProcess();
            Start();
        }

        static readonly HttpClient Http = new HttpClient();

        JsonElement Api(string path, object body, string token, HttpContent content = null)
        {
            var req = new HttpRequestMessage(HttpMethod.Post, Server.Url + path)
            { Content = content ?? new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json") };
            if (token != null) req.Headers.Authorization = new AuthenticationHeaderValue("JWT", token);
            var reply = JsonDocument.Parse(Http.Send(req).Content.ReadAsStringAsync().Result).RootElement;
            Assert.True(reply.GetProperty("success").GetBoolean(), path + ": " + reply);
            return reply.GetProperty("data");
        }

        string Token(string email) => Api("auth/login", new { username = email, password = "secret1" }, null).GetProperty("token").GetString();

        static string NewEmail(string who) => $"{who}{Guid.NewGuid():N}@example.com";

        /// <summary>Bob (over HTTP) owns an album "Trip" and invites the given user; with accept, that user joins it over HTTP.</summary>
        (string bob, string albumId) BobsAlbum(string email, bool accept)
        {
            var bob = Api("auth/signup", new { firstName = "Bob", lastName = "Doe", username = NewEmail("bob"), email = NewEmail("bob"), password = "secret1" }, null)
                .GetProperty("token").GetString();
            var albumId = Guid.NewGuid().ToString();
            Api("albums/create", new { albumId, name = "Trip", permission = "friends", collaborative = false }, bob);
            var invite = Api("collaborators/inviteEmail", new { albumId, email, name = "Ann" }, bob).GetProperty("collaboratorId").GetString();
            if (accept)
            {
                var req = new HttpRequestMessage(HttpMethod.Get, Server.Url + "collaborators/accept/" + invite);
                req.Headers.Authorization = new AuthenticationHeaderValue("JWT", Token(email));
                Http.Send(req).EnsureSuccessStatusCode();
            }
            return (bob, albumId);
        }

        string Upload(string token, string albumId)
        {
            var imageId = Guid.NewGuid().ToString();
            using var bitmap = new SkiaSharp.SKBitmap(32, 24);
            bitmap.Erase(SkiaSharp.SKColors.Orange);
            var jpeg = SkiaSharp.SKImage.FromBitmap(bitmap).Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 80).ToArray();
            var form = new MultipartFormDataContent { { new StringContent(imageId), "imageId" }, { new StringContent(albumId), "albumId" },
                { new ByteArrayContent(jpeg), "item_upload", "p.jpg" } };
            Api("images/upload", null, token, form);
            return imageId;
        }

        /// <summary>The payload the server recorded (and printed) for the latest notification of that type.</summary>
        string Payload(string type)
        {
            lock (Server.Store) return Server.Store.Notifications.Last(n => n.Type == type).Payload;
        }

        GarvirixServer.Store.Device[] Devices(string email)
        {
            lock (Server.Store)
            {
                var id = Server.Store.UserByEmail(email).Id;
                return Server.Store.Devices.Where(d => d.UserId == id).ToArray();
            }
        }

        bool Logged(string email, string text)
        {
            lock (Server.Store) return Server.Store.ClientLog.Any(l => l.Contains(" " + email + " ") && l.Contains(text));
        }

        static void Until(Func<bool> condition, int seconds = 60)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < end) System.Threading.Thread.Sleep(100);
            Assert.True(condition());
        }

        [Fact]
        public void J35_SignedInDeviceIsRegisteredThroughSnsOnce()
        {
            Start();
            var email = NewEmail("ann");
            SignUp(email);
            Until(() => Devices(email).Length == 1);
            var device = Devices(email)[0];
            Assert.Equal("android", device.Platform);
            Assert.StartsWith("arn:aws:sns:", device.Arn);
            Assert.Equal(System.IO.File.ReadAllText(System.IO.Path.Combine(Device, "files", "push_token")).Trim(), device.Token);
            Until(() => !Providers.NotificationProvider.Registering);
            var updated = device.Updated;

            // A second start with the same user and token: registration is skipped.
            Start();
            Until(() => Logged(email, "OnTokenRefresh") && !Providers.NotificationProvider.Registering);
            Assert.Single(Devices(email));
            Assert.Equal(updated, Devices(email)[0].Updated);
        }

        [Fact]
        public void J35_SnsFailureSendsUpdateToken()
        {
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_SNS", Server.Url + "no-sns/");
            Start();
            var email = NewEmail("ann");
            SignUp(email);
            Until(() => Devices(email).Length == 1);
            Assert.Null(Devices(email)[0].Platform);
            Assert.Null(Devices(email)[0].Arn);
        }

        [Fact]
        public void J36_ReceivedPushToastsAlertsStoresPromptsAndRefreshes()
        {
            Start();
            var email = NewEmail("ann");
            Assert.Contains("Toolbar: Menu [MenuIcon]", SignUp(email));

            // An invite: toast, alert icon, the invitation prompt.
            var (bob, albumId) = BobsAlbum(email, accept: false);
            var screen = Do("push " + Payload("invite"));
            Assert.Contains("Toast: Bob Doe shared the album \"Trip\" with you", screen);
            Assert.Contains("Toolbar: Menu [MenuIcon_alert]", screen);
            Assert.Contains("Confirm: Invite / Bob Doe Shared Album \"Trip\" [Accept] [Decline]", Launcher.WaitFor("Confirm: Invite"));
            Do("tap Accept");
            // "NewNotification" (sent by HomePageViewModel.ViewFriendsCommand, which no button binds) toasts too.
            ((ViewModels.HomePageViewModel)HeadlessPlatform.CurrentPage.BindingContext).ViewFriendsCommand.Execute();
            Assert.Contains("Toast: This is a test notification", Launcher.Text);

            // A push with an albumId refreshes that album: the open grid shows the new picture.
            Do("tap My Albums", "tap Trip");
            int images = Launcher.WaitFor("== AlbumPictureGridPage").Split('\n').Count(l => l.StartsWith("Image: "));
            Upload(bob, albumId);
            Assert.Contains("Toast: Bob Doe added a picture to \"Trip\"", Do("push " + Payload("image_add")));
            Until(() => Launcher.Text.Split('\n').Count(l => l.StartsWith("Image: ")) == images + 1);

            // In the background: no toast, but stored; the list survives a restart.
            Do("pause");
            Assert.DoesNotContain("Toast:", Do("push {\"appdata\":\"{\\\"message\\\":\\\"While away\\\"}\"}"));
            Do("resume");
            Restart();
            Assert.Contains("Toolbar: Menu [MenuIcon_alert]", Launcher.Text);
            screen = Do("tap Menu", "tap Notifications");
            Assert.Contains("Label: While away", screen);
            Assert.Contains("Label: Bob Doe added a picture to \"Trip\"", screen);
            Assert.Contains("Label: Bob Doe shared the album \"Trip\" with you", screen);
        }

        [Fact]
        public void J36_NotificationsWithoutIdAreEachStored()
        {
            Start();
            SignUp(NewEmail("ann"));
            Do("push {\"appdata\":\"{\\\"message\\\":\\\"First\\\"}\"}", "push {\"appdata\":\"{\\\"message\\\":\\\"Second\\\"}\"}");
            var screen = Do("tap Menu", "tap Notifications");
            Assert.Contains("Label: First", screen);
            Assert.Contains("Label: Second", screen);
        }

        [Fact]
        public void J37_OpenedPushOpensSlideshowOrComments()
        {
            Start();
            var email = NewEmail("ann");
            SignUp(email);
            var (bob, albumId) = BobsAlbum(email, accept: true);

            // image_add for a picture the device does not have yet: fetched, then the slideshow at it.
            var imageId = Upload(bob, albumId);
            Do("open-push " + Payload("image_add"));
            Launcher.WaitFor("== AlbumSlideshowPage");
            Until(() => ((ViewModels.AlbumSlideshowPageViewModel)HeadlessPlatform.CurrentPage.BindingContext).SelectedPicture?.Id.ToString() == imageId);

            // comment: the slideshow, then the comments of its picture on top.
            Api("comments/add", new { ImageId = imageId, Text = "Nice one" }, bob);
            Do("open-push " + Payload("comment"));
            var screen = Launcher.WaitFor("Label: Nice one");
            Assert.Contains("== PictureDetailsPage", screen);
            Assert.Contains("Label: Nice one", screen);
            Assert.Contains("== AlbumSlideshowPage", Do("back"));
        }

        [Fact]
        public void J38_NotificationsScreenListsMarksReadAndOpens()
        {
            Start();
            var email = NewEmail("ann");
            SignUp(email);
            Assert.Contains("Label: No Notifications", Do("tap Menu", "tap Notifications"));
            Do("back");

            var (bob, albumId) = BobsAlbum(email, accept: true);
            Upload(bob, albumId);
            Do("push " + Payload("invite"), "push " + Payload("image_add"));
            var screen = Do("tap Menu", "tap Notifications");
            Assert.Matches("- Label: " + Regex.Escape(DateTimeOffset.UtcNow.ToString("D")) + @"\n  Label: Mark Read\n  Label: Bob Doe added a picture[^\n]*\n- Label: [^\n]+\n  Label: Mark Read\n  Label: Bob Doe shared the album", screen);

            // Mark Read persists; a row of another type only marks read.
            Do("tap Mark Read 2");
            Restart();
            screen = Do("tap Menu", "tap Notifications");
            Assert.Single(screen.Split('\n'), l => l.Contains("Mark Read"));
            Assert.Contains("== MyNotifications", Do("tap shared the album"));

            // An image_add row opens the slideshow at its picture.
            Do("tap added a picture");
            Assert.Contains("== AlbumSlideshowPage", Launcher.WaitFor("== AlbumSlideshowPage"));
        }
    }
}
