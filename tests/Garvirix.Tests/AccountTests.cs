using System;
using Xunit;

namespace Garvirix.Tests
{
    public class AccountTests : AppTest
    {
        public AccountTests(ServerFixture server) : base(server) { }

        [Fact]
        public void SignUpLogOutAndLogInAgain()
        {
            Start();
            var email = $"u{Guid.NewGuid():N}@example.com";
            Assert.Contains("== HomePage", SignUp(email, "secret1"));
            Assert.Contains("== LoginPage", Do("tap Menu", "tap Log Out"));
            Do("type Email " + email, "type Password secret1", "tap Login");
            Assert.Contains("== HomePage", StandIn.Launcher.WaitFor("== HomePage"));
        }

        [Fact]
        public void LoginWithWrongPasswordShowsError()
        {
            Start();
            var email = $"u{Guid.NewGuid():N}@example.com";
            SignUp(email, "secret1");
            Do("tap Menu", "tap Log Out");
            var screen = Do("type Email " + email, "type Password wrong", "tap Login");
            Assert.Contains("Error logging in", screen);
        }
    }
}
