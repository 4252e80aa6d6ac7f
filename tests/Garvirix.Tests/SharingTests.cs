/*
 * Checks album sharing, invitations and friends between the app's signed-up user and other
 * accounts created directly through Api on the same server. Some tests run a second app session by
 * pointing GARVIRIX_DEVICE at another device folder and starting again, then switch back to the
 * owner's folder. Contacts writes the address book that the invite pages list once contact access
 * is allowed. MakeAlbum and Record read the server store under a lock on it to find album ids and
 * collaborator rows, which the tests compare with the screen.
 */
using System;
using System.IO;
using System.Linq;
using Garvirix.Providers;
using StandIn;
using Xunit;

namespace Garvirix.Tests
{
    /// <summary>Collaborators, invitations and friends (issue 7): the app's user against a second account on the same server.</summary>
    public class SharingTests : AppTest
    {
        public SharingTests(ServerFixture server) : base(server) { }

        /// <summary>
        /// Two contacts, each with one phone and one email; this must be written before an invite
        /// page reads contacts.
        /// </summary>
        void Contacts() => File.WriteAllText(Path.Combine(Device, "contacts.json"),
            "[{\"FirstName\":\"Bo\",\"LastName\":\"Ray\",\"Phones\":[\"555 0100\"],\"Emails\":[\"bo@x.org\"]}," +
            "{\"FirstName\":\"Cy\",\"LastName\":\"Dee\",\"Phones\":[\"555 0200\"],\"Emails\":[\"cy@x.org\"]}]");

        // Creates the album on the album list and opens its grid; returns its id as the server knows it.
        Guid MakeAlbum(string name)
        {
            Do("tap My Albums", "tap Add Album", "type Album Name " + name, "tap Save To Albums");
            Launcher.WaitFor("Label: " + name);
            Do("tap " + name);
            // Last picks the newest album with this name, so an earlier same-named album is passed
            // over.
            lock (Server.Store) return Server.Store.Albums.Last(a => a.Name == name).Id;
        }

        GarvirixServer.Store.Collaborator Record(Guid albumId, string email)
        {
            // Single fails if there is no row, or more than one, for this album and address.
            lock (Server.Store) return Server.Store.Collaborators.Single(c => c.AlbumId == albumId && c.Email == email);
        }

        [Fact]
        public void J20_InviteCollaboratorByEmail()
        {
            Start();
            Contacts();
            SignUp(NewEmail("ann"));
            var albumId = MakeAlbum("Trip");
            Environment.SetEnvironmentVariable("GARVIRIX_SERVER", ClosedPort());
            // With the server unreachable, the settings page still offers inviting.
            Assert.Contains("Label: Invite Collaborators", Do("tap settings.png")); // a failed load leaves the page usable
            Environment.SetEnvironmentVariable("GARVIRIX_SERVER", Server.Url);
            Do("back", "tap settings.png", "tap Invite Collaborators");
            // Allowing contact access lists both contacts.
            var screen = Do("tap Allow");
            Assert.Contains("bo@x.org", screen);
            Assert.Contains("cy@x.org", screen);
            // Typing filters the list by text, so only the matching contact remains.
            screen = Do("type Name or Email cy");
            Assert.Contains("cy@x.org", screen);
            Assert.DoesNotContain("bo@x.org", screen);

            var zed = NewEmail("zed");
            // An address not among the contacts still appears as an entry that can be invited.
            Assert.Contains("Label: " + zed, Do("type Name or Email " + zed));
            Assert.Contains("Alert: Sent / Invite Has Been Emailed!", Do("tap Invite"));
            Assert.Equal("invited", Record(albumId, zed).Status);
            // The server's outbox holds a message beginning with the invited address.
            Assert.Contains(Server.Store.Outbox, m => m.StartsWith(zed));
            Assert.Contains("Label: " + zed, Do("tap OK"));
            // With an invite sent, the grid shows the album as collaborative.
            Assert.Contains("This album is collaborative", Do("back"));

            Do("tap settings.png");
            Launcher.WaitFor(zed);
            Do("tap Invite Collaborators", "type Name or Email " + zed);
            // A second invite to the same address asks to resend instead; Cancel sends nothing.
            Assert.Contains($"Confirm: Heads Up / You've Already Invited {zed} [Resend]", Do("tap Invite"));
            Do("tap Cancel");
        }

