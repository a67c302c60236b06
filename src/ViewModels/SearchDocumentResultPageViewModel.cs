/*
 * Backs a page that lists document search results. Bindable properties raise change notifications
 * through SetProperty, and user actions arrive as Prism commands wired to handler methods in the
 * constructor. Item selection flows through the UpdateSelectedItems callback, which keeps
 * SelectedItems and the selected file IDs in step and leaves selection mode once nothing is
 * selected. The filter bar is shown by focusing an Entry passed as the command parameter, and
 * hidden by clearing the term and reapplying the filter. Download progress and completion events
 * from the injected download service are subscribed as soon as the view model is built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using ChatPointX.Models;
using ChatPointX.Helpers;
using ChatPointX.Services;
using ChatPointX.Events;
using Plugin.Settings.Abstractions;

namespace ChatPointX.ViewModels
{
    public partial class SearchDocumentResultPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        const int SEARCH_RESULT_LIMIT = 500;
        protected List<Dictionary<string, object>> file_list = new List<Dictionary<string, object>>();

        public event EventHandler IsActiveChanged;

        private bool _canNavigate = true;
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;
        private IDownloadService _downloadService;

        private bool _isNavigatedTo, _isLoading, _isActive, _showFilter, _isGroupContactFilterVisible, _isKeywordsMatrixEntryVisible, _sortAsc, _isFileNotFound, _isSelectionMode;
        private ObservableCollection<object> _action_list;
        private bool _showActionList;

        private string _filter_term = string.Empty;
        private GroupContactFilter _group_contact_filter = new GroupContactFilter();

        private int _sortBy = 4;
        private string _actionSheetName = string.Empty;

        private SearchCriteria _search_criteria;
        private ObservableCollection<Selectable<Document>> _items, _selected_items;

        protected ValnoDorAPIService api_service;

        /// <summary>
        /// Holds the IDs of selected items whose Data.Type is "file", kept by UpdateSelectedItems.
        /// Because it is a List, reporting the same item as selected twice adds its ID twice, and
        /// each deselect removes only one occurrence.
        /// </summary>
        private List<long> selected_file_ids = new List<long>();
        private IEnumerable<long> filtered_file_ids = new List<long>();
        /// <summary>
        /// Public so the view can invoke it whenever an item's Selected flag changes; the item's
        /// Selected value at call time decides whether it is added or removed.
        /// </summary>
        public Action<Selectable<Document>> UpdateSelectedItems;
        private long total_search_records_count;

        public SearchDocumentResultPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IDownloadService downloadService) : base()
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _downloadService = downloadService;
            // The download service keeps a reference to this view model through these two
            // delegates for as long as they stay attached.
            _downloadService.OnFileDownloaded += OnFileDownloaded;
            _downloadService.OnFileDownloadProgressChanged += OnFileDownloadProgressChanged;
            api_service = new ValnoDorAPIService(false, "");

            // The parameter is object rather than a typed value because ShowFilterBar casts it to
            // an Entry itself.
            ShowFilterCommand = new DelegateCommand<object>(ShowFilterBar);
            HideFilterCommand = new DelegateCommand<object>(HideFilterBar);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);
            ShowGroupContactFilterCommand = new DelegateCommand(ShowGroupContactFilter);

            ShowSortCommand = new DelegateCommand(ListSortOption);
            SelectionModeActionCommand = new DelegateCommand(ListSelectionModeAction);
            CancelSelectionModeCommand = new DelegateCommand(CancelSelectionMode);
            CancelSelectionModeActionCommand = new DelegateCommand(CancelSelectionModeAction);

            ItemTappedCommand = new DelegateCommand<Selectable<Document>>(GoChat);
            FileKeyCommand = new DelegateCommand<Selectable<Document>>(GoToFileKey);
            FileDetailCommand = new DelegateCommand<Selectable<Document>>(GoToFileDetail);
            FileDownloadCommand = new DelegateCommand<Selectable<Document>>(DownloadFile);
            FileActionCommand = new DelegateCommand<Selectable<Document>>(ListFileAction);
            OpenNoteViewerCommand = new DelegateCommand<Selectable<Document>>(OpenNoteViewer);

            ActivateSelectionModeCommand = new DelegateCommand<Selectable<Document>>(ActivateSelectionMode);
            SelectCommand = new DelegateCommand<Selectable<Document>>(Select);

            ListActionItemTappedCommand = new DelegateCommand<object>(GoAction);

            KeywordsMatrixCommand = new DelegateCommand(GoToKeywordsMatrix);

            // Both collections must exist before UpdateSelectedItems can run, since the callback
            // adds to and removes from _selected_items directly.
            Items = new ObservableCollection<Selectable<Document>>();
            // Assigned to the field rather than the property, so no change notification is raised
            // while the view model is still being constructed.
            _selected_items = new ObservableCollection<Selectable<Document>>();
            ActionList = new ObservableCollection<object>();
            // Example: selecting a file item with ID 7 gives SelectedItems [item] and
            // selected_file_ids [7]; deselecting it empties both and turns IsSelectionMode off.
            // Items of any other type change only SelectedItems.
            UpdateSelectedItems = selectable => {
                if (selectable.Selected)
                {
                    _selected_items.Add(selectable);
                    if (selectable.Data.Type == "file")
                    {
                        selected_file_ids.Add(selectable.Data.ID);
                    }
                }
                else
                {
                    // Removal happens before the count check, so deselecting the last item is what
                    // drops the count to zero and ends selection mode.
                    _selected_items.Remove(selectable);
                    if (_selected_items.Count <= 0)
                    {
                        IsSelectionMode = false;
                    }
                    if (selectable.Data.Type == "file")
                    {
                        selected_file_ids.Remove(selectable.Data.ID);
                    }
                }
            };


            // The keywords matrix entry shows only when the domain level reaches the required
            // level and the user is not external; it is computed once here, so later changes to
            // either setting do not update it.
            IsKeywordsMatrixEntryVisible = Common.GetDomainLevel() >= Common.RequiredDomainLevel_KeywordsMatrix && !Settings.IsExternal;
            // The page begins in the loading state, before any results are present.
            IsLoading = true;

        }

        public DelegateCommand<object> ShowFilterCommand { get; set; }
        public DelegateCommand<object> HideFilterCommand { get; set; }
        public DelegateCommand ApplyFilterCommand { get; set; }
        public DelegateCommand ShowGroupContactFilterCommand { get; set; }

        public DelegateCommand ShowSortCommand { get; set; }
        public DelegateCommand CancelSelectionModeCommand { get; set; }
        public DelegateCommand SelectionModeActionCommand { get; set; }
        public DelegateCommand CancelSelectionModeActionCommand { get; set; }

        public DelegateCommand<Selectable<Document>> ItemTappedCommand { get; set; }

        public DelegateCommand<Selectable<Document>> FileKeyCommand { get; set; }
        public DelegateCommand<Selectable<Document>> FileDetailCommand { get; set; }
        public DelegateCommand<Selectable<Document>> FileDownloadCommand { get; set; }
        public DelegateCommand<Selectable<Document>> FileActionCommand { get; set; }
        public DelegateCommand<Selectable<Document>> OpenNoteViewerCommand { get; set; }

        public DelegateCommand<Selectable<Document>> ActivateSelectionModeCommand { get; set; }
        public DelegateCommand<Selectable<Document>> SelectCommand { get; set; }

        public DelegateCommand<object> ListActionItemTappedCommand { get; set; }

        public DelegateCommand KeywordsMatrixCommand { get; set; }

        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        public bool IsNavigatedTo
        {
            get { return _isNavigatedTo; }
            set { SetProperty(ref _isNavigatedTo, value); }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        public bool IsActive
        {
            get { return _isActive; }
            // Prism's SetProperty calls RaiseIsActiveChanged only when the stored value actually
            // changes, so setting the same value again raises no IsActiveChanged event.
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }

        /// <summary>
        /// Virtual so a derived class can add work when the active state flips; the
        /// null-conditional call skips raising when no handler is attached.
        /// </summary>
        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool ShowFilter
        {
            get { return _showFilter; }
            set { SetProperty(ref _showFilter, value); }
        }

        public string FilterTerm
        {
            get { return _filter_term; }
            set { SetProperty(ref _filter_term, value); }
        }

        public GroupContactFilter GroupContactFilter
        {
            get { return _group_contact_filter; }
            set { SetProperty(ref _group_contact_filter, value); }
        }

        public bool IsGroupContactFilterVisible
        {
            get { return _isGroupContactFilterVisible; }
            set { SetProperty(ref _isGroupContactFilterVisible, value); }
        }

        public bool IsKeywordsMatrixEntryVisible
        {
            get { return _isKeywordsMatrixEntryVisible; }
            set { SetProperty(ref _isKeywordsMatrixEntryVisible, value); }
        }

        public int SortBy
        {
            get { return _sortBy; }
            set { SetProperty(ref _sortBy, value); }
        }

        public bool SortAsc
        {
            get { return _sortAsc; }
            set { SetProperty(ref _sortAsc, value); }
        }
        public bool IsFileNotFound
        {
            get { return _isFileNotFound; }
            set { SetProperty(ref _isFileNotFound, value); }
        }

        public bool IsSelectionMode
        {
            get { return _isSelectionMode; }
            set { SetProperty(ref _isSelectionMode, value); }
        }

        public string ActionSheetName
        {
            get { return _actionSheetName; }
            set { SetProperty(ref _actionSheetName, value); }
        }

        public ObservableCollection<object> ActionList
        {
            get { return _action_list; }
            set { SetProperty(ref _action_list, value); }
        }

        public bool ShowActionList
        {
            get { return _showActionList; }
            set { SetProperty(ref _showActionList, value); }
        }

        public SearchCriteria SearchCriteria
        {
            get { return _search_criteria; }
            set { SetProperty(ref _search_criteria, value); }
        }

        public ObservableCollection<Selectable<Document>> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        /// <summary>
        /// UpdateSelectedItems reads the _selected_items field each time it runs, so replacing the
        /// collection through this setter redirects later selection changes to the new collection.
        /// </summary>
        public ObservableCollection<Selectable<Document>> SelectedItems
        {
            get { return _selected_items; }
            set { SetProperty(ref _selected_items, value); }
        }

        /// <summary>
        /// The parameter must be an Entry; any other type throws an InvalidCastException on the
        /// cast, and null throws a NullReferenceException.
        /// </summary>
        private void ShowFilterBar(object obj)
        {
            // The bar is set to show before the Entry is asked for focus.
            ShowFilter = true;
            ((Entry)obj).Focus();
        }

        /// <summary>
        /// The command parameter is not used; only the filter term is reset.
        /// </summary>
        private void HideFilterBar(object obj)
        {
            FilterTerm = string.Empty;
            // Reapplying with an empty term lets ApplyFilter rebuild the list without the previous
            // filter text.
            ApplyFilter();
        }
    }
}
