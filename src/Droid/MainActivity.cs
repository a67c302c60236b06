using Android.App;
using Android.OS;
using ChatPointX.Droid.Services;
using ChatPointX.Services;
using Prism;
using Prism.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ChatPointX.Droid
{
    [Activity(Label = "ChatPointX", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App(new AndroidInitializer()));
        }
    }

    /// <summary>Registers the Android implementations of the services the app's screens ask for.</summary>
    public class AndroidInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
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
