/*
 * Signs a fresh user up and logs out, then checks that a wrong password gives the login error. It
 * also checks that dismissing that error and retyping the right password reaches HomePage.
 */
using Xunit;

namespace Garvirix.Tests
{
    public class AccountTests : AppTest
    {
        public AccountTests(ServerFixture server) : base(server) { }

        [Fact]
        public void LoginWithWrongPasswordShowsErrorThenRightPasswordOpensHome()
        {
            Start();
            var email = NewEmail();
            SignUp(email, "secret1");
            Do("tap Menu", "tap Log Out");
            var screen = Do("type Email " + email, "type Password wrong", "tap Login");
            Assert.Contains("Error logging in", screen);
            Do("tap OK", "type Password secret1", "tap Login");
            Assert.Contains("== HomePage", StandIn.Launcher.WaitFor("== HomePage"));
        }
    }
}
