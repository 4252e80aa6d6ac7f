using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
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
