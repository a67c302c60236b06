/*
 * Android entry activity that starts Xamarin.Forms with the Prism app and picks up content other
 * apps share with it. A share, whether it comes with the launch or later through OnNewIntent, is
 * stored in Settings for the chat screens to read. AndroidInitializer tells Prism's container, and
 * for two services Xamarin.Forms' DependencyService, which Android classes back each service
 * interface.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using ChatPointX.Droid.Services;
using ChatPointX.Helpers;
using ChatPointX.Services;
using Prism;
using Prism.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ChatPointX.Droid
{
    /// <summary>
    /// SingleTask keeps one instance, so a share sent while the app runs arrives through
    /// OnNewIntent; the filter accepts a send of any MIME type.
    /// </summary>
    [Activity(Label = "ChatPointX", MainLauncher = true, LaunchMode = LaunchMode.SingleTask)]
    [IntentFilter(new[] { Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "*/*")]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Forms must be set up before LoadApplication, and the share is taken first so
            // Settings already hold it when the app's pages start.
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            TakeShare(Intent);
            LoadApplication(new App(new AndroidInitializer()));
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            TakeShare(intent);
        }

        /// <summary>
        /// A text (EXTRA_TEXT) or a file (EXTRA_STREAM, copied into the cache folder) that another app
        /// shares: the next chat opened puts it in its composer.
        /// </summary>
        void TakeShare(Intent intent)
        {
            if (intent?.Action != Intent.ActionSend) return;
            // A stream extra takes priority over text: when both are present, only the file is
            // kept.
            if (intent.GetParcelableExtra(Intent.ExtraStream) is Android.Net.Uri uri)
            {
                var name = System.IO.Path.GetFileName(uri.Path);
                // Named after the last segment of the URI's path, so a later share with the same
                // name overwrites the cached copy.
                var path = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, name);
                using (var source = ContentResolver.OpenInputStream(uri))
                using (var target = System.IO.File.Create(path))
                {
                    source.CopyTo(target);
                }
                Settings.AndroidIntentFilterFileName = name;
                Settings.AndroidIntentFilterFileURI = path;
            }
            else
            {
                // A send without text stores an empty string, not null.
                Settings.AndroidIntentFilterText = intent.GetStringExtra(Intent.ExtraText) ?? string.Empty;
            }
        }
    }

    /// <summary>Registers the Android implementations of the services the app's screens ask for.</summary>
    public class AndroidInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Singletons share one instance across the app; the Register lines below give a new
            // instance on each resolve.
            containerRegistry.RegisterSingleton<IUploadService, UploadService>();
            containerRegistry.RegisterSingleton<IDownloadService, DownloadService>();
            containerRegistry.RegisterSingleton<INotificationService, NotificationService>();
            containerRegistry.RegisterSingleton<IContextManager, ContextManager>();
            containerRegistry.RegisterSingleton<IMultiMediaPickerService, MultiMediaPickerService>();
            containerRegistry.Register<IShareLoginService, ShareLoginService>();
            containerRegistry.Register<ITextToSpeechLocaleService, TextToSpeechLocaleService>();
            containerRegistry.Register<IBatteryService, BatteryService>();
            containerRegistry.Register<IAppVersionAndBuildService, AppVersionAndBuildService>();
            DependencyService.Register<IBarcodeService, BarcodeService>();
            DependencyService.Register<IImageCropperWrapper, ImageCropperWrapper>();
        }
    }
}
