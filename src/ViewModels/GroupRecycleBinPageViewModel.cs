/*
 * Drives a page that lists a chat group's deleted folders and files and lets the user filter,
 * sort, download, view, recover or permanently remove them, alone or in bulk. Loading runs in two
 * passes, a cache_service query and then an api_service query, and each pass with data replaces
 * the raw row lists and rebuilds the bound Items through ApplyFilter. Selection state lives in
 * three places that must stay in step: SelectedItems, the two id lists, and the Selected flag of
 * each Selectable, all kept in sync by the UpdateSelectedItems callback. A single document chosen
 * through the action sheet is held in SelectedDocument and takes priority over the bulk id lists
 * when Recover or PermanentRemove runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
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
using Xamarin.Forms;
using Xamarin.Essentials;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// Implements INavigatedAware to load on forward navigation and IDestructible to detach from
    /// the download service's events when the page is destroyed.
    /// </summary>
    public class GroupRecycleBinPageViewModel: BindableBase, INavigatedAware, IDestructible
    {
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;
        private IDownloadService _downloadService;
        private IEventAggregator _eventAggregator;
        
        /// <summary>
        /// GetRecycleBinItemList queries this service in its second pass, and a null reply from it
        /// leads to a logout.
        /// </summary>
        protected ValnoDorAPIService api_service;
        /// <summary>
        /// GetRecycleBinItemList queries this service first, and a null reply from it is skipped
        /// without any logout.
        /// </summary>
        protected ValnoDorAPIService cache_service;

        #region Bindable properties

        private bool _canNavigate = true;
        public bool CanNavigate
        {
            get => _canNavigate;
            set => SetProperty(ref _canNavigate, value);
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }
        private bool _showFilter;
        public bool ShowFilter
        {
            get => _showFilter;
            set => SetProperty(ref _showFilter, value);
        }
        private string _filter_term = string.Empty;
        public string FilterTerm
        {
            get => _filter_term;
            set => SetProperty(ref _filter_term, value);
        }

        /// <summary>
        /// The default of 4 with SortAsc false matches the Date descending option in
        /// ListSortOption, which maps Name to 2, Size to 0 and Date to 4.
        /// </summary>
        private int _sortBy = 4;
        public int SortBy
        {
            get => _sortBy;
            set => SetProperty(ref _sortBy, value);
        }
        private bool _sortAsc = false;
        public bool SortAsc
        {
            get => _sortAsc;
            set => SetProperty(ref _sortAsc, value);
        }

        /// <summary>
        /// True only when the filter bar is hidden and the list is empty; IsFileNotFoundByFilter
        /// covers the empty list while a filter is showing.
        /// </summary>
        private bool _isFileNotFound;
        public bool IsFileNotFound
        {
            get => _isFileNotFound;
            set => SetProperty(ref _isFileNotFound, value);
        }
        private bool _isFileNotFoundByFilter;
        public bool IsFileNotFoundByFilter
        {
            get => _isFileNotFoundByFilter;
            set => SetProperty(ref _isFileNotFoundByFilter, value);
        }

        /// <summary>
        /// Set when the action sheet was opened for one document; Recover and PermanentRemove act
        /// on it instead of the bulk id lists whenever it is not null.
        /// </summary>
        private Document _selected_document;
        public Document SelectedDocument
        {
            get => _selected_document;
            set => SetProperty(ref _selected_document, value);
        }

        private bool _isSelectionMode;
        public bool IsSelectionMode
        {
            get => _isSelectionMode;
            set => SetProperty(ref _isSelectionMode, value);
        }

        private string _actionSheetName = string.Empty;
        public string ActionSheetName
        {
            get => _actionSheetName;
            set => SetProperty(ref _actionSheetName, value);
        }

        private ObservableCollection<object> _action_list;
        public ObservableCollection<object> ActionList
        {
            get => _action_list;
            set => SetProperty(ref _action_list, value);
        }

        private bool _showActionList;
        public bool ShowActionList
        {
            get => _showActionList;
            set => SetProperty(ref _showActionList, value);
        }

        /// <summary>
        /// Raw, unfiltered rows from the last successful load; ApplyFilter rebuilds Items from
        /// these, so filtering never needs another server call.
        /// </summary>
        protected List<Dictionary<string, object>> folder_list = new List<Dictionary<string, object>>();
        protected List<Dictionary<string, object>> file_list = new List<Dictionary<string, object>>();

        #endregion


        protected ChatGroup _group;
        public ChatGroup Group
        {
            get => _group;
            set => SetProperty(ref _group, value);
        }

        private ObservableCollection<Selectable<Document>> _items;
        public ObservableCollection<Selectable<Document>> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        private ObservableCollection<Selectable<Document>> _selected_items;
        public ObservableCollection<Selectable<Document>> SelectedItems
        {
            get => _selected_items;
            set => SetProperty(ref _selected_items, value);
        }

        /// <summary>
        /// Folder and file ids are kept apart because recover and remove use separate endpoints for
        /// each kind; ApplyFilter uses them to restore selection on the freshly built Selectable
        /// objects.
        /// </summary>
        private List<long> selected_folder_ids = new List<long>();
        private List<long> selected_file_ids = new List<long>();
        private long _timer_ticks = DateTime.Now.Ticks;

        public DelegateCommand<object> ShowFilterCommand { get; set; }
        public DelegateCommand<object> HideFilterCommand { get; set; }
        public DelegateCommand ApplyFilterCommand { get; set; }

        public DelegateCommand ShowSortCommand { get; set; }
        public DelegateCommand CancelSelectionModeCommand { get; set; }
        public DelegateCommand SelectionModeActionCommand { get; set; }
        public DelegateCommand CancelSelectionModeActionCommand { get; set; }
        public DelegateCommand EmptyRecycleBinCommand { get; set; }

        public DelegateCommand<Selectable<Document>> ItemTappedCommand { get; set; }
        public DelegateCommand<Selectable<Document>> FileFolderMoreActionCommand { get; set; }
        public DelegateCommand<Selectable<Document>> FileDownloadCommand { get; set; }
        public DelegateCommand<Selectable<Document>> OpenNoteViewerCommand { get; set; }

        public DelegateCommand<Selectable<Document>> ActivateSelectionModeCommand { get; set; }
        public DelegateCommand<Selectable<Document>> SelectCommand { get; set; }

        public DelegateCommand<object> ListActionItemTappedCommand { get; set; }
        /// <summary>
        /// Given to every Selectable created in ApplyFilter, so a change to an item's Selected flag
        /// can be mirrored into SelectedItems and the id lists.
        /// </summary>
        public Action<Selectable<Document>> UpdateSelectedItems;



        public GroupRecycleBinPageViewModel(INavigationService navigationService
            , IPageDialogService pageDialogService
            , IUploadService uploadService
            , IDownloadService downloadService
            , IEventAggregator eventAggregator
        )
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _downloadService = downloadService;
            // These handlers are removed again in Destroy.
            _downloadService.OnFileDownloaded += OnFileDownloaded;
            _downloadService.OnFileDownloadProgressChanged += OnFileDownloadProgressChanged;
            _eventAggregator = eventAggregator;

                // One service instance per data source; the boolean picks which source each
                // instance talks to.
                api_service = new ValnoDorAPIService(false);
                cache_service = new ValnoDorAPIService(true);

            ShowFilterCommand = new DelegateCommand<object>(ShowFilterBar);
            HideFilterCommand = new DelegateCommand<object>(HideFilterBar);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);

            ShowSortCommand = new DelegateCommand(ListSortOption);
            SelectionModeActionCommand = new DelegateCommand(ListSelectionModeAction);
            CancelSelectionModeCommand = new DelegateCommand(CancelSelectionMode);
            CancelSelectionModeActionCommand = new DelegateCommand(CancelSelectionModeAction);
            EmptyRecycleBinCommand = new DelegateCommand(EmptyRecycleBin);

            FileFolderMoreActionCommand = new DelegateCommand<Selectable<Document>>(ListFileFolderMoreAction);
            FileDownloadCommand = new DelegateCommand<Selectable<Document>>(DownloadFile);
            OpenNoteViewerCommand = new DelegateCommand<Selectable<Document>>(OpenNoteViewer);

            ActivateSelectionModeCommand = new DelegateCommand<Selectable<Document>>(ActivateSelectionMode);
            SelectCommand = new DelegateCommand<Selectable<Document>>(Select);

            ListActionItemTappedCommand = new DelegateCommand<object>(GoAction);

            Items = new ObservableCollection<Selectable<Document>>();
            SelectedItems = new ObservableCollection<Selectable<Document>>();
            ActionList = new ObservableCollection<object>();

            // A select adds the item and its id without checking for an existing entry, and a
            // deselect removes one occurrence; the Type string decides which id list is touched,
            // and anything other than "file" counts as a folder.
            UpdateSelectedItems = (selectable) =>
            {
                if (selectable.Selected)
                {
                    _selected_items.Add(selectable);
                    if (selectable.Data.Type == "file")
                    {
                        selected_file_ids.Add(selectable.Data.ID);
                    }
                    else
                    {
                        selected_folder_ids.Add(selectable.Data.ID);
                    }
                }
                else
                {
                    _selected_items.Remove(selectable);
                    // Deselecting the last selected item leaves selection mode by itself, so the
                    // UI returns to normal tapping without an explicit cancel.
                    if (_selected_items.Count <= 0)
                    {
                        IsSelectionMode = false;
                    }
                    if(selectable.Data.Type == "file")
                    {
                        selected_file_ids.Remove(selectable.Data.ID);
                    }
                    else
                    {
                        selected_folder_ids.Remove(selectable.Data.ID);
                    }
                }
            };

            // Starts true so a loading indicator shows until the first GetRecycleBinItemList
            // finishes and clears it.
            IsLoading = true;
        }

        /// <summary>
        /// The command parameter must be the Xamarin.Forms Entry of the filter bar, because it is
        /// cast and focused directly. Any selection is cleared first, since the filter rebuilds
        /// Items.
        /// </summary>
        private void ShowFilterBar(object obj)
        {
            CancelSelectionMode();
            ShowFilter = true;
            ((Xamarin.Forms.Entry)obj).Focus();
        }
        /// <summary>
        /// Hides the bar indirectly: clearing the term makes ApplyFilter take its empty-term
        /// branch, which sets ShowFilter to false and restores the full list.
        /// </summary>
        private void HideFilterBar(object obj)
        {
            FilterTerm = string.Empty;
            ApplyFilter();
        }

        /// <summary>
        /// Builds new Selectable objects for every visible row, folders first and then files, and
        /// carries selection over by matching ids instead of by object, because the old Selectable
        /// instances are discarded.
        /// </summary>
        private void ApplyFilter()
        {
            ObservableCollection<Selectable<Document>> tmp = new ObservableCollection<Selectable<Document>>();
            List<Dictionary<string, object>> tmp_folder_list = new List<Dictionary<string, dynamic>>();
            List<Dictionary<string, object>> tmp_file_list = new List<Dictionary<string, dynamic>>();

            // A term made only of spaces counts as empty, so it closes the filter bar rather than
            // filtering.
            if (FilterTerm.Trim() == string.Empty)
            {
                ShowFilter = false;
                tmp_folder_list = folder_list;
                tmp_file_list = file_list;
            }
            else
            {
                // Matching is a case-insensitive substring test on the trimmed term, so " Rep "
                // matches "Q1 report.pdf"; folders are matched on folder_name and files on
                // filename.
                tmp_folder_list = folder_list.FindAll(d => d["folder_name"].ToString().ToLower().Contains(FilterTerm.Trim().ToLower()));
                tmp_file_list = file_list.FindAll(d => d["filename"].ToString().ToLower().Contains(FilterTerm.Trim().ToLower()));
            }

            ObservableCollection<Selectable<Document>> selected_items = new ObservableCollection<Selectable<Document>>();
            List<long> found_folder_ids = new List<long>();
            List<long> found_file_ids = new List<long>();
            foreach (Dictionary<string, object> d in tmp_folder_list)
            {
                Document doc = new Document("folder", d, Group.Target);
                bool selected = selected_folder_ids.Contains(doc.ID);
                var selectable = new Selectable<Document>(doc, selected, UpdateSelectedItems);
                tmp.Add(selectable);
                if (selected)
                {
                    selected_items.Add(selectable);
                    found_folder_ids.Add(doc.ID);
                }
            }
            foreach (Dictionary<string, object> d in tmp_file_list)
            {
                Document doc = new Document("file", d, Group.Target);
                bool selected = selected_file_ids.Contains(doc.ID);
                Selectable<Document> selectable = new Selectable<Document>(doc, selected, UpdateSelectedItems);

                tmp.Add(selectable);
                if (selected)
                {
                    selected_items.Add(selectable);
                    found_file_ids.Add(doc.ID);
                }
            }
            // When at least one selected row is still visible, the selection and id lists shrink
            // to the visible ones, so hidden rows drop out of the selection. When none is visible,
            // the earlier lists stay as they were.
            if(selected_items.Count > 0)
            {
                SelectedItems = selected_items;
                selected_folder_ids = found_folder_ids;
                selected_file_ids = found_file_ids;
            }
            Items = tmp;

            // Example: with the filter bar shown and no matches, IsFileNotFound becomes false and
            // IsFileNotFoundByFilter becomes true, so the view can tell "bin empty" apart from "no
            // match".
            IsFileNotFound = !ShowFilter && Items.Count == 0;
            IsFileNotFoundByFilter = !IsFileNotFound && Items.Count == 0;
        }

        /// <summary>
        /// Shows a sort action sheet and, after a valid choice, reloads from the services with the
        /// new SortBy and SortAsc values. Sorting happens on the server side, not in this class.
        /// </summary>
        private async void ListSortOption()
        {
            string[] action_list =
                    {
                    AppResources.SortBy_Name_Asc,
                    AppResources.SortBy_Name_Desc,
                    AppResources.SortBy_Size_Asc,
                    AppResources.SortBy_Size_Desc,
                    AppResources.SortBy_Date_Asc,
                    AppResources.SortBy_Date_Desc };
            string action = string.Empty;

            // Options are matched by their localized text. Cancel, a dismissed sheet or any
            // unmatched answer reaches the final else and returns without reloading.
            action = await _pageDialogService.DisplayActionSheetAsync(AppResources.Sort, AppResources.Cancel, null, action_list);
            if (action == AppResources.SortBy_Name_Asc)
            {
                SortBy = 2;
                SortAsc = true;
            }else if(action == AppResources.SortBy_Name_Desc)
            {
                SortBy = 2;
                SortAsc = false;
            }else if(action == AppResources.SortBy_Size_Asc)
            {
                SortBy = 0;
                SortAsc = true;
            }else if(action == AppResources.SortBy_Size_Desc)
            {
                SortBy = 0;
                SortAsc = false;
            }else if (action == AppResources.SortBy_Date_Asc)
            {
                SortBy = 4;
                SortAsc = true;
            }else if (action == AppResources.SortBy_Date_Desc)
            {
                SortBy = 4;
                SortAsc = false;
            }
            else
            {
                return;
            }

            await GetRecycleBinItemList(Group.GroupID);
        }

        /// <summary>
        /// ShowProgressBar doubles as a busy flag, so tapping a document that is already
        /// downloading does nothing. The flag is cleared again in OnFileDownloaded.
        /// </summary>
        private void DownloadFile(Selectable<Document> ss)
        {
            try
            {
                Document sel_doc = ss.Data;
                if(!sel_doc.ShowProgressBar)
                {
                    sel_doc.ShowProgressBar = true;
                    // The Document itself is passed as the model object, and the download service
                    // hands it back in its progress and completion events so the handlers can
                    // update the same instance.
                    _downloadService.DownloadFile(sel_doc.ID, sel_doc.Name, Convert.ToInt64(sel_doc.FileSize), sel_doc, true);
                }
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }

        /// <summary>
        /// Download events can carry either a Document from this page or a dynamic object whose
        /// type is "Share" that wraps a document. Errors here are swallowed so a bad event cannot
        /// break the download.
        /// </summary>
        private void OnFileDownloadProgressChanged(Object sender, DownloadEventArgs e)
        {
            try
            {
                if (e.ModelObject is Document)
                {
                    Document sel_doc = e.ModelObject as Document;
                    if (sel_doc != null)
                    {
                        sel_doc.Progress = e.Progress;
                    }
                }
                else if (e.ModelObject.type == "Share")
                {
                    e.ModelObject.document.Progress = e.Progress;
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// When the file is saved, a plain Document is opened through the download service, while a
        /// Share object opens the platform share sheet through Xamarin.Essentials.
        /// </summary>
        private async void OnFileDownloaded(Object sender, DownloadEventArgs e)
        {
            Document sel_doc = null;
            try {
                if (e.ModelObject is Document)
                {
                    sel_doc = e.ModelObject as Document;
                    if (e.FileSaved){
                        if(sel_doc != null)
                        {
                            sel_doc.ShowProgressBar = false;
                            sel_doc.Progress = 0;
                        }
                        _downloadService.LaunchApp(e.FilePath);
                    }
                }
                else if (e.ModelObject.type == "Share")
                {
                    sel_doc = e.ModelObject.document as Document;
                    if (e.FileSaved)
                    {
                        if (sel_doc != null)
                        {
                            sel_doc.ShowProgressBar = false;
                            sel_doc.Progress = 0;
                        }
                        await Xamarin.Essentials.Share.RequestAsync(new ShareFileRequest
                        {
                            Title = AppResources.ShareFromChatPoint,
                            File = new ShareFile(e.FilePath)
                        });
                    }
                }
            }
            catch (Exception) {

            }
            finally
            {
                // Runs whether the save failed, an exception was swallowed or the file opened, so
                // the busy flag from DownloadFile is always released and the same file can be
                // downloaded again.
                if (sel_doc != null)
                {
                    sel_doc.ShowProgressBar = false;
                    sel_doc.Progress = 0;
                }
            }
        }

        /// <summary>
        /// Opens the note modally inside its own navigation page. IsEditable is false because items
        /// in the recycle bin are only viewed, and the group's search permission is passed through.
        /// </summary>
        private async void OpenNoteViewer(Selectable<Document> ss)
        {
            try
            {
                Document doc = ss.Data;
                NavigationParameters navigationParams = new NavigationParameters();
                navigationParams.Add("ID", doc.ID);
                navigationParams.Add("IsEditable", false);
                navigationParams.Add("IsSearchPermitted", Group.IsSearchPermitted);
                await _navigationService.NavigateAsync("CustomNavigationPage/NotePage", navigationParams, useModalNavigation: true, animated: true);
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }

        /// <summary>
        /// Setting Selected first lets the UpdateSelectedItems callback add the item before the
        /// view switches into selection mode.
        /// </summary>
        private void ActivateSelectionMode(Selectable<Document> ss)
        {
            ss.Selected = true;
            IsSelectionMode = true;
        }

        public void CancelSelectionMode()
        {
            IsSelectionMode = false;
            ClearSelectedItems();
        }


        /// <summary>
        /// A tap toggles selection only in selection mode. Outside it, a tap opens the single-item
        /// action sheet, the same as the more-action button.
        /// </summary>
        private void Select(Selectable<Document> ss)
        {
            if (IsSelectionMode)
            {
                ss.Selected = !ss.Selected;
            }
            else
            {
                ListFileFolderMoreAction(ss);
            }
        }
        /// <summary>
        /// The loop ends only because setting Selected to false runs UpdateSelectedItems, which
        /// removes index 0 from _selected_items each pass. The id lists are cleared afterwards in
        /// case they hold ids of items that are not in the list.
        /// </summary>
        private void ClearSelectedItems()
        {
            while(_selected_items.Count > 0)
            {
                _selected_items[0].Selected = false;
            }
            selected_file_ids.Clear();
            selected_folder_ids.Clear();
        }

        /// <summary>
        /// Clearing the selection first empties _selected_items, so ListSelectionModeAction keeps
        /// this SelectedDocument and titles the sheet with its name instead of an item count.
        /// </summary>
        private void ListFileFolderMoreAction(Selectable<Document> ss)
        {
            CancelSelectionMode();
            SelectedDocument = ss.Data;
            ListSelectionModeAction();
        }

        /// <summary>
        /// Works out what the sheet acts on. Example: with 3 selected items the title reads as 3
        /// items selected and SelectedDocument is nulled, so the bulk id lists are used. With
        /// exactly 1 item, that item becomes SelectedDocument and its name becomes the title.
        /// </summary>
        private void ListSelectionModeAction()
        {
            ActionSheetName = string.Format(AppResources.ItemsSelected, _selected_items.Count);
            ObservableCollection<object> tmp = new ObservableCollection<object>();
            ActionSheetItem AsiRecover = new ActionSheetItem(AppResources.Recover, AppResources.Recover, "cp_recycle_w.png", "Item");
            ActionSheetItem AsiPermanentRemove = new ActionSheetItem(AppResources.PermanentRemove, AppResources.PermanentRemove, "cp_remove_w.png", "Item");
            ActionSheetItem AsiCancel = new ActionSheetItem(AppResources.Cancel, AppResources.Cancel, "cp_cancel_w.png", "Cancel");
            ActionSheetItem AsiSeparator = new ActionSheetItem(string.Empty, string.Empty, string.Empty, "Separator");
            if (_selected_items.Count > 0)
            {
                if (_selected_items.Count == 1)
                {
                    SelectedDocument = _selected_items[0].Data;
                }
                else if (_selected_items.Count > 1)
                {
                    SelectedDocument = null;
                }
            }

            if (SelectedDocument != null)
            {
                ActionSheetName = SelectedDocument.Name;
            }

            tmp.Add(AsiRecover);
            tmp.Add(AsiPermanentRemove);

            ActionList = tmp;
            ShowActionList = true;
        }

        /// <summary>
        /// Closes the sheet before asking for confirmation. Keys are compared with the localized
        /// labels that ListSelectionModeAction used to build the items, and the chosen operation
        /// starts without being awaited.
        /// </summary>
        private async void GoAction(object s)
        {
            if (((ActionSheetItem)s).Key == AppResources.Recover)
            {
                CancelSelectionModeAction();
                if (await _pageDialogService.DisplayAlertAsync(AppResources.Recover, AppResources.ConfirmMsg_RecoverItems, AppResources.OK, AppResources.Cancel))
                {
                    Recover();
                }
            }
            else if (((ActionSheetItem)s).Key == AppResources.PermanentRemove)
            {
                CancelSelectionModeAction();
                if (await _pageDialogService.DisplayAlertAsync(AppResources.PermanentRemove, AppResources.ConfirmMsg_PermanentRemoveItems, AppResources.OK, AppResources.Cancel))
                {
                    PermanentRemove();
                }                   
            }
            else if (((ActionSheetItem)s).Key == AppResources.Cancel)
            {
                CancelSelectionModeAction();
            }
        }


        public void CancelSelectionModeAction()
        {
            ShowActionList = false;
        }

        /// <summary>
        /// SelectedDocument is captured and cleared before the await, so a later sheet cannot reuse
        /// it. A single document goes to one endpoint by its IsFile flag, otherwise the whole
        /// selection goes through the id lists.
        /// </summary>
        private async void Recover()
        {
            Document selectedDoc = SelectedDocument;
            SelectedDocument = null;
            if (selectedDoc != null)
            {
                if (selectedDoc.IsFile)
                {
                    await RecoverItems(new List<long>(), new List<long> { selectedDoc.ID });
                }
                else
                {
                    await RecoverItems(new List<long> { selectedDoc.ID }, new List<long>());
                }
            }
            else
            {
                await RecoverItems(selected_folder_ids, selected_file_ids);
            }
            // Runs only after the server calls and the reload have finished, so the bulk id lists
            // are still intact while RecoverItems reads them.
            ClearSelectedItems();
        }

        /// <summary>
        /// Follows the same order as Recover: capture and clear SelectedDocument, pick a single
        /// item or the bulk lists, then clear the selection after the await.
        /// </summary>
        private async void PermanentRemove()
        {
            Document selectedDoc = SelectedDocument;
            SelectedDocument = null;
            if (selectedDoc != null)
            {
                if (selectedDoc.IsFile)
                {
                    await PermanentRemoveItems(new List<long>(), new List<long> { selectedDoc.ID });
                }
                else
                {
                    await PermanentRemoveItems(new List<long> { selectedDoc.ID }, new List<long>());
                }
            }
            else
            {
                await PermanentRemoveItems(selected_folder_ids, selected_file_ids);
            }
            ClearSelectedItems();
        }

        /// <summary>
        /// Collects ids from Items, which holds only the rows that pass the current filter, so with
        /// a filter applied only the matching entries are removed.
        /// </summary>
        private async void EmptyRecycleBin()
        {
            if (await _pageDialogService.DisplayAlertAsync(AppResources.EmptyRecycleBin, AppResources.ConfirmMsg_EmptyRecycleBin, AppResources.OK, AppResources.Cancel))
            {
                List<long> folder_ids = new List<long>();
                List<long> file_ids = new List<long>();
                foreach (var d in Items)
                {
                    if (d.Data.IsFile)
                    {
                        file_ids.Add(d.Data.ID);
                    }
                    else
                    {
                        folder_ids.Add(d.Data.ID);
                    }
                }
                await PermanentRemoveItems(folder_ids, file_ids);
                ClearSelectedItems();

            }
        }

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Back navigation keeps the list already loaded. Any other navigation takes the ChatGroup
        /// parameter, if present, and reloads, and Group must be set by then because its id is read
        /// right away.
        /// </summary>
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;

            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                if (parameters.ContainsKey("ChatGroup"))
                {
                    Group = parameters.GetValue<ChatGroup>("ChatGroup");
                }
                await GetRecycleBinItemList(Group.GroupID);
            }
        }

        /// <summary>
        /// Loads in two passes. The cache_service pass shows its rows as soon as both lists arrive,
        /// then the api_service pass replaces them, and only a null from the API pass logs the user
        /// out. IsLoading is cleared in finally whatever the outcome.
        /// </summary>
        private async Task GetRecycleBinItemList(long folder_id)
        {
            try {
                // The id list starts with the group id and grows with every descendant folder id,
                // so deleted items anywhere under the group are included. folder_id is used only
                // for the descendant lookup.
                List<long> folder_ids = new List<long> { Group.GroupID };

                dynamic folder_list_data_src;

                dynamic cache_folder_ids = await cache_service.GetAllFoldersByParentFolderIdList(new List<long> { folder_id });

                if(cache_folder_ids != null)
                {
                    // The reply is expected to look like {"Result":[{"folder_id":...}, ...]}. Ids
                    // are converted to long and added only once each.
                    Dictionary<string, List<Dictionary<string, dynamic>>> cached_folder_ids_dict = JsonConvert.DeserializeObject<Dictionary<string, List<Dictionary<string, dynamic>>>>(cache_folder_ids);
                    foreach (var d in cached_folder_ids_dict["Result"])
                    {
                        if (!folder_ids.Contains(Convert.ToInt64(d["folder_id"])))
                        {
                            folder_ids.Add(Convert.ToInt64(d["folder_id"]));
                        }
                    }
                }
                // Both lists are capped at 500 rows and use the current sort settings, so a new
                // sort choice takes effect on the next reload.
                var cache_folder_data_source = await cache_service.GetRecycleFolderList(folder_ids, SortBy, SortAsc, 500);
                folder_list_data_src = cache_folder_data_source;

                var cache_file_data_source = await cache_service.GetRecycleFileList(folder_ids, SortBy, SortAsc, 500);


                // The cached rows are shown only when both the folder and the file reply exist,
                // because UpdateItemList parses both together.
                if (folder_list_data_src != null && cache_file_data_source != null)
                {
                    UpdateItemList(folder_list_data_src, cache_file_data_source);
                }


                // folder_ids still holds the ids found in the cache pass, and new ones from the
                // API are added without duplicates, so this pass queries the union of both.
                dynamic api_folder_ids = await api_service.GetAllFoldersByParentFolderIdList((new List<long> { folder_id }));

                if (api_folder_ids != null)
                {
                    Dictionary<string, List<Dictionary<string, dynamic>>> api_folder_ids_dict = JsonConvert.DeserializeObject<Dictionary<string, List<Dictionary<string, dynamic>>>>(api_folder_ids);
                    foreach (var d in api_folder_ids_dict["Result"])
                    {
                        if (!folder_ids.Contains(Convert.ToInt64(d["folder_id"])))
                        {
                            folder_ids.Add(Convert.ToInt64(d["folder_id"]));
                        }
                    }
                }
                
                var folder_data_source = await api_service.GetRecycleFolderList(folder_ids, SortBy, SortAsc, 500);
                folder_list_data_src = folder_data_source;

                var file_data_source = await api_service.GetRecycleFileList(folder_ids, SortBy, SortAsc, 500);


                if (folder_list_data_src != null && file_data_source != null)
                {
                    UpdateItemList(folder_list_data_src, file_data_source);
                }
                else
                {
                    Common.Logout(_navigationService, "");
                }
            } 
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Both replies are expected to look like {"Result":{"Table":[row, ...]}}. IsLoading is
        /// cleared here so the first pass hides the spinner before the API pass finishes.
        /// </summary>
        private void UpdateItemList(string folder_list_data_src, string file_list_data_src)
        {
            IsLoading = false;
            Dictionary<string, Dictionary<string, List<Dictionary<string, dynamic>>>> d = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, dynamic>>>>>(folder_list_data_src);
            Dictionary<string, Dictionary<string, List<Dictionary<string, dynamic>>>> f = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, dynamic>>>>>(file_list_data_src);
            folder_list = d["Result"]["Table"];
            file_list = f["Result"]["Table"];
            // Reapplies the current filter term and selection to the new rows, so a reload keeps
            // what the user had filtered and selected as far as the ids still exist.
            ApplyFilter();

            CanNavigate = true;
        }

        /*
         *  Recover / Restore
         */
        private async Task RecoverItems(List<long> folder_ids, List<long> file_ids)
        {
            // Folders and files use separate endpoints, and each runs only when its list is
            // non-empty. The list reloads if either reply reports success. Example: folder success
            // false and file success true still sets refresh, so the bin shows the recovered
            // files.
            try {
                bool refresh = false;
                if (folder_ids.Count > 0)
                {
                    // A null reply is treated as a lost session and logs out. Processing still
                    // goes on to the file request afterwards.
                    var remote_data_src = await api_service.RecoverFolder(folder_ids);
                    if (remote_data_src != null)
                    {
                        Dictionary<string, Dictionary<string, dynamic>> d = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(remote_data_src);
                        if (Convert.ToBoolean(d["Result"]["success"]))
                        {
                            refresh = true;
                        }
                    }
                    else
                    {
                        Common.Logout(_navigationService, "");
                    }
                }
                if (file_ids.Count > 0)
                {
                    var remote_data_src = await api_service.RecoverFile(file_ids);
                    if (remote_data_src != null)
                    {
                        Dictionary<string, Dictionary<string, dynamic>> d = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(remote_data_src);
                        if (Convert.ToBoolean(d["Result"]["success"]))
                        {
                            refresh = true;
                        }
                    }
                    else
                    {
                        Common.Logout(_navigationService, "");
                    }
                }
                if (refresh)
                {
                    // The reload always starts from the group root, the same as every other load
                    // on this page.
                    await GetRecycleBinItemList(Group.GroupID);
                }
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }

        }
        /// <summary>
        /// Mirrors RecoverItems with the permanent-removal endpoints: separate folder and file
        /// calls, logout on a null reply, and a reload when either call reports success.
        /// </summary>
        private async Task PermanentRemoveItems(List<long> folder_ids, List<long> file_ids)
        {
            try {
                bool refresh = false;
                if (folder_ids.Count > 0)
                {
                    var remote_data_src = await api_service.PermanentRemoveFolder(folder_ids);
                    if (remote_data_src != null)
                    {
                        Dictionary<string, Dictionary<string, dynamic>> d = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(remote_data_src);
                        if (Convert.ToBoolean(d["Result"]["success"]))
                        {
                            refresh = true;
                        }
                    }
                    else
                    {
                        Common.Logout(_navigationService, "");
                    }
                }
                if (file_ids.Count > 0)
                {
                    var remote_data_src = await api_service.PermanentRemoveFile(file_ids);
                    if (remote_data_src != null)
                    {
                        Dictionary<string, Dictionary<string, dynamic>> d = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(remote_data_src);
                        if (Convert.ToBoolean(d["Result"]["success"]))
                        {
                            refresh = true;
                        }
                    }
                    else
                    {
                        Common.Logout(_navigationService, "");
                    }
                }
                if (refresh)
                {
                    await GetRecycleBinItemList(Group.GroupID);
                }
            }
            catch (Exception e)
            {
                // Errors from parsing, the endpoints or the reload are shown through the shared
                // handler instead of escaping the async void callers.
                Common.HandleCommonException(e, _pageDialogService);
            }
        }



        /// <summary>
        /// Removing the handlers drops the download service's references to this view model's
        /// methods, so a download that finishes later no longer reaches this page.
        /// </summary>
        void IDestructible.Destroy()
        {
            _downloadService.OnFileDownloaded -= OnFileDownloaded;
            _downloadService.OnFileDownloadProgressChanged -= OnFileDownloadProgressChanged;
        }

        ~GroupRecycleBinPageViewModel()
        {
        }
    }
}
