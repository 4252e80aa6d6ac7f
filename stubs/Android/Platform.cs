// Stand-in for Xamarin.Forms.Platform.Android: FormsApplicationActivity and Forms.Init over a headless platform
// (main loop, device info, named sizes, ticker, modal stack) instead of Android renderers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : global::Android.App.Activity
    {
        Application app;

        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        protected void LoadApplication(Application application)
        {
            app = application;
            Application.Current = application;
            StandIn.HeadlessPlatform.Show(application);
        }

        bool started, stopped;

        protected override void OnStart() { base.OnStart(); if (!started && app != null) { started = true; app.SendStart(); } }
        protected override void OnResume() { base.OnResume(); if (stopped && app != null) { stopped = false; app.SendResume(); } }
        protected override void OnRestart() => base.OnRestart();
        protected override void OnPause() => base.OnPause();
        protected override void OnStop() { base.OnStop(); if (app != null) { stopped = true; app.SendSleep(); } }
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new StandIn.HeadlessPlatform.Services();
            Device.Info = new StandIn.HeadlessPlatform.Phone();
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(null);
            StandIn.HeadlessPlatform.LoopTicker.Running = false;
            DependencyService.Register<StandIn.HeadlessPlatform.SystemResources>();
            DependencyService.Register<StandIn.HeadlessPlatform.PropertyStore>();
            IsInitialized = true;
        }
    }
}

namespace StandIn
{
    using Xamarin.Forms;

    public static partial class HeadlessPlatform
    {
        public const double Width = 360, Height = 640;

        public static Application App { get; private set; }

        /// <summary>Puts the app's pages on the screen: the app's modal stack lives here (like Android's Platform).</summary>
        internal static void Show(Application app)
        {
            App = app;
            app.NavigationProxy.Inner = new Modals();
            MainLoop.Current.AfterWork = () => Refresh();
        }

        internal static void Reset()
        {
            Modals.Stack.Clear();
            Web.Clear();
            shownLeaf = null;
            App = null;
        }

        public static int ModalCount => Modals.Stack.Count;

        /// <summary>The top of the screen: top modal page, else MainPage.</summary>
        public static Page TopPage => Modals.Stack.LastOrDefault() ?? App?.MainPage;

        /// <summary>The page the user sees: top modal, else MainPage, descending into navigation/flyout/tabbed current pages.</summary>
        public static Page CurrentPage
        {
            get
            {
                var page = TopPage;
                while (true)
                {
                    if (page is NavigationPage n && n.CurrentPage != null) page = n.CurrentPage;
                    else if (page is FlyoutPage f && f.Detail != null) page = f.Detail;
                    else if (page is TabbedPage t && t.CurrentPage != null) page = t.CurrentPage;
                    else if (page is CarouselPage c && c.CurrentPage != null) page = c.CurrentPage;
                    else return page;
                }
            }
        }

        static Page shownLeaf;

        /// <summary>After each piece of main-loop work, as the renderers would: lays the shown pages out at screen size (so
        /// OnSizeAllocated runs), sends Appearing/Disappearing when the page seen changes, loads web views. True if it did anything.</summary>
        internal static bool Refresh()
        {
            if (App == null) return false;
            bool did = false;
            var full = new Rectangle(0, 0, Width, Height);
            for (Element e = CurrentPage; e is Page p; e = e.Parent)
                if (p.Bounds != full) { p.Layout(full); did = true; }
            if (TopPage is Page top && top.Bounds != full) { top.Layout(full); did = true; }
            var leaf = CurrentPage;
            if (leaf != shownLeaf)
            {
                var old = shownLeaf;
                shownLeaf = leaf;
                old?.SendDisappearing();
                leaf?.SendAppearing();
                did = true;
            }
            return LoadWebViews(CurrentPage) | did;
        }

        sealed class Modals : INavigation
        {
            public static readonly List<Page> Stack = new List<Page>();
            public IReadOnlyList<Page> ModalStack => Stack;
            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);
            public Task PushModalAsync(Page page, bool animated)
            {
                ((NavigationProxy)page.Navigation).Inner = this;
                Stack.Add(page);
                return Task.CompletedTask;
            }
            public Task<Page> PopModalAsync() => PopModalAsync(true);
            public Task<Page> PopModalAsync(bool animated)
            {
                if (Stack.Count == 0) return Task.FromResult<Page>(null);
                var page = Stack[Stack.Count - 1];
                Stack.RemoveAt(Stack.Count - 1);
                return Task.FromResult(page);
            }

