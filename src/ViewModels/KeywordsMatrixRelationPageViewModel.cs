/*
 * Drives a page that lists, for one chosen search key of a keywords matrix, how many relationships
 * each related document has, and lets the user sort, filter, chart and open those rows.
 * OnNavigatedTo takes the matrix and group from the navigation parameters, builds the key list
 * with an extra Total entry, and selects a key. The SelectedSearchKeyChanged command then runs
 * CountKeywordsMatrixRelationships, which refills the shared row state. _data_source holds the raw
 * rows, _ordered_data holds the current sort over them, and Items is what the page shows; sorting
 * and filtering each replace Items. CanNavigate stops a second navigation from starting while one
 * is already under way.
 */
using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.Views;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System.Collections.ObjectModel;

namespace ChatPointX.ViewModels
{
    public class KeywordsMatrixRelationPageViewModel : BindableBase, INavigatedAware
    {
        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        IEventAggregator _eventAggregator;

        protected ValnoDorAPIService api_service;
        protected ValnoDorAPIService cache_service;

        #region 属性public

        /// <summary>
        /// Starts true. GoToFileDetail and Cancel clear it when they start navigating. Cancel
        /// restores it after GoBackAsync, and OnNavigatedTo restores it when the page is shown
        /// again.
        /// </summary>
        private bool _canNavigate = true;
        public DelegateCommand CancelCommand { get; set; }
        public DelegateCommand PreviousCommand { get; set; }
        public DelegateCommand NextCommand { get; set; }
        public DelegateCommand ShowSortCommand { get; set; }
        public DelegateCommand ShowFilterCommand { get; set; }
        public DelegateCommand ApplyFilterCommand { get; set; }
        public DelegateCommand ShowChartCommand { get; set; }
        public DelegateCommand HideChartCommand { get; set; }
        public DelegateCommand SelectedSearchKeyChanged { get; set; }
        public DelegateCommand<object> ItemTappedCommand { get; set; }

        public bool CanNavigate { get => _canNavigate; set => SetProperty(ref _canNavigate, value); }
        #endregion

        #region 属性
        bool _isLoading;
        public bool IsLoading { get => _isLoading; set => SetProperty(ref _isLoading, value); }
        bool _isNavigatedTo;
        public bool IsNavigatedTo { get => _isNavigatedTo; set => SetProperty(ref _isNavigatedTo, value); }
        bool _isSelectingAll;
        public bool IsSelectingAll { get => _isSelectingAll; set => SetProperty(ref _isSelectingAll, value); }
        bool _isShowingFilter;
        public bool IsShowingFilter { get => _isShowingFilter; set => SetProperty(ref _isShowingFilter, value); }
        bool _isChartVisible;
        public bool IsChartVisible { get => _isChartVisible; set => SetProperty(ref _isChartVisible, value); }
        
        bool _iRecordNotFound;
        public bool IsRecordNotFound { get => _iRecordNotFound; set => SetProperty(ref _iRecordNotFound, value); }
        

        KeywordsMatrix _keywords_matrix;
        public KeywordsMatrix KeywordsMatrix { get => _keywords_matrix; set => SetProperty(ref _keywords_matrix, value); }
        string _document_filter = string.Empty;
        public string DocumentFilter { get => _document_filter; set => SetProperty(ref _document_filter, value); }
        string _key_filter = string.Empty;
        public string KeyFilter { get => _key_filter; set => SetProperty(ref _key_filter, value); }
        ChatGroup _group = new ChatGroup();
        public ChatGroup Group { get => _group; set => SetProperty(ref _group, value); }

        private SearchKey _selectedSearchKey;
        public SearchKey SelectedSearchKey
        {
            get { return _selectedSearchKey; }
            set { SetProperty(ref _selectedSearchKey, value); }
        }
        private ObservableCollection<SearchKey> _search_key_list;
        public ObservableCollection<SearchKey> SearchKeyList { get => _search_key_list; set => SetProperty(ref _search_key_list, value); }
        private int _selected_rows_count;
        public int SelectedRowsCount { get => _selected_rows_count; set => SetProperty(ref _selected_rows_count, value); }

