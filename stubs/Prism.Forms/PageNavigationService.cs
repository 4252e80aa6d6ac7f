// Stand-in for Prism (Prism.Navigation, Prism.Common): the per-page navigation service over Xamarin.Forms pages.
using System;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    internal class PageNavigationService : INavigationService
    {
        static int _busy;           // > 0 while this service pushes/pops itself (system back is handled apart)
        readonly Page _page;        // null: the app-level service

        public PageNavigationService(Page page) { _page = page; }

        static Application App => Application.Current;

        public Task NavigateAsync(string name, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
            => OnMainThread(async () => { await Navigate(name, parameters, useModalNavigation, animated); return true; });

        public Task<bool> GoBackAsync(NavigationParameters parameters = null) => OnMainThread(() => GoBack(parameters));

        static Task<bool> OnMainThread(Func<Task<bool>> work) => Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(work) : work();

        async Task Navigate(string uri, NavigationParameters parameters, bool? modal, bool animated)
        {
            bool absolute = uri.StartsWith("/");
            var segments = uri.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var from = PageUtilities.Visible();
            if (!PageUtilities.CanNavigate(from, Parameters(segments[0], parameters))) return;
            var oldRoots = absolute && App.MainPage != null ? App.MainPage.Navigation.ModalStack.Prepend(App.MainPage).ToList() : null;
            Page prev = absolute ? null : _page ?? from;
            _busy++;
            try
            {
                for (int i = 0; i < segments.Length; i++)
                {
                    var p = Parameters(segments[i], parameters);
                    var page = Create(segments[i].Split('?')[0]);
                    PageUtilities.Each<INavigatingAware>(page, a => a.OnNavigatingTo(p));
                    if (prev == null)
                    {
                        if (App.MainPage != null)
                            while (App.MainPage.Navigation.ModalStack.Count > 0) await App.MainPage.Navigation.PopModalAsync(false);
                        App.MainPage = page;
                    }
                    else await Attach(prev, page, i == 0 ? modal : null, animated);
                    PageUtilities.Each<INavigatedAware>(i == 0 ? from : prev, a => a.OnNavigatedFrom(p));
                    PageUtilities.Each<INavigatedAware>(page, a => a.OnNavigatedTo(p));
                    prev = page;
                }
                oldRoots?.ForEach(PageUtilities.Destroy);
            }
            finally { _busy--; }
        }

        // Into a flyout's detail, onto the NavigationPage holding prev, else modally.
        static async Task Attach(Page prev, Page page, bool? modal, bool animated)
        {
            if (modal != true)
            {
                if (prev is FlyoutPage flyout) { flyout.Detail = page; flyout.IsPresented = false; return; }
                var nav = prev as NavigationPage ?? prev.Parent as NavigationPage;
                if (nav != null)
                {
                    nav.Popped -= OnPopped;
                    nav.Popped += OnPopped;
                    await nav.PushAsync(page, animated);
                    return;
                }
            }
            await App.MainPage.Navigation.PushModalAsync(page, animated);
        }

        async Task<bool> GoBack(NavigationParameters parameters)
        {
            var root = App.MainPage;
            var page = _page ?? PageUtilities.Visible();
            if (page is NavigationPage n) page = n.CurrentPage;
            if (root == null || page == null) return false;
            var modals = root.Navigation.ModalStack;
            var nav = page.Parent as NavigationPage;
            Page popped, to;
            Func<Task> pop;
            if (nav != null && nav.Navigation.NavigationStack.Count > 1)
            {
                var stack = nav.Navigation.NavigationStack;
                popped = stack[stack.Count - 1];
                to = stack[stack.Count - 2];
                pop = () => nav.PopAsync();
            }
            else
            {
                var m = page;
                while (m != null && !modals.Contains(m)) m = m.Parent as Page;
                if (m == null) return false;
                popped = modals[modals.Count - 1];
                to = PageUtilities.Current(modals.Count > 1 ? modals[modals.Count - 2] : root);
                pop = () => root.Navigation.PopModalAsync();
            }
            var left = PageUtilities.Current(popped);
            var p = Parameters(null, parameters);
            if (!PageUtilities.CanNavigate(left, p)) return false;
            PageUtilities.Each<INavigatingAware>(to, a => a.OnNavigatingTo(p));
            _busy++;
            try { await pop(); } finally { _busy--; }
            PageUtilities.Each<INavigatedAware>(left, a => a.OnNavigatedFrom(p));
            PageUtilities.Each<INavigatedAware>(to, a => a.OnNavigatedTo(p));
            PageUtilities.Destroy(popped);
            return true;
        }

        static void OnPopped(object sender, NavigationEventArgs e) => SystemPopped(e.Page);

        // A pop this service did not make (the back button): tell both pages and destroy the popped one.
        internal static void SystemPopped(Page popped)
        {
            if (_busy > 0) return;
            var p = new NavigationParameters();
            PageUtilities.Each<INavigatedAware>(PageUtilities.Current(popped), a => a.OnNavigatedFrom(p));
            PageUtilities.Each<INavigatedAware>(PageUtilities.Visible(), a => a.OnNavigatedTo(p));
            PageUtilities.Destroy(popped);
        }

        // The segment's own query plus the parameters passed, as a new bag.
        static NavigationParameters Parameters(string segment, NavigationParameters parameters)
        {
            var q = segment?.IndexOf('?') ?? -1;
            var p = q < 0 ? new NavigationParameters() : new NavigationParameters(segment.Substring(q));
            if (parameters != null) foreach (var kv in parameters) p.Add(kv.Key, kv.Value);
            return p;
        }

        static Page Create(string name)
        {
            if (!(((PrismApplicationBase)App).Container.Resolve(typeof(object), name) is Page page))
                throw new ArgumentException("No page is registered for navigation as '" + name + "'");
            if (ViewModelLocator.GetAutowireViewModel(page) == null) ViewModelLocator.SetAutowireViewModel(page, true);
            return page;
        }
    }
}

