/*
 * Backs a page that shows a matrix of documents against the search-key values of one search-key
 * group, and lets the user edit, select, sort, filter and total those values. On first arrival it
 * reads optional group, folder and document restrictions, loads saved math expressions, then loads
 * search-key groups, and the SelectedSearchKeyGroupChanged and SelectedSearchKeyChanged commands
 * run ChangeSearchKeyList and ChangeKeywordsMatrix, which fetch the matrix. Edits are gathered
 * inside the KeywordsMatrix and sent by UpdateKeywordsMatrix, which a five-second timer calls
 * while the page is shown and which also runs before leaving for history or key administration,
 * and from Destroy. Each successful save is logged into KeywordsMatrixHistory. When a modal page
 * returns, a Back* navigation parameter tells OnNavigatedTo which refresh to run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// Prism calls the INavigatedAware members on every arrival and departure; they start and stop
    /// the update timer through _isNavigatedTo.
    /// </summary>
    public class KeywordsMatrixPageViewModel : BindableBase, INavigatedAware
    {
        /// <summary>
        /// Prism services passed to the constructor; all navigation, alerts and nav-bar events go
        /// through them.
        /// </summary>
        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        IEventAggregator _eventAggregator;
        /// <summary>
        /// Two instances that differ only in the first constructor flag. GetSearchKeyGroups reads
        /// cache_service first and api_service second; every matrix read and write uses
        /// api_service.
        /// </summary>
        protected ValnoDorAPIService api_service;
        protected ValnoDorAPIService cache_service;

        /// <summary>
        /// _isNavigatedTo is the flag the update timer checks. The navigation handlers write the
        /// field directly rather than IsNavigatedTo, so no change notification is raised there.
        /// _isSearchKeyExist stays true until the first key load sets it.
        /// </summary>
        bool _canNavigate = true, _isLoading, _isSaving, _isNavigatedTo, _isSelectingAll, _isShowingFilter, _isSearchKeyExist = true, _isEmptyMatrix;
        KeywordsMatrix _keywords_matrix;
        KeywordsMatrixHistory _keywords_matrix_history;
        KeywordsMatrix.KeywordsMatrixRow _current_keywords_matrix_row;
        bool _is_editor_visible, _is_calculation_result_visible, _is_selective_calculation;
        string _document_filter = string.Empty;
        string _key_filter = string.Empty;
        List<KeyValueItem> _calculation_results;
        KeyValueItem _selectedSearchKeyGroup;
        SearchKey _selectedSearchKey;
        ChatGroup _group = new ChatGroup();
        DocumentSelector _documentSelector = new DocumentSelector();
        ObservableCollection<SearchKey> _search_key_list;
        /// <summary>
        /// Rows that receive the document chosen on the selector page. ShowDocumentSelector fills
        /// it and OnNavigatedTo reads it when BackFromDocumentSelector comes back.
        /// </summary>
        List<KeywordsMatrix.KeywordsMatrixRow> _document_selection_affected_rows = new List<KeywordsMatrix.KeywordsMatrixRow>();
        /// <summary>
        /// Maps a search-key group id to its keys and is rebuilt by UpdateSearchKeyItemList.
        /// SearchKeyGroupList holds the same groups as id/name pairs, and
        /// SelectedSearchKeyGroup.Key is that id as a string.
        /// </summary>
        protected Dictionary<long, SearchKeyGroup> search_key_group_dict = new Dictionary<long, SearchKeyGroup>();
        string _more_info_text = string.Empty;
        string _last_updated_time = string.Empty;

        int _selected_rows_count;
        dynamic search_key_data_src, keywords_matrix_data_src = string.Empty;
        /// <summary>
        /// Taken from Matrix_Pass in the matrix response, sent back with every save, and passed to
        /// the history page.
        /// </summary>
        string matrix_pass;
        /// <summary>
        /// Last sort chosen in ListSortOption. When a fresh matrix is built, only a Document.Name
        /// sort is applied again.
        /// </summary>
        string sort_key = string.Empty;
        bool sort_asc = true;
        /// <summary>
        /// Optional restrictions read on the first forward navigation. An empty list leaves that
        /// criterion unset.
        /// </summary>
        List<long> folder_ids = new List<long>();
        List<long> file_ids = new List<long>();
        /// <summary>
        /// Request criteria built up across loads. Each property is set only when its source has a
        /// value and is never removed. The same object is reused to renew the cache after a save.
        /// </summary>
        dynamic matrix_criteria = new ExpandoObject();
        /// <summary>
        /// _cts is replaced on every key change within a group. _calculator_cts lets a new
        /// Calculate run stop the result loop of an earlier one.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private CancellationTokenSource _calculator_cts = new CancellationTokenSource();
        /// <summary>
        /// For each group id, the saved math expressions as key/value items, filled by
        /// LoadMathExpPreferences from app preferences.
        /// </summary>
        protected Dictionary<long, ObservableCollection<KeyValueItem>> _keywords_matrix_math_exp_preference_dict = new Dictionary<long, ObservableCollection<KeyValueItem>>();

        #region Command
        public DelegateCommand CalculateCommand { get; set; }
        public DelegateCommand HideCalculationCommand { get; set; }
        public DelegateCommand<KeywordsMatrix.KeywordsMatrixRow> ShowEditorCommand { get; set; }
        public DelegateCommand HideEditorCommand { get; set; }
        public DelegateCommand<KeywordsMatrix.KeywordsMatrixRow> ShowDocumentSelectorCommand { get; set; }
        public DelegateCommand SelectAllCommand { get; set; }
        public DelegateCommand UnselectAllCommand { get; set; }
        public DelegateCommand PreviousCommand { get; set; }
        public DelegateCommand NextCommand { get; set; }
        public DelegateCommand ShowSortCommand { get; set; }
        public DelegateCommand ShowFilterCommand { get; set; }
        public DelegateCommand ApplyFilterCommand { get; set; }
        public DelegateCommand<KeywordsMatrix.KeywordsMatrixRow> SavingCommand { get; set; }
        public DelegateCommand<KeywordsMatrix.KeywordsMatrixRow> ClearSearchKeyValueCommand { get; set; }
        public DelegateCommand<KeywordsMatrix.KeywordsMatrixRow> GoToFileDetailCommand { get; set; }
        public DelegateCommand<KeywordsMatrix.KeywordsMatrixRow> ItemTappedCommand { get; set; }
        public DelegateCommand SelectedSearchKeyGroupChanged { get; set; }
        public DelegateCommand SelectedSearchKeyChanged { get; set; }
        public DelegateCommand GoToMathExpressionCommand { get; set; }
        public DelegateCommand GoToHistoryCommand { get; set; }
        public DelegateCommand GoToSearchKeyAdministrationCommand { get; set; }
        #endregion

        #region  -----Property-----
        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        public bool IsSaving
        {
            get { return _isSaving; }
            set { SetProperty(ref _isSaving, value); }
        }

        public bool IsNavigatedTo
        {
            get { return _isNavigatedTo; }
            set { SetProperty(ref _isNavigatedTo, value); }
        }

        public bool IsSearchKeyExist
        {
            get { return _isSearchKeyExist; }
            set { SetProperty(ref _isSearchKeyExist, value); }
        }
        public bool IsSelectingAll
        {
            get { return _isSelectingAll; }
            set { SetProperty(ref _isSelectingAll, value); }
        }
        public bool IsShowingFilter
        {
            get { return _isShowingFilter; }
            set { SetProperty(ref _isShowingFilter, value); }
        }

        public bool IsEmptyMatrix
        {
            get { return _isEmptyMatrix; }
            set { SetProperty(ref _isEmptyMatrix, value); }
        }

        public KeywordsMatrix KeywordsMatrix
        {
            get
            {
                return _keywords_matrix;
            }
            set
            {
                SetProperty(ref _keywords_matrix, value);
            }
        }

        public KeywordsMatrixHistory KeywordsMatrixHistory
        {
            get
            {
                return _keywords_matrix_history;
            }
            set
            {
                SetProperty(ref _keywords_matrix_history, value);
            }
        }

        public KeywordsMatrix.KeywordsMatrixRow CurrentKeywordsMatrixRow
        {
            get
            {
                return _current_keywords_matrix_row;
            }
            set
            {
                SetProperty(ref _current_keywords_matrix_row, value);
            }
        }

        public string DocumentFilter
        {
            get { return _document_filter; }
            set { SetProperty(ref _document_filter, value); }
        }

        public string KeyFilter
        {
            get { return _key_filter; }
            set { SetProperty(ref _key_filter, value); }
        }
        public ChatGroup Group
        {
            get { return _group; }
            set { SetProperty(ref _group, value); }
        }

        public bool IsEditorVisible
        {
            get { return _is_editor_visible; }
            set { SetProperty(ref _is_editor_visible, value); }
        }

        public bool IsCalculationResultVisible
        {
            get { return _is_calculation_result_visible; }
            set { SetProperty(ref _is_calculation_result_visible, value); }
        }

        public bool IsSelectiveCalculation
        {
            get { return _is_selective_calculation; }
            set { SetProperty(ref _is_selective_calculation, value); }
        }

        public List<KeyValueItem> CalculationResults
        {
            get { return _calculation_results; }
            set { SetProperty(ref _calculation_results, value); }
        }

        public DocumentSelector DocumentSelector
        {
            get
            {
                return _documentSelector;
            }
            set
            {
                SetProperty(ref _documentSelector, value);
            }
        }

        public KeyValueItem SelectedSearchKeyGroup
        {
            get
            {
                return _selectedSearchKeyGroup;
            }
            set
            {
                SetProperty(ref _selectedSearchKeyGroup, value);
            }
        }

        public SearchKey SelectedSearchKey
        {
            get
            {
                return _selectedSearchKey;
            }
            set
            {
                SetProperty(ref _selectedSearchKey, value);
            }
        }

        public ObservableCollection<SearchKey> SearchKeyList
        {
            get
            {
                return _search_key_list;
            }
            set
            {
                SetProperty(ref _search_key_list, value);
            }
        }
        /// <summary>
        /// Plain auto-property. It is assigned once in the constructor and afterwards changed only
        /// through Clear and Add, which the ObservableCollection reports itself.
        /// </summary>
        public ObservableCollection<KeyValueItem> SearchKeyGroupList { get; set; }

        public string MoreInfoText
        {
            get { return _more_info_text; }
            set { SetProperty(ref _more_info_text, value); }
        }

        /// <summary>
        /// Holds the local time of the last successful save, formatted yyyy-MM-dd HH:mm:ss.
        /// </summary>
        public string LastUpdatedTime
        {
            get { return _last_updated_time; }
            set { SetProperty(ref _last_updated_time, value); }
        }

        /// <summary>
        /// Recounted from KeywordsMatrix.SelectedRows after every selection change and every
        /// reload.
        /// </summary>
        public int SelectedRowsCount
        {
            get { return _selected_rows_count; }
            set { SetProperty(ref _selected_rows_count, value); }
        }
        #endregion

        /// <summary>
        /// Wires each command to its handler and sets the initial state. No data is loaded here;
        /// loading starts in OnNavigatedTo.
        /// </summary>
        public KeywordsMatrixPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _eventAggregator = eventAggregator;
            api_service = new ValnoDorAPIService(false, "");
            cache_service = new ValnoDorAPIService(true, "");

            CalculateCommand = new DelegateCommand(Calculate);
            HideCalculationCommand = new DelegateCommand(HideCalculation);
            ShowEditorCommand = new DelegateCommand<KeywordsMatrix.KeywordsMatrixRow>(ShowEditor);
            HideEditorCommand = new DelegateCommand(HideEditor);
            ShowDocumentSelectorCommand = new DelegateCommand<KeywordsMatrix.KeywordsMatrixRow>(ShowDocumentSelector);
            PreviousCommand = new DelegateCommand(LoadPreviousSearchKey);
            NextCommand = new DelegateCommand(LoadNextSearchKey);
            SelectAllCommand = new DelegateCommand(SelectAll);
            UnselectAllCommand = new DelegateCommand(UnselectAll);
            ShowSortCommand = new DelegateCommand(ListSortOption);
            ShowFilterCommand = new DelegateCommand(ShowFilter);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);
            SavingCommand = new DelegateCommand<KeywordsMatrix.KeywordsMatrixRow>(Saving);
            ClearSearchKeyValueCommand = new DelegateCommand<KeywordsMatrix.KeywordsMatrixRow>(ClearSearchKeyValue);
            GoToFileDetailCommand = new DelegateCommand<KeywordsMatrix.KeywordsMatrixRow>(GoToFileDetail);
            ItemTappedCommand = new DelegateCommand<KeywordsMatrix.KeywordsMatrixRow>(Select);
            SelectedSearchKeyGroupChanged = new DelegateCommand(ChangeSearchKeyList);
            // Wrapped in an async lambda so the command can await ChangeKeywordsMatrix, which
            // catches its own exceptions.
            SelectedSearchKeyChanged = new DelegateCommand(async () =>
                                                            {
                                                                await ChangeKeywordsMatrix();
                                                            });
            GoToMathExpressionCommand = new DelegateCommand(GoToMathExpression);
            GoToHistoryCommand = new DelegateCommand(GoToHistory);
            GoToSearchKeyAdministrationCommand = new DelegateCommand(GoToSearchKeyAdministration);

            SearchKeyGroupList = new ObservableCollection<KeyValueItem>();
            // Starts true and is cleared after the first key load in OnNavigatedTo.
            IsLoading = true;
            MoreInfoText = string.Format("ⓘ {0}", AppResources.More);
            KeywordsMatrixHistory = new KeywordsMatrixHistory();
        }

        /// <summary>
        /// Steps back through SearchKeyList and wraps around. With 4 keys, index 2 goes to 1 and
        /// index 0 goes to 3. A key that is not in the list gives IndexOf -1, which also selects
        /// the last key. Without a selected key nothing happens.
        /// </summary>
        private void LoadPreviousSearchKey()
        {
            if (SelectedSearchKey != null)
            {
                int cur_index = SearchKeyList.IndexOf(SelectedSearchKey);
                if (cur_index > 0) { SelectedSearchKey = SearchKeyList[cur_index - 1]; }
                else { SelectedSearchKey = SearchKeyList[(SearchKeyList.Count - 1)]; }
            }
        }

        /// <summary>
        /// Steps forward and wraps around. With 4 keys, index 3 goes to 0. An unmatched key gives
        /// -1, which is below Count - 1 and so moves to index 0.
        /// </summary>
        private void LoadNextSearchKey()
        {
            if (SelectedSearchKey != null)
            {
                int cur_index = SearchKeyList.IndexOf(SelectedSearchKey);
                if (cur_index < (SearchKeyList.Count - 1)) { SelectedSearchKey = SearchKeyList[cur_index + 1]; }
                else { SelectedSearchKey = SearchKeyList[0]; }
            }
        }

        /// <summary>
        /// Shows the key list of the chosen group and selects its first key. An id missing from the
        /// dictionary leaves both the list and the selection unchanged. Convert.ToInt64 throws if
        /// the group key is not numeric.
        /// </summary>
        private void ChangeSearchKeyList()
        {
            if (SelectedSearchKeyGroup != null && search_key_group_dict.ContainsKey(Convert.ToInt64(SelectedSearchKeyGroup.Key)))
            {
                SearchKeyList = search_key_group_dict[Convert.ToInt64(SelectedSearchKeyGroup.Key)];
                if (SearchKeyList.Count > 0)
                {
                    SelectedSearchKey = SearchKeyList[0];
                }
            }
        }

        /// <summary>
        /// Runs when the selected key changes. Within the same group it only switches the matrix's
        /// current column. Moving to another group first saves the old matrix's pending edits, then
        /// fetches a new matrix. All exceptions are swallowed.
        /// </summary>
        async Task ChangeKeywordsMatrix()
        {
            try
            {
                if (SelectedSearchKey != null)
                {
                    // Resolves the group the selection now belongs to, so it can be compared with
                    // == against the group the loaded matrix was built with.
                    SearchKeyGroup skg = (SelectedSearchKeyGroup != null && search_key_group_dict.ContainsKey(Convert.ToInt64(SelectedSearchKeyGroup.Key))) ? search_key_group_dict[Convert.ToInt64(SelectedSearchKeyGroup.Key)] : null;

                    // Cancels any SetCurrentSearchKey still running for the previous key before
                    // the next one starts.
                    _cts?.Cancel();
                    _cts = new CancellationTokenSource();

                    if (KeywordsMatrix != null && KeywordsMatrix.SearchKeyGroup == skg)
                    {
                        await KeywordsMatrix.SetCurrentSearchKey(SelectedSearchKey, _cts.Token);
                    }
                    else
                    {
                        // Pending edits must be sent before GetKeywordsMatrix replaces
                        // KeywordsMatrix; otherwise they would be lost with the old instance.
                        if (KeywordsMatrix != null) { await UpdateKeywordsMatrix(KeywordsMatrix); }

                        IsLoading = true;
                        await GetKeywordsMatrix();
                        IsLoading = false;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Toggles one row and recounts. The count comes from KeywordsMatrix.SelectedRows, so a
        /// matrix must be loaded.
        /// </summary>
        private void Select(KeywordsMatrix.KeywordsMatrixRow s)
        {
            s.Selected = !s.Selected;
            SelectedRowsCount = KeywordsMatrix.SelectedRows.Count();
        }

        /// <summary>
        /// IsSelectingAll records whether select-all or unselect-all ran last.
        /// </summary>
        private void SelectAll()
        {
            KeywordsMatrix.SelectAllRows();
            IsSelectingAll = true;
            SelectedRowsCount = KeywordsMatrix.SelectedRows.Count();
        }

        private void UnselectAll()
        {
            KeywordsMatrix.UnselectAllRows();
            IsSelectingAll = false;
            SelectedRowsCount = KeywordsMatrix.SelectedRows.Count();
        }

        /// <summary>
        /// Three cases. While the matrix is busy, only an alert is shown. A key that is not a
        /// relation type gets totals computed. A relation key opens the relation page modally with
        /// the group, the matrix and the key.
        /// </summary>
        private async void Calculate()
        {
            if (KeywordsMatrix.IsBusy)
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.Info, AppResources.KeywordsMatrix_Busy_Message, AppResources.OK);
            }
            else if (!SelectedSearchKey.IsRelationType)
            {
                // Whether totals cover the selected rows or all rows is fixed when the panel
                // opens. Pressing again while it is visible keeps the earlier choice even if the
                // selection changed since.
                if (!IsCalculationResultVisible)
                {
                    IsSelectiveCalculation = KeywordsMatrix.SelectedRows.Count() > 0;
                }
                // Stops the loop of an earlier run, so only the newest run writes
                // CalculationResults.
                _calculator_cts?.Cancel();
                _calculator_cts = new CancellationTokenSource();
                CancellationToken token = _calculator_cts.Token;

                CalculationResults = new List<KeyValueItem>();
                var new_list = new List<KeyValueItem>();
                IsCalculationResultVisible = true;

                // Each result task is awaited in order, and a new list is assigned every time.
                // SetProperty only notifies when the reference changes, so after three results the
                // view has received lists of 1, 2 and 3 items.
                foreach (Task<KeyValueItem> i in KeywordsMatrix.GetAllCalculationResults(IsSelectiveCalculation))
                {
                    KeyValueItem r = await i;
                    new_list = new List<KeyValueItem>(new_list);
                    new_list.Add(r);
                    // Checked after the await, so a run cancelled by a newer one stops before
                    // overwriting the newer results.
                    if (token.IsCancellationRequested) { break; }
                    CalculationResults = new_list;
                }
            }
            else if (CanNavigate)
            {
                // Blocks repeated taps until OnNavigatedTo sets CanNavigate back to true on
                // return.
                CanNavigate = false;
                NavigationParameters nav_params = new NavigationParameters();
                nav_params.Add("Group", Group);
                nav_params.Add("KeywordsMatrix", KeywordsMatrix);
                nav_params.Add("SelectedSearchKey", SelectedSearchKey);
                await _navigationService.NavigateAsync(new Uri("CustomNavigationPage/KeywordsMatrixRelationPage", UriKind.Relative), nav_params, useModalNavigation: true);
            }
        }

        public void HideCalculation()
        {
            IsCalculationResultVisible = false;
        }

        /// <summary>
        /// Toggles the filter bar. Closing it clears both filter texts but does not re-filter the
        /// matrix; that waits for ApplyFilter or the next load.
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
        /// Filters the current matrix in place with both texts, unless the matrix is busy. The
        /// alert call is not awaited, so the method returns at once.
        /// </summary>
        private void ApplyFilter()
        {
            if (KeywordsMatrix.IsBusy)
            {
                _pageDialogService.DisplayAlertAsync(AppResources.Info, AppResources.KeywordsMatrix_Busy_Message, AppResources.OK);
            }
            else
            {
                var km = KeywordsMatrix;
                // Assigning null and then the same instance raises two change notifications.
                // Assigning the same object would raise none, because SetProperty skips equal
                // values.
                KeywordsMatrix = null;
                km.Filter(DocumentFilter, KeyFilter);
                KeywordsMatrix = km;
            }
        }

        /// <summary>
        /// Offers the two name sorts, plus two value sorts for the selected key. For a numeric or
        /// math-expression key named Price the extra options read Price (0-9) and Price (9-0); for
        /// other keys they read (A-Z) and (Z-A). The returned label is matched back by string
        /// comparison, and Cancel or any unmatched text returns without sorting.
        /// </summary>
        private async void ListSortOption()
        {
            if (KeywordsMatrix.IsBusy)
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.Info, AppResources.KeywordsMatrix_Busy_Message, AppResources.OK);
            }
            else
            {
                string asc_order_desc = string.Empty;
                string desc_order_desc = string.Empty;
                string[] standard_options = { AppResources.SortBy_Name_Asc, AppResources.SortBy_Name_Desc };
                string[] sort_options = standard_options;

                if (SelectedSearchKey != null)
                {
                    asc_order_desc = (SelectedSearchKey.IsNumeric || SelectedSearchKey.IsMathExpression) ? "(0-9)" : "(A-Z)";
                    desc_order_desc = (SelectedSearchKey.IsNumeric || SelectedSearchKey.IsMathExpression) ? "(9-0)" : "(Z-A)";
                    sort_options = new[] { AppResources.SortBy_Name_Asc, AppResources.SortBy_Name_Desc,
                                        $"{SelectedSearchKey.Key} {asc_order_desc}", $"{SelectedSearchKey.Key} {desc_order_desc}" };
                }

                var selected_opt = string.Empty;
                selected_opt = await _pageDialogService.DisplayActionSheetAsync(AppResources.Sort, AppResources.Cancel, null, sort_options);

                if (selected_opt == AppResources.SortBy_Name_Asc)
                {
                    // These property-path strings are what KeywordsMatrix.Sort receives.
                    // UpdateKeywordsMatrixItemList also compares against Document.Name to decide
                    // whether to sort again.
                    sort_key = "Document.Name";
                    sort_asc = true;
                }
                else if (selected_opt == AppResources.SortBy_Name_Desc)
                {
                    sort_key = "Document.Name";
                    sort_asc = false;
                }
                else if (SelectedSearchKey != null && selected_opt == $"{SelectedSearchKey.Key} {asc_order_desc}")
                {
                    sort_key = "CurrentSearchKey.Value";
                    sort_asc = true;
                }
                else if (SelectedSearchKey != null && selected_opt == $"{SelectedSearchKey.Key} {desc_order_desc}")
                {
                    sort_key = "CurrentSearchKey.Value";
                    sort_asc = false;
                }
                else { return; }

                // Same null-then-reassign step as in ApplyFilter, so the sorted rows are
                // announced.
                var km = KeywordsMatrix;
                KeywordsMatrix = null;
                km.Sort(sort_key, sort_asc);
                KeywordsMatrix = km;
            }
        }

        /// <summary>
        /// Holds the row being edited; HideEditor clears it together with the visibility flag.
        /// </summary>
        private void ShowEditor(KeywordsMatrix.KeywordsMatrixRow s)
        {
            CurrentKeywordsMatrixRow = s;
            IsEditorVisible = true;
        }

        public void HideEditor()
        {
            CurrentKeywordsMatrixRow = null;
            IsEditorVisible = false;
        }

        /// <summary>
        /// Opens the document picker modally for a writable row of a relation key. If the tapped
        /// row is selected, the pick applies to every selected writable row, but only when all
        /// selected rows share one group. If it is not selected, only that row is affected.
        /// </summary>
        private async void ShowDocumentSelector(KeywordsMatrix.KeywordsMatrixRow s)
        {
            if (s.Document != null && s.Document.IsWritePermitted)
            {
                if (s.Selected)
                {
                    // For example, selected rows from groups 5 and 7 give 2 distinct ids, so the
                    // alert is shown and the picker does not open.
                    if (KeywordsMatrix.SelectedRows.Select(x => x.Document.GroupID).Distinct().Count() > 1)
                    {
                        await _pageDialogService.DisplayAlertAsync(AppResources.Info, AppResources.KeywordsMatrix_MultipleSelectRelationType_SameGroup_Message, AppResources.OK);
                        return;
                    }
                    _document_selection_affected_rows = KeywordsMatrix.SelectedRows.Where(x => x.Document.IsWritePermitted).ToList();
                }
                else
                {
                    _document_selection_affected_rows = new List<KeywordsMatrix.KeywordsMatrixRow> { s };
                }

                // Preselects the currently related document. The key's Value holds that document
                // id as text, which Convert.ToInt64 parses.
                DocumentSelector.DocumentIDs = new List<long>();
                if (!string.IsNullOrWhiteSpace(s.CurrentSearchKey.Value))
                {
                    DocumentSelector.DocumentIDs = new List<long>() { Convert.ToInt64(s.CurrentSearchKey.Value) };
                }

                // The DocumentSelector instance itself is passed. On return with
                // BackFromDocumentSelector, OnNavigatedTo reads its IsConfirmed and Documents.
                NavigationParameters nav_params = new NavigationParameters();
                nav_params.Add("GroupID", s.Document.GroupID);
                nav_params.Add("GroupName", s.Document.GroupName);
                nav_params.Add("FolderID", s.CurrentSearchKey.RelationFolderID);
                nav_params.Add("DocumentSelector", DocumentSelector);
                await _navigationService.NavigateAsync(new Uri("CustomNavigationPage/DocumentSelectionPage", UriKind.Relative), nav_params, useModalNavigation: true);
            }
        }

        /// <summary>
        /// Pushes the file detail page non-modally with the row's document, guarded by CanNavigate.
        /// </summary>
        private async void GoToFileDetail(KeywordsMatrix.KeywordsMatrixRow s)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                NavigationParameters nav_params = new NavigationParameters();
                nav_params.Add("Document", s.Document);
                await _navigationService.NavigateAsync(new Uri("FileDetailPage", UriKind.Relative), nav_params, useModalNavigation: false);
            }
        }
        /// <summary>
        /// Opens the expression builder for the selected group only if that group is in the
        /// dictionary. A true BackFromMathExpressionBuilder on return reloads the expressions.
        /// </summary>
        private async void GoToMathExpression()
        {
            if (CanNavigate && SelectedSearchKeyGroup != null && search_key_group_dict.ContainsKey(Convert.ToInt64(SelectedSearchKeyGroup.Key)))
            {
                CanNavigate = false;
                SearchKeyGroup skg = search_key_group_dict[Convert.ToInt64(SelectedSearchKeyGroup.Key)];
                NavigationParameters nav_params = new NavigationParameters();
                nav_params.Add("SearchKeyGroup", skg);
                await _navigationService.NavigateAsync(new Uri("CustomNavigationPage/KeywordsMatrixMathExpressionPage", UriKind.Relative), nav_params, useModalNavigation: true);
            }
        }
        /// <summary>
        /// Sends pending edits first, so every logged change is already in KeywordsMatrixHistory
        /// when it is handed to the history page along with matrix_pass.
        /// </summary>
        private async void GoToHistory()
        {
            if (CanNavigate && KeywordsMatrix != null)
            {
                CanNavigate = false;
                await UpdateKeywordsMatrix(KeywordsMatrix);
                NavigationParameters nav_params = new NavigationParameters();
                nav_params.Add("KeywordsMatrixHistory", KeywordsMatrixHistory);
                nav_params.Add("matrix_pass", matrix_pass);
                await _navigationService.NavigateAsync(new Uri("CustomNavigationPage/KeywordsMatrixHistoryPage", UriKind.Relative), nav_params, useModalNavigation: true);
            }
        }
        /// <summary>
        /// Only owners, or admins when Settings.AllowAdminCpSearchKey is set, may open key
        /// administration. Pending edits are sent first; UpdateKeywordsMatrix returns at once for a
        /// null matrix.
        /// </summary>
        private async void GoToSearchKeyAdministration()
        {
            if (CanNavigate && (Settings.IsOwner || (Settings.IsAdmin && Settings.AllowAdminCpSearchKey)))
            {
                CanNavigate = false;
                await UpdateKeywordsMatrix(KeywordsMatrix);
                NavigationParameters nav_params = new NavigationParameters();
                await _navigationService.NavigateAsync(new Uri("AdminSearchKeyPage", UriKind.Relative), nav_params, useModalNavigation: false);
            }
        }

        /// <summary>
        /// Handles a row value edit. Rows are skipped while loading, when they are not in the
        /// matrix, not writable, or a math expression. For a selected row whose matrix.Saving
        /// returns true, the value is copied to every other selected writable row with the same key
        /// ID, and each of those is passed to matrix.Saving as well. The server write is done later
        /// by UpdateKeywordsMatrix from GetChangedMatrixElements.
        /// </summary>
        private void Saving(KeywordsMatrix.KeywordsMatrixRow s)
        {
            KeywordsMatrix matrix = KeywordsMatrix;
            if (!IsLoading && s != null && matrix.Contains(s) && s.Document.IsWritePermitted && !s.CurrentSearchKey.IsMathExpression)
            {
                if (s.Selected)
                {
                    if (matrix.Saving(s))
                    {
                        foreach (KeywordsMatrix.KeywordsMatrixRow i in matrix.SelectedRows)
                        {
                            if (i.Document.IsWritePermitted && s != i && s.CurrentSearchKey.ID == i.CurrentSearchKey.ID)
                            {
                                // Relation data and the date are copied before Value.
                                // SetSelectedItem runs after Value is set, so combo keys resync to
                                // the copied value.
                                if (i.CurrentSearchKey.IsRelationType) { i.CurrentSearchKey.SetRelations(s.CurrentSearchKey.RelationValue, s.CurrentSearchKey.RelationThumbnail, s.CurrentSearchKey.RelationFolderID); }
                                if (i.CurrentSearchKey.IsDateType) { i.CurrentSearchKey.DateValue = s.CurrentSearchKey.DateValue; }

                                i.CurrentSearchKey.Value = s.CurrentSearchKey.Value;
                                if (i.CurrentSearchKey.IsComboType) { i.CurrentSearchKey.SetSelectedItem(); }
                                matrix.Saving(i);
                            }
                        }
                    }
                }
                else { matrix.Saving(s); }
            }
        }

        /// <summary>
        /// Every key type ends with an empty Value. Combo keys first resync their selected item
        /// while Value is a single space, and relation keys drop their relation data. Every
        /// ValueList starts with a blank item inserted by UpdateSearchKeyItemList.
        /// </summary>
        private void ClearSearchKeyValue(KeywordsMatrix.KeywordsMatrixRow s)
        {
            if (s.CurrentSearchKey.IsComboType)
            {
                s.CurrentSearchKey.Value = " ";
                s.CurrentSearchKey.SetSelectedItem();
            }

            if (s.CurrentSearchKey.IsRelationType)
            {
                s.CurrentSearchKey.UnsetRelations();
                s.CurrentSearchKey.Value = string.Empty;
            }

            // Date keys also lose DateValue. The else branch clears Value for all other types,
            // including combo keys that were set to a space above.
            if (s.CurrentSearchKey.IsDateType) { s.CurrentSearchKey.DateValue = null; s.CurrentSearchKey.Value = string.Empty; }
            else { s.CurrentSearchKey.Value = string.Empty; }
        }

        /// <summary>
        /// Clearing _isNavigatedTo makes the update timer return false on its next tick and stop.
        /// False is always published on UpdateNavBarEvent.
        /// </summary>
        async void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            _isNavigatedTo = false;
            _eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(false);
        }

        /// <summary>
        /// A back navigation refreshes according to whichever Back* flag the returning page set.
        /// Any other navigation is treated as the first load. Both paths end by starting a new
        /// update timer.
        /// </summary>
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;
            _isNavigatedTo = true;

            if (parameters.GetNavigationMode() == Prism.Navigation.NavigationMode.Back)
            {
                // Publishes true on UpdateNavBarEvent only for a real group (GroupID > 0) that is
                // not search-permitted, the same test as on first arrival.
                if (Group != null && Group.GroupID > 0 && !Group.IsSearchPermitted)
                {
                    _eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(true);
                }

                if (parameters.ContainsKey("BackFromMathExpressionBuilder"))
                {
                    if (parameters.GetValue<bool>("BackFromMathExpressionBuilder"))
                    {
                        // Reloads the saved expressions. The lookup below needs a selected group,
                        // because SelectedSearchKeyGroup.Key is read without a null check.
                        LoadMathExpPreferences();
                        SearchKeyGroup skg = search_key_group_dict.ContainsKey(Convert.ToInt64(SelectedSearchKeyGroup.Key)) ? search_key_group_dict[Convert.ToInt64(SelectedSearchKeyGroup.Key)] : null;
                        SearchKey ssk = SelectedSearchKey;

                        if (skg != null && skg.ID > 0)
                        {
                            // The old expression keys are captured before AddRange, so only they
                            // are removed afterwards and the new ones stay.
                            List<SearchKey> pre_exp_search_key = skg.Where(x => x.IsMathExpression).ToList();
                            List<SearchKey> new_search_key = GetMathematicalExpressionSearchKeysBySearchKeyGroupID(skg.ID);
                            skg.AddRange(new_search_key);
                            KeywordsMatrix.UpdateMathematicalExpression(new_search_key);
                            if (SearchKeyList.Count > 0)
                            {
                                SelectedSearchKey = null;

                                // The old expression keys are removed only after SelectedSearchKey
                                // has been cleared, so the selection never refers to a removed
                                // key.
                                foreach (SearchKey i in pre_exp_search_key) { skg.Remove(i); }

                                // Restores the selection by ID. Expression IDs are positional, so
                                // the second saved expression always gets -2, and the same ID now
                                // means the expression at that position. If no key has the old ID,
                                // the first key is chosen.
                                SelectedSearchKey = (ssk == null) ? SearchKeyList[0] :
                                                    SearchKeyList.LastOrDefault(x => x.ID == ssk.ID) ?? SearchKeyList[0];
                            }
                            KeywordsMatrix.RefreshDisplaySize();
                        }
                    }
                }
                else if (parameters.ContainsKey("BackFromKeywordsMatrixHistory"))
                {
                    if (parameters.GetValue<bool>("BackFromKeywordsMatrixHistory"))
                    {
                        // The history page asked for a refresh, so the whole matrix is fetched
                        // again.
                        IsLoading = true;
                        await GetKeywordsMatrix();
                        IsLoading = false;
                    }

                }
                else if (parameters.ContainsKey("BackFromDocumentSelector"))
                {
                    if (parameters.GetValue<bool>("BackFromDocumentSelector") && DocumentSelector.IsConfirmed)
                    {
                        // For each affected row, the first picked document sets the relation and
                        // its id text becomes Value. An empty pick clears the relation and Value.
                        _document_selection_affected_rows.ForEach(x =>
                        {
                            if (DocumentSelector.Documents.Count > 0)
                            {
                                Document doc = DocumentSelector.Documents[0];
                                x.CurrentSearchKey.SetFileRelations(doc);
                                x.CurrentSearchKey.Value = doc.ID.ToString();
                            }
                            else
                            {
                                x.CurrentSearchKey.UnsetRelations();
                                x.CurrentSearchKey.Value = string.Empty;
                            }
                        });
                    }
                }
                else if (parameters.ContainsKey("BackFromSearchKeyAdministration"))
                {
                    if (parameters.GetValue<bool>("BackFromSearchKeyAdministration"))
                    {
                        // Reloads groups after administration, then restores the previous group by
                        // its key and the previous key by ID, falling back to the first entry. For
                        // example, a deleted key's id matches nothing, so SearchKeyList[0] is
                        // chosen.
                        IsLoading = true;
                        string last_skg_key = SelectedSearchKeyGroup != null ? SelectedSearchKeyGroup.Key : string.Empty;
                        long last_sk_id = SelectedSearchKey != null ? SelectedSearchKey.ID : -1;

                        await GetSearchKeyGroups();

                        if (SearchKeyGroupList.Count > 0)
                        {
                            var skgs = SearchKeyGroupList.Where(x => x.Key == last_skg_key);
                            SelectedSearchKeyGroup = skgs.Count() > 0 ? skgs.First() : SearchKeyGroupList[0];

                            if (SearchKeyList.Count > 0)
                            {
                                var sks = SearchKeyList.Where(x => x.ID == last_sk_id);
                                SelectedSearchKey = sks.Count() > 0 ? sks.First() : SearchKeyList[0];
                            }
                        }
                        IsLoading = false;
                    }
                }
            }
            else
            {
                // First arrival. Optional FolderIDs, DocumentIDs and Group parameters narrow the
                // matrix through matrix_criteria in GetKeywordsMatrix.
                if (parameters.ContainsKey("FolderIDs")) { folder_ids = parameters.GetValue<List<long>>("FolderIDs"); }
                if (parameters.ContainsKey("DocumentIDs")) { file_ids = parameters.GetValue<List<long>>("DocumentIDs"); }
                if (parameters.ContainsKey("Group")) { Group = parameters.GetValue<ChatGroup>("Group"); }
                if (Group != null && Group.GroupID > 0 && !Group.IsSearchPermitted)
                {
                    _eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(true);
                }

                // Preferences must load before the groups, because UpdateSearchKeyItemList appends
                // expression keys taken from them.
                LoadMathExpPreferences();
                await GetSearchKeyGroups();
                // Cleared after the key load. The matrix load sets IsLoading again around
                // GetKeywordsMatrix inside ChangeKeywordsMatrix.
                IsLoading = false;

                if (SearchKeyGroupList.Count > 0)
                {
                    SelectedSearchKeyGroup = SearchKeyGroupList[0];

                    if (SearchKeyList.Count > 0)
                    {
                        SelectedSearchKey = SearchKeyList[0];
                    }
                }
            }
            // Runs on both paths. The timer stops itself once _isNavigatedTo is false.
            StartUpdateTimer();
        }

        /// <summary>
        /// Fills the lists twice: first from cache_service, ignoring any error, then from
        /// api_service. A null result from api_service logs the user out. Any other error goes to
        /// Common.HandleCommonException.
        /// </summary>
        async Task GetSearchKeyGroups()
        {
            try
            {
                try
                {
                    search_key_data_src = await cache_service.GetSearchKeyList();
                    if (search_key_data_src != null) { UpdateSearchKeyItemList(search_key_data_src); }
                }
                catch { }

                search_key_data_src = await api_service.GetSearchKeyList();

                if (search_key_data_src != null)
                {
                    UpdateSearchKeyItemList(search_key_data_src);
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

        /// <summary>
        /// Expects JSON whose Result.Table[0] maps each group name to its key rows. Both group
        /// collections are cleared first, so each call replaces the previous data. New groups
        /// receive search_key_group_dict.Count + 1, giving 1, 2, 3 in order of first appearance.
        /// </summary>
        private void UpdateSearchKeyItemList(dynamic search_key_data_src)
        {
            var ret = (Dictionary<string, Dictionary<string, List<Dictionary<string, List<Dictionary<string, dynamic>>>>>>)JsonConvert
                                                        .DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, List<Dictionary<string, dynamic>>>>>>>(search_key_data_src);
            // The flag follows whether the latest load contains any keys.
            IsSearchKeyExist = ret["Result"]["Table"][0].Count > 0;

            SearchKeyGroupList.Clear();
            search_key_group_dict.Clear();
            foreach (var first_row in ret["Result"]["Table"][0])
            {
                long id = 0;
                foreach (var row in first_row.Value)
                {
                    SearchKey search_key = new SearchKey(row, "");
                    // A blank entry is put at the front of every key's ValueList.
                    // ClearSearchKeyValue relies on it for combo keys.
                    search_key.ValueList.Insert(0, new KeyValueItem(string.Empty, " "));
                    // The group id comes from each row, not from the name. Rows under one name
                    // with different ids form separate groups, and a later name with a known id
                    // adds its keys to the existing group.
                    id = Convert.ToInt64(row["search_key_groupid"]);
                    if (!search_key_group_dict.ContainsKey(id))
                    {
                        SearchKeyGroup skg = new SearchKeyGroup(id, first_row.Key, search_key_group_dict.Count + 1);
                        skg.Add(search_key);
                        search_key_group_dict.Add(id, skg);
                        SearchKeyGroupList.Add(new KeyValueItem(id.ToString(), first_row.Key));
                    }
                    else
                    {
                        search_key_group_dict[id].Add(search_key);
                    }
                }
                // add Mathematical Expressions
                List<SearchKey> mathematical_expression_search_key_list = GetMathematicalExpressionSearchKeysBySearchKeyGroupID(id);
                // The group's expression keys are appended after its server keys, using the id of
                // the last row read for this name.
                search_key_group_dict[id].AddRange(mathematical_expression_search_key_list);
            }
        }

        /// <summary>
        /// Builds pseudo-keys from the group's saved expressions, with IDs that count down by
        /// position: -1, -2 and so on. Key takes the item's Key, while Value and Format both take
        /// its Value. A group id of 0 or less, or one with no saved expressions, gives an empty
        /// list.
        /// </summary>
        List<SearchKey> GetMathematicalExpressionSearchKeysBySearchKeyGroupID(long search_key_group_id)
        {
            List<SearchKey> ret_list = new List<SearchKey>();
            if (search_key_group_id > 0 && _keywords_matrix_math_exp_preference_dict.ContainsKey(search_key_group_id))
            {
                int idx = 1;
                foreach (KeyValueItem kv_item in _keywords_matrix_math_exp_preference_dict[search_key_group_id])
                {
                    var sk = new SearchKey();
                    sk.IsMathExpression = true;
                    sk.ID = -1 * idx;
                    sk.Key = kv_item.Key;
                    sk.Value = kv_item.Value;
                    sk.Format = kv_item.Value;
                    ret_list.Add(sk);
                    idx++;
                }
            }
            return ret_list;
        }

        /// <summary>
        /// Requests the matrix for the selected group plus any group, folder or file restriction,
        /// then rebuilds KeywordsMatrix. A null response logs the user out. Without a selected key
        /// nothing is requested.
        /// </summary>
        async Task GetKeywordsMatrix()
        {
            try
            {
                if (SelectedSearchKey != null)
                {
                    if (Group != null && Group.GroupID > 0) { matrix_criteria.group_ids = new List<long>() { Group.GroupID }; }
                    if (folder_ids.Count > 0) { matrix_criteria.folder_ids = folder_ids; }
                    if (file_ids.Count > 0) { matrix_criteria.file_ids = file_ids; }
                    if (SelectedSearchKeyGroup != null) { matrix_criteria.search_key_group_ids = new List<long>() { Convert.ToInt64(SelectedSearchKeyGroup.Key) }; }

                    // Read from the server, not the cache: the values may have changed since (an
                    // undo on the history page does not renew the cached matrix).
                    keywords_matrix_data_src = await api_service.GetSearchKeywordsMatrix(matrix_criteria, cache_renew: true);

                    if (keywords_matrix_data_src != null)
                    {
                        UpdateKeywordsMatrixItemList(keywords_matrix_data_src);
                    }
                    else
                    {
                        Common.Logout(_navigationService, "", false);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// Parses Result.Table; its first element seeds a new KeywordsMatrix built with the current
        /// group and key. The document ids selected in the old matrix are handed to the new
        /// matrix's constructor. Matrix_Pass is read last, whatever the table held.
        /// </summary>
        private void UpdateKeywordsMatrixItemList(dynamic matrix_data_src)
        {
            var matrix_data = (Dictionary<string, Dictionary<string, object>>)JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(matrix_data_src);
            if (matrix_data.ContainsKey("Result") && matrix_data["Result"].ContainsKey("Table"))
            {
                // The table is serialized and read back to turn the loosely typed object into a
                // list of dictionaries.
                var matrix_data_table = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>
                                                    (JsonConvert.SerializeObject(matrix_data["Result"]["Table"]));
                if (matrix_data_table.Count > 0)
                {
                    List<long> user_selected_document_ids = new List<long>();
                    if (KeywordsMatrix != null) { foreach (KeywordsMatrix.KeywordsMatrixRow i in KeywordsMatrix.SelectedRows) { user_selected_document_ids.Add(i.Document.ID); } }
                    var cur_skg = (SelectedSearchKeyGroup != null && search_key_group_dict.ContainsKey(Convert.ToInt64(SelectedSearchKeyGroup.Key))) ? search_key_group_dict[Convert.ToInt64(SelectedSearchKeyGroup.Key)] : null;
                    KeywordsMatrix km = new KeywordsMatrix(matrix_data_table[0], cur_skg, SelectedSearchKey, user_selected_document_ids);

                    // KeyFilter is reset on every load, while DocumentFilter is kept and applied
                    // again. A value sort is dropped on reload; only a name sort is applied again.
                    KeyFilter = string.Empty;
                    if (sort_key == "Document.Name") { km.Sort(sort_key, sort_asc); }
                    if (!string.IsNullOrWhiteSpace(DocumentFilter)) { km.Filter(DocumentFilter, KeyFilter); }
                    KeywordsMatrix = km;

                    SelectedRowsCount = KeywordsMatrix.SelectedRows.Count();
                    IsEmptyMatrix = km.Count() <= 0;
                }
                else
                {
                    // An empty table, or a response without Result.Table, gives
                    // KeywordsMatrix.Empty with zero selected rows.
                    KeywordsMatrix = KeywordsMatrix.Empty;
                    SelectedRowsCount = 0;
                    IsEmptyMatrix = true;
                }
            }
            else
            {
                KeywordsMatrix = KeywordsMatrix.Empty;
                SelectedRowsCount = 0;
                IsEmptyMatrix = true;
            }

            // Matrix_Pass is taken whenever present, even for an empty matrix. If it is absent,
            // the previous value stays.
            if (matrix_data.ContainsKey("Result") && matrix_data["Result"].ContainsKey("Matrix_Pass")) { matrix_pass = Convert.ToString(matrix_data["Result"]["Matrix_Pass"]); }
        }

        /// <summary>
        /// Flattens the matrix's changed cells into file_id/search_key_id/search_value objects and
        /// sends them with matrix_pass. On success, each change is logged to history, the matrix is
        /// told of the outcome, the time is stamped and the cache renewed. A reported failure is
        /// fed back as false, and a null response logs the user out.
        /// </summary>
        async Task UpdateKeywordsMatrix(KeywordsMatrix k)
        {
            try
            {
                // No matrix is loaded while there are no keys or a new one is being built.
                if (k == null) { return; }
                // The outer key is the file id and the inner key the search-key id. Each inner
                // value carries Value, RelationValue, row and sk, which are all read below.
                Dictionary<long, Dictionary<long, dynamic>> matrix_changed_rows = k.GetChangedMatrixElements();
                List<object> input_matrix_elements = new List<object>();
                if (matrix_changed_rows.Count > 0)
                {
                    foreach (KeyValuePair<long, Dictionary<long, dynamic>> i in matrix_changed_rows)
                    {
                        foreach (KeyValuePair<long, dynamic> j in i.Value)
                        {
                            dynamic new_value = new ExpandoObject();
                            new_value.file_id = i.Key;
                            new_value.search_key_id = j.Key;
                            new_value.search_value = j.Value.Value;

                            input_matrix_elements.Add(new_value);
                        }
                    }
                }

                if (input_matrix_elements.Count > 0)
                {
                    var save_result = await api_service.UpdateSearchKeywordsMatrix(input_matrix_elements, matrix_pass);

                    if (save_result != null)
                    {
                        var result_dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(save_result);
                        if (Convert.ToBoolean(result_dict["Result"]["success"]))
                        {
                            foreach (KeyValuePair<long, Dictionary<long, dynamic>> i in matrix_changed_rows)
                            {
                                foreach (KeyValuePair<long, dynamic> j in i.Value)
                                {
                                    string old_value = k.GetSearchKeyOldValue(i.Key, j.Key);
                                    string new_value = j.Value.Value;
                                    string original_old_value = old_value;
                                    string old_relation_value = k.GetSearchKeyOldRelationValue(i.Key, j.Key);
                                    string new_relation_value = j.Value.RelationValue;

                                    // When either side has relation text, the logged values are
                                    // the relation values, and the raw old value is kept as
                                    // original_old_value. For example, old relation A, new
                                    // relation B and old Value 12 log A to B with 12 as the
                                    // original.
                                    if (!string.IsNullOrWhiteSpace(old_relation_value) || !string.IsNullOrWhiteSpace(new_relation_value))
                                    {
                                        old_value = old_relation_value;
                                        new_value = new_relation_value;
                                    }
                                    KeywordsMatrixHistory.KeywordsMatrixHistoryLog hl = new KeywordsMatrixHistory.KeywordsMatrixHistoryLog(j.Value.row, j.Value.sk, old_value, new_value, original_old_value);
                                    KeywordsMatrixHistory.PushSearcKeyUpdateLog(hl);
                                }
                            }
                            k.FeedbackSaveResultToMatrix(matrix_changed_rows, true);
                            LastUpdatedTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            // The returned data is not used. The request is repeated with
                            // cache_renew true after the save.
                            await api_service.GetSearchKeywordsMatrix(matrix_criteria, cache_renew: true);
                        }
                        else { k.FeedbackSaveResultToMatrix(matrix_changed_rows, false); }
                    }
                    else
                    {
                        Common.Logout(_navigationService, "", false);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
            finally
            {
                // Always reset, whether or not anything was sent or an error was handled, so the
                // next timer tick can start another save.
                IsSaving = false;
            }
        }

        /// <summary>
        /// Reads the JSON stored under KeywordsMatrixMathExpressions, keyed by account key and then
        /// by group id. Only the current account's entry is used. With no entry, or JSON that fails
        /// to parse, the previous dictionary stays.
        /// </summary>
        private void LoadMathExpPreferences()
        {
            try
            {
                var km_math_exp_json = Preferences.Get("KeywordsMatrixMathExpressions", string.Empty);
                if (!string.IsNullOrWhiteSpace(km_math_exp_json))
                {
                    var dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<long, ObservableCollection<KeyValueItem>>>>(km_math_exp_json);
                    string acc_key = Common.GetAccountKey();
                    if (dict.ContainsKey(acc_key))
                    {
                        _keywords_matrix_math_exp_preference_dict = dict[acc_key];
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Every 5 seconds while the page is shown, starts one background save unless a save is
        /// already running. IsSaving is set on the timer callback before Task.Run, so the next tick
        /// sees it. Returning false ends the timer.
        /// </summary>
        private void StartUpdateTimer()
        {
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                if (!_isNavigatedTo)
                {
                    return false;
                }

                if (!IsSaving)
                {
                    IsSaving = true;
                    Task.Run(() =>
                    {
                        // KeywordsMatrix is read when the task runs. If it is null,
                        // UpdateKeywordsMatrix returns at once and its finally block clears
                        // IsSaving.
                        return UpdateKeywordsMatrix(KeywordsMatrix);
                    });
                }

                return true;
            });
        }

        /// <summary>
        /// Sends pending edits on a background task and returns without waiting for it to finish.
        /// </summary>
        public void Destroy()
        {
            try
            {
                Task.Run(async () =>
                {
                    await UpdateKeywordsMatrix(KeywordsMatrix);
                });
            }
            catch (Exception) { }
        }

        ~KeywordsMatrixPageViewModel()
        {
        }
    }
}
