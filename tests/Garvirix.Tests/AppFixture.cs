using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using SkiaSharp;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garvirix.Tests
{
    /// <summary>The backend stand-in, started once in-process on a free loopback port.</summary>
    public sealed class ServerFixture : IDisposable
    {
        public WebApplication App { get; } = GarvirixServer.Server.Start("http://127.0.0.1:0", "Ann Lee <ann@example.com>");
        public string Url => App.Urls.First() + "/";
        public GarvirixServer.Store Store => GarvirixServer.Server.StoreOf(App);
        public void Dispose() => App.StopAsync().Wait();
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<ServerFixture> { }

    /// <summary>Launches MainActivity as the launcher does, on a fresh device folder, and drives its text screen.</summary>
    [Collection("app")]
    public abstract class AppTest
    {
        protected readonly ServerFixture Server;
        protected readonly string Device = Path.Combine(Path.GetTempPath(), "garvirix-" + Guid.NewGuid().ToString("N"));

        protected AppTest(ServerFixture server)
        {
            Server = server;
            Environment.SetEnvironmentVariable("GARVIRIX_DEVICE", Device);
            Environment.SetEnvironmentVariable("GARVIRIX_SERVER", server.Url);
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_SNS", server.Url);
            Environment.SetEnvironmentVariable("AWS_ACCESS_KEY_ID", "YOUR_AWS_ACCESS_KEY_ID");
            Environment.SetEnvironmentVariable("AWS_SECRET_ACCESS_KEY", "YOUR_AWS_SECRET_ACCESS_KEY");
        }

        protected string Start()
        {
            Launcher.Start(() => new Garvirix.Droid.MainActivity());
            return Launcher.Text;
        }

        protected static string Do(params string[] commands)
        {
            string screen = null;
            foreach (var c in commands) screen = Launcher.Do(c);
            return screen;
        }

        /// <summary>Runs the commands; fails if the app threw on its main loop, which ends the app on a phone.</summary>
        protected static string DoWithoutCrash(params string[] commands)
        {
            var log = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(TextWriter.Synchronized(log));
            try
            {
                var screen = Do(commands);
                Assert.DoesNotContain("Unhandled on main loop", log.ToString());
                return screen;
            }
            finally { Console.SetError(stderr); }
        }

        protected static string NewEmail(string who = "u") => $"{who}{Guid.NewGuid():N}@example.com";

        /// <summary>A plain JPEG of that size.</summary>
        protected static byte[] Jpeg(int width = 320, int height = 240)
        {
            using var bitmap = new SKBitmap(width, height);
            bitmap.Erase(SKColors.Teal);
            using var image = SKImage.FromBitmap(bitmap);
            return image.Encode(SKEncodedImageFormat.Jpeg, 80).ToArray();
        }

        /// <summary>A JPEG in the device's DCIM folder, for the camera and gallery stand-ins.</summary>
        protected void Photo(string name, int width = 320, int height = 240) =>
            File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(Device, "DCIM")).FullName, name), Jpeg(width, height));

        /// <summary>The address of a loopback port that nothing listens on.</summary>
        protected static string ClosedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        /// <summary>Reads the server's state under its lock.</summary>
        protected T State<T>(Func<T> read) { lock (Server.Store) return read(); }

        /// <summary>Waits (at most 20 s) until done holds, else fails.</summary>
        protected static void Until(Func<bool> done)
        {
            var end = DateTime.UtcNow.AddSeconds(20);
            while (!done()) { Assert.True(DateTime.UtcNow < end, "timed out"); System.Threading.Thread.Sleep(100); }
        }

        static readonly HttpClient Http = new HttpClient();

        /// <summary>Another user's call to the server's HTTP API (server-api.md); fails the test on success:false.</summary>
        protected static JsonNode Call(string server, string token, string method, string path, object body = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), server + path);
            if (token != null) request.Headers.TryAddWithoutValidation("Authorization", "JWT " + token);
            request.Content = body as HttpContent ?? (body == null ? null : JsonContent.Create(body));
            var reply = JsonNode.Parse(Http.Send(request).Content.ReadAsStringAsync().Result);
            Assert.True((bool)reply["success"], path + " " + reply.ToJsonString());
            return reply["data"];
        }

        /// <summary>Another account (or the app user's own) acting through the server's HTTP API.</summary>
        protected class Api
        {
            readonly string server;
            public readonly string Email, Token;
            public Api(string url, string email, bool signUp, string name = "Bob Roe", string phone = "5559876543")
            {
                server = url;
                Email = email;
                Token = (string)(signUp
                    ? Call("POST", "auth/signup", new { firstName = name.Split(' ')[0], lastName = name.Split(' ')[1], username = email, email, phone, password = "secret1" })
                    : Call("POST", "auth/login", new { username = email, password = "secret1" }))["token"];
            }
            public JsonNode Call(string method, string path, object body = null) => AppTest.Call(server, Token, method, path, body);
            public Guid Album(string name, string permission = "friends")
            {
                var id = Guid.NewGuid();
                Call("POST", "albums/create", new { albumId = id, name, collaborative = false, permission, createdAt = DateTime.UtcNow });
                return id;
            }
            public void Invite(Guid album, string email) => Call("POST", "collaborators/inviteEmail", new { albumId = album, email, name = "" });
            /// <summary>Accepts this account's waiting invitation to the album.</summary>
            public void Accept(Guid album) => Call("GET", "collaborators/accept/" + (string)Call("GET", "collaborators/myInvitations?all=yes").AsArray()
                .First(i => (Guid)i["albumid"] == album && (string)i["status"] == "invited")["collaboratorId"]);
            /// <summary>Invites `other` to the album and lets `other` accept.</summary>
            public void Share(Guid album, Api other) { Invite(album, other.Email); other.Accept(album); }
            /// <summary>Uploads a picture to the album as DESIGN.md section 5 says; returns its id.</summary>
            public Guid Upload(Guid album)
            {
                var id = Guid.NewGuid();
                Call("POST", "images/upload", new MultipartFormDataContent {
                    { new StringContent(id.ToString()), "imageId" }, { new StringContent(album.ToString()), "albumId" },
                    { new ByteArrayContent(Jpeg()), "item_upload", "pic.jpg" } });
                return id;
            }
        }

        /// <summary>Signs up a new account with email on the Signup page; the screen is Home after it.</summary>
        protected string SignUp(string email, string password = "secret1")
        {
            Do("tap Sign up", "type First Name Ann", "type Last Name Lee", "type Email " + email,
                "type Phone 5551234567", "type Password " + password);
            Do("tap Sign Up");
            return Launcher.WaitFor("== HomePage");
        }
    }
}
