// Stand-in for the Garvirix app's backend: the in-memory data, the access rules (server-api.md §7) and notifications (§8).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using SkiaSharp;

namespace GarvirixServer {

public class Store {
	public class User { public Guid Id; public string Username, Email, Phone, PhoneDigits, First, Last, Password, FacebookId; public byte[] Avatar; public int AvatarV; public DateTime Created, Updated; }
	public class Album { public Guid Id, OwnerId; public Guid? Cover; public string Name, Permission = "friends"; public bool Collaborative, Deleted; public DateTime Created, Updated; }
	public class Image { public Guid Id, AlbumId, UploaderId; public Guid? AudioAuthor; public byte[] Raw, Thumb, Phone; public string AudioFile; public bool Deleted; public int CommentCount; public DateTime Created, Updated; }
	public class Comment { public Guid Id, ImageId, UserId; public string Text; public DateTime Created; }
	public class Favorite { public Guid UserId, ImageId; public bool On; public DateTime Updated; }
	public class Collaborator { public Guid Id, AlbumId, InviterId; public Guid? UserId; public string Name, Email, Status; public DateTime Created, Updated; }
	public class Friendship { public Guid Id, InviterId; public Guid? UserId; public string Kind, Contact, Status; public DateTime Created; }
	public class Notification { public Guid Id, RecipientId, SenderId; public Guid? AlbumId, ImageId; public string Type, Message, Payload; public DateTime Created; }
	public class Device { public Guid UserId; public string Platform, Token, Arn; public DateTime Updated; }
	public class Reset { public string Code; public Guid UserId; public DateTime Expires; public bool Used; }

	public readonly List<User> Users = new();
	public readonly List<Album> Albums = new();
	public readonly List<Image> Images = new();
	public readonly List<Comment> Comments = new();
	public readonly List<Favorite> Favorites = new();
	public readonly List<Collaborator> Collaborators = new();
	public readonly List<Friendship> Friendships = new();
	public readonly List<Notification> Notifications = new();
	public readonly List<Device> Devices = new();
	public readonly List<Reset> Resets = new();
	public readonly List<string> Outbox = new(), Orders = new(), ClientLog = new(), Lines = new();
	public readonly Dictionary<string, Guid> Tokens = new();
	public readonly Dictionary<string, byte[]> Audio = new();
	// The Facebook test account of the command line ("Ann Lee <ann@example.com>"), its id and the token the dialog hands out.
	public readonly string FbName, FbEmail, FbId, FbToken;
	public static readonly string[] Perms = { "private", "friends", "public" };
	public static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
	public static readonly byte[] DefaultJpg = Plain(200, 200);
	DateTime last;

	public Store(string facebookUser) {
		if (string.IsNullOrWhiteSpace(facebookUser)) return;
		var m = Regex.Match(facebookUser, @"^\s*(.*?)\s*(?:<\s*([^>\s]+)\s*>)?\s*$");
		FbName = m.Groups[1].Value; FbEmail = m.Groups[2].Success ? m.Groups[2].Value : null;
		FbId = "1000" + string.Concat(SHA256.HashData(Encoding.UTF8.GetBytes(facebookUser.Trim())).Take(11).Select(b => b % 10));
		FbToken = "EAAB" + Guid.NewGuid().ToString("N");
	}

