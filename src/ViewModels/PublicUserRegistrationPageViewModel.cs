/*
 * Registers a new user in a company reached through a public link, in three server steps that must
 * run in order. OnNavigatedTo looks up the company anonymously from the Domain and Key parameters
 * and stores the returned service base in host. Register sends the name and e-mail and keeps the
 * returned registration_id. Authenticate sends that id with the mailed passcode and receives a
 * login name and password. Login signs in with those and the domain. IsPassCodeInputVisible and
 * IsRegistered move the page between the stages, and IsLoading covers each server call except the
 * sign-in.
 */
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// Self-registration in a company from its public registration link (Domain and Key): name
    /// and e-mail, then the passcode mailed to that address; the new account can then sign in.
    /// </summary>
    public class PublicUserRegistrationPageViewModel : BindableBase, INavigatedAware
    {
        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        protected ValnoDorAPIService api_service;

        /// <summary>
        /// Filled from the navigation parameters and reused by every later call: key in the
        /// registration calls, domain in the sign-in.
        /// </summary>
        private string domain = string.Empty;
        private string key = string.Empty;
        /// <summary>
        /// Service base returned by the company lookup; only a successful lookup sets it, and the
        /// register and confirm calls are sent to it.
        /// </summary>
        private string host = string.Empty;
        /// <summary>
        /// Set by Register and read by Authenticate, so a passcode always confirms the latest
        /// registration request.
        /// </summary>
        private long registration_id;
        /// <summary>
        /// Credentials returned by a successful confirmation; they stay in memory only and are used
        /// by Login.
        /// </summary>
        private string login_name = string.Empty;
        private string password = string.Empty;

        public DelegateCommand OnRegisterCommand { get; set; }
        public DelegateCommand OnAuthenticateCommand { get; set; }
        public DelegateCommand OnLoginCommand { get; set; }
        public DelegateCommand OnCancelCommand { get; set; }
        public DelegateCommand OnCancelRegistrationCommand { get; set; }

        private string _title = string.Empty;
        public string Title { get => _title; set => SetProperty(ref _title, value); }

        private string _description = string.Empty;
        public string Description { get => _description; set => SetProperty(ref _description, value); }

        private bool _isDescriptionHTML;
        public bool IsDescriptionHTML { get => _isDescriptionHTML; set => SetProperty(ref _isDescriptionHTML, value); }

        private bool _isRegistrationAllowed;
        public bool IsRegistrationAllowed { get => _isRegistrationAllowed; set => SetProperty(ref _isRegistrationAllowed, value); }

        private bool _isRegistered;
        public bool IsRegistered { get => _isRegistered; set => SetProperty(ref _isRegistered, value); }

        private bool _isPassCodeInputVisible;
        public bool IsPassCodeInputVisible { get => _isPassCodeInputVisible; set => SetProperty(ref _isPassCodeInputVisible, value); }

        private bool _isLoading;
        public bool IsLoading { get => _isLoading; set => SetProperty(ref _isLoading, value); }

        private string _statusMessage = string.Empty;
        public string StatusMessage { get => _statusMessage; set => SetProperty(ref _statusMessage, value); }

        private string _userName = string.Empty;
        public string UserName { get => _userName; set => SetProperty(ref _userName, value); }

        private string _email = string.Empty;
        public string Email { get => _email; set => SetProperty(ref _email, value); }

        private string _passCode = string.Empty;
        public string PassCode { get => _passCode; set => SetProperty(ref _passCode, value); }

        public PublicUserRegistrationPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            api_service = new ValnoDorAPIService(false, "");

            OnRegisterCommand = new DelegateCommand(async () => await Register());
            OnAuthenticateCommand = new DelegateCommand(async () => await Authenticate());
            OnLoginCommand = new DelegateCommand(async () => await Login());
            OnCancelCommand = new DelegateCommand(async () => await _navigationService.GoBackAsync());
            // Goes back from the passcode stage to name and e-mail. registration_id is kept until
            // the next successful Register overwrites it.
            OnCancelRegistrationCommand = new DelegateCommand(() =>
            {
                IsPassCodeInputVisible = false;
                PassCode = string.Empty;
            });
        }

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters) { }

        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            // Returning from a page pushed on top keeps the company already loaded and skips a
            // second lookup.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                return;
            }
            domain = parameters.GetValue<string>("Domain") ?? string.Empty;
            key = parameters.GetValue<string>("Key") ?? string.Empty;
            IsLoading = true;
            try
            {
                // The company behind the link: its name and the text it shows to new users.
                var (results, service_base) = await api_service.GetDataFromValnoDorAPIAnonymouslyCompanyCode(domain, key);
                // An empty service base means no company matched the link, so the response is not
                // parsed. Otherwise the company rows are read from Result.Table.
                var rows = service_base == string.Empty ? null : (JArray)JObject.Parse((string)results)["Result"]["Table"];
                // With no company, registration stays disabled and the not-found message is shown
                // instead of the form.
                if (rows == null || rows.Count == 0)
                {
                    IsRegistrationAllowed = false;
                    StatusMessage = AppResources.DomainNotFound;
                    return;
                }
                host = service_base;
                Title = (string)rows[0]["company_name"];
                Description = (string)rows[0]["description"];
                // Chooses how the text is shown: "  <p>Welcome</p>" starts with "<" once trimmed
                // and counts as HTML, while "Welcome" stays plain text.
                IsDescriptionHTML = Description.TrimStart().StartsWith("<");
                IsRegistrationAllowed = true;
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async Task Register()
        {
            // Both checks run before IsLoading is set, so invalid input never reaches the server;
            // the values sent are trimmed.
            if (string.IsNullOrWhiteSpace(UserName))
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_UserNameCannotBeEmpty, AppResources.OK);
                return;
            }
            if (!Common.ValidateEmailFormat(Email))
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_InvalidEmailFormat, AppResources.OK);
                return;
            }
            IsLoading = true;
            try
            {
                var result = JObject.Parse(await api_service.VerifyPublicUserRegistration(key, UserName.Trim(), Email.Trim(), host))["Result"];
                if ((bool)result["success"])
                {
                    // The id of the pending registration, which the passcode step must send back.
                    registration_id = (long)result["id"];
                    IsPassCodeInputVisible = true;
                }
                else
                {
                    // Only the server error "Email Registered" is shown as the login name being in
                    // use; every other failure gets the general system error.
                    await _pageDialogService.DisplayAlertAsync(AppResources.Error,
                        (string)result["error"] == "Email Registered" ? AppResources.ErrorMsg_LoginNameInUse : AppResources.ErrorMsg_SystemError, AppResources.OK);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async Task Authenticate()
        {
            IsLoading = true;
            try
            {
                var result = JObject.Parse(await api_service.ConfirmPublicUserRegistration(key, registration_id, PassCode.Trim(), host))["Result"];
                if ((bool)result["success"])
                {
                    login_name = (string)result["login_name"];
                    password = (string)result["password"];
                    // Hides the passcode input and marks the account as registered, which enables
                    // Login, since login_name and password are now set.
                    IsPassCodeInputVisible = false;
                    IsRegistered = true;
                }
                else
                {
                    // The passcode input stays visible, so the user can correct the code and try
                    // again with the same registration_id.
                    await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_WrongTFACode, AppResources.OK);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Signs in with the account the registration made and opens its chats.
        /// </summary>
        private async Task Login()
        {
            try
            {
                // Signs in against the domain from the link, not the host, and without the loading
                // indicator.
                var response = JObject.Parse(await api_service.LoginValnoDor(login_name, password, domain));
                if ((bool)response["Result"]["valid"])
                {
                    ((App)Application.Current).NavigateToFirstPage();
                }
                else
                {
                    await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_LoginFailed, AppResources.OK);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }
    }
}
