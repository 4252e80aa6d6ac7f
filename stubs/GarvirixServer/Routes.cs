// Stand-in for the Garvirix app's backend: the API endpoints #1-#38 of server-api.md and the two uploads of DESIGN.md §5.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using static GarvirixServer.Store;

namespace GarvirixServer {

class Fail { public string Msg; public int Code; }

// One API request: the caller, the JSON body (keys looked up exactly, then ignoring case), form fields and files.
class Req {
	public HttpContext Ctx; public User Me; public string Origin, Raw = "";
	public JsonObject B = new();
	public IFormCollection Form;
	public readonly Dictionary<string, (string Name, byte[] Data)> Files = new();

	public async Task Load() {
		Origin = $"{Ctx.Request.Scheme}://{Ctx.Request.Host}";
		if (Ctx.Request.HasFormContentType) {
			Form = await Ctx.Request.ReadFormAsync();
			foreach (var f in Form.Files) { var ms = new MemoryStream(); await f.CopyToAsync(ms); Files[f.Name] = (f.FileName, ms.ToArray()); }
			return;
		}
		Raw = await new StreamReader(Ctx.Request.Body).ReadToEndAsync();
		try { if (JsonNode.Parse(Raw) is JsonObject o) B = o; } catch { }
	}
	JsonNode N(string k) => B.TryGetPropertyValue(k, out var n) ? n : B.FirstOrDefault(kv => string.Equals(kv.Key, k, StringComparison.OrdinalIgnoreCase)).Value;
	public bool Has(string k) => B.ContainsKey(k) || B.Any(kv => string.Equals(kv.Key, k, StringComparison.OrdinalIgnoreCase));
	public string Str(string k) { var n = N(k); return n == null ? null : n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString(); }
	public bool? Bool(string k) => N(k)?.GetValueKind() switch { JsonValueKind.True => true, JsonValueKind.False => false, _ => null };
	public Guid Id(string k) => Guid.Parse(Str(k) ?? Form?[k].ToString() ?? "");
	public Guid Rv(string k) => Guid.Parse((string)Ctx.Request.RouteValues[k]);
	// Query values are read raw: an unescaped '+' (date offsets) must not become a space.
	public string Q(string k) => Ctx.Request.Query[k].ToString().Replace(' ', '+');
}

static class Routes {
	static Fail No(string msg, int code = 400) => new Fail { Msg = msg, Code = code };

