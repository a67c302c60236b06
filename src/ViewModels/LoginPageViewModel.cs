/*
 * Runs the login screen. It collects a login name, password, company code and an optional
 * two-factor PIN, and passes them to the API service's login call. The string that call returns is
 * turned into an error alert, a navigation to another page, or the success path. CanNavigate is
 * shared by Login and ForgetPassword to ignore repeated taps while one of them is running. On
 * success, the code updates the shared login data, registers a stored push token, records the
 * account's last access time and opens a tabbed page chosen by the user's role.
 */
using ChatPointX.Services;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using ChatPointX.Helpers;
using ChatPointX.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using i18n = ChatPointX.i18n;

namespace ChatPointX.ViewModels
{
    public class LoginPageViewModel : BindableBase, INavigatedAware
    {
        public DelegateCommand ToggleShowPasswordCommand { get; set; }

        /// <summary>
        /// Set to false when Login or ForgetPassword starts, so extra taps do nothing. Login sets
        /// it back in its finally block. ForgetPassword never resets it, so it stays false until
        /// OnNavigatedTo runs again.
        /// </summary>
        private bool _canNavigate = true;
        public bool CanNavigate { get => _canNavigate; set => SetProperty(ref _canNavigate, value); }

        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        IShareLoginService _shareLoginService;
        /// <summary>
        /// Built once in the constructor. Login uses this same instance for the login request and
        /// for push-token registration.
        /// </summary>
        protected ValnoDorAPIService api_service;

        public DelegateCommand OnLoginCommand { get; set; }

        public DelegateCommand OnCancelCommand { get; set; }

        public DelegateCommand RegisterCommand { get; set; }

        public DelegateCommand ForgetPasswordCommand { get; set; }

        private string _loginName;
        public string LoginName
        {
            get { return _loginName; }
            set
            {
                SetProperty(ref _loginName, value);
            }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                SetProperty(ref _password, value);
            }
        }

        private string _companyCode;
        public string CompanyCode
        {
            get { return _companyCode; }
            set
            {
                SetProperty(ref _companyCode, value);
            }
        }

        /// <summary>
        /// Starts true, so the password starts out masked. ToggleShowPassword flips it each time it
        /// runs.
        /// </summary>
        private bool _hide_password = true;
        public bool HidePassword
        {
            get { return _hide_password; }
            set
            {
                SetProperty(ref _hide_password, value);
            }
        }

        private bool _show_tfa_input = false;
        /// <summary>
        /// Indicates whether the login UI shows 2FA input
        /// </summary>
        public bool ShowTFAInput
        {
            get { return _show_tfa_input; }
            set
            {
                SetProperty(ref _show_tfa_input, value);
            }
        }

        /// <summary>
        /// Sent with every login call, so it is an empty string until the user types a PIN. Cancel
        /// clears it again.
        /// </summary>
        private string _tfa_pin = string.Empty;
        public string TfaPin
        {
            get { return _tfa_pin; }
            set
            {
                SetProperty(ref _tfa_pin, value);
            }
        }

        private bool _is_domain_registration_link_visible;
        public bool IsDomainRegistrationLinkVisible
        {
            get
            {
                return _is_domain_registration_link_visible;
            }
            set
            {
                SetProperty(ref _is_domain_registration_link_visible, value);
            }
        }

        public LoginPageViewModel(INavigationService navigationService,
                                  IPageDialogService pageDialogService,
                                  IShareLoginService shareLoginService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _shareLoginService = shareLoginService;
            api_service = new ValnoDorAPIService(false, "");

            OnLoginCommand = new DelegateCommand(async () => await Login());
            OnCancelCommand = new DelegateCommand(Cancel);
            RegisterCommand = new DelegateCommand(Register);
            ForgetPasswordCommand = new DelegateCommand(ForgetPassword);
            ToggleShowPasswordCommand = new DelegateCommand(ToggleShowPassword);

            // The domain registration link is shown on every platform except iOS.
            IsDomainRegistrationLinkVisible = Device.RuntimePlatform != Device.iOS;
        }
        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            // Resets the guard each time the page is shown, which is the only thing that releases
            // the lock left by ForgetPassword.
            CanNavigate = true;

