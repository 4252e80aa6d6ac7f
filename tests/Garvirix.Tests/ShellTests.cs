/*
 * Drives the app through text commands such as tap, type, open, back, pause and resume, and
 * asserts on the screen text the helpers return. Side effects are checked in the server's Store
 * (Users, Outbox, ClientLog), which the app also writes to, so every read of it is taken under
 * lock(Server.Store). Most tests call Start and then SignUp with a fresh address from NewEmail, so
 * each one works on its own account in the shared store. Background effects are waited for with
 * Until or Launcher.WaitFor instead of being checked once.
 */
using System;
using System.IO;
using System.Linq;
using StandIn;
using Xunit;

namespace Garvirix.Tests
{
    /// <summary>Account and shell jobs J1-J8, J30, J43-J46: start-up routing, password reset, sign-up checks, Facebook, side menu, log out,
    /// Home, profile, diagnostics, beta gate, master-detail root, under-construction page.</summary>
    public class ShellTests : AppTest
    {
        public ShellTests(ServerFixture server) : base(server) { }

        [Fact]
        public void RestartWithStoredTokenOpensHomeAndRefreshesInBackground()
        {
            Start();
            var email = NewEmail();
            SignUp(email);
            // The predicate only matches a log line that names both this email and RefreshInvites,
            // so entries from other tests cannot satisfy it.
            Func<bool> refreshed = () => Server.Store.ClientLog.Any(l => l.Contains(email) && l.Contains("RefreshInvites"));
            // Checked before the relaunch so that a refresh caused by the sign-up itself cannot
            // pass the wait below.
            lock (Server.Store) Assert.False(refreshed());
            // The second Start acts as a relaunch, and the token kept from sign-up sends it to
            // HomePage instead of LoginPage.
            Assert.Contains("== HomePage", Start());
            // Going back still shows Home, so Home is the root of the stack after relaunch.
            Assert.Contains("== HomePage", Do("back"));
            // The refresh runs after Home appears, so it is polled for instead of asserted at
            // once.
            Until(() => State(refreshed));
        }

        [Fact]
        public void ResetForgottenPasswordOnLoginPage()
        {
            Start();
            var email = NewEmail();
            SignUp(email, "oldpass1");
            Do("tap Menu", "tap Log Out", "tap Forgot Password?", "type Email " + email);
            Assert.Contains("Your Reset Code has been emailed.", Do("tap Request Reset Code"));
            string code;
            // The code is the last space-separated word of the newest outbox message that starts
            // with this address.
            lock (Server.Store) code = Server.Store.Outbox.Last(m => m.StartsWith(email)).Split(' ').Last();
            // At this point no code has been typed, so the empty code must be rejected.
            Assert.Contains("Error: Invalid Auth Code", Do("tap Reset Password"));
            // The mismatched Verify Password is typed before the matching one so the mismatch
            // error can be seen first.
            Do("type Reset Code " + code, "type New Password newpass1", "type Verify Password other");
            Assert.Contains("Error: Passwords Must Match", Do("tap Reset Password"));
            Do("type Verify Password newpass1");
            Assert.Contains("Success: Success!", Do("tap Reset Password"));
            // Logging in with the new password shows the reset took effect on the server; WaitFor
            // is needed because login navigates in the background.
            Do("type Email " + email, "type Password newpass1", "tap Login");
            Assert.Contains("== HomePage", Launcher.WaitFor("== HomePage"));
        }

        [Fact]
        public void ForgotpwdPageChecksEmailAndSendsRequest()
        {
            Start();
            var email = NewEmail();
            SignUp(email);
            Do("tap Menu", "tap Log Out", "open ForgotpwdPage");
            // With Email left empty, the check stops the request, and OK must dismiss the alert
            // before typing again.
            Assert.Contains("Alert: Validation Error / Email must be filled out correctly", Do("tap Send Recovery Email"));
            var screen = Do("tap OK", "type Email " + email, "tap Send Recovery Email");
            Assert.Contains("== LoginPage", screen);
            // Only an outbox message that starts with the address and mentions "reset code" shows
            // the request reached the server.
            lock (Server.Store) Assert.Contains(Server.Store.Outbox, m => m.StartsWith(email) && m.Contains("reset code"));
        }

