using Garvirix.Droid.Services;

[assembly: Xamarin.Forms.Dependency(typeof(DeviceInfoService))]
namespace Garvirix.Droid.Services
{
    /// <summary>
    /// The app's version as the package manager reports it (versionName in AndroidManifest.xml).
    /// </summary>
    public class DeviceInfoService : IDeviceInfoService
    {
        public string AppVersion
        {
            get
            {
                var context = MainActivity.AppContext;
                return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            }
        }
    }
}