            // With an Account parameter, only the login name and company code are filled in; the
            // password and PIN keep their current values.
            if (parameters.ContainsKey("Account"))
            {
                Account account = parameters.GetValue<Account>("Account");
                LoginName = account.LoginName;
                CompanyCode = account.CompanyCode;
            }
        }

        private void ToggleShowPassword()
        {
            HidePassword = !HidePassword;
        }

        private async void Register()
        {
            await Browser.OpenAsync(Common.GetWebSiteRegistrationURL(), BrowserLaunchMode.SystemPreferred);
        }

        private async void ForgetPassword()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                // If stored accounts exist, the recovery page is pushed onto the current stack.
                // Otherwise an absolute URI rebuilds the stack as navigation page, then login
                // page, then recovery page, so going back lands on login.
                if (Settings.AccountDirectory.Count > 0)
                {
                    await _navigationService.NavigateAsync(new Uri("PasswordRecoveryPage", UriKind.Relative));
                }
                else
                {
                    await _navigationService.NavigateAsync(new Uri("/CustomNavigationPage/LoginPage/PasswordRecoveryPage", UriKind.Absolute));
                }
            }
        }

        async Task Login()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Fields are checked in a fixed order: login name, then password, then company
                    // code. The first empty one shows its alert and returns. The finally block
                    // still re-enables navigation.
                    if (string.IsNullOrEmpty(LoginName))
                    {
                        await _pageDialogService.DisplayAlertAsync(i18n.AppResources.Error, i18n.AppResources.ErrorMsg_LoginNameRequired, i18n.AppResources.OK);
                        return;
                    }

                    if (string.IsNullOrEmpty(Password))
                    {
                        await _pageDialogService.DisplayAlertAsync(i18n.AppResources.Error, i18n.AppResources.ErrorMsg_PasswordRequired, i18n.AppResources.OK);
                        return;
                    }

                    if (string.IsNullOrEmpty(CompanyCode))
                    {
                        await _pageDialogService.DisplayAlertAsync(i18n.AppResources.Error, i18n.AppResources.ErrorMsg_CompanyCodeRequired, i18n.AppResources.OK);
                        return;
                    }

                    // The result is a string. Two plain-text error values are compared against it
                    // before it is treated as JSON.
                    var result = await api_service.LoginValnoDor(LoginName, Password, CompanyCode, TfaPin, "", false);

                    // This check comes before any result handling, so a required upgrade overrides
                    // every login outcome, including success.
                    if (Settings.UpgradeRequired)
                    {
                        await _navigationService.NavigateAsync(new Uri("/CustomNavigationPage/UpgradeNotificationPage", UriKind.Absolute));
                        return;
                    }

                    if (result == "Invalid Company Code")
                    {
                        await _pageDialogService.DisplayAlertAsync(i18n.AppResources.Error, i18n.AppResources.ErrorMsg_LoginFailed, i18n.AppResources.OK);
                        return;
                    }

                    if (result == "Max Allowed Free Domain Exceeded")
                    {
                        await _pageDialogService.DisplayAlertAsync(i18n.AppResources.Error, i18n.AppResources.ErrorMsg_MaxAllowedFreeDomainExceeded, i18n.AppResources.OK);
                        return;
                    }

                    // Any other result is parsed as JSON with a Result object holding valid and
                    // error. Text that is not valid JSON makes the parse throw, and the catch
                    // block below handles it.
                    dynamic response = JsonConvert.DeserializeObject(result);

                    bool is_valid = response["Result"]["valid"];
                    string error = response["Result"]["error"];

                    if (!is_valid && error == "Invalid Login")
                    {
                        await _pageDialogService.DisplayAlertAsync(i18n.AppResources.Error, i18n.AppResources.ErrorMsg_LoginFailed, i18n.AppResources.OK);
                        return;
                    }

                    if (!is_valid && error == "Domain Expired")
                    {
                        await _pageDialogService.DisplayAlertAsync(i18n.AppResources.Error, i18n.AppResources.ErrorMsg_DomainExpired, i18n.AppResources.OK);
                        return;
                    }

                    // An unauthorized device is sent to the authorization request page instead of
                    // getting an alert.
                    if (!is_valid && error == "Device Not Authorized")
                    {
                        await _navigationService.NavigateAsync(new Uri("/CustomNavigationPage/RequestDeviceAuthorizationPage", UriKind.Absolute));
                        return;
                    }

                    // Two-factor login takes two steps. The first "2FA Failed" only reveals the
                    // PIN field, with no alert. Example: the user logs in with TfaPin empty and
                    // the field appears; they type a PIN and log in again. A second failure while
                    // the field is visible shows the wrong-code alert.
                    if (!is_valid && error == "2FA Failed")
                    {
                        if (!ShowTFAInput)
                        {
                            ShowTFAInput = true;
                            return;
                        }
                        await _pageDialogService.DisplayAlertAsync(i18n.AppResources.Error, i18n.AppResources.ErrorMsg_WrongTFACode, i18n.AppResources.OK);
                        return;
                    }

                    // Reached only when none of the error cases above returned.
                    _shareLoginService.UpdateCurrentAccountToShareLoginData();

                    // Registration runs only if a push token is stored. Its reply is read as
                    // Result.success, and a true value sets IsRemoteNotificationTokenUpdated to
                    // false. A null reply skips that step.
                    if (!string.IsNullOrWhiteSpace(Settings.RemoteNotificationToken))
                    {
                        dynamic regResult = await api_service.RegisterRemoteNotification(Settings.RemoteNotificationToken);

                        if (regResult != null)
                        {
                            Dictionary<string, Dictionary<string, object>> json_result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(regResult);
                            if (Convert.ToBoolean(json_result["Result"]["success"]))
                            {
                                Settings.IsRemoteNotificationTokenUpdated = false;
                            }
                        }
                    }

                    // The directory is read, the current account's entry gets DateTime.Now.Ticks
                    // as LastAccessTime, and the whole dictionary is assigned back to the setting.
                    // If the current key is missing, the indexer throws and the catch block
                    // handles it.
                    var index = Settings.AccountDirectory;
                    var key = Common.GetAccountKey();
                    index[key]["LastAccessTime"] = DateTime.Now.Ticks;
                    Settings.AccountDirectory = index;

                    // Owners and admins go to CustomTabbedPage, as do users who are neither admin
                    // nor external. Only external users who are not owners or admins get
                    // ExternalUserTabbedPage. Every route opens the RecentMessages tab, and the
                    // absolute URI replaces the navigation stack.
                    if (Settings.IsOwner ||
                        Settings.IsAdmin)
                    {
                        await _navigationService.NavigateAsync(new Uri("/CustomMasterDetailPage/CustomNavigationPage/CustomTabbedPage?selectedTab=RecentMessages", UriKind.Absolute));
                    }
                    else if (Settings.IsExternal)
                    {
                        await _navigationService.NavigateAsync(new Uri("/CustomMasterDetailPage/CustomNavigationPage/ExternalUserTabbedPage?selectedTab=RecentMessages", UriKind.Absolute));
                    }
                    else
                    {
                        await _navigationService.NavigateAsync(new Uri("/CustomMasterDetailPage/CustomNavigationPage/CustomTabbedPage?selectedTab=RecentMessages", UriKind.Absolute));
                    }
                }
                catch (Exception ex)
                {
                    // All failures from validation, the API calls, JSON parsing or navigation end
                    // up in this shared handler, which is given the dialog service.
                    Common.HandleCommonException(ex, _pageDialogService);
                }
                finally
                {
                    // Runs after every early return as well, so one failed attempt never blocks
                    // later ones.
                    CanNavigate = true;
                }
            }
        }

        private void Cancel()
        {
            // Leaves two-factor mode by hiding the PIN field and clearing the PIN, so the next
            // login sends an empty PIN again.
            ShowTFAInput = false;
            TfaPin = string.Empty;
        }

        ~LoginPageViewModel()
        {
        }

    }
}
