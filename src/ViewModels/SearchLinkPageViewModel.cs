/*
 * Backs a link search page. On its first navigation it loads a short list of links for the
 * selected groups into Items. The Search command turns the search text, date range and group
 * filter into criteria and navigates to the results page. ShowGroupContactFilter passes the shared
 * GroupContactFilter to a selection page, and coming back from it triggers a reload when the
 * filter is confirmed. The _has_initialized flag blocks searching until the first load has
 * finished, and CanNavigate stops a second navigation from starting while one is in progress.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin;
using Xamarin.Forms;
using Xamarin.Essentials;
using Prism;
using Prism.Mvvm;
using Prism.Commands;
using Prism.Services;
using Prism.Navigation;
using Newtonsoft.Json;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.Helpers;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// Implements INavigatedAware for the navigation hooks below, and IActiveAware so the view can
    /// raise IsActiveChanged.
    /// </summary>
    public class SearchLinkPageViewModel : BindableBase, INavigatedAware, IActiveAware
    {
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;

        /// <summary>
        /// Both services are built in the constructor; cache_service is constructed with true,
        /// while api_service does the fetching in GetRecentLinks.
        /// </summary>
        protected ValnoDorAPIService api_service;
        protected ValnoDorAPIService cache_service;

        /// <summary>
        /// Becomes true only after the first successful GetRecentLinks call in OnNavigatedTo, so
        /// later forward navigations do not reload, and Search does nothing before then.
        /// </summary>
        private bool _has_initialized;
        private bool _canNavigate;
        private bool _isActive;
        private bool _isLoading;
        private bool _isLinkNotFound;
        private bool _isLinkSearchAllowed = true;
        private bool _show_upgrade_icon;

        private long _groupID;
        private string _groupName = string.Empty;

        // Group Contact Filter
        private GroupContactFilter _group_contact_filter = new GroupContactFilter();

        // Search Area
        private string _search_text = string.Empty;
        /// <summary>
        /// Dates are kept as strings in the "MM/dd/yyyy HH:mm:ss" format because Search parses them
        /// with ParseExact in exactly that format; only the date part is used, and the matching
        /// TimeSpan field supplies the time of day.
        /// </summary>
        private string _date_from_date;
        private TimeSpan _date_from_time;
        private string _date_to_date;
        private TimeSpan _date_to_time;
        private ObservableCollection<LinkPreview> _items;

        public DelegateCommand UpgradeDomainCommand { get; set; }
        public DelegateCommand ResetCommand { get; set; }
        public DelegateCommand SearchCommand { get; set; }
        public DelegateCommand ShowGroupContactFilterCommand { get; set; }
        public DelegateCommand<LinkPreview> ItemTappedCommand { get; set; }

        public event EventHandler IsActiveChanged;

        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        public bool IsActive
        {
            get { return _isActive; }
            // The callback runs only when SetProperty sees a changed value, so IsActiveChanged
            // fires on real transitions only.
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }

        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        public bool IsLinkNotFound
        {
            get { return _isLinkNotFound; }
            set { SetProperty(ref _isLinkNotFound, value); }
        }

        public bool IsLinkSearchAllowed
        {
            get { return _isLinkSearchAllowed; }
            set { SetProperty(ref _isLinkSearchAllowed, value); }
        }

        public bool ShowUpgradeIcon
        {
            get { return _show_upgrade_icon; }
            set { SetProperty(ref _show_upgrade_icon, value); }
        }

        public long GroupID
        {
            get { return _groupID; }
            set { SetProperty(ref _groupID, value); }
        }

        public string GroupName
        {
            get { return _groupName; }
            set { SetProperty(ref _groupName, value); }
        }

        public GroupContactFilter GroupContactFilter
        {
            get { return _group_contact_filter; }
            set { SetProperty(ref _group_contact_filter, value); }
        }

        public string SearchText
        {
            get { return _search_text; }
            set { SetProperty(ref _search_text, value); }
        }

        public string DateFrom_Date
        {
            get { return _date_from_date; }
            set { SetProperty(ref _date_from_date, value); }
        }

        public TimeSpan DateFrom_Time
        {
            get { return _date_from_time; }
            set { SetProperty(ref _date_from_time, value); }
        }

        public string DateTo_Date
        {
            get { return _date_to_date; }
            set { SetProperty(ref _date_to_date, value); }
        }

        public TimeSpan DateTo_Time
        {
            get { return _date_to_time; }
            set { SetProperty(ref _date_to_time, value); }
        }

        public ObservableCollection<LinkPreview> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        /// <summary>
        /// Sets the default search window, from one year ago at midnight to the current date and
        /// time of day, the same values Reset restores.
        /// </summary>
        public SearchLinkPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _canNavigate = true;
            _isLoading = true;

            DateTime dte = DateTime.Now;
            dte = dte.AddYears(-1);
            _date_from_date = dte.ToString("MM/dd/yyyy HH:mm:ss");
            
            _date_from_time = new TimeSpan(0, 0, 0);
            
            dte = DateTime.Now;
            _date_to_date = dte.ToString("MM/dd/yyyy HH:mm:ss");
            
            dte = DateTime.Now;
            _date_to_time = dte.TimeOfDay;

            _navigationService = navigationService;
            _pageDialogService = pageDialogService;

            api_service = new ValnoDorAPIService();
            cache_service = new ValnoDorAPIService(true);

            UpgradeDomainCommand = new DelegateCommand(UpgradeDomain);
            ResetCommand = new DelegateCommand(Reset);
            SearchCommand = new DelegateCommand(Search);
            ShowGroupContactFilterCommand = new DelegateCommand(ShowGroupContactFilter);
            ItemTappedCommand = new DelegateCommand<LinkPreview>(OpenLink);

            // Determine if link search is allowed and therefore, upgradable.
            IsLinkSearchAllowed = (Settings.PlanCode != Common.PlanCode_Free);

            // The upgrade icon shows only when link search is not allowed, the company's domain is
            // upgradable, and the user is an admin or owner.
            ShowUpgradeIcon = (!IsLinkSearchAllowed && Common.IsUpgradableDomain(Settings.CompanyCode) && (Settings.IsAdmin || Settings.IsOwner));

            // Loading stays true until OnNavigatedTo finishes or GetRecentLinks receives a
            // non-null response.
            IsLoading = true;
        }

        /// <summary>
        /// Opens the product web page in the system browser.
        /// </summary>
        private async void UpgradeDomain()
        {
            var target_url = Common.GetWebSiteProductURL();
            await Browser.OpenAsync(target_url, BrowserLaunchMode.SystemPreferred);
        }

        /// <summary>
        /// Restores the same defaults as the constructor, but through the properties so bound
        /// controls update; the group filter and Items are left as they are.
        /// </summary>
        private void Reset()
        {
            SearchText = string.Empty;

            DateTime dte = DateTime.Now;
            dte = dte.AddYears(-1);
            DateFrom_Date = dte.ToString("MM/dd/yyyy HH:mm:ss");

            DateFrom_Time = new TimeSpan(0, 0, 0);

            dte = DateTime.Now;
            DateTo_Date = dte.ToString("MM/dd/yyyy HH:mm:ss");

            dte = DateTime.Now;
            DateTo_Time = dte.TimeOfDay;
        }

        private async void Search()
        {
            // CanNavigate is cleared before navigating and set back to true in OnNavigatedTo,
            // which blocks repeated taps while the results page is opening.
            if (CanNavigate && _has_initialized)
            {
                CanNavigate = false;

                var criteria = new SearchLinkCriteria();
                // The criteria take the filter's own list, while the filter passed to the results
                // page gets a new list from ToList, so later edits to the live filter's list
                // object do not reach that copy.
                criteria.group_ids = GroupContactFilter.GroupIDs;
                criteria.search_text = SearchText;

                var group_contact_filter = new GroupContactFilter();
                group_contact_filter.GroupIDs = GroupContactFilter.GroupIDs.ToList();
                group_contact_filter.Description = GroupContactFilter.Description;

                // ParseExact needs the stored string in exactly that format; .Date drops its time
                // part and the TimeSpan is added. For example, a DateFrom_Date showing 14:30:00
                // with DateFrom_Time 00:00:00 yields midnight of that day before the
                // universal-time conversion.
                var date_from = Common.ConvertToUniversalDateTime(DateTime.ParseExact(DateFrom_Date, "MM/dd/yyyy HH:mm:ss", null).Date.Add(DateFrom_Time));
                var date_to = Common.ConvertToUniversalDateTime(DateTime.ParseExact(DateTo_Date, "MM/dd/yyyy HH:mm:ss", null).Date.Add(DateTo_Time));

                criteria.date_from = Common.ConvertToWCFDate(date_from);
                criteria.date_to = Common.ConvertToWCFDate(date_to);
                
                var navigationParams = new NavigationParameters();
                navigationParams.Add("SearchLinkCriteria", criteria);
                navigationParams.Add("GroupContactFilter", group_contact_filter);

                // With Prism's NavigateAsync overload this navigates non-modally and animated,
                // passing the criteria and the filter copy under the keys shown.
                await _navigationService.NavigateAsync(new Uri("SearchLinkResultPage", UriKind.Relative), navigationParams, false, true);
            }
        }

        /// <summary>
        /// Opens the tapped preview's Address in the system browser.
        /// </summary>
        private async void OpenLink(LinkPreview s)
        {
            var target_url = s.Address;
            await Browser.OpenAsync(target_url, BrowserLaunchMode.SystemPreferred);
        }

        /// <summary>
        /// Passes this view model's own GroupContactFilter instance, so changes made through it are
        /// visible when OnNavigatedTo later reads IsConfirmed and GroupIDs on return.
        /// </summary>
        private async void ShowGroupContactFilter()
        {
            var navigationParams = new NavigationParameters();
            navigationParams.Add("GroupContactFilter", GroupContactFilter);

            // Opens the selection page modally inside a navigation page and animated.
            await _navigationService.NavigateAsync(new Uri("CustomNavigationPage/GroupContactSelectionPage", UriKind.Relative), navigationParams, true, true);
        }

        /// <summary>
        /// Adds the current group ID and name to the outgoing parameters; any exception from adding
        /// them is ignored so leaving the page is never interrupted.
        /// </summary>
        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                // Set the variables to be restored on next call.
                parameters.Add("GroupID", this.GroupID);
                parameters.Add("GroupName", this.GroupName);
            }
            catch (Exception)
            {
            }
        }

        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                CanNavigate = true;

                // A tab change or any forward navigation takes the first-load path; a plain back
                // navigation only reloads when returning from the group filter.
                if (parameters.ContainsKey("TabbedPageChange") || (parameters.GetNavigationMode() != NavigationMode.Back))
                {
                    if (!_has_initialized)
                    {
                        if (parameters.ContainsKey("GroupID"))
                        {
                            // Both values are read only on the first load, so later parameters
                            // carrying a different group are ignored once initialized.
                            GroupID = (long)parameters.GetValue<long>("GroupID");
                        }

                        if (parameters.ContainsKey("GroupName"))
                        {
                            GroupName = (string)parameters.GetValue<string>("GroupName");
                        }

                        // A positive GroupID replaces the filter with that single group; with 0
                        // the default filter's GroupIDs are kept.
                        if (GroupID > 0)
                        {
                            GroupContactFilter.GroupIDs = new List<long>() { GroupID };
                            GroupContactFilter.Description = GroupName;
                        }

                        await GetRecentLinks(GroupContactFilter.GroupIDs);

                        _has_initialized = true;
                    }
                }
                else
                {
                    if (parameters.ContainsKey("BackFromGroupContactFilter"))
                    {
                        bool back_from_group_contact_filter = (bool)parameters.GetValue<bool>("BackFromGroupContactFilter");
                        // The reload happens only when the filter page reports a return and the
                        // filter was confirmed, so a cancelled selection keeps the current Items.
                        if (back_from_group_contact_filter && GroupContactFilter.IsConfirmed)
                        {
                            await GetRecentLinks(GroupContactFilter.GroupIDs);
                        }
                    }
                }

                // Reached on every path that does not throw, so the loading indicator clears even
                // when no reload was needed.
                IsLoading = false;
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }

        private async Task GetRecentLinks(List<long> group_ids)
        {
            try
            {
                var criteria = new SearchLinkCriteria();
                criteria.group_ids = group_ids;
                // Queries with only group IDs set (no text or dates), passing 1 and 10 as the last
                // two arguments.
                dynamic response = await api_service.SearchSiteLinks(criteria, 0, false, 1, 10);
                if (response != null)
                {
                    IsLoading = false;

                    // The response is expected to be JSON shaped as {"Result": {"Table": [rows]}};
                    // a missing key throws and goes to HandleCommonException.
                    var result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(response);
                    // Table is serialized back to JSON and deserialized again to turn the dynamic
                    // value into a list of row dictionaries.
                    var table = JsonConvert.DeserializeObject<List<Dictionary<string, dynamic>>>(JsonConvert.SerializeObject(result["Result"]["Table"]));

                    var items = new ObservableCollection<LinkPreview>();
                    // An empty table still replaces Items with an empty collection and sets
                    // IsLinkNotFound so the view can show its not-found state.
                    if (table.Count > 0)
                    {
                        IsLinkNotFound = false;

                        foreach (Dictionary<string, dynamic> row in table)
                        {
                            items.Add(new LinkPreview(row));
                        }
                    }
                    else
                    {
                        IsLinkNotFound = true;
                    }

                    // Replaces the whole collection rather than adding to it, so bindings see one
                    // property change per load.
                    Items = items;
                }
                else
                {
                    // A null response is treated as a lost session and logs the user out with an
                    // empty message.
                    Common.Logout(_navigationService, "");
                }
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }

        ~SearchLinkPageViewModel()
        {
        }
    }
}
