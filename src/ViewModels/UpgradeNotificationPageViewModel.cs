using Prism.Commands;
using Prism.Mvvm;
using Xamarin.Essentials;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// The server asks for a newer app: Update opens the app's page in the store.
    /// </summary>
    public class UpgradeNotificationPageViewModel : BindableBase
    {
        public DelegateCommand OnUpdateCommand { get; set; }

        public UpgradeNotificationPageViewModel()
        {
            OnUpdateCommand = new DelegateCommand(async () =>
                await Browser.OpenAsync("https://play.google.com/store/apps/details?id=" + AppInfo.PackageName, BrowserLaunchMode.SystemPreferred));
        }
    }
}
