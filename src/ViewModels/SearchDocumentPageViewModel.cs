/*
 * Holds the state of the document search form and turns it into searches. Search and SearchAgain
 * build a SearchDocumentHistory from the form, and NavigateToResult converts it into a
 * SearchCriteria plus a separate GroupContactFilter for SearchDocumentResultPage. Recent and saved
 * searches share SearchHistoryItems; every change rewrites the whole list as JSON in Preferences,
 * under a key per company and user. OnNavigatedTo loads that list and applies any start-up group
 * once, and _has_initialized keeps searches and saves from running before then. CanNavigate blocks
 * repeated taps while a navigation is pending.
 */
using ChatPointX.Helpers;
using ChatPointX.Models;
using Newtonsoft.Json;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// The document search tab: the text of a file's name, only my files, file types and upload
    /// times, and the group or contact filter; SearchDocumentResultPage runs it. Each search is kept
    /// as a recent search, and a recent one can be saved (renamed); both are kept on the phone per
    /// account, and a tap on one runs it again.
    /// </summary>
    public class SearchDocumentPageViewModel : BindableBase, INavigatedAware, IActiveAware
    {
        /// <summary>
        /// Applies to recent searches only; saved searches have no limit.
        /// </summary>
        const int RECENT_SEARCH_LIMIT = 10;

        INavigationService _navigationService;
        IPageDialogService _pageDialogService;

        public DelegateCommand ResetCommand { get; set; }
        public DelegateCommand SearchCommand { get; set; }
        public DelegateCommand SaveSearchCommand { get; set; }
        public DelegateCommand ShowGroupContactFilterCommand { get; set; }
        public DelegateCommand ShowSearchHistoryCommand { get; set; }
        public DelegateCommand ShowFileContentHelpCommand { get; set; }
        public DelegateCommand HideFileContentHelpCommand { get; set; }
        public DelegateCommand<Selectable<KeyValueItem>> FileTypeItemTappedCommand { get; set; }
        public DelegateCommand<Selectable<KeyValueItem>> UploadTimeItemTappedCommand { get; set; }
        public DelegateCommand<SearchDocumentHistory> SearchHistoryItemTappedCommand { get; set; }
        public DelegateCommand<SearchDocumentHistory> RenameSearchHistoryCommand { get; set; }
        public DelegateCommand<SearchDocumentHistory> UpdateSearchHistoryCommand { get; set; }
        public DelegateCommand<SearchDocumentHistory> DeleteSearchHistoryCommand { get; set; }

        /// <summary>
        /// Set after the stored history is loaded. Saving before then would write a list without
        /// the stored entries over them, so Search, SearchAgain and SaveSearch wait for it.
        /// </summary>
        bool _has_initialized;

        /// <summary>
        /// Cleared when a search starts navigating and set again by OnNavigatedTo on the next
        /// arrival, or by the catch blocks if navigation throws.
        /// </summary>
        bool _canNavigate = true;
        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            // The callback runs only when the value really changes, so IsActiveChanged is not
            // raised for repeated sets of the same value.
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }

        public event EventHandler IsActiveChanged;
        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        long _groupID;
        public long GroupID
        {
            get { return _groupID; }
            set { SetProperty(ref _groupID, value); }
        }

        string _groupName = string.Empty;
        public string GroupName
        {
            get { return _groupName; }
            set { SetProperty(ref _groupName, value); }
        }

        /// <summary>
        /// Edited in place by SearchAgain and OnNavigatedTo, and passed as this same instance to
        /// the group and contact selection page.
        /// </summary>
        GroupContactFilter _group_contact_filter = new GroupContactFilter();
        public GroupContactFilter GroupContactFilter
        {
            get { return _group_contact_filter; }
            set { SetProperty(ref _group_contact_filter, value); }
        }

        string _search_text = string.Empty;
        public string SearchText
        {
            get { return _search_text; }
            set { SetProperty(ref _search_text, value); }
        }

        bool _own_by_me;
        public bool OwnByMe
        {
            get { return _own_by_me; }
            set { SetProperty(ref _own_by_me, value); }
        }

        ObservableCollection<Selectable<KeyValueItem>> _file_type_items;
        public ObservableCollection<Selectable<KeyValueItem>> FileTypeItems
        {
            get { return _file_type_items; }
            set { SetProperty(ref _file_type_items, value); }
        }

        ObservableCollection<Selectable<KeyValueItem>> _upload_time_items;
        public ObservableCollection<Selectable<KeyValueItem>> UploadTimeItems
        {
            get { return _upload_time_items; }
            set { SetProperty(ref _upload_time_items, value); }
        }

        ObservableCollection<SearchDocumentHistory> _search_history_items = new ObservableCollection<SearchDocumentHistory>();
        public ObservableCollection<SearchDocumentHistory> SearchHistoryItems
        {
            get { return _search_history_items; }
            set { SetProperty(ref _search_history_items, value); }
        }

        bool _isSearchHistoryVisible;
        public bool IsSearchHistoryVisible
        {
            get { return _isSearchHistoryVisible; }
            set { SetProperty(ref _isSearchHistoryVisible, value); }
        }

        bool _isFileContentHelpVisible;
        public bool IsFileContentHelpVisible
        {
            get { return _isFileContentHelpVisible; }
            set { SetProperty(ref _isFileContentHelpVisible, value); }
        }

        /// <summary>
        /// Width in device-independent units minus 100. For example, 1080 px at density 2.625 gives
        /// about 411.4, so the width is 311.4.
        /// </summary>
        public double SwipeDescriptionWidth => DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density - 100;

        public SearchDocumentPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;

            ResetCommand = new DelegateCommand(Reset);
            SearchCommand = new DelegateCommand(Search);
            SaveSearchCommand = new DelegateCommand(SaveSearch);
            ShowGroupContactFilterCommand = new DelegateCommand(ShowGroupContactFilter);
            ShowSearchHistoryCommand = new DelegateCommand(ToggleSearchHistory);
            ShowFileContentHelpCommand = new DelegateCommand(() => IsFileContentHelpVisible = true);
            HideFileContentHelpCommand = new DelegateCommand(HideFileContentHelp);
            // Each tap flips one item, so any number of file types or upload times can be selected
            // together.
            FileTypeItemTappedCommand = new DelegateCommand<Selectable<KeyValueItem>>(s => s.Selected = !s.Selected);
            UploadTimeItemTappedCommand = new DelegateCommand<Selectable<KeyValueItem>>(s => s.Selected = !s.Selected);
            SearchHistoryItemTappedCommand = new DelegateCommand<SearchDocumentHistory>(SearchAgain);
            // Puts the item into rename mode; SearchAgain ignores taps on an item while it is
            // being renamed.
            RenameSearchHistoryCommand = new DelegateCommand<SearchDocumentHistory>(s => s.IsRenaming = true);
            UpdateSearchHistoryCommand = new DelegateCommand<SearchDocumentHistory>(UpdateSearchHistory);
            DeleteSearchHistoryCommand = new DelegateCommand<SearchDocumentHistory>(DeleteSearchHistory);

            // The keys are resource keys. They are translated only for display, and the
            // untranslated key is what goes into FileTypes and the criteria.
            FileTypeItems = new ObservableCollection<Selectable<KeyValueItem>>(
                new[] { "Note", "FileType_PDF", "FileType_MicrosoftWord", "FileType_MicrosoftExcel", "FileType_MicrosoftPowerPoint", "FileType_TextDocument",
                    "FileType_Email", "FileType_Image", "FileType_Audio", "FileType_Video", "FileType_Archive" }
                .Select(key => new Selectable<KeyValueItem>(new KeyValueItem(key, Translate(key)))));
            // The key of an upload time is how many days back it reaches.
            UploadTimeItems = new ObservableCollection<Selectable<KeyValueItem>>(
                new[] { ("1", "UploadTime_Today"), ("7", "UploadTime_Last7Days"), ("30", "UploadTime_Last30Days"), ("365", "UploadTime_LastYear") }
                .Select(x => new Selectable<KeyValueItem>(new KeyValueItem(x.Item1, Translate(x.Item2)))));
        }

        /// <summary>
        /// Resolves a resource key through TranslateExtension without a service provider, so the
        /// text can be looked up from code.
        /// </summary>
        static string Translate(string key) => (string)new TranslateExtension { Text = key }.ProvideValue(null);

        public void ToggleSearchHistory()
        {
            IsSearchHistoryVisible = !IsSearchHistoryVisible;
        }

        public void HideFileContentHelp()
        {
            IsFileContentHelpVisible = false;
        }

        /// <summary>Clears the text, my files only, file types and upload times; the group filter stays.</summary>
        void Reset()
        {
            SearchText = string.Empty;
            OwnByMe = false;
            foreach (var s in FileTypeItems.Concat(UploadTimeItems)) s.Selected = false;
            // No history entry stays marked as loaded once the form no longer matches it.
            foreach (var h in SearchHistoryItems) h.IsLoaded = false;
        }

        /// <summary>The search as the page holds it now.</summary>
        SearchDocumentHistory CurrentSearch() => new SearchDocumentHistory
        {
            SearchText = SearchText,
            OwnByMe = OwnByMe,
            FileTypes = FileTypeItems.Where(x => x.Selected).Select(x => x.Data.Key).ToList(),
            UploadTimes = UploadTimeItems.Where(x => x.Selected).Select(x => x.Data.Key).ToList(),
            GroupContactFilterGroupIDs = GroupContactFilter.GroupIDs.ToList(),
            GroupContactFilterDescription = GroupContactFilter.Description,
            SearchDocumentKeySelectorKeys = new List<(string, long, string, string, string, string)>(),
        };

        /// <summary>
        /// Builds the search from a snapshot of the form, with its lists copied, so later taps do
        /// not change the stored entry.
        /// </summary>
        async void Search()
        {
            if (CanNavigate && _has_initialized)
            {
                // Cleared before navigating, so a second tap is ignored until this page is shown
                // again.
                CanNavigate = false;
                try
                {
                    var history = CurrentSearch();
                    // Recorded and saved before navigating, so the search stays in the history
                    // even if navigation fails.
                    AddRecentSearch(history);
                    await NavigateToResult(history);
                }
                catch (Exception ex)
                {
                    CanNavigate = true;
                    Common.HandleCommonException(ex, _pageDialogService);
                }
            }
        }

        /// <summary>Loads a recent or saved search into the page and runs it again.</summary>
        async void SearchAgain(SearchDocumentHistory s)
        {
            // A tap on an item being renamed is meant for its name editor, so it does not run the
            // search.
            if (!CanNavigate || !_has_initialized || s.IsRenaming) return;
            CanNavigate = false;
            try
            {
                SearchText = s.SearchText ?? string.Empty;
                OwnByMe = s.OwnByMe;
                // Stored keys that no longer match any item are ignored; items whose keys are not
                // stored are deselected.
                foreach (var x in FileTypeItems) x.Selected = s.FileTypes.Contains(x.Data.Key);
                foreach (var x in UploadTimeItems) x.Selected = s.UploadTimes.Contains(x.Data.Key);
                GroupContactFilter.GroupIDs = s.GroupContactFilterGroupIDs.ToList();
                GroupContactFilter.Description = s.GroupContactFilterDescription;
                // The filter object is changed in place, so SetProperty would not see a change;
                // the notification is raised by hand so bindings re-read it.
                RaisePropertyChanged(nameof(GroupContactFilter));
                // Marks only the tapped entry as loaded. Unlike Search, it is not added to the
                // recent list again, so the order of the list does not change.
                foreach (var h in SearchHistoryItems) h.IsLoaded = h == s;
                IsSearchHistoryVisible = false;
                await NavigateToResult(s);
            }
            catch (Exception ex)
            {
                CanNavigate = true;
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        async System.Threading.Tasks.Task NavigateToResult(SearchDocumentHistory s)
        {
            var criteria = new SearchCriteria();
            // Copies the lists so the criteria cannot change the history entry they came from.
            criteria.group_ids = s.GroupContactFilterGroupIDs.ToList();
            criteria.search_text = s.SearchText ?? string.Empty;
            criteria.file_types = s.FileTypes.ToList();
            if (s.OwnByMe)
            {
                // My files only becomes a filter on the signed-in user's id, converted to a
                // number.
                criteria.uploadby_id = Convert.ToInt64(Settings.UserID);
            }
            // Upload times add up: the widest chosen reaches furthest back.
            if (s.UploadTimes.Count > 0)
            {
                // For example, with "7" and "30" chosen, days is 30 and date_from is today minus
                // 29 days, counting today as the first day. "1" alone starts from today.
                var days = s.UploadTimes.Max(x => Convert.ToInt32(x));
                criteria.date_from = Common.ConvertToWCFDate(Common.ConvertToUniversalDateTime(DateTime.Today.AddDays(1 - days)));
            }

            // A separate filter object, so the result page gets its own copy instead of this
            // page's GroupContactFilter.
            var group_contact_filter = new GroupContactFilter();
            group_contact_filter.GroupIDs = s.GroupContactFilterGroupIDs.ToList();
            group_contact_filter.Description = s.GroupContactFilterDescription;

            var parameters = new NavigationParameters();
            parameters.Add("SearchCriteria", criteria);
            parameters.Add("GroupContactFilter", group_contact_filter);
            await _navigationService.NavigateAsync(new Uri("SearchDocumentResultPage", UriKind.Relative), parameters, false, true);
        }

        /// <summary>
        /// A new search goes to the top of the recent ones, as "Recent n"; the same search made
        /// again replaces its older copy. Only the latest ten recent ones are kept; saved ones stay.
        /// </summary>
        void AddRecentSearch(SearchDocumentHistory history)
        {
            // An earlier recent search with the same Description and OwnByMe is removed, so
            // repeating a search moves it to the top. Saved searches are never matched.
            var same = SearchHistoryItems.FirstOrDefault(h => !h.IsSavedSearch && h.Description == history.Description && h.OwnByMe == history.OwnByMe);
            if (same != null) SearchHistoryItems.Remove(same);
            // Numbered from the recent entries left after that removal: with 3 of them the new one
            // is "Recent 4". Numbers can repeat once entries are trimmed or deleted.
            history.Name = i18n.AppResources.Recent + " " + (SearchHistoryItems.Count(h => !h.IsSavedSearch) + 1);
            SearchHistoryItems.Insert(0, history);
            // After the insert, the eleventh and later recent entries, the oldest ones, are
            // dropped. Saved entries do not count toward the limit and are never dropped here.
            foreach (var old in SearchHistoryItems.Where(h => !h.IsSavedSearch).Skip(RECENT_SEARCH_LIMIT).ToList())
                SearchHistoryItems.Remove(old);
            foreach (var h in SearchHistoryItems) h.IsLoaded = h == history;
            SaveSearchHistory();
        }

        /// <summary>Keeps the search the page holds as a saved search, at the top of the list, to be renamed.</summary>
        void SaveSearch()
        {
            if (!_has_initialized) return;
            var saved = CurrentSearch();
            saved.IsSavedSearch = true;
            // Numbered from the saved entries: with 2 saved the new one is "Search 3". The same
            // search can be saved more than once.
            saved.Name = i18n.AppResources.Search + " " + (SearchHistoryItems.Count(h => h.IsSavedSearch) + 1);
            SearchHistoryItems.Insert(0, saved);
            // Opens the list so the new saved entry can be seen and renamed.
            IsSearchHistoryVisible = true;
            SaveSearchHistory();
        }

        /// <summary>Ends a rename: the saved search keeps its new name.</summary>
        void UpdateSearchHistory(SearchDocumentHistory s)
        {
            // A blank name is ignored and the entry stays in rename mode, keeping its old stored
            // name.
            if (string.IsNullOrWhiteSpace(s.Name)) return;
            s.Name = s.Name.Trim();
            s.IsRenaming = false;
            SaveSearchHistory();
        }

        void DeleteSearchHistory(SearchDocumentHistory s)
        {
            SearchHistoryItems.Remove(s);
            SaveSearchHistory();
        }

        /// <summary>
        /// One key per company code and user id, so accounts on the same phone keep separate
        /// histories.
        /// </summary>
        string SearchHistoryKey => $"SearchDocumentHistory_{Settings.CompanyCode}_{Settings.UserID}";

        void SaveSearchHistory()
        {
            Preferences.Set(SearchHistoryKey, JsonConvert.SerializeObject(SearchHistoryItems.ToList()));
        }

        void LoadSearchHistory()
        {
            var saved = Preferences.Get(SearchHistoryKey, string.Empty);
            // An empty stored value means nothing has been saved yet, so the list starts empty.
            SearchHistoryItems = string.IsNullOrEmpty(saved)
                ? new ObservableCollection<SearchDocumentHistory>()
                : new ObservableCollection<SearchDocumentHistory>(JsonConvert.DeserializeObject<List<SearchDocumentHistory>>(saved));
        }

        async void ShowGroupContactFilter()
        {
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add("GroupContactFilter", GroupContactFilter);

            // Opens the selection page modally inside a CustomNavigationPage.
            await _navigationService.NavigateAsync(new Uri("CustomNavigationPage/GroupContactSelectionPage", UriKind.Relative), navigationParameters, useModalNavigation: true);
        }

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                // Passes the current group on to the tab or page being navigated to.
                parameters.Add("GroupID", GroupID);
                parameters.Add("GroupName", GroupName);
            }
            catch (Exception)
            {
            }
        }

        void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Every arrival, including a return from the result page, allows navigation again.
                CanNavigate = true;

                // The start-up parameters are read once, on forward navigation or a tab change.
                if (parameters.ContainsKey("TabbedPageChange") || parameters.GetNavigationMode() != NavigationMode.Back)
                {
                    // Only the first qualifying arrival reads the group and loads the history;
                    // later tab changes keep the form as it is.
                    if (!_has_initialized)
                    {
                        if (parameters.ContainsKey("GroupID"))
                        {
                            GroupID = parameters.GetValue<long>("GroupID");
                        }

                        if (parameters.ContainsKey("GroupName"))
                        {
                            GroupName = parameters.GetValue<string>("GroupName");
                        }

                        // A passed group preselects the filter with that single group.
                        if (GroupID > 0)
                        {
                            // Replaces any filter already set with the single group that was
                            // passed in.
                            GroupContactFilter.GroupIDs = new List<long>() { GroupID };
                            GroupContactFilter.Description = GroupName;
                        }

                        LoadSearchHistory();
                        _has_initialized = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        ~SearchDocumentPageViewModel()
        {
        }
    }
}
