// Stand-in for Akavache: BlobCache.UserAccount, a persistent key/value store (one file per key under the device folder's files/).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Akavache
{
    /// <summary>
    /// Akavache's IBlobCache also has members such as Insert, Get, GetAllKeys, Flush and
    /// InvalidateAll, while the stub's has only Invalidate.
    /// </summary>
    public interface IBlobCache
    {
        IObservable<Unit> Invalidate(string key);
    }

    public static class BlobCache
    {
        static FileBlobCache userAccount;
        public static string ApplicationName { get; set; } = "Akavache";

        // files/<ApplicationName>/UserAccount; opened again when the device folder changes (a test's fresh device).
        public static IBlobCache UserAccount
        {
            get
            {
                var folder = Path.Combine(StandIn.DeviceFolder.Files, ApplicationName, "UserAccount");
                lock (typeof(BlobCache))
                    return userAccount?.Folder == folder ? userAccount : userAccount = new FileBlobCache(folder);
            }
        }
    }

    // Each entry is a file: line 1 its header (key, stored type, expiry), line 2 the value as Json.NET JSON.
    class FileBlobCache : IBlobCache
    {
        internal class Header { public string Key; public string Type; public DateTimeOffset? Expires; }

        public readonly string Folder;
        readonly Dictionary<string, Header> index = new Dictionary<string, Header>();

        public FileBlobCache(string folder)
        {
            Folder = folder;
            foreach (var f in Directory.GetFiles(Directory.CreateDirectory(folder).FullName, "*.entry"))
            {
                using var r = new StreamReader(f);
                var h = JsonConvert.DeserializeObject<Header>(r.ReadLine() ?? "null");
                if (h != null) index[h.Key] = h;
            }
        }

        string FileOf(string key) => Path.Combine(Folder, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))) + ".entry");
        static string TypeName(Type t) => t.FullName;
        bool Live(Header h) => h.Expires == null || h.Expires > DateTimeOffset.Now;

        public void Insert<T>(string key, T value, DateTimeOffset? expires)
        {
            var h = new Header { Key = key, Type = TypeName(typeof(T)), Expires = expires };
            var text = JsonConvert.SerializeObject(h) + "\n" + JsonConvert.SerializeObject(value) + "\n";
            lock (index)
            {
                File.WriteAllText(FileOf(key), text);
                index[key] = h;
            }
        }

        // A fresh deserialized copy of the value, or KeyNotFoundException.
        public T Get<T>(string key)
        {
            string json;
            lock (index)
            {
                if (!index.TryGetValue(key, out var h) || !Live(h)) throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
                json = File.ReadLines(FileOf(key)).Skip(1).First();
            }
            return JsonConvert.DeserializeObject<T>(json);
        }

        public List<T> GetAll<T>()
        {
            List<string> keys;
            lock (index) keys = index.Values.Where(h => h.Type == TypeName(typeof(T)) && Live(h)).Select(h => h.Key).ToList();
            var all = new List<T>();
            foreach (var k in keys)
                try { all.Add(Get<T>(k)); } catch (KeyNotFoundException) { }
            return all;
        }

        public void Remove(Func<Header, bool> which)
        {
            lock (index)
                foreach (var h in index.Values.Where(which).ToList())
                {
                    File.Delete(FileOf(h.Key));
                    index.Remove(h.Key);
                }
        }

        public void RemoveAll<T>() => Remove(h => h.Type == TypeName(typeof(T)));

        public IObservable<Unit> Invalidate(string key) => Run(() => { Remove(h => h.Key == key); return Unit.Default; });

        // Runs the work at once (hot) and replays its single result or error to every subscriber.
        internal static IObservable<T> Run<T>(Func<T> work)
        {
            try { return Observable.Return(work()); }
            catch (Exception e) { return Observable.Throw<T>(e); }
        }

        internal static IObservable<T> RunAsync<T>(Func<Task<T>> work)
        {
            var s = new AsyncSubject<T>();
            Task.Run(work).ToObservable().Subscribe(s);
            return s;
        }
    }

    public static class BlobCacheExtensions
    {
        static readonly HttpClient Http = new HttpClient();
        /// <summary>
        /// Every extension below casts to the stub's own cache, so an IBlobCache that did not come
        /// from BlobCache.UserAccount fails with InvalidCastException, while Akavache's extensions
        /// work on any IBlobCache.
        /// </summary>
        static FileBlobCache Store(IBlobCache c) => (FileBlobCache)c;

        public static IObservable<Unit> InsertObject<T>(this IBlobCache cache, string key, T value, DateTimeOffset? absoluteExpiration = null) =>
            FileBlobCache.Run(() => { Store(cache).Insert(key, value, absoluteExpiration); return Unit.Default; });

        public static IObservable<T> GetObject<T>(this IBlobCache cache, string key) => FileBlobCache.Run(() => Store(cache).Get<T>(key));

        public static IObservable<IEnumerable<T>> GetAllObjects<T>(this IBlobCache cache) =>
            FileBlobCache.Run(() => (IEnumerable<T>)Store(cache).GetAll<T>());

        public static IObservable<Unit> InvalidateAllObjects<T>(this IBlobCache cache) =>
            FileBlobCache.Run(() => { Store(cache).RemoveAll<T>(); return Unit.Default; });

        // The cached value, or else fetchFunc's result, which is then stored.
        public static IObservable<T> GetOrFetchObject<T>(this IBlobCache cache, string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null)
        {
            try { return Observable.Return(Store(cache).Get<T>(key)); }
            catch (KeyNotFoundException) { }
            return FileBlobCache.RunAsync(async () =>
            {
                var value = await fetchFunc();
                Store(cache).Insert(key, value, absoluteExpiration);
                return value;
            });
        }

        // Downloads url (or serves the copy cached under it while it is younger than expiry, unless fetchAlways) and caches it for expiry.
        public static IObservable<byte[]> DownloadUrl(this IBlobCache cache, string url, TimeSpan expiry, IDictionary<string, string> headers = null, bool fetchAlways = false)
        {
            if (!fetchAlways)
                try { return Observable.Return(Store(cache).Get<byte[]>(url)); }
                catch (KeyNotFoundException) { }
            return FileBlobCache.RunAsync(async () =>
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                foreach (var h in headers ?? new Dictionary<string, string>()) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using var response = await Http.SendAsync(request);
                response.EnsureSuccessStatusCode();
                var bytes = await response.Content.ReadAsByteArrayAsync();
                Store(cache).Insert(url, bytes, DateTimeOffset.Now + expiry);
                return bytes;
            });
        }
    }
}
