using System;

using Xamarin.Forms;

namespace Garvirix.Views
{
    public partial class FacebookProfilePage : ContentPage
    {
        // facebook client Id of the app, registered on developers.facebook.com. 
        // This client Id allows the os webview to redirect with the profile data that is requested with a particular access token.
        string ClientId = "YOUR_FACEBOOK_APP_ID";

        public FacebookProfilePage()
        {
            InitializeComponent();

            // scope=email: requests base authorization permissions.
            string FacebookUrl =
                "https://www.facebook.com/dialog/oauth?client_id=" + ClientId + "&scope=email&display=popup&response_type=token&redirect_uri=http://www.facebook.com/connect/login_success.html";

            var FacebookLoginWebView = new WebView
            {
                Source = NetworkProvider.ToServer(FacebookUrl),
                HeightRequest = 1
            }
            ;
            FacebookLoginWebView.Navigated += WebViewOnNavigated;

            Content = FacebookLoginWebView;

            // App background.
            backgroundImage.Source = "winter_1.jpg";
        }

        async void WebViewOnNavigated(object sender, WebNavigatedEventArgs e)
        {
            string accessToken = ExtractAccessTokenFromUrl(e.Url);
           
            // Every navigation raises this handler, and only the redirect carrying a token passes;
            // other pages yield an empty string.
            if (accessToken != "")
            {
                // ProcessingView, the background and logo layout, replaces the web view while the
                // profile loads.
                Content = ProcessingView;
                // BindingContext is the FacebookViewModel declared in the page XAML; the cast
                // yields null if it is ever replaced with another type.
                await (BindingContext as FacebookViewModel).SetFacebookUserProfileAsync(accessToken);
 
            }
        }

        /* Asks user to log in/authorize (OAuth redirects to the webview),
                     provides access_token which is extracted here from the url, and then used to get user data. 
         */
        string ExtractAccessTokenFromUrl(string url)
        {
            if (url.Contains("access_token") && url.Contains("&expires_in="))
            {
                // parse access_token string from web view navigation url.
                string access_tokenString = url.Replace("https://www.facebook.com/connect/login_success.html#access_token=", "");

                // Windows platforms report the redirect with http rather than https, so the prefix
                // is stripped from the original url again; the earlier result is discarded.
                if (Device.OS == TargetPlatform.WinPhone || Device.OS == TargetPlatform.Windows)
                {
                    access_tokenString = url.Replace("http://www.facebook.com/connect/login_success.html#access_token=", "");
                }

                // The token runs from the end of the removed prefix up to "&expires_in=", which
                // the check above guarantees is present, so IndexOf never returns -1 here.
                return access_tokenString.Remove(access_tokenString.IndexOf("&expires_in="));
            }
            return string.Empty;
        }
    }
}
