/*
 * Drives a password-reset page: navigation hands in a domain and token, the user types a new
 * password twice, and ResetPassword sends it through ValnoDorAPIService. CheckPassword turns the
 * two entries into IsPasswordMatched, ResetPassword sets IsReset when the server reports success,
 * and Cancel navigates back. CanNavigate is shared by ResetPassword and Cancel as a busy flag, so
 * while one of them is awaiting, taps on either command do nothing. OnNavigatedTo must have stored
 * the domain and token before a reset, or the request carries their empty initial values.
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

namespace ChatPointX.ViewModels
{
    public class PasswordResetPageViewModel : BindableBase, INavigatedAware
    {
        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        protected ValnoDorAPIService api_service;

        /// <summary>
        /// Starts true so the first command can run; ResetPassword and Cancel clear it while
        /// working and set it back in their finally blocks.
        /// </summary>
        private bool _canNavigate = true;
        private bool _isLoading;
        private bool _isReset;
        private bool _isPasswordMatched;
        private string _newPassword = string.Empty;
        private string _retypeNewPassword = string.Empty;

        /// <summary>
        /// Both are filled only in OnNavigatedTo and passed unchanged to the reset call.
        /// </summary>
        private string domain = string.Empty;
        private string token = string.Empty;

        public DelegateCommand CheckPasswordCommand { get; set; }
        public DelegateCommand OnResetPasswordCommand { get; set; }
        public DelegateCommand OnCancelCommand { get; set; }

        public bool CanNavigate
        {
            get => _canNavigate;
            set => SetProperty(ref _canNavigate, value);
        }
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }
        public bool IsReset
        {
            get => _isReset;
            set => SetProperty(ref _isReset, value);
        }
        public bool IsPasswordMatched
        {
            get => _isPasswordMatched;
            set => SetProperty(ref _isPasswordMatched, value);
        }
        public string NewPassword
        {
            get => _newPassword;
            set => SetProperty(ref _newPassword, value);
        }
        public string RetypeNewPassword
        {
            get => _retypeNewPassword;
            set => SetProperty(ref _retypeNewPassword, value);
        }

        public PasswordResetPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            api_service = new ValnoDorAPIService(false, "");

            CheckPasswordCommand = new DelegateCommand(CheckPassword);
            OnResetPasswordCommand = new DelegateCommand(async () => await ResetPassword());
            OnCancelCommand = new DelegateCommand(async () => await Cancel());
        }

        /// <summary>
        /// IsPasswordMatched is true only when the new password is not blank, has at least 6
        /// characters and equals the retyped one with a case-sensitive comparison. For example,
        /// "abc123" twice gives true, while "abc12" twice gives false on length. This runs only
        /// when CheckPasswordCommand executes, so the flag can lag behind later edits.
        /// </summary>
        private void CheckPassword()
        {
            if (!string.IsNullOrWhiteSpace(NewPassword) &&
                NewPassword.Length >= 6 &&
                NewPassword == RetypeNewPassword)
            {
                IsPasswordMatched = true;
            }
            else
            {
                IsPasswordMatched = false;
            }
        }

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters) { }

        /// <summary>
        /// Every arrival resets CanNavigate, so a flag left false by an earlier command is cleared.
        /// Parameters are read only on forward navigation, so coming back keeps the stored domain
        /// and token. A missing key leaves the earlier value in place.
        /// </summary>
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;

            try
            {
                if (parameters.GetNavigationMode() != NavigationMode.Back)
                {
                    if (parameters.ContainsKey("Domain"))
                    {
                        domain = parameters.GetValue<string>("Domain");
                    }
                    if (parameters.ContainsKey("Token"))
                    {
                        token = parameters.GetValue<string>("Token");
                    }
                }
            }
            catch (Exception ex)
            {
                // If reading the parameters throws, the error is reported, an alert is shown and
                // the page pops itself off the stack.
                Common.HandleCommonException(ex, _pageDialogService);

                await _pageDialogService.DisplayAlertAsync(
                        AppResources.Error,
                        AppResources.ErrorMsg_SystemError,
                        AppResources.Close);
                await _navigationService.GoBackAsync();
            }

        }

        private async Task ResetPassword()
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    IsLoading = true;

                    string result = await api_service.ResetCompanyUserPassword(NewPassword, domain, token);

                    // This plain-text reply is matched before any JSON parsing, because it would
                    // not parse as the expected object.
                    if (result == "Invalid Company Code")
                    {
                        await _pageDialogService.DisplayAlertAsync(
                            AppResources.Error,
                            AppResources.ErrorMsg_InvalidAccount,
                            AppResources.OK);
                    }
                    else if (result != null)
                    {
                        // The reply must have the shape {"Result":{"success":...}}. Malformed JSON
                        // or a missing key throws and ends in the catch below. Convert.ToBoolean
                        // accepts a JSON boolean or a "true"/"false" string.
                        var parsed = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(result);
                        var isSuccess = Convert.ToBoolean(parsed["Result"]["success"]);
                        if (isSuccess)
                        {
                            IsReset = true;
                        }
                        else
                        {
                            await _pageDialogService.DisplayAlertAsync(
                            AppResources.Error,
                            AppResources.ErrorMsg_SystemError,
                            AppResources.OK);
                        }
                    }
                    else
                    {
                        await _pageDialogService.DisplayAlertAsync(
                            AppResources.Error,
                            AppResources.ErrorMsg_SystemError,
                            AppResources.OK);
                    }

                }
                catch (Exception ex)
                {
                    // On an exception the error is only reported; IsReset keeps its old value.
                    Common.HandleCommonException(ex, _pageDialogService);
                }
                finally
                {
                    // Runs on success, failure and exception alike, so the page is never left busy
                    // or showing the loading state.
                    CanNavigate = true;
                    IsLoading = false;
                }
            }
        }
        private async Task Cancel()
        {
            // The same guard as ResetPassword, so repeated taps cannot start several back
            // navigations at once.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await _navigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Common.HandleCommonException(ex, _pageDialogService);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #region IDispose
        ~PasswordResetPageViewModel()
        {
        }
        #endregion
    }
}