        ObservableCollection<object> _items;
        public ObservableCollection<object> Items { get => _items; set => SetProperty(ref _items, value); }

        /// <summary>
        /// Converts the screen width from pixels to device-independent units; for example, 1080 px
        /// at density 2.75 gives about 392.7. ShowChart later replaces this value with a width
        /// based on the item count.
        /// </summary>
        double _chartWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
        public double ChartWidth { get => _chartWidth; set => SetProperty(ref _chartWidth, value); }
        /// <summary>
        /// Defaults to a no-op so that ShowChart can call it even when nothing else has been
        /// assigned.
        /// </summary>
        public Action<ObservableCollection<object>> ShowChartViewAction = Items => { };
        #endregion

        /// <summary>
        /// Holds anonymous rows with Name, Name2, Name3 and Count. They are typed as dynamic so
        /// that the sort and filter lambdas can read those properties at runtime.
        /// </summary>
        List<dynamic> _data_source = new List<dynamic>();

        /// <summary>
        /// A deferred LINQ ordering, so ApplyFilter walks the rows again in the current sort order
        /// each time it runs.
        /// </summary>
        IOrderedEnumerable<dynamic> _ordered_data;
        private string sort_key = string.Empty;
        private bool sort_asc = true;

        public KeywordsMatrixRelationPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
        IEventAggregator eventAggregator)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _eventAggregator = eventAggregator;

            api_service = new ValnoDorAPIService(false);
            cache_service = new ValnoDorAPIService(true);

