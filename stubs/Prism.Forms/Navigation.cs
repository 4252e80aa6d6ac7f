// Stand-in for Prism (Prism.Navigation): navigation service contract, parameters and page/view-model callbacks (7.0 shape).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Prism.Navigation
{
    public interface INavigationService
    {
        // "/A/B" replaces Application.MainPage; "A?k=v" is relative to this service's page.
        Task NavigateAsync(string name, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
        Task<bool> GoBackAsync(NavigationParameters parameters = null);
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(NavigationParameters parameters);
        void OnNavigatedTo(NavigationParameters parameters);
    }

    public interface INavigatingAware { void OnNavigatingTo(NavigationParameters parameters); }
    public interface INavigationAware : INavigatedAware, INavigatingAware { }
    public interface IConfirmNavigation { bool CanNavigate(NavigationParameters parameters); }
    public interface IDestructible { void Destroy(); }

    // Ordered key/value bag; a missing key reads as null.
    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        readonly List<KeyValuePair<string, object>> _items = new List<KeyValuePair<string, object>>();

        public NavigationParameters() { }

        // "?a=1&b=x%20y" -> string values
        public NavigationParameters(string query)
        {
            foreach (var pair in (query ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var i = pair.IndexOf('=');
                var key = Uri.UnescapeDataString(i < 0 ? pair : pair.Substring(0, i));
                Add(key, i < 0 ? "" : Uri.UnescapeDataString(pair.Substring(i + 1)));
            }
        }

        public object this[string key] => _items.FirstOrDefault(e => e.Key == key).Value;
        public int Count => _items.Count;
        public IEnumerable<string> Keys => _items.Select(e => e.Key);
        public void Add(string key, object value) => _items.Add(new KeyValuePair<string, object>(key, value));
        public bool ContainsKey(string key) => _items.Any(e => e.Key == key);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Prism.Events
{
    public interface IEventAggregator { }  // named as a field type by the app only
}

namespace Prism.Services
{
    public interface IPageDialogService { }  // the app imports Prism.Services but uses nothing in it
}