        [Fact]
        public void J31_AcceptInvitationSharesAlbumBothWays()
        {
            // Another account, made through Api, owns an album with one picture and invites this
            // user's address before the app signs up.
            var owner = new Api(Server.Url, NewEmail("cy"), true, "Cy Dee");
            var albumId = owner.Album("Beach");
            owner.Upload(albumId);
            var bo = NewEmail("bo");
            owner.Invite(albumId, bo);

            Start();
            SignUp(bo);
            // Refreshing the album list fetches the waiting invitation and prompts for it.
            Do("tap My Albums", "tap refresh.png");
            Assert.Contains("Confirm: Invite / Cy Dee Shared Album \"Beach\" [Accept] [Decline]", Launcher.WaitFor("Confirm: Invite"));
            // Accepted while offline: the invitation stays and is offered again on the next refresh.
            Environment.SetEnvironmentVariable("GARVIRIX_SERVER", ClosedPort());
            // Accepting while offline raises Network Error alerts; each is dismissed until none
            // remains.
            for (var shown = Do("tap Accept"); shown.Contains("Alert: Network Error"); shown = Do("tap OK")) { }
            Environment.SetEnvironmentVariable("GARVIRIX_SERVER", Server.Url);
            // No loading indicator is left behind after the failure.
            Assert.DoesNotContain("Loading:", Launcher.Text);
            Do("tap refresh.png");
            Assert.Contains("Confirm: Invite", Launcher.WaitFor("Confirm: Invite"));
            Do("tap Accept");
            var screen = Launcher.WaitFor("Label: Beach");
            Assert.Contains("Label: Shared With Me", screen);
            // The server row is now accepted.
            Assert.Equal("accepted", Record(albumId, bo).Status);
            // The shared album shows the owner's single picture.
            Assert.Single(Do("tap Beach").Split('\n'), l => l.StartsWith("Image: StreamImageSource"));

            Photo("mine.jpg");
            Do("tap Add Photo", "tap Allow", "tap Allow", "tap Add From Library", "tap mine.jpg");
            // The member's upload reaches the owner: asking for images since the epoch returns
            // two.
            Until(() => owner.Call("POST", "images/since", new { sinceDate = "1970-01-01T00:00:00Z", albumid = albumId }).AsArray().Count == 2);
        }

        [Fact]
        public void J40_WaitingInvitationPromptsOnHome_DeclineAddsNothing()
        {
            var owner = new Api(Server.Url, NewEmail("cy"), true, "Cy Dee");
            var albumId = owner.Album("Beach");
            var bo = NewEmail("bo");
            owner.Invite(albumId, bo);
            Start();
            // Signing up alone does not prompt for the invitation.
            Assert.DoesNotContain("Confirm:", SignUp(bo));

            // What RefreshInvites keeps while invitations wait (e.g. fetched while the app was in the background).
            var waiting = new Api(Server.Url, bo, false).Call("GET", "collaborators/myInvitations?all=yes").ToJsonString();
            RefreshProvider.MyInvitations.AddRange(Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Invite[]>(waiting));
            Assert.Contains("Confirm: Invite / Cy Dee Shared Album \"Beach\"", Launcher.WaitFor("Confirm: Invite"));

            Do("tap Decline");
            // Declining sets the row to declined and adds no shared album; the owner's
            // collaborator list stays empty.
            Assert.Equal("declined", Record(albumId, bo).Status);
            Assert.DoesNotContain("Shared With Me", Do("tap My Albums"));
            Assert.Empty(owner.Call("GET", "collaborators/getMyAlbumCollaborators/" + albumId).AsArray());
        }

