// Stand-in for Plugin.Permissions: an Android-style prompt on the screen the first time, the answer remembered in files/permissions.json.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// Plugin.Permissions lists many more, such as Contacts, Location and Photos; the contacts stub
    /// reaches its permission by name through Request.
    /// </summary>
    public enum Permission { Camera, Microphone, Storage }
    /// <summary>
    /// Plugin.Permissions also has Disabled and Restricted, which this stub never reports.
    /// </summary>
    public enum PermissionStatus { Denied, Granted, Unknown }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation : IPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
        static readonly SemaphoreSlim prompting = new SemaphoreSlim(1);
        static string FilePath => Path.Combine(StandIn.DeviceFolder.Files, "permissions.json");

        static Dictionary<string, bool> Answers() =>
            File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, bool>>(File.ReadAllText(FilePath)) : new Dictionary<string, bool>();

        internal static PermissionStatus Status(string name) =>
            Answers().TryGetValue(name, out var allowed) ? (allowed ? PermissionStatus.Granted : PermissionStatus.Denied) : PermissionStatus.Unknown;

        // Prompts once per permission (one prompt at a time) and remembers the answer.
        internal static async Task<PermissionStatus> Request(string name)
        {
            await prompting.WaitAsync();
            try
            {
                if (Status(name) != PermissionStatus.Unknown) return Status(name);
                var allowed = await StandIn.Screen.Ask($"Permission: Allow Garvirix to use {name}?", "Allow", "Deny") == "Allow";
                var all = Answers();
                all[name] = allowed;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(all, Formatting.Indented));
                return allowed ? PermissionStatus.Granted : PermissionStatus.Denied;
            }
            finally { prompting.Release(); }
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(Status(permission.ToString()));

        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var p in permissions) results[p] = await Request(p.ToString());
            return results;
        }

        // The screen's prompt answers the request itself, so Android's result has nothing left to complete.
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }
}