            public Task PushAsync(Page page) => throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            public Task PushAsync(Page page, bool animated) => PushAsync(page);
            public Task<Page> PopAsync() => PopAsync(true);
            public Task<Page> PopAsync(bool animated) => throw new InvalidOperationException("PopAsync is not supported globally on Android, please use a NavigationPage.");
            public Task PopToRootAsync() => PopToRootAsync(true);
            public Task PopToRootAsync(bool animated) => throw new InvalidOperationException("PopToRootAsync is not supported globally on Android, please use a NavigationPage.");
            public void InsertPageBefore(Page page, Page before) => throw new InvalidOperationException();
            public void RemovePage(Page page) => throw new InvalidOperationException();
        }

        // The app's cache folder (the device folder's cache/), where UriImageSource keeps what it downloads.
        sealed class CacheStore : IIsolatedStorageFile
        {
            static string Full(string path) => Path.Combine(Directory.CreateDirectory(Path.Combine(DeviceFolder.Root, "cache")).FullName, path);
            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        internal sealed class Services : IPlatformServices
        {
            public bool IsInvokeRequired => !MainLoop.Current.IsCurrent;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public void BeginInvokeOnMainThread(Action action) => MainLoop.Current.Enqueue(action);
            public void StartTimer(TimeSpan interval, Func<bool> callback) => MainLoop.Current.StartTimer(interval, callback);
            public Ticker CreateTicker() => new LoopTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            public Color GetNamedColor(string name) => Color.Default;
            public void OpenUriAction(Uri uri) => Screen.Show("Browser: " + uri);
            public void QuitApplication() { }
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromException<Stream>(new NotSupportedException("no image loading on the text screen"));
            public IIsolatedStorageFile GetUserStoreForApplication() => new CacheStore();

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
                NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Subtitle => 16,
                NamedSize.Title => 24, _ => 14,
            };

            // A rough text measure: 8 x 20 dp per character line; images 40 dp square.
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                var text = view switch { Label l => l.Text, Button b => b.Text, Entry e => e.Text ?? e.Placeholder, Editor e => e.Text, _ => null };
                double w = view is Image ? 40 : Math.Max(8 * (text?.Length ?? 0), 20);
                var h = view is Image ? 40 : view is Button || view is Entry ? 40 : 20;
                if (!double.IsInfinity(widthConstraint)) w = Math.Min(w, widthConstraint);
                return new SizeRequest(new Size(w, h));
            }
        }

        internal sealed class Phone : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(Width * 3, Height * 3);
            public override Size ScaledScreenSize => new Size(Width, Height);
            public override double ScalingFactor => 3;
        }

        internal sealed class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var d = new ResourceDictionary();
                foreach (var key in new[] { Device.Styles.BodyStyleKey, Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                    d[key] = new Style(typeof(Label));
                return d;
            }
        }

        /// <summary>Application.Properties kept in the device folder.</summary>
        internal sealed class PropertyStore : IDeserializer
        {
            static string File => Path.Combine(DeviceFolder.Files, "PropertyStore.forms");
            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                IDictionary<string, object> d = new Dictionary<string, object>();
                if (System.IO.File.Exists(File))
                    foreach (var line in System.IO.File.ReadAllLines(File))
                        if (line.IndexOf('=') is var i && i > 0) d[line[..i]] = line[(i + 1)..];
                return Task.FromResult(d);
            }
            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                System.IO.File.WriteAllLines(File, properties.Select(p => p.Key + "=" + p.Value));
                return Task.CompletedTask;
            }
        }

        /// <summary>Animation ticks on the main loop, 10x faster than real time so animations end quickly.</summary>
        internal sealed class LoopTicker : Ticker
        {
            bool on;
            internal static bool Running;
            protected override void EnableTimer()
            {
                on = Running = true;
                MainLoop.Current.StartTimer(TimeSpan.FromMilliseconds(16), () => { if (on) SendSignals(160); return on; });
            }
            protected override void DisableTimer() => on = Running = false;
        }
    }
}