        [Fact]
        public void J19_OwnerRemovesMemberAndCancelsInvite()
        {
            // Kept so the test can switch back to the owner's device folder.
            var ownerDevice = Device;
            var ann = NewEmail("ann");
            Start();
            SignUp(ann);
            var albumId = MakeAlbum("Trip");
            var bo = new Api(Server.Url, NewEmail("bo"), true, "Bo Ray");
            var zed = NewEmail("zed");
            var owner = new Api(Server.Url, ann, false);
            // Share makes a member directly, while Invite leaves a pending invitation.
            owner.Share(albumId, bo);
            owner.Invite(albumId, zed);

            // The member's phone has the album.
            Environment.SetEnvironmentVariable("GARVIRIX_DEVICE", Device + "-bo");
            Start();
            // The member logs in with the password used when the account was created through Api.
            Do("type Email " + bo.Email, "type Password secret1", "tap Login");
            Launcher.WaitFor("== HomePage");
            Assert.Contains("Label: Trip", Do("tap My Albums"));

            Environment.SetEnvironmentVariable("GARVIRIX_DEVICE", ownerDevice);
            Start();
            Do("tap My Albums", "tap Trip", "tap settings.png");
            var screen = Launcher.WaitFor(zed);
            Assert.Contains("Label: Bo Ray", screen);
            // A member's added date is shown as a local long date (format D).
            Assert.Contains("Label: " + Record(albumId, bo.Email).Created.ToLocalTime().ToString("D"), screen);

            Assert.Contains("Confirm: Are you sure you want to remove Bo Ray", Do("tap Remove"));
            screen = Do("tap OK");
            Assert.Contains("Alert: Removed Collaborator", screen);
            Assert.DoesNotContain("Bo Ray", screen);
            Do("tap OK");
            // A pending invite is removed with Cancel, behind its own confirmation.
            Assert.Contains($"Confirm: Are you sure you want to cancel invite for {zed}", Do("tap Cancel"));
            screen = Do("tap OK");
            Assert.Contains("Alert: Removed Collaborator", screen);
            Assert.DoesNotContain(zed, screen);
            Do("tap OK");
            Assert.Equal("deleted", Record(albumId, bo.Email).Status);
            Assert.Equal("deleted", Record(albumId, zed).Status);
            // With neither a member nor an invite left, the album is no longer collaborative.
            Assert.False(Server.Store.AlbumById(albumId).Collaborative);
            Assert.DoesNotContain("This album is collaborative", Do("back"));

            // At the member's next refresh (the start) the album is gone.
            Environment.SetEnvironmentVariable("GARVIRIX_DEVICE", Device + "-bo");
            Start();
            Assert.DoesNotContain("Trip", Do("tap My Albums"));
        }

        [Fact]
        public void J16_MemberLeavesOwnersListDropsThem()
        {
            var ann = NewEmail("ann");
            Start();
            SignUp(ann);
            var albumId = MakeAlbum("Trip");
            var bo = new Api(Server.Url, NewEmail("bo"), true, "Bo Ray");
            new Api(Server.Url, ann, false).Share(albumId, bo);
            Do("tap settings.png");
            Assert.Contains("Label: Bo Ray", Launcher.WaitFor("Bo Ray"));
            Do("back");

            // The member leaves through the API; the owner's list is reloaded on the next opening
            // of settings.
            bo.Call("GET", "collaborators/leaveAlbum/" + albumId);
            Assert.DoesNotContain("Bo Ray", Do("tap settings.png"));
        }

