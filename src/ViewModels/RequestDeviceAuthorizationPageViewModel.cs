/*
 * Asks the company's administrators to approve this device. Request builds one record with the
 * device id, a fixed device type, a platform description and the user's Description text. It sends
 * the record as a single-item list and reads the success flag from the reply. On success it tells
 * the user the request was sent and restarts navigation at the login page; a missing or
 * unsuccessful reply shows a system error.
 */
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Services;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// Shown when the company only lets authorized devices sign in: sends this device, with the
    /// user's description, to the company's administrators for approval.
    /// </summary>
    public class RequestDeviceAuthorizationPageViewModel : BindableBase
    {
        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        protected ValnoDorAPIService api_service;

        public DelegateCommand OnRequestCommand { get; set; }

        private string _description = string.Empty;
        public string Description { get => _description; set => SetProperty(ref _description, value); }

        public RequestDeviceAuthorizationPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            api_service = new ValnoDorAPIService(false, "");

            OnRequestCommand = new DelegateCommand(async () => await Request());
        }

        private async Task Request()
        {
            try
            {
                Dictionary<string, object> device = new Dictionary<string, object>();
                device.Add("device_id", Common.GetDeviceId());
                device.Add("device_type", "M");
                // Joins platform, idiom, manufacturer and model with slashes, in that order, so
                // the administrators can tell which device is asking.
                device.Add("mobile_type", DeviceInfo.Platform.ToString() + "/" + DeviceInfo.Idiom + "/" + DeviceInfo.Manufacturer + "/" + DeviceInfo.Model);
                device.Add("description", Description);

                var result_data_src = await api_service.RequestUserDeviceAuthorization(new List<object> { device });
                // A null reply or a false Result.success both fall through to the system error
                // alert.
                if (result_data_src != null &&
                    Convert.ToBoolean(JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(result_data_src)["Result"]["success"]))
                {
                    await _pageDialogService.DisplayAlertAsync(AppResources.Info, AppResources.SendRequestMessage, AppResources.OK);
                    // An absolute Uri resets the navigation stack, so the login page becomes the
                    // root and this page cannot be reached with back.
                    await _navigationService.NavigateAsync(new Uri("/LoginPage", UriKind.Absolute));
                }
                else
                {
                    await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_SystemError, AppResources.OK);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }
    }
}
