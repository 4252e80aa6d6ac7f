/*
 * Exercises push notifications against the test server: device registration through SNS, pushes
 * received in the foreground and background, opened pushes, and the Notifications screen. Payloads
 * are taken from what the server recorded for each notification type and fed to the app as push
 * (received) or open-push (tapped) commands. NotificationProvider keeps its list and its last
 * message ids in static fields, so each test, and each simulated restart, clears them first to act
 * like a fresh process. Reads of Server.Store take its lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using StandIn;
using Xunit;

namespace Garvirix.Tests
{
    /// <summary>Issue 8: push registration (J35), receiving (J36) and opening (J37) pushes, the Notifications screen (J38).</summary>
    public class NotificationTests : AppTest
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the static notification state is cleared
        /// before each one.
        /// </summary>
        public NotificationTests(ServerFixture server) : base(server) => NewProcess();

        /// <summary>The app's notification list is static: a real start is a new process, so it starts empty.</summary>
        static void NewProcess()
        {
            Providers.NotificationProvider.Notifications.Clear();
            Providers.NotificationProvider.LastMessageId = Providers.NotificationProvider.LastOpenedMessageId = "";
        }

        /// <summary>
        /// Unlike a bare Start, which keeps the in-memory list, this makes anything shown
        /// afterwards come from what the app persisted.
        /// </summary>
        void Restart()
        {
            NewProcess();
            Start();
        }

        /// <summary>The payload the server recorded (and printed) for the latest notification of that type.</summary>
        string Payload(string type)
        {
            // Last throws when no notification of that type was recorded, so this is called only
            // after the action that sends it.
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
            // The registered token must equal the one saved in the device's files folder.
            Assert.Equal(System.IO.File.ReadAllText(System.IO.Path.Combine(Device, "files", "push_token")).Trim(), device.Token);
            // Waits for registration to finish so the second Start does not overlap it.
            Until(() => !Providers.NotificationProvider.Registering);
            var updated = device.Updated;

            // A second start with the same user and token: registration is skipped.
            Start();
            // The second start logs OnTokenRefresh. One device with an unchanged Updated value
            // shows the registration was skipped.
            Until(() => Logged(email, "OnTokenRefresh") && !Providers.NotificationProvider.Registering);
            Assert.Single(Devices(email));
            Assert.Equal(updated, Devices(email)[0].Updated);
        }

        [Fact]
        public void J35_SnsFailureSendsUpdateToken()
        {
            // SNS calls then go to a path the test server does not serve as SNS, so they fail. The
            // device is still recorded, but without a platform or ARN.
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
            // A fresh account shows the plain menu icon; a push switches it to the alert variant.
            Assert.Contains("Toolbar: Menu [MenuIcon]", SignUp(email));

            // An invite: toast, alert icon, the invitation prompt.
            var bob = new Api(Server.Url, NewEmail("bob"), true, "Bob Doe");
            var albumId = bob.Album("Trip");
            bob.Invite(albumId, email);
            var screen = Do("push " + Payload("invite"));
            Assert.Contains("Toast: Bob Doe shared the album \"Trip\" with you", screen);
            Assert.Contains("Toolbar: Menu [MenuIcon_alert]", screen);
            // The invitation prompt appears after the toast, so the test waits for it.
            Assert.Contains("Confirm: Invite / Bob Doe Shared Album \"Trip\" [Accept] [Decline]", Launcher.WaitFor("Confirm: Invite"));
            Do("tap Accept");
            // "NewNotification" (sent by HomePageViewModel.ViewFriendsCommand, which no button binds) toasts too.
            ((ViewModels.HomePageViewModel)HeadlessPlatform.CurrentPage.BindingContext).ViewFriendsCommand.Execute();
            Assert.Contains("Toast: This is a test notification", Launcher.Text);

            // A push with an albumId refreshes that album: the open grid shows the new picture.
            Do("tap My Albums", "tap Trip");
            // Counts the grid's images before the upload, so the push-driven refresh is seen as
            // exactly one more.
            int images = Launcher.WaitFor("== AlbumPictureGridPage").Split('\n').Count(l => l.StartsWith("Image: "));
            bob.Upload(albumId);
            Assert.Contains("Toast: Bob Doe added a picture to \"Trip\"", Do("push " + Payload("image_add")));
            Until(() => Launcher.Text.Split('\n').Count(l => l.StartsWith("Image: ")) == images + 1);

            // In the background: no toast, but stored; the list survives a restart.
            Do("pause");
            // A payload carrying only a message, pushed while the app is paused, gives no toast
            // but is still stored.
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
        public void J36_InvitationPushedWhileAPromptIsOpenIsOfferedNext()
        {
            Start();
            var email = NewEmail("bob");
            SignUp(email);
            var ann = new Api(Server.Url, NewEmail("ann"), true, "Ann Lee");
            ann.Invite(ann.Album("One"), email);
            Do("push " + Payload("invite"));
            Assert.Contains("Confirm: Invite / Ann Lee Shared Album \"One\" [Accept] [Decline]", Launcher.WaitFor("Confirm: Invite"));
            ann.Invite(ann.Album("Two"), email);
            Do("push " + Payload("invite"));
            // Waits until both invitations are known before accepting, so the second prompt can
            // follow the first.
            Until(() => Providers.RefreshProvider.MyInvitations.Count == 2);
            Do("tap Accept");
            Assert.Contains("Confirm: Invite / Ann Lee Shared Album \"Two\"", Launcher.WaitFor("\"Two\""));
            Do("tap Accept", "tap My Albums");
            Assert.Contains("Label: Two", Launcher.WaitFor("Label: Two"));
            Assert.Contains("Label: One", Launcher.Text);
        }

        [Fact]
        public void J36_NotificationsWithoutIdAreEachStored()
        {
            Start();
            SignUp(NewEmail("ann"));
            // Neither payload has an id; both rows must appear, neither replacing the other.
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
            var bob = new Api(Server.Url, NewEmail("bob"), true, "Bob Doe");
            var albumId = bob.Album("Trip");
            bob.Share(albumId, new Api(Server.Url, email, false));

            // image_add for a picture the device does not have yet: fetched, then the slideshow at it.
            var imageId = bob.Upload(albumId).ToString();
            // The device does not have the picture yet, so the app fetches it before the slideshow
            // selects it.
            Do("open-push " + Payload("image_add"));
            Launcher.WaitFor("== AlbumSlideshowPage");
            // Polls the slideshow's SelectedPicture until it is the pushed image.
            Until(() => ((ViewModels.AlbumSlideshowPageViewModel)HeadlessPlatform.CurrentPage.BindingContext).SelectedPicture?.Id.ToString() == imageId);

            // comment: the slideshow, then the comments of its picture on top.
            bob.Call("POST", "comments/add", new { ImageId = imageId, Text = "Nice one" });
            Do("open-push " + Payload("comment"));
            var screen = Launcher.WaitFor("Label: Nice one");
            Assert.Contains("== PictureDetailsPage", screen);
            Assert.Contains("Label: Nice one", screen);
            Assert.Contains("== AlbumSlideshowPage", Do("back"));
            Assert.Contains("== AlbumSlideshowPage", Do("open-push {\"title\":\"Hi\"}")); // no app data: nothing to open
        }

        [Fact]
        public void J38_NotificationsScreenListsMarksReadAndOpens()
        {
            Start();
            var email = NewEmail("ann");
            SignUp(email);
            Assert.Contains("Label: No Notifications", Do("tap Menu", "tap Notifications"));
            Do("back");

            var bob = new Api(Server.Url, NewEmail("bob"), true, "Bob Doe");
            var albumId = bob.Album("Trip");
            bob.Share(albumId, new Api(Server.Url, email, false));
            bob.Upload(albumId);
            Do("push " + Payload("invite"), "push " + Payload("image_add"));
            var screen = Do("tap Menu", "tap Notifications");
            // The image_add row, pushed last, comes first; each row is a date label, Mark Read,
            // then the message. Regex.Escape keeps characters in the formatted Recieved date from
            // acting as pattern syntax.
            Assert.Matches("- Label: " + Regex.Escape(Providers.NotificationProvider.Notifications.Values.Single(n => n.Type == "image_add").Recieved.ToString("D")) + @"\n  Label: Mark Read\n  Label: Bob Doe added a picture[^\n]*\n- Label: [^\n]+\n  Label: Mark Read\n  Label: Bob Doe shared the album", screen);

            // Mark Read persists; a row of another type only marks read.
            Do("tap Mark Read 2");
            Restart();
            screen = Do("tap Menu", "tap Notifications");
            // After a restart only one Mark Read remains, so the read mark was persisted.
            Assert.Single(screen.Split('\n'), l => l.Contains("Mark Read"));
            // An invite row only marks read, leaving the Notifications page open.
            Assert.Contains("== MyNotifications", Do("tap shared the album"));

            // An image_add row opens the slideshow at its picture.
            Do("tap added a picture");
            Assert.Contains("== AlbumSlideshowPage", Launcher.WaitFor("== AlbumSlideshowPage"));
        }
    }
}