        [Fact]
        public void J32_FriendsAlbumsOpenInTheSlideshow()
        {
            var me = NewEmail("ann");
            Start();
            SignUp(me);
            var screen = Do("open FriendsPage");
            // With no friends, the page shows an empty state with a button to invite.
            Assert.Contains("You don't have any friends yet!", screen);
            Assert.Contains("Button: Invite Some!", screen);
            Do("back");

            var friend = new Api(Server.Url, NewEmail("cy"), true, "Cy Dee");
            var albumId = friend.Album("Beach");
            // Upload returns each picture's id, used to match image URLs.
            var pictures = new[] { friend.Upload(albumId), friend.Upload(albumId) };
            // The friend's email invitation links the two accounts, so their album appears.
            friend.Call("POST", "relationships/inviteEmail", new { email = me });
            screen = Do("open FriendsPage");
            Assert.Contains("Label: Cy Dee / Beach", screen);
            // The list shows the first picture as a thumbnail.
            Assert.Contains($"Images/thumb/{pictures[0]}", screen);
            screen = Do("tap Cy Dee / Beach");
            // Opening the album shows each picture at phone size.
            Assert.Contains(pictures, p => screen.Contains($"Images/phone/{p}"));
        }

        [Fact]
        public void J33_FriendsListAndInviteByEmail()
        {
            var me = NewEmail("ann");
            Start();
            Contacts();
            SignUp(me);
            new Api(Server.Url, NewEmail("cy"), true, "Cy Dee").Call("POST", "relationships/inviteEmail", new { email = me });
            var screen = Do("open FriendsListPage");
            // First and last names are separate indented labels.
            Assert.Contains("Label: Cy\n  Label: Dee", screen);

            var eve = NewEmail("eve");
            // The invited address already has an account, so it appears in the friends list after
            // sending.
            new Api(Server.Url, eve, true, "Eve Ng");
            Do("tap Invite Friends");
            Assert.Contains("bo@x.org", Do("tap Allow"));
            Do("type Name or Email " + eve);
            Assert.Contains("Alert: Sent / Invite Has Been Emailed!", Do("tap Invite"));
            Assert.Contains("Label: Eve\n  Label: Ng", Do("tap OK"));
        }

        [Fact]
        public void J34_InviteFriendByPhone()
        {
            // Seven random digits after 555 give a ten-digit number that is unlikely to be shared;
            // for example 5551234567 is formatted below as (555) 123-4567.
            var digits = "555" + Random.Shared.Next(1000000, 9999999);
            var phone = $"({digits[..3]}) {digits[3..6]}-{digits[6..]}";
            // CreateDirectory makes the device folder exist before the app starts. One contact has
            // two numbers, and another has none.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Device).FullName, "contacts.json"),
                "[{\"FirstName\":\"Bo\",\"LastName\":\"Ray\",\"Phones\":[\"555 0100\"]}," +
                $"{{\"FirstName\":\"Cy\",\"LastName\":\"Dee\",\"Phones\":[\"555 0300\",\"{phone}\"]}}," +
                "{\"FirstName\":\"Di\",\"LastName\":\"Fox\",\"Phones\":[]}]");
            // The friend's account is registered with the same digits as its phone.
            new Api(Server.Url, NewEmail("cy"), true, "Cy Dee", digits);
            Start();
            SignUp(NewEmail("ann"));
            Do("open FriendsPage", "tap Invite Some!", "tap Allow");
            // Searching by the last seven digits finds the contact whose formatted number holds
            // them, and not the other contact.
            var screen = Do("type Contact Name " + digits[3..]);
            Assert.Contains("Cy Dee", screen);
            Assert.DoesNotContain("Bo Ray", screen);
            // A contact with more than one number gets a chooser.
            Assert.Contains($"ActionSheet: Select a phone number [555 0300] [{phone}] [Cancel]", Do("tap Cy Dee", "tap Invite"));
            // Cancelling the chooser sends nothing.
            Assert.DoesNotContain("There was an error sending the invite", Do("tap Cancel")); // nothing is sent
            Assert.Contains("Success: Invite sent", Do("tap Invite", "tap " + phone));
            Assert.Contains("Label: Cy\n  Label: Dee", Do("open FriendsListPage"));

            Do("open FriendInvitePage", "type Contact Name Fox");
            // A contact with no numbers leaves the invite page open.
            Assert.Contains("== FriendInvitePage", DoWithoutCrash("tap Di Fox", "tap Invite")); // no number to send
        }
    }
}