	// Timestamps are UTC, whole milliseconds (as they go on the wire) and strictly increasing, so "since" queries never miss.
	public DateTime Now() {
		var n = new DateTime(DateTime.UtcNow.Ticks / 10000 * 10000, DateTimeKind.Utc);
		return last = n > last ? n : last.AddMilliseconds(1);
	}
	public static string D(DateTime d) => d.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
	public static DateTime ParseDate(string s) => string.IsNullOrWhiteSpace(s) ? DateTime.MinValue
		: DateTimeOffset.Parse(s.Trim().Replace(' ', '+'), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).UtcDateTime;
	public static bool Eq(string a, string b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
	public static bool ValidEmail(string e) => e != null && Regex.IsMatch(e.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
	public static string Digits(string p) {
		var d = new string((p ?? "").Where(char.IsDigit).ToArray());
		return d.Length == 11 && d[0] == '1' ? d.Substring(1) : d;
	}
	public static string Name(User u) => $"{u.First} {u.Last}".Trim();

	public void Print(string line) { lock (Lines) Lines.Add(line); System.Console.WriteLine(line); }
	// Mail and SMS the real server would send: printed, and kept in Outbox.
	public void Mail(string to, string subject, string body) { Outbox.Add($"{to} | {subject} | {body}"); Print($"MAIL to {to} | {subject} | {body}"); }

	public User UserById(Guid? id) => Users.FirstOrDefault(u => u.Id == id);
	public User UserByEmail(string e) => Users.FirstOrDefault(u => Eq(u.Email, e));
	public Album AlbumById(Guid id) => Albums.FirstOrDefault(a => a.Id == id);
	public Image ImageById(Guid id) => Images.FirstOrDefault(i => i.Id == id);

	public object Session(User u, string origin) {
		var t = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
		Tokens[t] = u.Id;
		return new { token = t, user = UserJson(u, origin) };
	}

	// §7.4 / §7.9: members are the owner and accepted collaborators; viewers also friends of the owner and, for public albums, anyone.
	public bool IsMember(User u, Album a) => a.OwnerId == u.Id || Collaborators.Any(c => c.AlbumId == a.Id && c.UserId == u.Id && c.Status == "accepted");
	public bool IsViewer(User u, Album a) => IsMember(u, a) || a.Permission == "public" || a.Permission == "friends" && FriendIds(u.Id).Contains(a.OwnerId);
	public List<Guid> Members(Album a) => Collaborators.Where(c => c.AlbumId == a.Id && c.Status == "accepted" && c.UserId != null)
		.Select(c => c.UserId.Value).Prepend(a.OwnerId).Distinct().ToList();
	public bool IsInvitee(User u, Collaborator c) => c.UserId == u.Id || c.UserId == null && Eq(c.Email, u.Email);
	public List<Guid> FriendIds(Guid me) => Friendships.Where(f => f.Status == "valid" && (f.InviterId == me || f.UserId == me))
		.Select(f => f.InviterId == me ? f.UserId.Value : f.InviterId).Where(x => x != me).Distinct().ToList();

	// §7.5: the collaborative flag falls back to false when no invited/accepted record is left.
	public void Uncollab(Album a) {
		if (!Collaborators.Any(c => c.AlbumId == a.Id && (c.Status == "invited" || c.Status == "accepted"))) a.Collaborative = false;
		a.Updated = Now();
	}

	// On sign-up: bind pending album invitations (§7.6) and friend invitations (§7.7) addressed to the new account.
	public void Attach(User u) {
		foreach (var c in Collaborators.Where(c => c.UserId == null && Eq(c.Email, u.Email)).ToList()) {
			c.UserId = u.Id;
			var a = AlbumById(c.AlbumId); var from = UserById(c.InviterId);
			if (c.Status == "invited" && !a.Deleted) Notify(from, a, "invite", $"{Name(from)} shared the album \"{a.Name}\" with you", null, new[] { u.Id });
		}
		foreach (var f in Friendships.Where(f => f.UserId == null && f.InviterId != u.Id
			&& (f.Kind == "email" ? Eq(f.Contact, u.Email) : f.Contact == u.PhoneDigits && u.PhoneDigits != "")).ToList()) { f.UserId = u.Id; f.Status = "valid"; }
	}

	// §8.2: one record per recipient (minus the sender), printed with the push payload the app would receive.
	public void Notify(User from, Album a, string type, string message, Guid? imageId, IEnumerable<Guid> to) {
		// Each push is only recorded in Notifications and printed with its payload, and nothing is
		// delivered to any registered device.
		foreach (var rid in to.Where(x => x != from.Id).Distinct().ToList()) {
			var n = new Notification { Id = Guid.NewGuid(), RecipientId = rid, SenderId = from.Id, AlbumId = a.Id, ImageId = imageId, Type = type, Message = message, Created = Now() };
			var inner = new Dictionary<string, object> { ["notificationId"] = n.Id, ["message"] = message, ["type"] = type, ["albumId"] = a.Id };
			if (imageId != null) inner["imageId"] = imageId.Value;
			n.Payload = JsonSerializer.Serialize(new Dictionary<string, string> { ["appdata"] = JsonSerializer.Serialize(inner, Json) }, Json);
			Notifications.Add(n);
			Print($"PUSH to {UserById(rid)?.Email ?? rid.ToString()}: {n.Payload}");
		}
	}

	// Reply shapes (server-api.md §7.1).
	public object UserJson(User u, string o) => new {
		userId = u.Id, firstName = u.First, lastName = u.Last, email = u.Email, phoneNumber = u.Phone,
		image = AvatarUrl(u, o) };
	public string AvatarUrl(User u, string o) => u.Avatar == null ? null : $"{o}/users/icon/{u.Id}.jpg?v={u.AvatarV}";
	public object AlbumJson(Album a, bool? deleted = null) => new {
		albumId = a.Id, userId = a.OwnerId, name = a.Name, collaborative = a.Collaborative, permission = a.Permission,
		deleted = deleted ?? a.Deleted, createdAt = D(a.Created), coverPhotoId = a.Cover, updatedAt = D(a.Updated) };
	public Dictionary<string, object> ImageJson(Image i, string o) => new() {
		["imageId"] = i.Id, ["albumId"] = i.AlbumId, ["url"] = $"{o}/Images/phone/{i.Id}", ["audio"] = i.AudioFile == null ? null : $"{o}/Audio/{i.AudioFile}",
		["deleted"] = i.Deleted, ["commentCount"] = i.CommentCount, ["createdAt"] = D(i.Created), ["updatedAt"] = D(i.Updated) };
	public object CollabJson(Collaborator c) => new {
		collaboratorId = c.Id, albumId = c.AlbumId, name = c.Name, email = c.Email ?? UserById(c.UserId)?.Email,
		phoneNumber = UserById(c.UserId)?.Phone, status = c.Status, createdAt = D(c.Created) };

	// Pictures: scaled to at most `width` pixels wide, as JPEG; null when the bytes are no image.
	public static byte[] Scale(byte[] data, int width) {
		using var src = SKBitmap.Decode(data);
		if (src == null) return null;
		int w = Math.Min(width, src.Width), h = Math.Max(1, (int)Math.Round(src.Height * (double)w / src.Width));
		using var dst = src.Resize(new SKImageInfo(w, h), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
		using var img = SKImage.FromBitmap(dst);
		return img.Encode(SKEncodedImageFormat.Jpeg, 85).ToArray();
	}
	static byte[] Plain(int w, int h) {
		using var bmp = new SKBitmap(w, h);
		bmp.Erase(new SKColor(0xC8, 0xC8, 0xC8));
		using var img = SKImage.FromBitmap(bmp);
		return img.Encode(SKEncodedImageFormat.Jpeg, 85).ToArray();
	}
}
}
