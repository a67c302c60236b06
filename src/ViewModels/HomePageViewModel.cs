using ChatPointX.Helpers;
using ChatPointX.Services;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// The welcome page: greets the signed-in user and shows the battery status.
    /// </summary>
    public class HomePageViewModel : BindableBase
    {
        public string UserName => Settings.UserName;

        public DelegateCommand GetBatteryStatusCommand { get; set; }

        public HomePageViewModel(IPageDialogService pageDialogService, IBatteryService batteryService)
        {
            GetBatteryStatusCommand = new DelegateCommand(async () =>
                await pageDialogService.DisplayAlertAsync("Battery", batteryService.GetBatteryStatus(), "OK"));
        }
    }
}