        [Fact]
        public void SignUpChecksItsFields()
        {
            Start();
            var taken = NewEmail();
            SignUp(taken);
            Do("tap Menu", "tap Log Out", "tap Sign up");
            // The checks run in this order: empty fields, email format ("a@b"), phone ("12345"),
            // then duplicate email, and each alert is dismissed with OK before the next input.
            Assert.Contains("Alert: Validation Error / All fields must be filled out correctly", Do("tap Sign Up"));
            Do("tap OK", "type First Name Cy", "type Last Name Do", "type Email a@b", "type Phone 5559876543", "type Password secret1");
            Assert.Contains("Alert: Validation Error / Invalid Email Format", Do("tap Sign Up"));
            // The email is already taken while the phone is still bad, yet the phone alert is the
            // one that appears.
            Do("tap OK", "type Email " + taken, "type Phone 12345");
            Assert.Contains("Alert: Validation Error / Invalid Phone Number", Do("tap Sign Up"));
            Do("tap OK", "type Phone 5559876543");
            Assert.Contains("Alert: Validation Error / Email Already Exists", Do("tap Sign Up"));
            // Single shows that the rejected sign-up added no second account with the taken email.
            lock (Server.Store) Assert.Single(Server.Store.Users, u => u.Email == taken);
        }

        [Fact]
        public void FacebookSignUpThenLogsStraightIn()
        {
            var store = Server.Store;
            // Removing every user with the fixture's FbId makes the first Facebook tap a sign-up,
            // whatever earlier tests left behind.
            lock (store) store.Users.RemoveAll(u => u.FacebookId == store.FbId);
            Start();
            var screen = Do("tap Login/Signup with Facebook");
            Assert.Contains("== FacebookSiginup", screen);
            Assert.Contains("Label: Thank You! One Last Step", screen);
            Do("type Please Enter Your Phone Number 5551112222", "tap Sign up");
            Assert.Contains("== HomePage", Launcher.WaitFor("== HomePage"));
            // The phone typed on the last step is the one saved on the new Facebook user.
            lock (store) Assert.Equal("5551112222", store.Users.Single(u => u.FacebookId == store.FbId).Phone);
            // Now that the account exists, a second Facebook tap goes straight to Home and skips
            // the phone step.
            Do("tap Menu", "tap Log Out", "tap Login/Signup with Facebook");
            Assert.Contains("== HomePage", Launcher.WaitFor("== HomePage"));
        }

        [Fact]
        public void SideMenuOpensOnEachPageAndItsItemsOpenTheirPages()
        {
            // Puts one.jpg in the device's DCIM folder so the library picker has an image to
            // choose.
            Directory.CreateDirectory(Path.Combine(Device, "DCIM"));
            File.WriteAllBytes(Path.Combine(Device, "DCIM", "one.jpg"), GarvirixServer.Store.DefaultJpg);
            Start();
            SignUp(NewEmail());
            Assert.Contains("Button: My Profile", Do("tap Menu"));
            var profile = Do("tap My Profile");
            Assert.Contains("== ProfilePage", profile);
            // A newly signed-up user's profile shows the default image URL.
            Assert.Contains("Image: https://images.example/defaults/default.jpg", profile);
            Do("back", "tap Menu");
            Assert.Contains("== MyNotifications", Do("tap Notifications"));
            Do("back", "tap My Albums");
            // Each Menu tap on a different page checks that the side menu is reachable from that
            // page.
            Assert.Contains("Button: Log Out", Do("tap Menu"));
            Assert.Contains("== HomePage", Do("tap Home"));
            Do("tap My Favorites");
            Assert.Contains("Button: Log Out", Do("tap Menu"));
            Do("tap Home", "tap My Albums", "tap Add Album", "type Album Name Trip", "tap Save To Albums", "tap Trip");
            Assert.Contains("Button: Log Out", Do("tap Menu"));
            // The two Allow taps answer the prompts that appear before the library opens.
            Do("tap Menu", "tap Add Photo", "tap Allow", "tap Allow", "tap Add From Library", "tap one.jpg");
            // The image added to Trip, once tapped, opens the slideshow.
            Assert.Contains("== AlbumSlideshowPage", Do("tap StreamImageSource"));
            Assert.Contains("Button: Log Out", Do("tap Menu"));
            Assert.Contains("== HomePage", Do("tap Home"));
        }

        [Fact]
        public void LogOutReplacesStackAndRestartOpensLogin()
        {
            Start();
            SignUp(NewEmail());
            Do("tap My Albums");
            // Keeps a reference to the shared image loader's request headers so the same
            // collection can be checked after logging out.
            var images = FFImageLoading.ImageService.Instance.Config.HttpClient.DefaultRequestHeaders;
            Assert.True(images.Contains("Authorization"));
            // Back after Log Out still shows LoginPage, so the stack was replaced rather than
            // pushed onto.
            Assert.Contains("== LoginPage", Do("tap Menu", "tap Log Out", "back"));
            Assert.False(images.Contains("Authorization")); // the image loader no longer sends the old token
            // A relaunch also opens LoginPage, so no token survived the log out.
            Assert.Contains("== LoginPage", Start());
        }

