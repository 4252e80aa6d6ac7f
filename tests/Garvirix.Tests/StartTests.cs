/*
 * Checks the first screens of the app: with no stored token it opens LoginPage with its version
 * label, and when the server cannot be reached a login attempt shows a network alert and then a
 * login error.
 */
using System;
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
            // Set before Start so that the app starts up pointed at a port where nothing answers.
            Environment.SetEnvironmentVariable("GARVIRIX_SERVER", ClosedPort());
            Start();
            var screen = Do("type Email ann@example.com", "type Password x", "tap Login");
            Assert.Contains("Alert: Network Error / Could not connect to garvirix server", screen);
            // The login error only appears once the network alert has been dismissed.
            Assert.Contains("Error logging in", Do("tap OK"));
        }
    }
}
