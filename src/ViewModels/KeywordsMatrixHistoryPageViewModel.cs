/*
 * Backs a page that lists the change-log entries of a keywords-matrix history and lets the user
 * select, sort, filter and undo them. When the page is entered by any route other than back
 * navigation, it reads the history and a matrix_pass string from the navigation parameters. It
 * then calls UpdateHistoryItemList, which copies the entries into history_list, orders them into
 * ordered_history_list using the stored sort settings, and lets ApplyFilter build HistoryItems.
 * Undo sends the selected entries' undo values to the API. On success it pops those entries from
 * the history and rebuilds the list through the same path.
 */
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Newtonsoft.Json;

namespace ChatPointX.ViewModels
{
    public class KeywordsMatrixHistoryPageViewModel : BindableBase, INavigatedAware
    {
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;

        private IEventAggregator _eventAggregator;

        /// <summary>
        /// The two service instances differ only in their constructor flag; of the two, Undo calls
        /// api_service.
        /// </summary>
        protected ValnoDorAPIService api_service;
        protected ValnoDorAPIService cache_service;

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        private bool _isSaving;
        public bool IsSaving
        {
            get => _isSaving;
            set => SetProperty(ref _isSaving, value);
        }

        private bool _isNavigatedTo;
        public bool IsNavigatedTo
        {
            get => _isNavigatedTo;
            set => SetProperty(ref _isNavigatedTo, value);
        }

        private bool _isShowingFilter;
        public bool IsShowingFilter
        {
            get => _isShowingFilter;
            set => SetProperty(ref _isShowingFilter, value);
        }

        private bool _isRecordNotFound;
        public bool IsRecordNotFound
        {
            get => _isRecordNotFound;
            set => SetProperty(ref _isRecordNotFound, value);
        }

        private bool _canNavigate = true;
        public bool CanNavigate
        {
            get => _canNavigate;
            set => SetProperty(ref _canNavigate, value);
        }

        private KeywordsMatrixHistory _keywords_matrix_history = null;
        public KeywordsMatrixHistory KeywordsMatrixHistory
        {
            get => _keywords_matrix_history;
            set => SetProperty(ref _keywords_matrix_history, value);
        }

        private ObservableCollection<Selectable<KeywordsMatrixHistory.KeywordsMatrixHistoryLog>> _history_items = new ObservableCollection<Selectable<KeywordsMatrixHistory.KeywordsMatrixHistoryLog>>();
        public ObservableCollection<Selectable<KeywordsMatrixHistory.KeywordsMatrixHistoryLog>> HistoryItems
        {
            get => _history_items;
            set => SetProperty(ref _history_items, value);
        }

        private string _filter = string.Empty;
        public string Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }

        /// <summary>
        /// Holds a deferred LINQ ordering over history_list, which ApplyFilter enumerates. It stays
        /// null until UpdateHistoryItemList runs or a sort option is chosen.
        /// </summary>
        private IEnumerable<Selectable<KeywordsMatrixHistory.KeywordsMatrixHistoryLog>> ordered_history_list = null;
        /// <summary>
        /// Replaced by each rebuild. Select counts selections over this full list, not over the
        /// filtered HistoryItems.
        /// </summary>
        private List<Selectable<KeywordsMatrixHistory.KeywordsMatrixHistoryLog>> history_list = new List<Selectable<KeywordsMatrixHistory.KeywordsMatrixHistoryLog>>();

        private int _selected_rows_count = 0;
        public int SelectedRowsCount
        {
            get => _selected_rows_count;
            set => SetProperty(ref _selected_rows_count, value);
        }

        /// <summary>
        /// An empty key means no choice has been made yet, and UpdateHistoryItemList falls back to
        /// newest LogTime first. Storing the key and direction lets later rebuilds, such as after
        /// an undo, keep the user's order.
        /// </summary>
        private string sort_key = string.Empty;
        private bool sort_asc = true;

        /// <summary>
        /// Taken from navigation parameters and passed unchanged to UpdateSearchKeywordsMatrix.
        /// </summary>
        private string matrix_pass;

