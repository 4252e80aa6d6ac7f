/*
 * Android entry activity that sets up the dialog, image, carousel, gesture and analytics
 * libraries, then loads the shared Forms application and stores the installed version name in
 * shared app data. Push notification intents go to the push plugin both at creation and when a new
 * intent reaches the running activity. Two static handlers report unhandled managed and Android
 * exceptions to crash reporting. The static context field lets other code reach the application
 * context.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Xamarin.Forms.Platform.Android;
using Garvirix.Models;
using System;
using Plugin.PushNotification;
using Acr.UserDialogs;
using Amazon.SimpleNotificationService;
using Amazon;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter;
using Android.Net;

namespace Garvirix.Droid
{
    /// <summary>
    /// Declaring orientation and screen size changes keeps rotation from recreating the activity,
    /// so OnCreate and its setup do not run again on rotate.
    /// </summary>
    [Activity(Label = "Garvirix", Icon = "@drawable/NavIcon", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class MainActivity : FormsApplicationActivity
    {
        /// <summary>
        /// Null until OnCreate assigns it.
        /// </summary>
        public static Android.Content.Context AppContext;
        public static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs exargs)
        {
            // ExceptionObject is typed object, so the as-cast yields null when it is not an
            // Exception.
            Microsoft.AppCenter.Crashes.Crashes.TrackError(exargs.ExceptionObject as Exception);
        }

        public static void EnvOnUnhandledException(object sender, RaiseThrowableEventArgs exargs)
        {
            Microsoft.AppCenter.Crashes.Crashes.TrackError(exargs.Exception);
        }

        protected override void OnCreate(Bundle bundle)
        {
            
            // Assigned before base.OnCreate so it is already set when the initializers below run.
            AppContext = this.ApplicationContext;

            base.OnCreate(bundle);
            
            UserDialogs.Init(this);

            FFImageLoading.Forms.Droid.CachedImageRenderer.Init();
            // Caps the memory cache, keeps disk cache entries for ten days, and downsamples with
            // no interpolation.
            FFImageLoading.ImageService.Instance.Initialize(new FFImageLoading.Config.Configuration()
            {
                MaxMemoryCacheSize = 15000,
                DiskCacheDuration = TimeSpan.FromDays(10),
                BitmapOptimizations = true,
                DownsampleInterpolationMode = FFImageLoading.Work.InterpolationMode.None
            });
            CarouselView.FormsPlugin.Android.CarouselViewRenderer.Init();

            this.StartService(new Intent(this, typeof(Garvirix.Droid.Services.GCMIntentService)));

            // Forms.Init must run before LoadApplication builds the App.
            Xamarin.Forms.Forms.Init(this, bundle);
            ImageCircle.Forms.Plugin.Droid.ImageCircleRenderer.Init();

            // Passes the launching intent to the push plugin, such as one from a tapped
            // notification.
            PushNotificationManager.ProcessIntent(this, Intent,true);

            AppCenter.Start("<APP_CENTER_APP_SECRET>",
                   typeof(Analytics), typeof(Crashes));

            MR.Gestures.Android.Settings.LicenseKey = "<MR_GESTURES_LICENSE_KEY>";
            LoadApplication(new App());

            var context = this.ApplicationContext;

            // Reads the version name from the installed package, with no extra flags.
            String version = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;

            // Stored as a string so shared code can show it.
            Garvirix.Models.AppData.Version = $"{version}";
        }
        protected override void OnResume()
        {
            base.OnResume();
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwards results to the permissions plugin so its pending requests can finish.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, string broadcastPermission, Handler scheduler)
        {
            var snsClient = new AmazonSimpleNotificationServiceClient("<AWS_ACCESS_KEY_ID>", "<AWS_SECRET_ACCESS_KEY>", RegionEndpoint.USEast1);
            return base.RegisterReceiver(receiver, filter, broadcastPermission, scheduler);
        }
        public static void StartPushService()
        {
        }
        public static void StopPushService()
        {
        }
        protected override void OnRestart()
        {
            base.OnRestart();
        }
        protected override void OnStop()
        {
            // Nothing in this class sets the flag back to true.
            App.Active = false;
            base.OnStop();

        }
        protected override void OnPause()
        {
            base.OnPause();


        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            // Intents delivered to the existing instance arrive here instead of OnCreate, so they
            // need the same push handling.
            PushNotificationManager.ProcessIntent(this, intent, true);
        }


    }
}