	public static void Map(WebApplication app, Store s) {
		void Api(string method, string pattern, Func<Req, object> h, bool anon = false) =>
			app.MapMethods(pattern, new[] { method }, (RequestDelegate)(async ctx => {
				var r = new Req { Ctx = ctx };
				await r.Load();
				object res;
				lock (s) {
					var a = ctx.Request.Headers.Authorization.ToString();
					r.Me = a.StartsWith("JWT ", StringComparison.OrdinalIgnoreCase) && s.Tokens.TryGetValue(a.Substring(4).Trim(), out var uid) ? s.UserById(uid) : null;
					if (r.Me == null && !anon) res = No("not signed in", 401);
					else try { res = h(r); } catch (Exception e) { res = No(e.Message); }
				}
				await Reply(ctx, res);
			}));

		// ---- #1-#5 accounts
		Api("POST", "auth/login", r => {
			var name = r.Str("username"); var pw = r.Str("password");
			var u = string.IsNullOrWhiteSpace(name) ? null : s.Users.FirstOrDefault(x => Eq(x.Username, name) || Eq(x.Email, name) || x.FacebookId == name.Trim());
			return u != null && u.Password == pw ? s.Session(u, r.Origin) : No("wrong username or password", 401);
		}, true);
		Api("POST", "auth/signup", r => {
			var fb = r.Str("uId"); var email = r.Str("email")?.Trim(); var pw = r.Str("password");
			if (email == "") email = null;
			if (string.IsNullOrEmpty(pw)) return No("password required");
			if (fb == null && email == null) return No("email required");
			if (email != null && !ValidEmail(email)) return No("invalid email");
			if (email != null && s.UserByEmail(email) != null) return No("email already registered");
			if (fb != null && s.Users.Any(x => x.FacebookId == fb)) return No("Facebook account already registered");
			var phone = r.Str("phone") ?? r.Str("phone_number");
			var u = new User { Id = Guid.NewGuid(), FacebookId = fb, Username = fb ?? email, Email = email, Phone = phone, PhoneDigits = Digits(phone),
				First = r.Str("firstName") ?? r.Str("first_name"), Last = r.Str("lastName") ?? r.Str("last_name"), Password = pw, Created = s.Now() };
			u.Updated = u.Created;
			s.Users.Add(u);
			s.Print($"SIGNUP {Name(u)} <{u.Email}> {u.Id}");
			s.Attach(u);
			return s.Session(u, r.Origin);
		}, true);
		Api("POST", "auth/validateEmail", r => new { success = ValidEmail(r.Str("email")) && s.UserByEmail(r.Str("email")) == null }, true);
		Api("POST", "auth/forgotPassword", r => {
			var u = s.UserByEmail(r.Str("email"));
			if (u == null) return No("no account with that email", 404);
			var code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
			s.Resets.Add(new Reset { Code = code, UserId = u.Id, Expires = s.Now().AddHours(1) });
			s.Mail(u.Email, "Garvirix password reset", $"Your reset code is {code}");
			return new { };
		}, true);
		Api("POST", "auth/changepassword", r => {
			var code = r.Str("authCode")?.Trim(); var pw = r.Str("password");
			var x = s.Resets.FirstOrDefault(x => x.Code == code && !x.Used && x.Expires > s.Now());
			if (x == null) return No("invalid auth code");
			if (string.IsNullOrEmpty(pw)) return No("password required");
			x.Used = true;
			s.UserById(x.UserId).Password = pw;
			return new { };
		}, true);

		// ---- #6 config, #38 client log
		Api("GET", "config/app", r => new { inappPurchase = false }, true);
		Api("POST", "log/log", r => {
			var line = $"{D(s.Now())} {r.Me?.Email ?? "-"} {r.Raw.Replace("\n", " ").Replace("\r", "")}";
			s.ClientLog.Add(line); s.Print("LOG " + line);
			return null;
		}, true);

		// ---- #7-#11 albums
		Api("POST", "albums/since", r => {
			var since = ParseDate(r.Str("sinceDate")); var only = r.Str("albumid")?.Trim().ToLowerInvariant();
			var list = new List<object>();
			foreach (var a in s.Albums.Where(a => only == null || a.Id.ToString() == only).OrderBy(a => a.Created)) {
				if (s.IsMember(r.Me, a)) { if (a.Updated > since) list.Add(s.AlbumJson(a)); }
				// Access lost (left, removed, album deleted) after `since`: report the album as deleted so the device drops it.
				else if (s.Collaborators.Any(c => c.AlbumId == a.Id && c.UserId == r.Me.Id && (c.Status == "left" || c.Status == "deleted") && c.Updated > since))
					list.Add(s.AlbumJson(a, true));
			}
			return list;
		});
		Api("POST", "albums/create", r => {
			var id = r.Id("albumId"); var a = s.AlbumById(id);
			if (a != null) return a.OwnerId == r.Me.Id ? s.AlbumJson(a) : No("album id already used");
			var perm = r.Str("permission") ?? "friends"; var name = r.Str("name");
			if (!Perms.Contains(perm)) return No("bad permission");
			if (string.IsNullOrWhiteSpace(name)) return No("name required");
			var now = s.Now();
			a = new Album { Id = id, OwnerId = r.Me.Id, Name = name, Permission = perm, Collaborative = r.Bool("collaborative") ?? false,
				Created = r.Str("createdAt") is string c ? ParseDate(c) : now, Updated = now };
			s.Albums.Add(a);
			return s.AlbumJson(a);
		});
		Api("POST", "albums/{id}", r => {
			var a = s.AlbumById(r.Rv("id"));
			if (a == null || a.Deleted) return No("no such album", 404);
			if ((r.Has("Permission") || r.Has("IsCollaborative") || r.Has("Title")) && a.OwnerId != r.Me.Id) return No("only the owner may change the album", 403);
			var perm = r.Str("Permission");
			if (perm != null && !Perms.Contains(perm)) return No("bad permission");
			if (r.Has("CoverPhotoId")) {
				if (!s.IsMember(r.Me, a)) return No("not a member of this album", 403);
				var cover = r.Str("CoverPhotoId") is string c ? s.ImageById(Guid.Parse(c)) : null;
				if (r.Str("CoverPhotoId") != null && (cover == null || cover.AlbumId != a.Id || cover.Deleted)) return No("no such picture in this album");
				a.Cover = cover?.Id;
			}
			if (perm != null) a.Permission = perm;
			if (r.Bool("IsCollaborative") is bool b) a.Collaborative = b;
			if (r.Str("Title") is string t && t.Trim() != "") a.Name = t;
			a.Updated = s.Now();
			return s.AlbumJson(a);
		});
		Api("DELETE", "albums/{id}", r => {
			var a = s.AlbumById(r.Rv("id"));
			if (a == null) return No("no such album", 404);
			if (a.OwnerId != r.Me.Id) return No("only the owner may delete the album", 403);
			if (a.Deleted) return null;
			a.Deleted = true; a.Updated = s.Now();
			foreach (var i in s.Images.Where(i => i.AlbumId == a.Id && !i.Deleted)) { i.Deleted = true; i.Updated = s.Now(); }
			foreach (var c in s.Collaborators.Where(c => c.AlbumId == a.Id && c.Status != "deleted")) { c.Status = "deleted"; c.Updated = s.Now(); }
			return null;
		});
		Api("GET", "albums/details/{id}", r => {
			var a = s.AlbumById(r.Rv("id"));
			if (a == null || a.Deleted) return No("no such album", 404);
			if (!s.IsViewer(r.Me, a)) return No("not allowed to see this album", 403);
			return new { albumId = a.Id, userId = a.OwnerId, name = a.Name, permission = a.Permission, createdAt = D(a.Created), coverPhotoId = a.Cover,
				images = s.Images.Where(i => i.AlbumId == a.Id && !i.Deleted).OrderBy(i => i.Created).Select(i => s.ImageJson(i, r.Origin)).ToList() };
		});

		// ---- #12-#15 images, #16 comments
		Image Viewable(Req r, Guid id) {
			var i = s.ImageById(id); var a = i == null ? null : s.AlbumById(i.AlbumId);
			return i != null && !i.Deleted && !a.Deleted && s.IsViewer(r.Me, a) ? i : null;
		}
		Api("POST", "images/since", r => {
			var since = ParseDate(r.Str("data"));
			var mine = s.Albums.Where(a => s.IsMember(r.Me, a)).Select(a => a.Id).ToHashSet();
			return s.Images.Where(i => mine.Contains(i.AlbumId) && i.Updated > since).OrderBy(i => i.Created).Select(i => s.ImageJson(i, r.Origin)).ToList();
		});
		Api("POST", "images/details", r => {
			var i = Viewable(r, r.Id("ImageId"));
			if (i == null) return No("no such picture", 404);
			var d = s.ImageJson(i, r.Origin);
			d["comments"] = s.Comments.Where(c => c.ImageId == i.Id).OrderBy(c => c.Created).Select(c => {
				var u = s.UserById(c.UserId);
				return new { commentId = c.Id, url = s.AvatarUrl(u, r.Origin), firstName = u.First, lastName = u.Last, text = c.Text, createdAt = D(c.Created) };
			}).ToList();
			return d;
		});
		Api("DELETE", "images/{id}", r => {
			var i = s.ImageById(r.Rv("id"));
			if (i == null) return No("no such picture", 404);
			var a = s.AlbumById(i.AlbumId);
			if (a.OwnerId != r.Me.Id && i.UploaderId != r.Me.Id) return No("only the album owner or the uploader may delete a picture", 403);
			if (i.Deleted) return null;
			i.Deleted = true; i.Updated = s.Now();
			if (a.Cover == i.Id) { a.Cover = null; a.Updated = s.Now(); }
			return null;
		});
		Api("GET", "images/rmaudio/{id}", r => {
			var i = s.ImageById(r.Rv("id"));
			if (i == null || i.Deleted) return No("no such picture", 404);
			if (s.AlbumById(i.AlbumId).OwnerId != r.Me.Id && i.UploaderId != r.Me.Id && i.AudioAuthor != r.Me.Id) return No("not allowed to remove this voice note", 403);
			i.AudioFile = null; i.AudioAuthor = null; i.Updated = s.Now();
			return s.ImageJson(i, r.Origin);
		});
		Api("POST", "comments/add", r => {
			var i = Viewable(r, r.Id("ImageId")); var text = r.Str("Text")?.Trim();
			if (i == null) return No("no such picture", 404);
			if (string.IsNullOrEmpty(text)) return No("empty comment");
			var c = new Comment { Id = Guid.NewGuid(), ImageId = i.Id, UserId = r.Me.Id, Text = text, Created = s.Now() };
			s.Comments.Add(c);
			i.CommentCount++; i.Updated = s.Now();
			var a = s.AlbumById(i.AlbumId);
			s.Notify(r.Me, a, "comment", $"{Name(r.Me)} commented on a picture in \"{a.Name}\"", i.Id, s.Members(a));
			return new { commentId = c.Id, imageId = i.Id, text = c.Text, createdAt = D(c.Created) };
		});

		// ---- uploads (DESIGN.md §5)
		Api("POST", "images/upload", r => {
			if (!r.Files.TryGetValue("item_upload", out var f)) return No("file part item_upload missing");
			var a = s.AlbumById(r.Id("albumId")); var id = r.Id("imageId"); var i = s.ImageById(id);
			if (a == null || a.Deleted) return No("no such album", 404);
			if (!s.IsMember(r.Me, a)) return No("not a member of this album", 403);
			if (i != null && (i.AlbumId != a.Id || i.Deleted)) return No("picture id already used");
			var thumb = Scale(f.Data, 200);
			if (thumb == null) return No("not a picture");
			bool isNew = i == null;
			if (isNew) s.Images.Add(i = new Image { Id = id, AlbumId = a.Id, UploaderId = r.Me.Id, Created = s.Now() });
			i.Raw = f.Data; i.Thumb = thumb; i.Phone = Scale(f.Data, 640); i.Updated = s.Now(); a.Updated = s.Now();
			if (isNew) s.Notify(r.Me, a, "image_add", $"{Name(r.Me)} added a picture to \"{a.Name}\"", i.Id, s.Members(a));
			return s.ImageJson(i, r.Origin);
		});
		Api("POST", "images/addaudio/{id}", r => {
			if (!r.Files.TryGetValue("item_upload", out var f)) return No("file part item_upload missing");
			var i = s.ImageById(r.Rv("id")); var a = i == null ? null : s.AlbumById(i.AlbumId);
			if (i == null || i.Deleted || a.Deleted) return No("no such picture", 404);
			if (!s.IsMember(r.Me, a)) return No("not a member of this album", 403);
			var ext = Path.GetExtension(f.Name ?? "").ToLowerInvariant() == ".m4a" ? ".m4a" : ".aac";
			var file = (Guid.TryParse(Path.GetFileNameWithoutExtension(f.Name ?? ""), out var g) ? g : Guid.NewGuid()) + ext;
			if (file == i.AudioFile || s.Audio.ContainsKey(file)) file = Guid.NewGuid() + ext; // every recording gets a new URL (§4.5)
			s.Audio[file] = f.Data;
			i.AudioFile = file; i.AudioAuthor = r.Me.Id; i.Updated = s.Now();
			s.Notify(r.Me, a, "audio_add", $"{Name(r.Me)} added a voice note in \"{a.Name}\"", i.Id, s.Members(a));
			return s.ImageJson(i, r.Origin);
		});

		// ---- #17-#19 favourites
		Api("GET", "favorites/since", r => {
			var since = ParseDate(r.Q("date"));
			if (since > DateTime.MinValue.AddMinutes(1)) since = since.AddMinutes(-1); // the watermark is the device clock: be lenient
			return s.Favorites.Where(f => f.UserId == r.Me.Id && f.Updated >= since).Select(f => new { objectId = f.ImageId, isFavorite = f.On }).ToList();
		});
		foreach (var (path, on) in new[] { ("add", true), ("rm", false) })
			Api("POST", "favorites/" + path + "/{id}", r => {
				var i = s.ImageById(r.Rv("id"));
				if (i == null || on && Viewable(r, i.Id) == null) return No("no such picture", 404);
				var f = s.Favorites.FirstOrDefault(f => f.UserId == r.Me.Id && f.ImageId == i.Id);
				if (f == null) s.Favorites.Add(f = new Favorite { UserId = r.Me.Id, ImageId = i.Id });
				f.On = on; f.Updated = s.Now();
				return new { objectId = i.Id, isFavorite = on };
			});

		// ---- #20-#28 collaborators (status machine of §7.6)
		Album Owned(Req r, Guid id) { var a = s.AlbumById(id); return a != null && !a.Deleted && a.OwnerId == r.Me.Id ? a : null; }
		Api("GET", "collaborators", r => {
			var a = s.AlbumById(Guid.Parse(r.Q("albumId")));
			if (a == null || !s.IsMember(r.Me, a)) return No("no such album of yours", 404);
			return s.Collaborators.Where(c => c.AlbumId == a.Id).OrderByDescending(c => c.Created).Select(s.CollabJson).ToList();
		});
		Api("GET", "collaborators/getMyAlbumCollaborators/{id}", r => {
			var a = s.AlbumById(r.Rv("id"));
			if (a == null || !s.IsMember(r.Me, a)) return No("no such album of yours", 404);
			return s.Members(a).Where(u => u != a.OwnerId).Select(u => s.UserJson(s.UserById(u), r.Origin)).ToList();
		});
		Api("GET", "collaborators/myInvitations", r => {
			bool all = r.Q("all") == "yes";
			return s.Collaborators.Where(c => s.IsInvitee(r.Me, c) && (all || c.Status == "invited")).OrderByDescending(c => c.Created).Select(c => {
				var a = s.AlbumById(c.AlbumId); var from = s.UserById(c.InviterId);
				return new { collaboratorId = c.Id, firstName = from.First, lastName = from.Last, album_name = a.Name, status = c.Status, albumid = a.Id, createdAt = D(c.Created) };
			}).ToList();
		});
		foreach (var (path, to) in new[] { ("accept", "accepted"), ("decline", "declined") })
			Api("GET", "collaborators/" + path + "/{id}", r => {
				var c = s.Collaborators.FirstOrDefault(c => c.Id == r.Rv("id"));
				if (c == null || !s.IsInvitee(r.Me, c)) return No("no such invitation", 404);
				if (c.Status != "invited") return No("invitation is " + c.Status);
				var a = s.AlbumById(c.AlbumId);
				if (a.Deleted) return No("album was deleted");
				c.Status = to; c.UserId = r.Me.Id; c.Updated = s.Now();
				if (to == "declined") s.Uncollab(a); else a.Updated = s.Now();
				return null;
			});
		Api("GET", "collaborators/leaveAlbum/{id}", r => {
			var a = s.AlbumById(r.Rv("id"));
			var c = a == null ? null : s.Collaborators.FirstOrDefault(c => c.AlbumId == a.Id && c.UserId == r.Me.Id && c.Status == "accepted");
			if (c == null) return No(a?.OwnerId == r.Me.Id ? "the owner cannot leave the album" : "not a member of this album");
			c.Status = "left"; c.Updated = s.Now();
			s.Uncollab(a);
			return null;
		});
		Api("POST", "collaborators/inviteEmail", r => {
			var a = Owned(r, r.Id("albumId")); var email = r.Str("email")?.Trim().ToLowerInvariant();
			if (a == null) return No("no such album of yours", 404);
			if (!ValidEmail(email)) return No("invalid email");
			if (Eq(email, r.Me.Email)) return No("you cannot invite yourself");
			var who = s.UserByEmail(email);
			var c = s.Collaborators.FirstOrDefault(c => c.AlbumId == a.Id && (Eq(c.Email, email) || who != null && c.UserId == who.Id));
			if (c == null) s.Collaborators.Add(c = new Collaborator { Id = Guid.NewGuid(), AlbumId = a.Id });
			c.InviterId = r.Me.Id; c.Name = r.Str("name"); c.Email = email; c.UserId = who?.Id; c.Status = "invited"; c.Created = c.Updated = s.Now();
			a.Collaborative = true; a.Updated = s.Now();
			s.Mail(email, $"{Name(r.Me)} shared an album with you", $"{Name(r.Me)} invited you to the album \"{a.Name}\" on Garvirix.");
			if (who != null) s.Notify(r.Me, a, "invite", $"{Name(r.Me)} shared the album \"{a.Name}\" with you", null, new[] { who.Id });
			return s.CollabJson(c);
		});
		object Remove(Req r, Guid albumId, Func<Collaborator, bool> match) {
			var a = Owned(r, albumId);
			var c = a == null ? null : s.Collaborators.Where(c => c.AlbumId == a.Id && match(c)).OrderBy(c => c.Status == "deleted").FirstOrDefault();
			if (c == null) return No("no such collaborator", 404);
			c.Status = "deleted"; c.Updated = s.Now();
			s.Uncollab(a);
			return null;
		}
		Api("POST", "collaborators/rm/{id}", r => {
			var c = s.Collaborators.FirstOrDefault(c => c.Id == r.Rv("id"));
			if (c == null) return No("no such collaborator", 404);
			return Remove(r, c.AlbumId, x => x.Id == c.Id);
		});
		Api("POST", "collaborators/rm", r => {
			var email = r.Str("email");
			return Remove(r, r.Id("albumId"), c => Eq(c.Email, email) || Eq(s.UserById(c.UserId)?.Email, email));
		});

		// ---- #29-#32 friends (§7.7)
		object Befriend(Req r, string kind, string contact) {
			var who = kind == "phone" ? s.Users.FirstOrDefault(u => u.PhoneDigits == contact) : s.UserByEmail(contact);
			if (who == r.Me) return No("you cannot invite yourself");
			var f = s.Friendships.FirstOrDefault(f => f.InviterId == r.Me.Id && f.Kind == kind && f.Contact == contact);
			if (f == null) s.Friendships.Add(f = new Friendship { Id = Guid.NewGuid(), InviterId = r.Me.Id, Kind = kind, Contact = contact, Status = "pending", Created = s.Now() });
			if (who != null) { f.UserId = who.Id; f.Status = "valid"; }
			// The SMS invitation is only printed to the console and never reaches the phone
			// number, unlike the email branch below it, which also keeps a copy in Outbox through
			// Mail.
			if (kind == "phone") s.Print($"SMS to {contact} | {Name(r.Me)} invites you to be friends on Garvirix.");
			else s.Mail(contact, $"{Name(r.Me)} wants to be your friend", $"{Name(r.Me)} invites you to be friends on Garvirix.");
			return new { status = f.Status };
		}
		Api("POST", "relationships/invite", r => Digits(r.Str("reciever")) is var d && d.Length == 10 ? Befriend(r, "phone", d) : No("invalid phone number"));
		Api("POST", "relationships/inviteEmail", r => ValidEmail(r.Str("email")) ? Befriend(r, "email", r.Str("email").Trim().ToLowerInvariant()) : No("invalid email"));
		Api("GET", "relationships/getmyvalidfriends", r => s.FriendIds(r.Me.Id).Select(id => s.UserById(id))
			.Select(u => new { userId = u.Id, firstName = u.First, lastName = u.Last, phoneNumber = u.Phone }).ToList());
		Api("POST", "relationships/myfriendsalbums", r => {
			var friends = s.FriendIds(r.Me.Id);
			return s.Albums.Where(a => friends.Contains(a.OwnerId) && !a.Deleted && a.Permission != "private").OrderByDescending(a => a.Created).Select(a => {
				var live = s.Images.Where(i => i.AlbumId == a.Id && !i.Deleted).OrderBy(i => i.Created).ToList();
				var cover = live.FirstOrDefault(i => i.Id == a.Cover) ?? live.FirstOrDefault();
				var o = s.UserById(a.OwnerId);
				return new { albumId = a.Id, name = a.Name, image = cover == null ? null : $"{r.Origin}/Images/thumb/{cover.Id}", firstName = o.First, lastName = o.Last, createdAt = D(a.Created) };
			}).ToList();
		});

		// ---- #33-#34 profile
		Api("POST", "users/addimage", r => {
			if (!r.Files.TryGetValue("item_upload", out var f)) return No("file part item_upload missing");
			var jpg = Scale(f.Data, 200);
			if (jpg == null) return No("not a picture");
			r.Me.Avatar = jpg; r.Me.AvatarV++; r.Me.Updated = s.Now();
			return s.UserJson(r.Me, r.Origin);
		});
		Api("POST", "users/{id}", r => {
			var u = r.Me;
			if (r.Rv("id") != u.Id) return No("you may only change your own profile", 403);
			if (r.Has("Password")) {
				if (string.IsNullOrEmpty(r.Str("Password"))) return No("password required");
				u.Password = r.Str("Password");
			} else {
				var email = r.Str("Email")?.Trim();
				if (!string.IsNullOrEmpty(email) && !Eq(email, u.Email)) {
					if (!ValidEmail(email)) return No("invalid email");
					if (s.UserByEmail(email) != null) return No("email already registered");
					if (u.FacebookId == null) u.Username = email;
					u.Email = email;
				}
				if (r.Str("FirstName") is string fn) u.First = fn;
				if (r.Str("LastName") is string ln) u.Last = ln;
				if (r.Has("Phone")) { u.Phone = r.Str("Phone"); u.PhoneDigits = Digits(u.Phone); }
			}
			u.Updated = s.Now();
			return s.UserJson(u, r.Origin);
		});

		// ---- #35-#37 devices and orders
		object Register(Req r, string platform, string arn) {
			var t = r.Str("DeviceToken")?.Trim('<', '>', ' ');
			if (string.IsNullOrEmpty(t)) return No("DeviceToken required");
			var d = s.Devices.FirstOrDefault(d => d.UserId == r.Me.Id && d.Token == t);
			if (d == null) s.Devices.Add(d = new Device { UserId = r.Me.Id, Token = t });
			d.Platform = platform ?? d.Platform; d.Arn = arn ?? d.Arn; d.Updated = s.Now();
			s.Print($"DEVICE {r.Me.Email} {d.Platform ?? "-"} {t} {d.Arn ?? "-"}");
			return null;
		}
		Api("POST", "pushNotificationDevices/create", r => Register(r, r.Str("Platform"), r.Str("DeviceArn")));
		Api("POST", "pushNotificationDevices/updateToken", r => Register(r, null, null));
		// A print order is only logged as one text line in Orders and printed, so no order is
		// placed and nothing is charged.
		Api("POST", "orders/order", r => {
			var line = $"{r.Me.Email} album {r.Str("AlbumId")} {r.Str("PrintType")} to {r.Str("Street")}, {r.Str("City")}, {r.Str("State")} {r.Str("Zip")}";
			s.Orders.Add(line); s.Print("ORDER " + line);
			return null;
		});
	}

	public static Task Reply(HttpContext c, object res) {
		if (res is Fail f) { c.Response.StatusCode = f.Code; return c.Response.WriteAsJsonAsync(new { success = false, data = (object)null, message = f.Msg }, Json); }
		return c.Response.WriteAsJsonAsync(new { success = true, data = res }, Json);
	}
}
}
