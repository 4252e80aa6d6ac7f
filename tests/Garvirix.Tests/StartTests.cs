using System;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Garvirix.Tests
{
    public class StartTests : AppTest
    {
        public StartTests(ServerFixture server) : base(server) { }

        [Fact]
        public void NoStoredTokenOpensLogin()
        {
            var screen = Start();
            Assert.Contains("== LoginPage", screen);
            Assert.Contains("Entry[Email]", screen);
            Assert.Contains("Button: Login", screen);
            Assert.Contains("Label: v1.0", screen);
        }

        [Fact]
        public void LoginWithServerUnreachableShowsNetworkErrorThenLoginError()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("GARVIRIX_SERVER", $"http://127.0.0.1:{port}/");
            Start();
            var screen = Do("type Email ann@example.com", "type Password x", "tap Login");
            Assert.Contains("Alert: Network Error / Could not connect to garvirix server", screen);
            Assert.Contains("Error logging in", Do("tap OK"));
        }
    }
}
