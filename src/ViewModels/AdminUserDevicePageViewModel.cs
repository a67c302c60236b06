/*
 * Drives an admin page that lists the user's registered devices, switches a device-security
 * restriction kept as a system parameter, adds the current device and saves edits to device rows.
 * On a forward arrival it reads the EnableDeviceSecurity parameter, then loads the device list;
 * every arrival also starts a five-second timer. Edits only raise the UpdateUserDevice flag, and
 * the timer or leaving the page sends the changed rows in one request. Two flags keep the
 * restriction switch from sending toggles that come from loading or from a revert. A null reply
 * from any service call leads to Common.Logout.
 */
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;

using Newtonsoft.Json;
using System.Threading.Tasks;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// INavigatedAware is implemented explicitly, so Prism reaches the navigation methods only
    /// through the interface; IActiveAware lets a host set IsActive, which raises IsActiveChanged.
    /// </summary>
    public class AdminUserDevicePageViewModel : BindableBase, INavigatedAware, IActiveAware
    {
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;
        protected ValnoDorAPIService api_service;

        public event EventHandler IsActiveChanged;
        private bool _canNavigate = true;
        /// <summary>
        /// Written directly rather than through IsNavigatedTo, so no change notice is raised; the
        /// timer reads it to know when to stop.
        /// </summary>
        private bool _isNavigatedTo;
        private bool _isActive;
        private bool _is_restriction_enabled;
        private bool _showAddThisDevice;
        /// <summary>
        /// Flag for pending row edits, raised by ToggleUpdateUserDevice and cleared by the timer or
        /// OnNavigatedFrom just before they send.
        /// </summary>
        private bool _updateUserDevice;
        /// <summary>
        /// False until the first switch toggle after loading has been swallowed, or set true at
        /// once when the restriction loads as off; once true it stays true for this instance.
        /// </summary>
        private bool _isRestrictionEnabledSwitchLoaded;
        /// <summary>
        /// True only around the revert assignment in ToggleEnableUserDeviceRestriction, so the
        /// toggle that revert causes is not sent back.
        /// </summary>
        private bool _isRevertingRestriction;

        public DelegateCommand<UserDevice> ItemTappedCommand { get; set; }
        public DelegateCommand AddCurrentDeviceCommand { get; set; }
        public DelegateCommand<UserDevice> ToggleUpdateUserDeviceCommand { get; set; }
        public DelegateCommand ToggleEnableUserDeviceRestrictionCommand { get; set; }

        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }
        public bool IsNavigatedTo
        {
            get { return _isNavigatedTo; }
            set
            {
                SetProperty(ref _isNavigatedTo, value);
            }
        }
        public bool IsActive
        {
            get { return _isActive; }
            // SetProperty runs the callback only when the value really changes, so IsActiveChanged
            // fires on real transitions only.
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }
        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }
        public bool IsRestrictionEnabled
        {
            get { return _is_restriction_enabled; }
            set
            {
                SetProperty(ref _is_restriction_enabled, value);
            }
        }
        public bool ShowAddThisDevice
        {
            get { return _showAddThisDevice; }
            set
            {
                SetProperty(ref _showAddThisDevice, value);
            }
        }
        public bool UpdateUserDevice
        {
            get { return _updateUserDevice; }
            set
            {
                SetProperty(ref _updateUserDevice, value);
            }
        }


        public ObservableCollection<UserDevice> UserDeviceItems { get; set; }


        public AdminUserDevicePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            api_service = new ValnoDorAPIService(false, "");

            AddCurrentDeviceCommand = new DelegateCommand(AddCurrentDevice);
            ToggleEnableUserDeviceRestrictionCommand = new DelegateCommand(ToggleEnableUserDeviceRestriction);
            ToggleUpdateUserDeviceCommand = new DelegateCommand<UserDevice>(ToggleUpdateUserDevice);
            // Created once; GetUserDeviceList clears and refills this same instance, so bindings
            // never need a new collection.
            UserDeviceItems = new ObservableCollection<UserDevice>();
        }
        /// <summary>
        /// Clearing _isNavigatedTo first makes the next timer tick return false and end the timer,
        /// so any pending edits are sent here instead.
        /// </summary>
        async void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            _isNavigatedTo = false;
            if (UpdateUserDevice)
            {
                UpdateUserDevice = false;
                await UpdateUserDevices();
            }
        }
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;
            _isNavigatedTo = true;
            // On a Back return the parameter and list are not reloaded; only a new timer is
            // started.
            if (parameters.GetNavigationMode() != Prism.Navigation.NavigationMode.Back)
            {
                try
                {
                    var result_data_src = await api_service.GetSystemGroupParaList();
                    if (result_data_src != null)
                    {
                        // Expects {"Result":{"Table":[row, ...]}}; a missing key throws and ends
                        // in HandleCommonException below.
                        Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>> result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(result_data_src);
                        foreach (Dictionary<string, object> row in result["Result"]["Table"])
                        {
                            if (row["para_name"].ToString() == "EnableDeviceSecurity")
                            {
                                // Compared in upper case, so "True" or "true" gives true and any
                                // other text gives false; with no EnableDeviceSecurity row the
                                // value stays as it was.
                                IsRestrictionEnabled = (row["para_value"].ToString().ToUpper() == "TRUE") ? true : false;
                                break;
                            }
                        }
                        // Only a restriction that is on moves the switch as it loads; when it is
                        // off no load toggle comes, and the user's first toggle must be sent.
                        if (!IsRestrictionEnabled)
                        {
                            _isRestrictionEnabledSwitchLoaded = true;
                        }
                    }
                    else
                    {
                        Common.Logout(_navigationService);
                    }
                    // GetUserDeviceList is async void and is not awaited, so the timer below
                    // starts before the list has arrived.
                    GetUserDeviceList();
                }
                catch (Exception ex)
                {
                    Common.HandleCommonException(ex, _pageDialogService);
                }
            }
            StartUpdateTimer();
        }
        /// <summary>
        /// Sends the switch's new state, unless the call comes from a revert or is the load-time
        /// toggle of a restriction that loaded as on.
        /// </summary>
        private async void ToggleEnableUserDeviceRestriction()
        {
            if (_isRevertingRestriction)
            {
                return;
            }
            if (!_isRestrictionEnabledSwitchLoaded)
            {
                _isRestrictionEnabledSwitchLoaded = true;
                return;
            }
            try
            {
                var result_data_src = await api_service.SetSystemGroupPara("EnableDeviceSecurity", IsRestrictionEnabled ? "True" : "False");
                if (result_data_src != null)
                {
                    Dictionary<string, Dictionary<string, object>> result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(result_data_src);
                    if (Convert.ToBoolean(result["Result"]["success"]))
                    {
                        return;
                    }
                    // On a refusal the switch is set back; for example, turning it on with a reply
                    // of success false sets IsRestrictionEnabled to false, and the command call
                    // that change makes returns at once.
                    _isRevertingRestriction = true;
                    IsRestrictionEnabled = !IsRestrictionEnabled;
                    _isRevertingRestriction = false;
                }
                else
                {
                    Common.Logout(_navigationService);
                    return;
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }
        /// <summary>
        /// Only a null check is made here; which rows are sent is decided later by each row's
        /// MarkChanged.
        /// </summary>
        private void ToggleUpdateUserDevice(UserDevice s)
        {
            if (s != null)
            {
                UpdateUserDevice = true;
            }
        }
        private async void AddCurrentDevice()
        {
            try
            {
                string deviceId = Common.GetDeviceId();
                // Blank ids and "unknown" in any case or padding are refused with an alert, and
                // nothing is sent.
                if (String.IsNullOrWhiteSpace(deviceId) || deviceId.ToLower().Trim() == "unknown")
                {
                    await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.DeviceNotSupported, AppResources.OK);
                    return;
                }
                Dictionary<string, object> device = new Dictionary<string, object>();
                device.Add("device_id", deviceId);
                device.Add("device_type", "M");
                // Platform, idiom, manufacturer and model joined by slashes into one text.
                device.Add("mobile_type", DeviceInfo.Platform.ToString() + "/" + DeviceInfo.Idiom + "/" + DeviceInfo.Manufacturer + "/" + DeviceInfo.Model);
                device.Add("description", "Administrator's Device (" + Settings.LoginName + ")");

                // The request takes a list of devices; here it holds just this one.
                List<object> deviceItems = new List<object>();
                deviceItems.Add(device);

                var result_data_src = await api_service.RequestUserDeviceAuthorization(deviceItems);
                Dictionary<string, Dictionary<string, object>> result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(result_data_src);
                // On success the list is reloaded, so the new row appears and ShowAddThisDevice
                // turns false if its id matches this device.
                if (Convert.ToBoolean(result["Result"]["success"]))
                {
                    GetUserDeviceList();
                }
                else
                {
                    Common.Logout(_navigationService);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }
        /// <summary>
        /// Collects every row with MarkChanged and sends them in one request; when none changed, no
        /// request is made.
        /// </summary>
        private async Task UpdateUserDevices()
        {
            try
            {
                List<object> devices = new List<object>();
                List<UserDevice> sent = new List<UserDevice>();
                foreach (var item in UserDeviceItems)
                {
                    if (item.MarkChanged)
                    {
                        // MarkChanged is cleared before the request is made. If the server returns
                        // no success, these rows are marked again and go out with the next send; if
                        // the send fails, they are not sent again unless they are edited again.
                        item.MarkChanged = false;
                        sent.Add(item);
                        // An ExpandoObject, so each serialized entry carries just these five
                        // lowercase fields.
                        dynamic device = new ExpandoObject();
                        device.id = item.ID;
                        device.device_id = item.DeviceID;
                        device.device_type = item.DeviceType;
                        device.description = item.Description;
                        device.enabled = item.Enabled;
                        devices.Add(device);
                    }
                }
                if (devices.Count > 0)
                {
                    var result_data_src = await api_service.UpdateUserDevices(devices);
                    if (result_data_src != null)
                    {
                        Dictionary<string, Dictionary<string, object>> result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(result_data_src);
                        if (Convert.ToBoolean(result["Result"]["success"]))
                        {
                            return;
                        }
                        // For example, rows A and B sent with a reply of success false are both
                        // flagged again and an alert is shown; they go out on a later send only
                        // once UpdateUserDevice is raised again.
                        sent.ForEach(item => item.MarkChanged = true);
                        await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_SystemError, AppResources.OK);
                    }
                    else
                    {
                        Common.Logout(_navigationService);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }
        private async void GetUserDeviceList()
        {
            // Declared outside the try so the JsonSerializationException branch can parse the same
            // reply text again.
            dynamic user_device_data_src = string.Empty;
            try
            {
                user_device_data_src = await api_service.GetUserDeviceList("M");
                if (user_device_data_src != null)
                {
                    Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>> user_device = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(user_device_data_src);
                    UserDeviceItems.Clear();
                    bool thisDeviceExists = false;
                    // The list was cleared only after the parse succeeded, so a failed parse
                    // leaves the old rows in place.
                    foreach (var device in user_device["Result"]["Table"])
                    {

                        // Ids are compared trimmed and in upper case; the match is checked before
                        // the owner filter, so a row hidden from a non-owner still hides the add
                        // button.
                        if (device["device_id"].ToString().Trim().ToUpper() == Common.GetDeviceId().Trim().ToUpper())
                        {
                            thisDeviceExists = true;
                        }
                        // Rows marked team_owner are shown only when the signed-in user is an
                        // owner; all other rows are shown to everyone.
                        if (!Convert.ToBoolean(device["team_owner"]) || Settings.IsOwner)
                        {
                            UserDeviceItems.Add(new UserDevice(device));
                        }
                    }
                    ShowAddThisDevice = !thisDeviceExists;
                }
                else
                {
                    Common.Logout(_navigationService);
                    return;
                }
            }
            catch (JsonSerializationException x)
            {
                try
                {
                    var result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(user_device_data_src);
                    if (!Convert.ToBoolean(result["Result"]["success"]))
                    {
                        if ((result["Result"]["error_code"]) == "-900")
                        {
                            // auto logout due to not having a valid session
                            await _navigationService.NavigateAsync(new Uri("/CustomMasterDetailPage/CustomNavigationPage/AccountPage", UriKind.Relative));
                        }
                    }
                }
                catch { }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }
        private void StartUpdateTimer()
        {
            // Xamarin.Forms runs this callback on the main thread; returning false ends the timer,
            // and returning true repeats it every five seconds.
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                if (!_isNavigatedTo)
                {
                    return false;
                }
                if (UpdateUserDevice)
                {
                    UpdateUserDevice = false;
                    // The flag is cleared before the send is queued, so the next tick does not
                    // queue the same batch again.
                    Device.BeginInvokeOnMainThread(async () => await UpdateUserDevices());
                }
                return true;
            });
        }
        ~AdminUserDevicePageViewModel()
        {
        }
    }
}
