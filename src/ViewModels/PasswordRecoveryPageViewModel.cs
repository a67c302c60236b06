/*
 * Checks the login name, company code and e-mail in that order, stopping at the first failure with
 * its own alert, and then calls RecoverCompanyUserPassword. IsRecovered turns true only on a JSON
 * answer whose success is true; every other answer shows the invalid-account alert. CanNavigate
 * stops a second request while one is running, and it is reset both in finally and on each arrival
 * at the page.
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
    /// <summary>
    /// Asks the company's server to mail a password-reset link to the address on the account.
    /// </summary>
    public class PasswordRecoveryPageViewModel : BindableBase, INavigatedAware
    {
        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        protected ValnoDorAPIService api_service;

        public DelegateCommand OnRecoverCommand { get; set; }

        private bool _canNavigate = true;
        public bool CanNavigate { get => _canNavigate; set => SetProperty(ref _canNavigate, value); }

        private bool _isLoading;
        public bool IsLoading { get => _isLoading; set => SetProperty(ref _isLoading, value); }

        private bool _isRecovered;
        public bool IsRecovered { get => _isRecovered; set => SetProperty(ref _isRecovered, value); }

        private string _loginName = string.Empty;
        public string LoginName { get => _loginName; set => SetProperty(ref _loginName, value); }

        private string _domainName = string.Empty;
        public string DomainName { get => _domainName; set => SetProperty(ref _domainName, value); }

        private string _email = string.Empty;
        public string Email { get => _email; set => SetProperty(ref _email, value); }

        public PasswordRecoveryPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            api_service = new ValnoDorAPIService(false, "");

            OnRecoverCommand = new DelegateCommand(async () => await Recover());
        }

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters) { }

        void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            // Re-enables the command whenever the page is shown.
            CanNavigate = true;
        }

        private async Task Recover()
        {
            if (!CanNavigate)
            {
                return;
            }
            CanNavigate = false;
            try
            {
                // Input made only of whitespace counts as missing.
                if (string.IsNullOrWhiteSpace(LoginName))
                {
                    await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_LoginNameRequired, AppResources.OK);
                    return;
                }
                if (string.IsNullOrWhiteSpace(DomainName))
                {
                    await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_CompanyCodeRequired, AppResources.OK);
                    return;
                }
                if (!Common.ValidateEmailFormat(Email))
                {
                    await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_InvalidEmailFormat, AppResources.OK);
                    return;
                }

                // Set only once all three inputs pass their checks.
                IsLoading = true;
                // Each input is trimmed and the company code is also upper-cased, so " ab1 " is
                // sent as "AB1".
                string result = await api_service.RecoverCompanyUserPassword(LoginName.Trim(), DomainName.Trim().ToUpper(), Email.Trim());
                // The plain "Invalid Company Code" answer is not JSON, so it and null are ruled
                // out before parsing. A null answer here shows the alert rather than logging out.
                if (result != "Invalid Company Code" && result != null &&
                    Convert.ToBoolean(JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(result)["Result"]["success"]))
                {
                    IsRecovered = true;
                }
                else
                {
                    await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_InvalidAccount, AppResources.OK);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
            finally
            {
                // Also runs after the early returns, so a failed check leaves the form usable
                // again.
                IsLoading = false;
                CanNavigate = true;
            }
        }
    }
}
