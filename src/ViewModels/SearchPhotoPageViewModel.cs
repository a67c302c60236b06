/*
 * Backs a photo search page. On first arrival it loads the photo class list and the photo list for
 * the selected groups, each first from cache_service and then from api_service, and builds the
 * search hint list from the photo data. The user can type text, with hints that match the typed
 * prefix, or tap a class. Either way the page navigates to the result page with the criteria, a
 * copy of the hint list and a copy of the group filter. CanNavigate blocks repeat navigation until
 * OnNavigatedTo clears it. Returning from the group filter page reloads the photos if that filter
 * was confirmed.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using ChatPointX.Helpers;
using ChatPointX.Services;
using ChatPointX.Models;
using FFImageLoading.Helpers;
using ChatPointX.Views;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// IsActiveChanged is raised only through the IsActive setter. OnNavigatedTo and
    /// OnNavigatedFrom are implemented explicitly, so they are reachable only through
    /// INavigatedAware.
    /// </summary>
    public class SearchPhotoPageViewModel : BindableBase, INavigatedAware, IActiveAware
    {
        #region -- Private field declaration --

        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;
        /// <summary>
        /// Both services are built in the constructor and differ only by the boolean passed in.
        /// Each load asks cache_service first and api_service second, so the api_service result is
        /// the one that remains.
        /// </summary>
        protected ValnoDorAPIService api_service;
        protected ValnoDorAPIService cache_service;

        /// <summary>
        /// Search and SearchByClass set this to false just before navigating, and OnNavigatedTo
        /// sets it back to true. Further taps while a navigation is pending are ignored.
        /// </summary>
        private bool _canNavigate = true;
        /// <summary>
        /// Set only after LoadPhotoClass and ListPhoto have both completed in OnNavigatedTo. Until
        /// then both search commands do nothing, and once it is set the initial load is not
        /// repeated.
        /// </summary>
        private bool _has_initialized = false;
        private bool _isActive;
        private bool _isLoading = true;
        private bool _isRecordNotFound;
        private bool _isPhotoSearchAllowed = true;
        private bool _show_upgrade_icon;

        /// <summary>
        /// A value of 0 means no preselected group. Only a value above 0 seeds GroupContactFilter
        /// in OnNavigatedTo.
        /// </summary>
        private long _groupID = 0;
        private string _groupName = string.Empty;
        /// <summary>
        /// The same instance is passed to GroupContactSelectionPage. On return, OnNavigatedTo reads
        /// its IsConfirmed and GroupIDs.
        /// </summary>
        private GroupContactFilter _group_contact_filter = new GroupContactFilter();

        private string _search_text = string.Empty;
        private bool _isSearchExactMatch = true;

        private bool _showSearchHint = false;
        /// <summary>
        /// Starts at the same cap of 150 that the hint handlers apply.
        /// </summary>
        private int _searchHintListHeight = 150;

        /// <summary>
        /// Replaced as a whole each time UpdatePhotoItemList receives hint data. The hint handlers
        /// filter from it, and the search methods pass a copy of it on.
        /// </summary>
        protected List<string> search_hints_full_list = new List<string>();
        private ObservableCollection<string> _search_hint_items;
        private ObservableCollection<PhotoClass> _items;

        #endregion

        #region -- Public events --
        public event EventHandler IsActiveChanged;
        #endregion

        #region -- Public properties declaration --
        public DelegateCommand UpgradeDomainCommand { get; set; }
        public DelegateCommand ResetCommand { get; set; }
        public DelegateCommand SearchCommand { get; set; }
        public DelegateCommand ShowGroupContactFilterCommand { get; set; }
        public DelegateCommand<PhotoClass> ItemTappedCommand { get; set; }

        public DelegateCommand SearchTextEntryFocusedCommand { get; set; }
        public DelegateCommand SearchTextEntryUnfocusedCommand { get; set; }
        public DelegateCommand SearchTextEntryTextChangedCommand { get; set; }
        public DelegateCommand<string> SearchHintItemTappedCommand { get; set; }

        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }
        /// <summary>
        /// Passed to SetProperty as its callback, so the event fires only when IsActive actually
        /// changes value.
        /// </summary>
        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        public bool IsRecordNotFound
        {
            get { return _isRecordNotFound; }
            set { SetProperty(ref _isRecordNotFound, value); }
        }

        public bool IsPhotoSearchAllowed
        {
            get { return _isPhotoSearchAllowed; }
            set { SetProperty(ref _isPhotoSearchAllowed, value); }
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

        public bool IsSearchExactMatch
        {
            get { return _isSearchExactMatch; }
            set { SetProperty(ref _isSearchExactMatch, value); }
        }

        public bool ShowSearchHint
        {
            get { return _showSearchHint; }
            set { SetProperty(ref _showSearchHint, value); }
        }
        public int SearchHintListHeight
        {
            get { return _searchHintListHeight; }
            set { SetProperty(ref _searchHintListHeight, value); }
        }
        public ObservableCollection<string> SearchHintItems
        {
            get { return _search_hint_items; }
            set { SetProperty(ref _search_hint_items, value); }
        }


        public ObservableCollection<PhotoClass> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }
        #endregion


        #region -- Constructor --
        public SearchPhotoPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            this.api_service = new ValnoDorAPIService(false, "");
            this.cache_service = new ValnoDorAPIService(true, "");
      
            UpgradeDomainCommand = new DelegateCommand(UpgradeDomain);
            ResetCommand = new DelegateCommand(Reset);
            SearchCommand = new DelegateCommand(Search);
            ShowGroupContactFilterCommand = new DelegateCommand(ShowGroupContactFilter);

            ItemTappedCommand = new DelegateCommand<PhotoClass>(SearchByClass);

            SearchTextEntryFocusedCommand = new DelegateCommand(OnSearchTextEntryFocused);
            SearchTextEntryUnfocusedCommand = new DelegateCommand(OnSearchTextEntryUnfocused);
            SearchTextEntryTextChangedCommand = new DelegateCommand(OnSearchTextEntryTextChanged);
            SearchHintItemTappedCommand = new DelegateCommand<string>(OnSearchHintItemTapped);

            Items = new ObservableCollection<PhotoClass>();

            // Photo search is allowed only for the Pro and Enterprise plan codes. The upgrade icon
            // appears only when search is not allowed, the company domain is upgradable, and the
            // user is an admin or the owner.
            IsPhotoSearchAllowed = Settings.PlanCode == Common.PlanCode_Pro || Settings.PlanCode == Common.PlanCode_Enterprise;
            ShowUpgradeIcon = !IsPhotoSearchAllowed && Common.IsUpgradableDomain(Settings.CompanyCode) && (Settings.IsAdmin || Settings.IsOwner);

            IsLoading = true;
        }
        #endregion


        #region -- Private helper methods --
        

        private async void UpgradeDomain()
        {
            await Browser.OpenAsync(Common.GetWebSiteProductProURL(), BrowserLaunchMode.SystemPreferred);
        }

        /// <summary>
        /// Sets IsSearchExactMatch to false, not back to its initial value of true.
        /// </summary>
        private void Reset()
        {
            this.SearchText = String.Empty;
            this.IsSearchExactMatch = false;
        }

        private async void Search()
        {
            // Blank or whitespace-only text does nothing, as do calls made before initialization
            // finishes or while a navigation is already pending.
            if (this.CanNavigate && this._has_initialized && !string.IsNullOrWhiteSpace(this.SearchText))
            {
                this.CanNavigate = false;

                SearchPhotoCriteria criteria = new SearchPhotoCriteria();
                // criteria.group_ids points at the same list as the filter. The filter passed
                // alongside it gets a ToList copy, so the result page holds a snapshot of it.
                criteria.group_ids = GroupContactFilter.GroupIDs;
                criteria.search_text = this.SearchText;
                criteria.search_text_exact_match = this.IsSearchExactMatch;

                GroupContactFilter group_contact_filter = new GroupContactFilter();
                group_contact_filter.GroupIDs = GroupContactFilter.GroupIDs.ToList();
                group_contact_filter.Description = GroupContactFilter.Description;

                NavigationParameters new_parameters = new NavigationParameters();
                new_parameters.Add("SearchPhotoCriteria", criteria);
                // The hint list is copied, so a later rebuild here does not change what the result
                // page received.
                new_parameters.Add("SearchPhotoHintList", this.search_hints_full_list.ToList());
                new_parameters.Add("GroupContactFilter", group_contact_filter);
                // The final false requests non-modal navigation. CanNavigate stays false until
                // OnNavigatedTo runs on return.
                await _navigationService.NavigateAsync(new Uri("SearchPhotoResultPage", UriKind.Relative), new_parameters, false);
            }
        }


        /// <summary>
        /// Searches only by the tapped item's ClassName plus the current group ids. Typed text and
        /// the exact-match flag are ignored, and there is no blank-text check as in Search.
        /// </summary>
        private async void SearchByClass(PhotoClass s)
        {
            if (this.CanNavigate && this._has_initialized)
            {
                this.CanNavigate = false;

                SearchPhotoCriteria criteria = new SearchPhotoCriteria();
                criteria.group_ids = GroupContactFilter.GroupIDs;
                criteria.class_name = s.ClassName;

                GroupContactFilter group_contact_filter = new GroupContactFilter();
                group_contact_filter.GroupIDs = GroupContactFilter.GroupIDs.ToList();
                group_contact_filter.Description = GroupContactFilter.Description;

                NavigationParameters new_parameters = new NavigationParameters();
                new_parameters.Add("SearchPhotoCriteria", criteria);
                new_parameters.Add("SearchPhotoHintList", this.search_hints_full_list.ToList());
                new_parameters.Add("GroupContactFilter", group_contact_filter);

                await _navigationService.NavigateAsync(new Uri("SearchPhotoResultPage", UriKind.Relative), new_parameters, false);
            }
        }


        /// <summary>
        /// Shows hints whose start matches the typed text, ignoring case. For example, with hints
        /// Cat, car and Dog and the text "ca", the list shows Cat and car, and its height is 40 × 2
        /// = 80. Five matches would give 200, which is capped to 150. No matches hide the list and
        /// set the height to 0.
        /// </summary>
        private void OnSearchTextEntryFocused()
        {
            // With blank text the whole hint list is used unfiltered.
            List<string> hints = this.search_hints_full_list;

            if (!string.IsNullOrWhiteSpace(this.SearchText))
            {
                hints = this.search_hints_full_list.FindAll(s => s.StartsWith(this.SearchText, StringComparison.OrdinalIgnoreCase));
            }

            this.SearchHintItems = new ObservableCollection<string>(hints);
            this.ShowSearchHint = this.SearchHintItems.Count > 0;
            this.SearchHintListHeight = Math.Min(40 * this.SearchHintItems.Count, 150);
        }


        private void OnSearchTextEntryUnfocused()
        {
            this.ShowSearchHint = false;
        }


        /// <summary>
        /// Same filtering and sizing as OnSearchTextEntryFocused, rerun on every text change, so
        /// the visible hints follow what the user types.
        /// </summary>
        private void OnSearchTextEntryTextChanged()
        {
            List<string> hints = this.search_hints_full_list;

            if (!string.IsNullOrWhiteSpace(this.SearchText))
            {
                hints = this.search_hints_full_list.FindAll(s => s.StartsWith(this.SearchText, StringComparison.OrdinalIgnoreCase));
            }

            this.SearchHintItems = new ObservableCollection<string>(hints);
            this.ShowSearchHint = this.SearchHintItems.Count > 0;
            this.SearchHintListHeight = Math.Min(40 * this.SearchHintItems.Count, 150);
        }


        /// <summary>
        /// Only replaces SearchText. Hiding the hint list happens when the entry loses focus,
        /// through OnSearchTextEntryUnfocused.
        /// </summary>
        private void OnSearchHintItemTapped(string s)
        {
            this.SearchText = s;
        }


        /// <summary>
        /// Opens the group selection page modally inside CustomNavigationPage, passing this view
        /// model's own filter instance rather than a copy.
        /// </summary>
        private async void ShowGroupContactFilter()
        {
            NavigationParameters new_parameters = new NavigationParameters();
            new_parameters.Add("GroupContactFilter", this.GroupContactFilter);
            await _navigationService.NavigateAsync(new Uri("CustomNavigationPage/GroupContactSelectionPage", UriKind.Relative), new_parameters, true);
        }

        private async Task LoadPhotoClass()
        {
            //cache for faster loading
            try
            {
                // Any failure reading from cache_service is swallowed, so the api_service call
                // below still runs.
                dynamic photo_class_list_src = await this.cache_service.GetPhotoClassList();
                this.UpdatePhotoClassList(photo_class_list_src);
            }
            catch (Exception e)
            {
            }

            try
            {
                dynamic photo_class_list_src = await this.api_service.GetPhotoClassList();

                // A null result from api_service triggers Logout. A null result from cache_service
                // only clears the dictionary, through UpdatePhotoClassList.
                if (photo_class_list_src != null)
                {
                    this.UpdatePhotoClassList(photo_class_list_src);
                }
                else
                {
                    Common.Logout(_navigationService);
                }
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }

        /// <summary>
        /// Clears the shared Common.Photo_Class_Dictionary first, so null input leaves it empty.
        /// The JSON must have the shape {"Result":{"Table":[...]}} with string values. A row
        /// without "id" throws a KeyNotFoundException, which LoadPhotoClass catches.
        /// </summary>
        private void UpdatePhotoClassList(string photo_class_list_src)
        {
            Common.Photo_Class_Dictionary.Clear();

            if (photo_class_list_src != null)
            {
                var photo_class_list = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, string>>>>>(photo_class_list_src)["Result"]["Table"];

                foreach (Dictionary<string, string> item in photo_class_list)
                {
                    // When ids repeat, the first row wins. Later rows with the same id are skipped
                    // instead of making Add throw.
                    if (!Common.Photo_Class_Dictionary.ContainsKey(item["id"]))
                    {
                        Common.Photo_Class_Dictionary.Add(item["id"], item);
                    }
                }
            }
        }

        /// <summary>
        /// Each pass fetches the hints before the photos. For the api_service pass, both results
        /// must be non-null, or the user is logged out.
        /// </summary>
        private async Task ListPhoto(List<long> group_ids)
        {
            string lang_code = Common.GetCurrentLanguageCode();

            //cache for faster loading
            try
            {
                dynamic list_photo_search_hint_src = await this.cache_service.ListPhotoSearchHint(group_ids, false);
                dynamic list_photo_src = await this.cache_service.ListPhoto(group_ids, false);
                // Filling the page from cache_service first gives quick content. The api_service
                // pass below then replaces Items and the hints.
                this.UpdatePhotoItemList(list_photo_src, list_photo_search_hint_src, lang_code);
            }
            catch (Exception e)
            {
            }

            //actual call API
            try
            {
                dynamic list_photo_search_hint_src = await this.api_service.ListPhotoSearchHint(group_ids, false);
                dynamic list_photo_src = await this.api_service.ListPhoto(group_ids, false);

                if (list_photo_src != null && list_photo_search_hint_src != null)
                {
                    this.UpdatePhotoItemList(list_photo_src, list_photo_search_hint_src, lang_code);
                }
                else
                {
                    Common.Logout(_navigationService);
                }
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }


        /// <summary>
        /// A null photo source still replaces Items with an empty collection and sets
        /// IsRecordNotFound. A null hint source leaves the previous hint list untouched.
        /// </summary>
        private void UpdatePhotoItemList(string list_photo_src, string list_photo_search_hint_src, string lang_code)
        {
            ObservableCollection<PhotoClass> items = new ObservableCollection<PhotoClass>();

            if (list_photo_src != null)
            {
                var photo_list = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(list_photo_src)["Result"]["Table"];

                foreach (Dictionary<string, object> item in photo_list)
                {
                    // Each row becomes a PhotoClass built with the current language code.
                    PhotoClass p = new PhotoClass(item, lang_code);
                    items.Add(p);
                }
            }

            if (list_photo_search_hint_src != null)
            {
                var hint_list = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(list_photo_search_hint_src);

                search_hints_full_list.Clear();

                // Keyed by English class name, so hints come out in alphabetical order of their
                // English names. Two rows with the same English name make Add throw, and ListPhoto
                // catches the exception.
                var sorted_hint_list = new SortedDictionary<string, List<string>>();
                foreach (Dictionary<string,object> item in hint_list["Result"]["Table"])
                {
                    string en_us = Common.GetLocalizedPhotoClass(Convert.ToString(item["class_name"]), "en");
                    string current_lang = Common.GetLocalizedPhotoClass(Convert.ToString(item["class_name"]), lang_code);
                    sorted_hint_list.Add(en_us, new List<string>() { en_us, current_lang });
                }

                // Flattens each entry's English and localized names in key order, then drops
                // repeats. For example, dog → [Dog, Hund] and cat → [Cat, Katze] give Cat, Katze,
                // Dog, Hund. When the language is English, [Cat, Cat] becomes a single Cat.
                search_hints_full_list = sorted_hint_list.SelectMany(d => d.Value).Distinct().ToList();
            }

            // Items is replaced rather than modified in place, so each load raises one property
            // change.
            this.Items = items;
            this.IsRecordNotFound = this.Items.Count == 0;
        }
        #endregion


        #region -- Overrides --
        /// <summary>
        /// On a back navigation that is not a tab change, photos are reloaded only when returning
        /// from the group filter with its flag set and the filter confirmed. Every other arrival
        /// runs the one-time initialization, guarded by _has_initialized.
        /// </summary>
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Cleared on every arrival, which re-enables the search commands after returning
                // from the result page.
                CanNavigate = true;

                if (!parameters.ContainsKey("TabbedPageChange") && parameters.GetNavigationMode() == NavigationMode.Back)
                {
                    if (parameters.ContainsKey("BackFromGroupContactFilter") && parameters.GetValue<bool>("BackFromGroupContactFilter"))
                    {
                        if (this.GroupContactFilter.IsConfirmed)
                        {
                            await ListPhoto(GroupContactFilter.GroupIDs);
                        }
                    }
                }
                else
                {
                    if (!_has_initialized)
                    {
                        if (parameters.ContainsKey("GroupID"))
                        {
                            this.GroupID = parameters.GetValue<long>("GroupID");
                        }

                        if (parameters.ContainsKey("GroupName"))
                        {
                            this.GroupName = parameters.GetValue<string>("GroupName");
                        }

                        // A positive GroupID limits the initial filter to that single group, and
                        // the group name is used as its description.
                        if (this.GroupID > 0)
                        {
                            this.GroupContactFilter.GroupIDs = new List<long>() { this.GroupID };
                            this.GroupContactFilter.Description = this.GroupName;
                        }

                        await LoadPhotoClass();
                        await ListPhoto(GroupContactFilter.GroupIDs);
                        // LoadPhotoClass and ListPhoto catch their own exceptions, so
                        // initialization is marked done even if loading failed.
                        _has_initialized = true;
                    }
                }

                // Reached on every path except an exception thrown in this method. In that case
                // IsLoading stays true and the exception is handed to HandleCommonException.
                this.IsLoading = false;
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }


        /// <summary>
        /// Adds the current GroupID and GroupName to the outgoing parameters so the next page can
        /// read them. Any exception raised here is ignored.
        /// </summary>
        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                parameters.Add("GroupID", this.GroupID);
                parameters.Add("GroupName", this.GroupName);
            }
            catch (Exception e)
            {
            }
        }

        #endregion
    }


}