        [Fact]
        public void HomeShowsVersionReadsConfigAndOpensAlbumsAndFavorites()
        {
            Start();
            // Set before sign-up so the wait below can only pass once Home's config read has
            // turned it off.
            App.inAppPurchaseEnabled = true;
            var screen = SignUp(NewEmail());
            Assert.Contains("Label: 1.0", screen);
            Until(() => !App.inAppPurchaseEnabled);
            Assert.Contains("== AlbumListPage", Do("tap My Albums"));
            Assert.Contains("== FavoritesPage", Do("back", "tap My Favorites"));
        }

        [Fact]
        public void EditProfileSavesFieldsPasswordAndAvatar()
        {
            Directory.CreateDirectory(Path.Combine(Device, "DCIM"));
            File.WriteAllBytes(Path.Combine(Device, "DCIM", "me.jpg"), GarvirixServer.Store.DefaultJpg);
            Start();
            var email = NewEmail();
            SignUp(email);
            var screen = Do("tap Menu", "tap My Profile");
            // Ann is the first name that SignUp fills in.
            Assert.Contains("Entry[First Name]: Ann", screen);
            Assert.Contains("Entry[Email]: " + email, screen);
            var changed = NewEmail();
            Do("type First Name Bob", "type Last Name Ray", "type Email " + changed, "type Phone 5559998888",
                "type Password newpass1", "type Confirm Password newpass1");
            Do("tap AddPhoto.png", "tap Allow", "tap Allow", "tap Add From Library", "tap me.jpg");
            Assert.Contains("Success: Profile Succesfully Updated", Do("tap Save"));
            lock (Server.Store)
            {
                // Finding the user by the changed address shows the email change was saved along
                // with the other fields.
                var u = Server.Store.Users.Single(x => x.Email == changed);
                Assert.Equal(("Bob", "Ray", "5559998888"), (u.First, u.Last, u.Phone));
                Assert.NotNull(u.Avatar);
            }
            // After an avatar is saved, the profile image points under users/icon/ rather than at
            // the default.
            Assert.Contains("users/icon/", Do("back", "tap Menu", "tap My Profile"));
            // Logging in with the new email and password shows both were saved.
            Do("back", "tap Menu", "tap Log Out", "type Email " + changed, "type Password newpass1", "tap Login");
            Assert.Contains("== HomePage", Launcher.WaitFor("== HomePage"));
        }

        [Fact]
        public void EditProfileRefusesPasswordsThatDiffer()
        {
            Start();
            var email = NewEmail();
            SignUp(email);
            Do("tap Menu", "tap My Profile", "type Password newpass1", "type Confirm Password other");
            Assert.Contains("Alert: Heads Up / Please make sure your passwords match", Do("tap Save"));
            // The password is still secret1, the one SignUp set, so the mismatch stopped the save.
            lock (Server.Store) Assert.Equal("secret1", Server.Store.Users.Single(u => u.Email == email).Password);
        }

        [Fact]
        public void DiagnosticsReachServerLogAndAppCenterLog()
        {
            int before;
            // Counted first so that Skip(before) ignores log lines from earlier tests.
            lock (Server.Store) before = Server.Store.ClientLog.Count;
            Start();
            SignUp(NewEmail());
            Do("pause", "resume");
            Func<string, bool> logged = e => Server.Store.ClientLog.Skip(before).Any(l => l.Contains(e));
            // Pause and resume must each send their lifecycle entry, along with OnTokenRefresh, to
            // the server log.
            Until(() => State(() => logged("OnSleep") && logged("OnResume") && logged("OnTokenRefresh")));
            // The local log file sits under the device's files folder.
            Assert.True(File.Exists(Path.Combine(Device, "files", "appcenter.log")));
        }

        [Fact]
        public void BetaGateLetsStoryOrEmptyThrough()
        {
            Start();
            // An empty beta code goes straight through to LoginPage.
            Assert.Contains("== LoginPage", Do("open BetaLoginPage", "tap JOIN BETA"));
            Do("open BetaLoginPage", "type Enter Beta Code nope");
            Assert.Contains("Alert: Error / Sorry Invalid Beta Code", Do("tap JOIN BETA"));
            // The mixed-case StOry is accepted.
            Assert.Contains("== LoginPage", Do("tap OK", "type Enter Beta Code StOry", "tap JOIN BETA"));
        }

        [Fact]
        public void RootHomeButtonOpensHome()
        {
            Start();
            SignUp(NewEmail());
            // Tapping Drawer on Root shows a Home button.
            Assert.Contains("Button: Home", Do("open Root", "tap Drawer"));
            Assert.Contains("== HomePage", Do("tap Home"));
        }

        [Fact]
        public void UnderConstructionGoHomeOpensHome()
        {
            Start();
            SignUp(NewEmail());
            // The page shown is the one with the no-friends message.
            Assert.Contains("Label: You don't have any friends yet!", Do("open UnderConstructionPage"));
            Assert.Contains("== HomePage", Do("tap Go Home"));
        }
    }
}
