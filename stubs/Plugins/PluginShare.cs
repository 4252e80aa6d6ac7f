// Stand-in for Plugin.Share: OpenBrowser and Share print "Browser: <url>" / "Share: <title> <text> <url>" on the screen.
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share.Abstractions
{
    public class ShareColor
    {
        public int A { get; set; }
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
    }

    public class BrowserOptions
    {
        public bool UseSafariWebViewController { get; set; }
        public bool ChromeShowTitle { get; set; }
        public ShareColor ChromeToolbarColor { get; set; }
    }

    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }

    public interface IShare
    {
        Task<bool> OpenBrowser(string url, BrowserOptions options = null);
        Task<bool> Share(ShareMessage message);
    }
}

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static IShare Current { get; } = new ScreenShare();
    }

    class ScreenShare : IShare
    {
        /// <summary>
        /// No browser or share sheet opens and options are ignored; both methods return true,
        /// unlike the plugin.
        /// </summary>
        public Task<bool> OpenBrowser(string url, BrowserOptions options = null)
        {
            StandIn.Screen.Show("Browser: " + url);
            return Task.FromResult(true);
        }

        public Task<bool> Share(ShareMessage message)
        {
            StandIn.Screen.Show($"Share: {message.Title} {message.Text} {message.Url}");
            return Task.FromResult(true);
        }
    }
}