namespace Prism.Common
{
    public static class PageUtilities
    {
        // The page on screen: top modal (or MainPage), through NavigationPage and flyout detail.
        internal static Page Visible()
        {
            var main = Application.Current?.MainPage;
            if (main == null) return null;
            var modals = main.Navigation.ModalStack;
            return Current(modals.Count > 0 ? modals[modals.Count - 1] : main);
        }

        internal static Page Current(Page page)
        {
            if (page is NavigationPage nav && nav.CurrentPage != null) return Current(nav.CurrentPage);
            if (page is FlyoutPage flyout && flyout.Detail != null) return Current(flyout.Detail);
            return page;
        }

        // Calls on the page and on its BindingContext.
        internal static void Each<T>(Page page, Action<T> call) where T : class
        {
            if (page == null) return;
            if (page is T p) call(p);
            if (page.BindingContext is T c && !ReferenceEquals(c, page)) call(c);
        }

        /// <summary>
        /// Only IConfirmNavigation is asked in this stub, while Prism's own check also awaits
        /// IConfirmNavigationAsync on the page and on its view model.
        /// </summary>
        internal static bool CanNavigate(Page page, Prism.Navigation.NavigationParameters parameters)
        {
            bool ok = true;
            Each<Prism.Navigation.IConfirmNavigation>(page, c => ok &= c.CanNavigate(parameters));
            return ok;
        }

        internal static void Destroy(Page page)
        {
            if (page is NavigationPage nav) foreach (var child in nav.Navigation.NavigationStack.ToList()) Destroy(child);
            if (page is FlyoutPage flyout) { Destroy(flyout.Flyout); Destroy(flyout.Detail); }
            Each<Prism.Navigation.IDestructible>(page, d => d.Destroy());
        }
    }
}
