// Stand-in for Plugin.Settings (2.x generic API): values persisted in the device folder's files/settings.json.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue);
        bool AddOrUpdateValue<T>(string key, T value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        static string FilePath => Path.Combine(StandIn.DeviceFolder.Files, "settings.json");

        static JObject Load() => File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();

        /// <summary>
        /// Any JSON-convertible T works here, while Plugin.Settings accepts only its supported
        /// simple types.
        /// </summary>
        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            lock (this)
            {
                var v = Load()[key];
                return v == null ? defaultValue : v.ToObject<T>();
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (this)
            {
                var all = Load();
                if (value == null) all.Remove(key); // as Android's preferences: a null value removes the key
                else all[key] = JToken.FromObject(value);
                File.WriteAllText(FilePath, all.ToString(Formatting.Indented));
                return true;
            }
        }
    }
}
