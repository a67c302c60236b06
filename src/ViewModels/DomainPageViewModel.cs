/*
 * Backs the domain settings page. On each navigation to the page it loads the domain record and
 * license from the API, sets the upgrade and value-add icon flags from the plan code, and then
 * counts the company's users into the Domain. The user edits the bound Domain, and the save
 * command checks four required fields before posting them back and copying the company name into
 * local settings. Two flags, IsSaving and CanNavigate, stop the save and statistics commands from
 * running twice while an earlier call is still awaited. A null API response at any of the three
 * calls logs the user out.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ChatPointX.ViewModels
{
    public class DomainPageViewModel : BindableBase, INavigatedAware
    {
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;
        protected ValnoDorAPIService api_service;

        public DelegateCommand SaveDomainInfoCommand { get; set; }
        public DelegateCommand UpdateDomainCommand { get; set; }
        public DelegateCommand GoToStatisticsCommand { get; set; }

        /// <summary>
        /// Starts true and is cleared when GoToStatistics begins a navigation. It is set true again
        /// only in OnNavigatedTo, so repeated taps while the statistics page is opening push that
        /// page only once.
        /// </summary>
        private bool _canNavigate = true;
        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        /// <summary>
        /// Held true for the whole check-and-send sequence in SaveDomainInfo, and a second
        /// invocation during that time returns without doing anything.
        /// </summary>
        private bool _isSaving;
        public bool IsSaving
        {
            get { return _isSaving; }
            set { SetProperty(ref _isSaving, value); }
        }

        private Domain _domain;
        public Domain Domain
        {
            get { return _domain; }
            set { SetProperty(ref _domain, value); }
        }

        private bool _show_upgrade_icon;
        public bool ShowUpgradeIcon
        {
            get { return _show_upgrade_icon; }
            set { SetProperty(ref _show_upgrade_icon, value); }
        }

        private bool _show_valueadd_icon;
        public bool ShowValueAddIcon
        {
            get { return _show_valueadd_icon; }
            set { SetProperty(ref _show_valueadd_icon, value); }
        }

        private bool _is_statistics_visible;
        public bool IsStatisticsVisible
        {
            get { return _is_statistics_visible; }
            set { SetProperty(ref _is_statistics_visible, value); }
        }

        public DomainPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IUploadService uploadService,
                                   IShareLoginService shareLoginService, IEventAggregator eventAggregator)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            api_service = new ValnoDorAPIService(false);

            SaveDomainInfoCommand = new DelegateCommand(SaveDomainInfo);
            UpdateDomainCommand = new DelegateCommand(UpdateDomain);
            GoToStatisticsCommand = new DelegateCommand(GoToStatistics);

            // Computed once, when the view model is built, so a later change in domain level does
            // not update this flag on an existing instance.
            IsStatisticsVisible = Common.GetDomainLevel() >= Common.RequiredDomainLevel_Statistics;
        }

        private async void UpdateDomain()
        {
            // Opens the product web page in the system browser rather than navigating inside the
            // app.
            await Browser.OpenAsync(Common.GetWebSiteProductURL());
        }

        private async void SaveDomainInfo()
        {
            if (IsSaving == false)
            {
                IsSaving = true;
                // Each failed check appends its message and a blank line, so one alert reports
                // every missing field. For example, a blank name and a blank phone produce the
                // company-name and contact-phone messages, each followed by "\n\n".
                string error_msg = string.Empty;

                if (string.IsNullOrWhiteSpace(Domain.Name))
                {
                    error_msg += $"{AppResources.ErrorMsg_CompanyNameRequired}\n\n";
                }
                if (string.IsNullOrWhiteSpace(Domain.RegistrationContactPerson))
                {
                    error_msg += $"{AppResources.ErrorMsg_ContactPersonRequired}\n\n";
                }
                if (string.IsNullOrWhiteSpace(Domain.RegistrationContactPhone))
                {
                    error_msg += $"{AppResources.ErrorMsg_ContactPhoneRequired}\n\n";
                }
                if (string.IsNullOrWhiteSpace(Domain.RegistrationEmail))
                {
                    error_msg += $"{AppResources.ErrorMsg_InvalidEmailFormat}\n\n";
                }

                // The update is sent only when no check failed. UpdateDomainInfo catches its own
                // exceptions, so on that branch IsSaving is still reset afterwards.
                if (string.IsNullOrEmpty(error_msg))
                {
                    await UpdateDomainInfo();
                }
                else
                {
                    await _pageDialogService.DisplayAlertAsync(AppResources.Error, error_msg, AppResources.OK);
                }

                IsSaving = false;
            }
        }

        private async void GoToStatistics()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                var param = new NavigationParameters();
                // Passes the current Domain instance under the key "Domain" for the statistics
                // page to read.
                param.Add("Domain", Domain);
                await _navigationService.NavigateAsync(new Uri("StatisticsPage", UriKind.Relative), param, false, true);
            }
        }

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            // Runs on every arrival, including returns from the statistics page. The navigation
            // guard is reopened first, and the domain and user counts are then reloaded each time.
            CanNavigate = true;
            await GetDomainInfoAndLicense();
        }

        private async Task GetDomainInfoAndLicense()
        {
            // Starts as an empty string, so the catch block below always has a non-null value to
            // parse, even if the API call itself threw.
            dynamic data_src = string.Empty;

            try
            {
                data_src = await api_service.GetDomainInfoAndLicense();
                if (data_src != null)
                {
                    // Expects the success shape Result, then Table, then a list of rows, and uses
                    // only the first row. An error body of a different shape makes the
                    // deserializer throw JsonSerializationException, which is handled below.
                    Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>> jsonObj = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(data_src);
                    if (jsonObj["Result"]["Table"].Count > 0)
                    {
                        Domain = new Domain(jsonObj["Result"]["Table"][0]);
                        // The two icons never show together. Both need an upgradable domain code,
                        // and whether the plan code is the free one decides which icon appears. A
                        // code that is not upgradable hides both icons.
                        ShowUpgradeIcon = (Domain.PlanCode == Common.PlanCode_Free && Common.IsUpgradableDomain(Domain.Code));
                        ShowValueAddIcon = (Domain.PlanCode != Common.PlanCode_Free && Common.IsUpgradableDomain(Domain.Code));

                        // Runs only after Domain has been replaced, because GetUserList writes its
                        // counts into that new instance.
                        await GetUserList();
                    }
                }
                else
                {
                    Common.Logout(_navigationService, "", false);
                }

            }
            catch (Newtonsoft.Json.JsonSerializationException)
            {
                // Reparses the same body as Result holding a flat object so that success and
                // error_code can be read. Only error code "-900" leads to the absolute AccountPage
                // route. Any other content, or a second parse failure, is swallowed by the empty
                // catch and leaves the previous Domain in place.
                try
                {
                    // Try to parse error message
                    Dictionary<string, Dictionary<string, object>> jsonObj = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(data_src);
                    if (!Convert.ToBoolean(jsonObj["Result"]["success"]))
                    {
                        if ((string)jsonObj["Result"]["error_code"] == "-900")
                        {
                            // Invalid Token
                            await this._navigationService.NavigateAsync(new Uri("/CustomMasterDetailPage/CustomNavigationPage/AccountPage", UriKind.Absolute));
                        }
                    }
                }
                catch
                { }
            }
            catch (Exception ex)
            {
                // Any other failure ends up here, including exceptions thrown inside GetUserList.
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        private async Task GetUserList()
        {
            dynamic data_src = await api_service.GetCompanyUserList();
            if (data_src != null)
            {
                Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>> jsonObj = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(data_src);
                List<Dictionary<string, object>> jsonList = jsonObj["Result"]["Table"];

                // The counters are zeroed first so that reloading the page does not add to the
                // previous totals.
                Domain.ExternalUserNum = 0;
                Domain.InternalUserNum = 0;
                Domain.MobileUserNum = 0;
                // Super users are skipped entirely. Each remaining user counts once as either
                // external or internal, and again as mobile if mobile login is allowed, so
                // MobileUserNum overlaps the other two counts. For example, one super user, one
                // external mobile user and one internal non-mobile user give External 1, Internal
                // 1 and Mobile 1.
                foreach (Dictionary<string, object> dic in jsonList)
                {
                    User user = new User(dic);
                    if (!user.SuperUser)
                    {
                        if (user.ExternalUser)
                        {
                            Domain.ExternalUserNum++;
                        }
                        else
                        {
                            Domain.InternalUserNum++;
                        }
                        if (user.AllowMobileLogin)
                        {
                            Domain.MobileUserNum++;
                        }
                    }
                }
                // Called only after all three counters hold their final values.
                Domain.UpdateDisplayUsage();
            }
            else
            {
                Common.Logout(_navigationService, "", false);
            }
        }

        private async Task UpdateDomainInfo()
        {
            try
            {
                // The member names company_name, user_name, phone and email become the payload
                // fields passed to UpdateDomainInfo.
                dynamic domainObj = new System.Dynamic.ExpandoObject();
                domainObj.company_name = Domain.Name;
                domainObj.user_name = Domain.RegistrationContactPerson;
                domainObj.phone = Domain.RegistrationContactPhone;
                domainObj.email = Domain.RegistrationEmail;
                dynamic data_src = await api_service.UpdateDomainInfo(domainObj);
                if (data_src != null)
                {
                    Dictionary<string, Dictionary<string, object>> jsonObj = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(data_src);
                    // When success is false, a generic system error is shown and MarkChanged keeps
                    // its value.
                    if (Convert.ToBoolean(jsonObj["Result"]["success"]))
                    {
                        // Asks the API for the domain info again after the update. The result is
                        // discarded, and the page's Domain is not rebuilt from it.
                        await api_service.GetDomainInfoAndLicense(true);
                        // Update Company Name in Settings
                        Settings.CompanyName = Domain.Name;

                        // Only an existing entry for the current account key is changed, and no
                        // entry is created when the key is absent. The edited directory is then
                        // assigned back so that the change goes through the Settings setter.
                        Dictionary<string, Dictionary<string, object>> accDir = Settings.AccountDirectory;
                        string account_key = Common.GetAccountKey();
                        if (accDir.ContainsKey(account_key))
                        {
                            accDir[account_key]["CompanyName"] = Domain.Name;
                            Settings.AccountDirectory = accDir;
                        }
                        // Cleared only after both the server and the local settings have taken the
                        // new values.
                        Domain.MarkChanged = false;
                    }
                    else
                    {
                        await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_SystemError, AppResources.OK);
                    }
                }
                else
                {
                    Common.Logout(_navigationService, "", false);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        ~DomainPageViewModel()
        {
        }
    }
}
