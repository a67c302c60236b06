/*
 * Shows account details read from Settings and drives three overlays through flags the view binds
 * to. ConfirmChangePassword checks the typed passwords locally, calls the service, and on success
 * stores the new password both in Settings and in this account's entry of the account directory.
 * Each administration link is visible through owner status or its own right flag, and the
 * administration section is visible when any one link is. CanNavigate blocks repeated taps on
 * those links until a navigation fails or the page is navigated to again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Services;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// My account: who I am, my ChatPoint ID as a QR code, my icon, changing my password; and, for
    /// the owner or those whose role flags allow it, the way into the company's administration.
    /// The three overlays close one at a time on the back button (AccountPage.OnBackButtonPressed).
    /// </summary>
    public class AccountPageViewModel : BindableBase, INavigatedAware
    {
        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        protected ValnoDorAPIService api_service;

        public DelegateCommand ChangePasswordCommand { get; set; }
        public DelegateCommand ConfirmChangePasswordCommand { get; set; }
        public DelegateCommand CancelChangePasswordCommand { get; set; }
        public DelegateCommand ShowChatPointIDQRCommand { get; set; }
        public DelegateCommand HideChatPointIDQRCommand { get; set; }
        public DelegateCommand ShowIconViewCommand { get; set; }
        public DelegateCommand HideIconViewCommand { get; set; }
        public DelegateCommand<string> GoToAdminPageCommand { get; set; }

        /// <summary>
        /// These read Settings on every get and raise no PropertyChanged of their own, so the view
        /// shows the values it read when it bound them.
        /// </summary>
        public string UserName => Settings.UserName;
        public string LoginName => Settings.LoginName;
        public string CompanyName => Settings.CompanyName;
        public string CompanyCode => Settings.CompanyCode;
        /// <summary>What another user types or scans to add me as a contact.</summary>
        public string ChatPointID => $"{Settings.CompanyCode}:{Settings.LoginName}";
        public string IconSource => Common.GetCompanyUserImageSource(Settings.UserID, Settings.IconFileName);
        /// <summary>
        /// Only the icon file name is checked; the image itself is not looked at.
        /// </summary>
        public bool HasIcon => !string.IsNullOrEmpty(Settings.IconFileName);

        // The owner holds every administration right; an admin or member only those its flags give.
        public bool IsDomainVisible => Settings.IsOwner || Settings.IsAdmin;
        public bool IsAdminUserVisible => Settings.IsOwner || Settings.AllowAdminCpUser;
        // Device administration comes with the plan.
        public bool IsAdminDeviceVisible => (Settings.IsOwner || Settings.AllowAdminCpDevice) && Common.GetDomainLevel() >= Common.RequiredDomainLevel_DeviceAdministration;
        public bool IsAdminSearchKeyVisible => Settings.IsOwner || Settings.AllowAdminCpSearchKey;
        /// <summary>
        /// An admin without any right flags still sees the section through IsDomainVisible; a
        /// member with only AllowAdminCpSearchKey sees it through IsAdminSearchKeyVisible.
        /// </summary>
        public bool IsAdministrationVisible => IsDomainVisible || IsAdminUserVisible || IsAdminDeviceVisible || IsAdminSearchKeyVisible;

        private bool _canNavigate = true;
        public bool CanNavigate { get => _canNavigate; set => SetProperty(ref _canNavigate, value); }

        private bool _isChangePasswordVisible;
        public bool IsChangePasswordVisible { get => _isChangePasswordVisible; set => SetProperty(ref _isChangePasswordVisible, value); }

        private bool _isChatPointIDQRVisible;
        public bool IsChatPointIDQRVisible { get => _isChatPointIDQRVisible; set => SetProperty(ref _isChatPointIDQRVisible, value); }

        private bool _isIconViewVisible;
        public bool IsIconViewVisible { get => _isIconViewVisible; set => SetProperty(ref _isIconViewVisible, value); }

        private bool _isSaving;
        public bool IsSaving { get => _isSaving; set => SetProperty(ref _isSaving, value); }

        private string _oldPassword = string.Empty;
        public string OldPassword { get => _oldPassword; set => SetProperty(ref _oldPassword, value); }

        private string _newPassword = string.Empty;
        public string NewPassword { get => _newPassword; set => SetProperty(ref _newPassword, value); }

        private string _retypeNewPassword = string.Empty;
        public string RetypeNewPassword { get => _retypeNewPassword; set => SetProperty(ref _retypeNewPassword, value); }

        public AccountPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            api_service = new ValnoDorAPIService(false);

            ChangePasswordCommand = new DelegateCommand(() => IsChangePasswordVisible = true);
            ConfirmChangePasswordCommand = new DelegateCommand(async () => await ConfirmChangePassword());
            CancelChangePasswordCommand = new DelegateCommand(CancelChangePassword);
            ShowChatPointIDQRCommand = new DelegateCommand(() => IsChatPointIDQRVisible = true);
            HideChatPointIDQRCommand = new DelegateCommand(HideChatPointIDQR);
            // With no icon this sets the flag to false, so the viewer never opens on an empty
            // image.
            ShowIconViewCommand = new DelegateCommand(() => IsIconViewVisible = HasIcon);
            HideIconViewCommand = new DelegateCommand(HideIconView);
            GoToAdminPageCommand = new DelegateCommand<string>(GoToAdminPage);
        }

        /// <summary>
        /// Clears all three fields so the overlay opens blank next time; it also runs after a
        /// successful change.
        /// </summary>
        public void CancelChangePassword()
        {
            OldPassword = string.Empty;
            NewPassword = string.Empty;
            RetypeNewPassword = string.Empty;
            IsChangePasswordVisible = false;
        }

        public void HideChatPointIDQR()
        {
            IsChatPointIDQRVisible = false;
        }

        public void HideIconView()
        {
            IsIconViewVisible = false;
        }

        private async Task ConfirmChangePassword()
        {
            // A second tap while a save is running returns at once; the finally block below clears
            // the flag on every path through the try.
            if (IsSaving) return;
            IsSaving = true;
            string error_msg = string.Empty;
            // The checks run in this order and only the first failure is reported: with both
            // fields filled, a new password that is too weak gives the strength message even when
            // the retyped copy differs.
            if (string.IsNullOrEmpty(OldPassword) || string.IsNullOrEmpty(NewPassword))
                error_msg = AppResources.ErrorMsg_PasswordRequired;
            else if (!Common.ValidateLoginPasswordStrength(NewPassword))
                error_msg = AppResources.ErrorMsg_PasswordMinLength;
            else if (NewPassword != RetypeNewPassword)
                error_msg = AppResources.ErrorMsg_PasswordsNotMatch;

            try
            {
                if (string.IsNullOrEmpty(error_msg))
                {
                    // A null response is treated as a lost session: the user is logged out and the
                    // method returns, with IsSaving still cleared by finally.
                    dynamic data_src = await api_service.ChangeCompanyUserPassword(OldPassword, NewPassword);
                    if (data_src == null)
                    {
                        Common.Logout(_navigationService, "", false);
                        return;
                    }
                    // Expects a body shaped like {"Result":{"success":...}}; any success that is
                    // false is shown as a wrong old password.
                    Dictionary<string, Dictionary<string, object>> jsonObj = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(data_src);
                    if (Convert.ToBoolean(jsonObj["Result"]["success"]))
                    {
                        // The saved password signs the account in again when its session ends.
                        Settings.Password = NewPassword;
                        // The directory is changed on the object read and then assigned back to
                        // Settings.AccountDirectory, so the setter receives the change; nothing is
                        // written if this account's key is not in it.
                        var accDir = Settings.AccountDirectory;
                        if (accDir.ContainsKey(Common.GetAccountKey()))
                        {
                            accDir[Common.GetAccountKey()]["Password"] = NewPassword;
                            Settings.AccountDirectory = accDir;
                        }
                        // The overlay is closed and the fields cleared before the confirmation
                        // alert appears.
                        CancelChangePassword();
                        await _pageDialogService.DisplayAlertAsync(AppResources.ChangePassword, AppResources.PasswordChanged, AppResources.OK);
                    }
                    else
                    {
                        error_msg = AppResources.ErrorMsg_WrongOldPassword;
                    }
                }
                // A single alert carries either a validation message or the wrong-password message
                // set above.
                if (!string.IsNullOrEmpty(error_msg))
                {
                    await _pageDialogService.DisplayAlertAsync(AppResources.Error, error_msg, AppResources.OK);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
            finally
            {
                IsSaving = false;
            }
        }

        private async void GoToAdminPage(string page)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                // The target page comes from the command parameter as a relative URI; it is pushed
                // non-modally, with animation.
                var result = await _navigationService.NavigateAsync(new Uri(page, UriKind.Relative), null, false, true);
                // A page that is not there leaves this one on top, open to taps again.
                if (!result.Success) CanNavigate = true;
            }
        }

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            // Re-enables the administration links after coming back from one of their pages.
            CanNavigate = true;
        }
    }
}
