// Stand-in for the Xamarin.Android API (Mono.Android): the Android.* members the Droid head calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    public enum StartCommandResult { NotSticky = 2, Sticky = 1 }

    [Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public class Activity : Android.Content.ContextWrapper
    {
        public Android.Content.Intent Intent { get; set; } = new Android.Content.Intent();
        public Android.Content.Context ApplicationContext => this;

        // Android creates the service and runs it on the main loop after the activity has started.
        public Android.Content.ComponentName StartService(Android.Content.Intent service)
        {
            StandIn.MainLoop.Post(() =>
            {
                // Each call creates a new service instance and runs OnCreate, always with flags 0
                // and start id 1; Android reuses a running service and gives every start a new id.
                var s = (Service)Activator.CreateInstance(service.Component);
                s.OnCreate();
                s.OnStartCommand(service, 0, 1);
            });
            return new Android.Content.ComponentName();
        }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnRestart() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnNewIntent(Android.Content.Intent intent) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
        /// <summary>
        /// Registers nothing, so the receiver never gets a broadcast; on Android the receiver is
        /// registered and the call returns any matching sticky intent.
        /// </summary>
        public virtual Android.Content.Intent RegisterReceiver(Android.Content.BroadcastReceiver receiver, Android.Content.IntentFilter filter, string broadcastPermission, Android.OS.Handler scheduler) => null;

        // The launcher's hooks into the lifecycle (Android calls these protected members itself).
        internal void Create(Android.OS.Bundle b) => OnCreate(b);
        internal void Start() => OnStart();
        internal void Resume() => OnResume();
        internal void Restart() => OnRestart();
        internal void Pause() => OnPause();
        internal void Stop() => OnStop();
        internal void NewIntent(Android.Content.Intent i) => OnNewIntent(i);
    }

    public abstract class Service : Android.Content.ContextWrapper
    {
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Android.Content.Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract Android.OS.IBinder OnBind(Android.Content.Intent intent);
        public virtual void OnDestroy() { }
    }
}

namespace Android.Content
{
    public class Context
    {
        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();
        /// <summary>
        /// Read from an AndroidManifest.xml beside the program, so it is null when that file is
        /// missing; on Android the package name is always set.
        /// </summary>
        public string PackageName => Android.Content.PM.PackageManager.Manifest?.Root?.Attribute("package")?.Value;
    }

    public class ContextWrapper : Context { }

    public class ComponentName { }

    public class Intent
    {
        public Intent() { }
        public Intent(Context packageContext, Type type) { Component = type; }
        public Type Component { get; }
        public Android.OS.Bundle Extras { get; set; }
    }

    public abstract class BroadcastReceiver { }
    public class IntentFilter { }
}

namespace Android.Content.PM
{
    [Flags] public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
    public enum Permission { Denied = -1, Granted = 0 }
    [Flags] public enum PackageInfoFlags { Activities = 1 }

    public class PackageManager
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        internal static XDocument Manifest
        {
            get
            {
                var f = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
                return File.Exists(f) ? XDocument.Load(f) : null;
            }
        }

        /// <summary>
        /// Ignores the package name and flags and never throws; Android throws for a package that
        /// is not installed, and here a missing or unparsable versionCode gives 0.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var m = Manifest?.Root;
            int.TryParse(m?.Attribute(A + "versionCode")?.Value, out var code);
            return new PackageInfo { PackageName = packageName, VersionName = m?.Attribute(A + "versionName")?.Value, VersionCode = code };
        }
    }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v : null;
        public ICollection<string> KeySet() => values.Keys;
    }

    public class Handler { }
    public interface IBinder { }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e) { Exception = e; }
        public Exception Exception { get; }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Views { public class LayoutInflater { } }
namespace Android.Widget { public class Toast { } }
namespace Android.Net { public class ConnectivityManager { } }