            CancelCommand = new DelegateCommand(async () => await Cancel());
            PreviousCommand = new DelegateCommand(LoadPreviousSearchKey);
            NextCommand = new DelegateCommand(LoadNextSearchKey);
            ShowSortCommand = new DelegateCommand(ListSortOption);
            ShowFilterCommand = new DelegateCommand(ShowFilter);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);
            ShowChartCommand = new DelegateCommand(ShowChart);
            HideChartCommand = new DelegateCommand(HideChart);
            SelectedSearchKeyChanged = new DelegateCommand(CountKeywordsMatrixRelationships);
            // A row names a related document by its ID (Name); its details open when it is one of the matrix's documents.
            ItemTappedCommand = new DelegateCommand<object>(item => { var row = KeywordsMatrix.FirstOrDefault(x => x.Document.ID.ToString() == ((dynamic)item).Name); if (row != null) GoToFileDetail(row); });


            // Stays true until OnNavigatedTo has received the matrix and built the key list.
            IsLoading = true;
        }

        /// <summary>
        /// Steps back through SearchKeyList and wraps from the first entry to the last, which is
        /// the Total entry. With three keys plus Total, index 0 goes to index 3. A selected key
        /// that is not in the list gives IndexOf -1, so it also jumps to the last entry.
        /// </summary>
        void LoadPreviousSearchKey()
        {
            if (SelectedSearchKey != null)
            {
                int selectedIndex = SearchKeyList.IndexOf(SelectedSearchKey);
                if (selectedIndex > 0)
                {
                    SelectedSearchKey = SearchKeyList[selectedIndex - 1];
                }
                else
                {
                    SelectedSearchKey = SearchKeyList[SearchKeyList.Count - 1];
                }
            }
        }
        /// <summary>
        /// Steps forward and wraps from the last entry to index 0. A selected key that is not in
        /// the list gives IndexOf -1, which is below Count - 1, so it moves to index 0.
        /// </summary>
        void LoadNextSearchKey()
        {
            if (SelectedSearchKey != null)
            {
                int selectedIndex = SearchKeyList.IndexOf(SelectedSearchKey);
                if (selectedIndex < SearchKeyList.Count - 1)
                {
                    SelectedSearchKey = SearchKeyList[selectedIndex + 1];
                }
                else
                {
                    SelectedSearchKey = SearchKeyList[0];
                }
            }
        }

        /// <summary>
        /// Rebuilds every row from the matrix's counts, whose key is a triple of names, and always
        /// resets the order to Name ascending. Any earlier sort choice or filter is dropped. If an
        /// exception is thrown, the previous Items and IsRecordNotFound values stay as they were.
        /// </summary>
        private void CountKeywordsMatrixRelationships()
        {
            try
            {
                if (SelectedSearchKey != null && KeywordsMatrix != null)
                {
                    _data_source = new List<dynamic>();
                    // The ID -1 matches the Total entry that OnNavigatedTo appends to
                    // SearchKeyList.
                    bool display_all = SelectedSearchKey.ID == -1;//Total item

                    var rs = KeywordsMatrix.CountKeywordsMatrixRelationship(SelectedSearchKey, display_all);
                    foreach (var item in rs)
                    {
                        _data_source.Add(new
                        {
                            Name = item.Key.Item1,
                            Name2 = item.Key.Item2,
                            Name3 = item.Key.Item3,
                            Count = item.Value
                        });
                    }
                    _ordered_data = _data_source.OrderBy(x => x.Name);
                    Items = new ObservableCollection<object>(_ordered_data);
                    IsRecordNotFound = Items.Count == 0;
                }
            }catch (Exception)
            {
            }
            
        }

        /// <summary>
        /// Toggles the filter panel. Closing it empties both filter texts, so the panel reopens
        /// blank.
        /// </summary>
        private void ShowFilter()
        {
            IsShowingFilter = !IsShowingFilter;
            if (!IsShowingFilter)
            {
                DocumentFilter = KeyFilter = string.Empty;
            }
        }

        /// <summary>
        /// Filters the current sorted rows, so the chosen order is kept. A blank filter text lets
        /// every row through that test.
        /// </summary>
        void ApplyFilter()
        {
            var list = new ObservableCollection<object>();
            if (_ordered_data != null)
            {
                foreach (var item in _ordered_data)
                {
                    bool isSatisfied = string.IsNullOrWhiteSpace(DocumentFilter);
                    if (!isSatisfied)
                    {
                        // Matches DocumentFilter as a case-insensitive substring of Name.
                        if (!item.Name.Contains(DocumentFilter, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                    }
                    isSatisfied = string.IsNullOrWhiteSpace(KeyFilter);
                    if (!isSatisfied)
                    {
                        // Matches KeyFilter against the decimal text of Count, so "2" keeps counts
                        // 2, 12 and 20.
                        if (!item.Count.ToString().Contains(KeyFilter, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                    }
                    list.Add(item);
                }
            }
            // If no rows have been computed yet, the result is an empty list and IsRecordNotFound
            // becomes true.
            Items = list;
            IsRecordNotFound = Items.Count == 0;
        }

        /// <summary>
        /// Shows the sort choices in an action sheet. The quantity choices are offered only when a
        /// key is selected. The chosen label is identified by comparing strings with the same
        /// resource texts used to build the options.
        /// </summary>
        async void ListSortOption()
        {
            string asc_order_desc = string.Empty, desc_order_desc = string.Empty;
            string[] options = new string[] { AppResources.SortBy_Name_Asc, AppResources.SortBy_Name_Desc };
            if (SelectedSearchKey != null)
            {
                asc_order_desc = "(0-9)";
                desc_order_desc = "(9-0)";
                options = new string[] { AppResources.SortBy_Name_Asc, AppResources.SortBy_Name_Desc,
                    $"{AppResources.Quantity} {asc_order_desc}",
                    $"{AppResources.Quantity} {desc_order_desc}" };
            }

            var action = string.Empty;
            action = await _pageDialogService.DisplayActionSheetAsync(AppResources.Sort, AppResources.Cancel, null, options);

            if (action == AppResources.SortBy_Name_Asc)
            {
                sort_key = "Name";
                sort_asc = true;

                // Each branch re-sorts all of _data_source, so a filter applied before the sort no
                // longer limits Items.
                _ordered_data = _data_source.OrderBy(x => x.Name);
            }
            else if (action == AppResources.SortBy_Name_Desc)
            {
                sort_key = "Name";
                sort_asc = false;

                _ordered_data = _data_source.OrderByDescending(x => x.Name);
                
            }
            else if (SelectedSearchKey != null && action == ($"{AppResources.Quantity} {asc_order_desc}"))
            {
                sort_key = "Count";
                sort_asc = true;

                _ordered_data = _data_source.OrderBy(x => x.Count);
                
            }
            else if (SelectedSearchKey != null && action == ($"{AppResources.Quantity} {desc_order_desc}"))
            {
                sort_key = "Count";
                sort_asc = false;

                // For example, counts 3, 7 and 1 come out as 7, 3, 1.
                _ordered_data = _data_source.OrderByDescending(x => x.Count);
            }
            else return;

            Items = new ObservableCollection<object>(_ordered_data);
        }

        void ShowChart()
        {
            // So that columns won't squeeze together
            ChartWidth = (double)Items.Count * 40;
            IsChartVisible = true;
            ShowChartViewAction(Items);
        }

        public void HideChart()
        {
            IsChartVisible = false;
        }

        /// <summary>
        /// Opens the file detail page for the row's document, passed under the "Document" key.
        /// CanNavigate is not set back here; OnNavigatedTo restores it when the user returns to
        /// this page.
        /// </summary>
        async void GoToFileDetail(KeywordsMatrix.KeywordsMatrixRow s)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                var navigationParams = new NavigationParameters();
                navigationParams.Add("Document", s.Document);
               
                await _navigationService.NavigateAsync($"{nameof(FileDetailPage)}", navigationParams, useModalNavigation: false);
                
            }
        }

        /// <summary>
        /// Acts as a two-step back action. While the chart is shown, the first call only hides the
        /// chart; otherwise it navigates back.
        /// </summary>
        async Task Cancel()
        {
            if (IsChartVisible)
            {
                HideChart();
            }
            else if (CanNavigate)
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
                    // Runs even when GoBackAsync throws, so the back action keeps working after a
                    // failed navigation.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Writes the backing field directly, so no property-changed notification is raised.
        /// Publishes false to UpdateNavBarEvent when the page is left.
        /// </summary>
        async void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            _isNavigatedTo = false;
            _eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(false);
        }

        /// <summary>
        /// On back navigation, keeps the current matrix, key list and selection, and only publishes
        /// the nav-bar flag again. On other navigation, reads the matrix, group and optional
        /// selected key from the parameters.
        /// </summary>
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;
            _isNavigatedTo = true;

            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                // The flag is published only for a group with GroupID above zero that does not
                // permit search.
                if(Group != null && Group.GroupID > 0 && !Group.IsSearchPermitted)
                {
                    _eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(true);
                }
            }
            else
            {
                if (parameters.ContainsKey("KeywordsMatrix"))
                {
                    KeywordsMatrix = parameters.GetValue<KeywordsMatrix>("KeywordsMatrix");
                }

                if (parameters.ContainsKey("Group"))
                {
                    Group = parameters.GetValue<ChatGroup>("Group");

                }

                if (Group != null && Group.GroupID > 0 && !Group.IsSearchPermitted)
                {
                    _eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(true);
                }

                IsLoading = false;
                // Only relation-type keys are listed. The Total entry is appended after them, so
                // it always sits last and the list is never empty past this point.
                SearchKeyList = new ObservableCollection<SearchKey>(KeywordsMatrix.SearchKeyGroup.Where(x => x.IsRelationType));
                var defaultSearchKey = new SearchKey();
                defaultSearchKey.ID = -1;
                defaultSearchKey.Key = AppResources.Total;
                defaultSearchKey.Value = AppResources.Total;
                SearchKeyList.Add(defaultSearchKey);

                if (SearchKeyList.Count > 0)
                {
                    if (parameters.ContainsKey("SelectedSearchKey"))
                    {
                        // The key passed in may not be an item of SearchKeyList. In that case the
                        // previous and next commands fall back through their IndexOf -1 handling.
                        SelectedSearchKey = parameters.GetValue<SearchKey>("SelectedSearchKey");
                    }
                    else
                    {
                        // Choose the first one
                        SelectedSearchKey = SearchKeyList[0];
                    }
                }
            }
        }

        public void Destroy()
        {
        }

        ~KeywordsMatrixRelationPageViewModel()
        {
        }
    }
}
