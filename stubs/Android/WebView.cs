// Stand-in for Xamarin.Forms' Android WebViewRenderer: a WebView on screen loads its source with one GET; a redirect
// raises Navigating/Navigated with the new address, which is not loaded.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace StandIn
{
    public static partial class HeadlessPlatform
    {
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        static readonly ConditionalWeakTable<WebView, string[]> Web = new ConditionalWeakTable<WebView, string[]>();   // [requested, shown]

        internal static string WebAddress(WebView w) => Web.TryGetValue(w, out var a) ? a[1] : null;

        static bool LoadWebViews(Element e)
        {
            if (e == null || e is VisualElement v && !v.IsVisible) return false;
            bool did = false;
            if (e is WebView w && w.Source is UrlWebViewSource u && !string.IsNullOrEmpty(u.Url) && !(Web.TryGetValue(w, out var a) && a[0] == u.Url))
            {
                Web.AddOrUpdate(w, new[] { u.Url, u.Url });
                Load(w, u.Url);
                did = true;
            }
            foreach (var c in e.LogicalChildren) did |= LoadWebViews(c);
            return did;
        }

        static async void Load(WebView w, string url)
        {
            var source = w.Source;
            var ctl = (IWebViewController)w;
            var going = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            ctl.SendNavigating(going);
            if (going.Cancel) return;
            var result = WebNavigationResult.Success;
            try
            {
                using var response = await http.GetAsync(url);
                var moved = (int)response.StatusCode is >= 300 and < 400 ? response.Headers.Location : null;
                if (moved != null)
                {
                    url = (moved.IsAbsoluteUri ? moved : new Uri(new Uri(url), moved)).OriginalString;
                    going = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
                    ctl.SendNavigating(going);
                    if (going.Cancel) return;
                }
                else if (!response.IsSuccessStatusCode) result = WebNavigationResult.Failure;
            }
            catch (Exception) { result = WebNavigationResult.Failure; }
            if (Web.TryGetValue(w, out var a)) a[1] = url;
            ctl.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
        }
    }
}