        public DelegateCommand UndoCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }
        public DelegateCommand<Selectable<KeywordsMatrixHistory.KeywordsMatrixHistoryLog>> ItemTappedCommand { get; set; }
        public DelegateCommand ShowSortCommand { get; set; }
        public DelegateCommand ShowFilterCommand { get; set; }
        public DelegateCommand ApplyFilterCommand { get; set; }

        public KeywordsMatrixHistoryPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator)
        {
            this._navigationService = navigationService;
            this._pageDialogService = pageDialogService;
            this._eventAggregator = eventAggregator;

            this.api_service = new ValnoDorAPIService(false);
            this.cache_service = new ValnoDorAPIService(true);

            UndoCommand = new DelegateCommand(async () => await Undo());
            CancelCommand = new DelegateCommand(async () => await Cancel());
            ItemTappedCommand = new DelegateCommand<Selectable<KeywordsMatrixHistory.KeywordsMatrixHistoryLog>>(Select);
            ShowSortCommand = new DelegateCommand(ListSortOption);
            ShowFilterCommand = new DelegateCommand(ShowFilter);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);

            IsLoading = true;
        }

        /// <summary>
        /// Selection is a flag on the shared Selectable wrapper, so it survives refiltering.
        /// Selections hidden by the filter still count: if three rows are selected and a filter
        /// hides one, SelectedRowsCount stays 3.
        /// </summary>
        private void Select(Selectable<KeywordsMatrixHistory.KeywordsMatrixHistoryLog> s)
        {
            s.Selected = !s.Selected;
            SelectedRowsCount = history_list.Where(x => x.Selected).Count();
        }

        /// <summary>
        /// Hiding the filter clears only the text. HistoryItems keeps its current contents until
        /// ApplyFilter runs again.
        /// </summary>
        private void ShowFilter()
        {
            IsShowingFilter = !IsShowingFilter;
            if (!IsShowingFilter)
            {
                Filter = string.Empty;
            }
        }

        /// <summary>
        /// Rebuilds HistoryItems from the current ordering, narrowing it only when Filter has
        /// non-whitespace text.
        /// </summary>
        private void ApplyFilter()
        {
            var filteredList = ordered_history_list;

            if (!string.IsNullOrWhiteSpace(Filter))
            {
                // Matching trims the text and ignores case across three fields, so " inv " matches
                // a DocumentName of "Invoice.pdf" or a key value containing "INV".
                filteredList = ordered_history_list.Where(x => x.Data.DocumentName.Contains(Filter.Trim(), StringComparison.OrdinalIgnoreCase) ||
                                                            x.Data.SearchKeyName.Contains(Filter.Trim(), StringComparison.OrdinalIgnoreCase) ||
                                                            x.Data.SearchKeyNewValue.Contains(Filter.Trim(), StringComparison.OrdinalIgnoreCase));
            }

            // A new collection is assigned instead of mutating the old one, so the bound view is
            // notified through the HistoryItems property change.
            this.HistoryItems = new ObservableCollection<Selectable<KeywordsMatrixHistory.KeywordsMatrixHistoryLog>>(filteredList);
            this.IsRecordNotFound = this.HistoryItems.Count <= 0;
        }

        /// <summary>
        /// Choices are identified by comparing the returned text with the same localized resource
        /// strings used to build the sheet.
        /// </summary>
        private async void ListSortOption()
        {
            string[] options = new string[] { AppResources.SortBy_Name_Asc, AppResources.SortBy_Name_Desc, AppResources.SortBy_Date_Asc, AppResources.SortBy_Date_Desc };
            string resp = string.Empty;
            resp = await _pageDialogService.DisplayActionSheetAsync(AppResources.Sort, AppResources.Cancel, null, options);
            if (resp == AppResources.SortBy_Name_Asc)
            {
                sort_key = "DocumentName";
                sort_asc = true;

                // Each branch records the sort settings for later rebuilds and also orders the
                // current history_list at once.
                ordered_history_list = history_list.OrderBy(x => x.Data.DocumentName);
            }
            else if (resp == AppResources.SortBy_Name_Desc)
            {
                sort_key = "DocumentName";
                sort_asc = false;

                ordered_history_list = history_list.OrderByDescending(x => x.Data.DocumentName);
            }
            else if (resp == AppResources.SortBy_Date_Asc)
            {
                sort_key = "LogTime";
                sort_asc = true;

                ordered_history_list = history_list.OrderBy(x => x.Data.LogTime);
            }
            else if (resp == AppResources.SortBy_Date_Desc)
            {
                sort_key = "LogTime";
                sort_asc = false;

                ordered_history_list = history_list.OrderByDescending(x => x.Data.LogTime);
            }
            else
            {
                // Cancel, dismissal or any unmatched text leaves the sort settings and the list as
                // they were.
                return;
            }
            ApplyFilter();
        }

        private async Task Cancel()
        {
            // The flag drops repeated taps while a GoBack is in progress. The finally block
            // restores it even when navigation throws.
            if (!CanNavigate) { return; }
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

        /// <summary>
        /// Sets the backing field directly, so no property-change notification is raised for
        /// IsNavigatedTo.
        /// </summary>
        async void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            _isNavigatedTo = false;
            try
            {
                // Adds a marker to the outgoing parameters so the destination page can see it came
                // back from here. Any exception from Add is swallowed.
                parameters.Add("BackFromKeywordsMatrixHistory", true);
            }
            catch (Exception ex) { }
        }

        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;
            _isNavigatedTo = true;

            // On back navigation, reloading is skipped, so the list, selections, filter and sort
            // stay as the user left them.
            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                if (parameters.ContainsKey("KeywordsMatrixHistory"))
                {
                    // If the key is absent, the previously held history is kept.
                    // UpdateHistoryItemList reads it unconditionally.
                    KeywordsMatrixHistory = parameters.GetValue<KeywordsMatrixHistory>("KeywordsMatrixHistory");
                }

                if (parameters.ContainsKey("matrix_pass"))
                {
                    matrix_pass = parameters.GetValue<string>("matrix_pass");
                }

                UpdateHistoryItemList();
            }
        }

        private async Task Undo()
        {
            try
            {
                // Selection is read from HistoryItems, so only rows visible under the current
                // filter are sent.
                var selectedData = HistoryItems.Where(x => x.Selected);
                var matrix_elements = new List<object>();
                foreach (var item in selectedData)
                {
                    var h = item.Data;

                    // Each element carries the file id, the search key id and the value to
                    // restore, under the field names sent to the API.
                    dynamic element = new ExpandoObject();
                    element.file_id = h.DocumentID;
                    element.search_key_id = h.SearchKeyID;
                    element.search_value = h.SearchKeyUndoValue;
                    matrix_elements.Add(element);
                }

                // With nothing selected, no confirmation is shown and no request is made.
                if (matrix_elements.Count > 0)
                {
                    if (await _pageDialogService.DisplayAlertAsync(AppResources.UndoChanges, AppResources.ConfirmMsg_UndoSelectedChanges, AppResources.OK, AppResources.Cancel))
                    {
                        var resp = await api_service.UpdateSearchKeywordsMatrix(matrix_elements, matrix_pass);
                        // A null response is treated as a lost session: the user is logged out and
                        // the list is left unchanged.
                        if (resp != null)
                        {
                            // The reply is expected in the form {"Result":{"success":...}}. A
                            // missing key throws and reaches the catch block below.
                            var _response = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(resp);
                            if (Convert.ToBoolean(_response["Result"]["success"]))
                            {
                                // Only after the server confirms success are the sent entries
                                // removed locally, matched by file id and search key id. If
                                // success is false, the history and selections stay unchanged.
                                foreach (dynamic e in matrix_elements)
                                {
                                    KeywordsMatrixHistory.PopSearchKeyUpdateLog(e.file_id, e.search_key_id);
                                }
                                // The rebuild reapplies the stored sort and the current filter,
                                // and the count is reset because the undone rows are gone.
                                UpdateHistoryItemList();
                                SelectedRowsCount = 0;
                            }
                        }
                        else
                        {
                            Common.Logout(_navigationService);
                            return;
                        }
                    }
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

        /// <summary>
        /// Reloads the entries from KeywordsMatrixHistory and reproduces whichever order
        /// ListSortOption last chose before filtering.
        /// </summary>
        private void UpdateHistoryItemList()
        {
            history_list = KeywordsMatrixHistory.GetSearchKeyHistory();

            if (sort_key == "DocumentName")
            {
                if (sort_asc)
                    ordered_history_list = history_list.OrderBy(x => x.Data.DocumentName);
                else
                    ordered_history_list = history_list.OrderByDescending(x => x.Data.DocumentName);
            }
            else if (sort_key == "LogTime")
            {
                if (sort_asc)
                    ordered_history_list = history_list.OrderBy(x => x.Data.LogTime);
                else
                    ordered_history_list = history_list.OrderByDescending(x => x.Data.LogTime);
            }
            else
            {
                // Default order with no stored sort key: most recent LogTime first.
                ordered_history_list = history_list.OrderByDescending(x => x.Data.LogTime);
            }

            ApplyFilter();
        }

        public void Destroy()
        {
        }

        ~KeywordsMatrixHistoryPageViewModel()
        {
        }
    }
}
