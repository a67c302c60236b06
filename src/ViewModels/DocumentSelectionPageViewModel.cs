/*
 * Lets the user browse a group's folder tree, pick documents, and write the picks back into a
 * DocumentSelector passed in by navigation. OnNavigatedTo reads the group, an optional start
 * folder and the selector, rebuilds the ancestor chain with GetFolderAncestors, then calls
 * GetFolderAndFileList. That method loads cached and then remote folder and file lists and hands
 * both JSON results to UpdateItemList, which builds _full_items; ApplyFilter derives the bound
 * Items from it. Select moves between folder levels using parent_folder_stack and
 * _parent_folder_id, or toggles file picks kept in _selected_document_ids and _selected_documents,
 * which Confirm merges into the selector. Download events from IDownloadService update the
 * progress fields of the Document being downloaded.
 */
using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using Newtonsoft.Json;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static ChatPointX.i18n.AppResources;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// INavigatedAware supplies the navigation parameters that start the page, and IDestructible
    /// provides Destroy, which detaches the download event handlers attached in the constructor.
    /// </summary>
    public class DocumentSelectionPageViewModel : BindableBase, INavigatedAware, IDestructible
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;

        private readonly IDownloadService _downloadService;

        private readonly IEventAggregator _eventAggregator;

        public DelegateCommand<object> ShowFilterCommand { get; set; }

        public DelegateCommand<object> HideFilterCommand { get; set; }

        public DelegateCommand ApplyFilterCommand { get; set; }

        public DelegateCommand ShowSortCommand { get; set; }

        public DelegateCommand<Selectable<Document>> ItemTappedCommand { get; set; }

        public DelegateCommand<Selectable<Document>> FileDownloadCommand { get; set; }

        public DelegateCommand<Selectable<Document>> ToggleFullFolderPathCommand { get; set; }

        public DelegateCommand ConfirmCommand { get; set; }

        public DelegateCommand ResetCommand { get; set; }

        public DelegateCommand CancelCommand { get; set; }

        protected ValnoDorAPIService api_service;

        protected ValnoDorAPIService cache_service;

        protected List<Dictionary<string, object>> folder_list = new List<Dictionary<string, object>>();

        protected List<Dictionary<string, object>> file_list = new List<Dictionary<string, object>>();

        /// <summary>
        /// Guard flag for Confirm and Cancel. It is false while a GoBackAsync is running, so
        /// repeated taps start only one navigation.
        /// </summary>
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
        /// Sort code sent to the list services. ListSortOption maps name to 2, size to 0 and date
        /// to 4, so the initial listing sorts by date, descending, because SortAsc starts false.
        /// </summary>
        private int _sortBy = 4;
        public int SortBy
        {
            get => _sortBy;
            set => SetProperty(ref _sortBy, value);
        }

        private bool _sortAsc;
        public bool SortAsc
        {
            get => _sortAsc;
            set => SetProperty(ref _sortAsc, value);
        }

        private bool _isFileNotFound;
        public bool IsFileNotFound
        {
            get => _isFileNotFound;
            set => SetProperty(ref _isFileNotFound, value);
        }

        /// <summary>
        /// Starts as an empty instance so Select and UpdateItemList have an object to read before
        /// navigation supplies the caller's selector.
        /// </summary>
        private DocumentSelector _documentSelector = new DocumentSelector();

        public DocumentSelector DocumentSelector
        {
            get => _documentSelector;
            set => SetProperty(ref _documentSelector, value);
        }

        /// <summary>
        /// _full_items is the unfiltered listing of the current folder; Items is the filtered copy
        /// that ApplyFilter rebuilds from it on every load or filter change.
        /// </summary>
        private List<Selectable<Document>> _full_items = new List<Selectable<Document>>();
        private ObservableCollection<Selectable<Document>> _items;
        public ObservableCollection<Selectable<Document>> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        /// <summary>
        /// _selected_document_ids holds every picked id, including ids carried in from the selector
        /// for folders not yet opened. _selected_documents holds Document objects only for picked
        /// files that appeared in a loaded listing, and Confirm needs both.
        /// </summary>
        private List<long> _selected_document_ids = new List<long>();
        private Dictionary<long, Document> _selected_documents = new Dictionary<long, Document>();
        private long _group_id;
        private long _current_folder_id;
        private long _parent_folder_id;
        private string _group_name = string.Empty;
        /// <summary>
        /// Folder id to display name, filled by OnNavigatedTo, Select and UpdateFolderStack.
        /// ApplyFilter, ToggleFullFolderPath and GetCurrentFolderPath use the indexer, so every id
        /// they look up must already be present.
        /// </summary>
        private Dictionary<long, string> folder_names = new Dictionary<long, string>();
        /// <summary>
        /// Ancestor ids above _parent_folder_id, with the nearest on top and 0 standing for the
        /// level above the group root. It is created in OnNavigatedTo on forward navigation.
        /// </summary>
        private Stack<long> parent_folder_stack;
                
        public DocumentSelectionPageViewModel(
            INavigationService navigationService, 
            IPageDialogService pageDialogService,
            IDownloadService downloadService,
            IEventAggregator eventAggregator)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _downloadService = downloadService;
            // Handlers stay attached for the life of the page until Destroy removes them.
            _downloadService.OnFileDownloaded += OnFileDownloaded;
            _downloadService.OnFileDownloadProgressChanged += OnFileDownloadProgressChanged;
            _eventAggregator = eventAggregator;

            // cache_service is the source the loaders read first for a quick display; api_service
            // supplies the fresh data that then replaces it.
            api_service = new ValnoDorAPIService(false, "");
            cache_service = new ValnoDorAPIService(true, "");
            ShowFilterCommand = new DelegateCommand<object>(ShowFilterBar);
            HideFilterCommand = new DelegateCommand<object>(HideFilterBar);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);
            ShowSortCommand = new DelegateCommand(ListSortOption);
            ItemTappedCommand = new DelegateCommand<Selectable<Document>>(Select);
            FileDownloadCommand = new DelegateCommand<Selectable<Document>>(DownloadFile);
            ToggleFullFolderPathCommand = new DelegateCommand<Selectable<Document>>(ToggleFullFolderPath);
            ConfirmCommand = new DelegateCommand(async () => { await Confirm(); });
            ResetCommand = new DelegateCommand(Reset);
            CancelCommand = new DelegateCommand(async () => { await Cancel(); });
            Items = new ObservableCollection<Selectable<Document>>();
            // Stays true until the first listing in OnNavigatedTo completes.
            IsLoading = true;
        }

        private async void Select(Selectable<Document> ss)
        {
            // Entering a folder pushes the old parent, so the stack grows by one per level. For
            // example, at group 10 (parent 0), tapping folder 20 pushes 0 and sets parent 10 and
            // current 20. Tapping folder 30 then pushes 10 and sets parent 20 and current 30.
            if (ss.Data.Type == "folder")
            {
                // go to next folder level.
                parent_folder_stack.Push(_parent_folder_id);
                _parent_folder_id = ss.Data.ParentFolderID;
                folder_names[ss.Data.ID] = ss.Data.Name;
                _current_folder_id = ss.Data.ID;
                // Cleared before loading because UpdateItemList ends in ApplyFilter, which would
                // otherwise filter the new folder by the old term.
                FilterTerm = string.Empty;
                await GetFolderAndFileList(ss.Data.ID);
            }
            else if (ss.Data.Type == "back")
            {
                // back to previous folder level.
                ss.Data.ParentFolderID = parent_folder_stack.Pop();
                _parent_folder_id = ss.Data.ParentFolderID;
                _current_folder_id = ss.Data.ID;
                FilterTerm = string.Empty;
                await GetFolderAndFileList(ss.Data.ID);
            }
            else if (ss.Data.Type == "file")
            {
                // toggle select document
                ss.Selected = !ss.Selected;

                // ss.Selected has already been flipped, so this runs only when a file is newly
                // picked in single-select mode. It clears picks from other folders as well, not
                // only the visible ones.
                if (!DocumentSelector.AllowMultipleSelect && ss.Selected)
                {
                    // deselect other documents.
                    _full_items.ForEach(x =>
                    {
                        if (x != ss)
                        {
                            x.Selected = false;
                        }
                    });
                    _selected_document_ids.Clear();
                    _selected_documents.Clear();
                }

                // The id list is checked with Contains so no id appears twice. The dictionary
                // indexer replaces any older Document for the same id.
                if (ss.Selected)
                {
                    if (!_selected_document_ids.Contains(ss.Data.ID))
                    {
                        _selected_document_ids.Add(ss.Data.ID);
                    }
                    _selected_documents[ss.Data.ID] = ss.Data;
                }
                else
                {
                    _selected_document_ids.Remove(ss.Data.ID);
                    _selected_documents.Remove(ss.Data.ID);
                }
            }
        }

        private async Task Confirm()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Combines the selector's incoming documents whose ids are still picked but
                    // were never loaded in a visited folder with every loaded picked Document. If
                    // the selector held 5 and 7, and the user opened 7's folder, unpicked 7 and
                    // picked 9, the ids are {5,9}, the loaded set is {9}, and the result is [5,
                    // 9]. ToList runs the query before Reset, so the query never reads the
                    // selector after it changes.
                    var picked = DocumentSelector.Documents
                        .Where(d => _selected_document_ids.Contains(d.ID) && !_selected_documents.ContainsKey(d.ID))
                        .Concat(_selected_documents.Values).ToList();
                    DocumentSelector.Reset();
                    // Picks from every visited folder are collected. The selector is
                    // emptied first, so it holds exactly the current picks.
                    DocumentSelector.Documents.AddRange(picked);
                    DocumentSelector.Apply();
                    await _navigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Common.HandleCommonException(ex, _pageDialogService);
                }
                finally
                {
                    // Re-enabled in finally so a failed navigation does not lock the buttons.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Also drops ids carried in from the selector for unopened folders, so a Confirm right
        /// after Reset passes on no documents.
        /// </summary>
        private void Reset()
        {
            _full_items.ForEach(x => { x.Selected = false; });
            _selected_document_ids.Clear();
            _selected_documents.Clear();
        }

        /// <summary>
        /// Leaves DocumentSelector untouched; OnNavigatedTo already set IsConfirmed to false, and
        /// only Confirm calls Apply.
        /// </summary>
        private async Task Cancel()
        {
            if (CanNavigate)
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
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The command parameter must be the filter Entry, because the cast throws for any other
        /// object.
        /// </summary>
        private void ShowFilterBar(object obj)
        {
            ShowFilter = true;
            ((Entry)obj).Focus();
        }

        /// <summary>
        /// Clearing the term and reapplying the filter restores the full listing of the current
        /// folder.
        /// </summary>
        private void HideFilterBar(object obj)
        {
            ShowFilter = false;
            FilterTerm = string.Empty;
            ApplyFilter();
        }

        /// <summary>
        /// Matches FolderName or Name against the trimmed term without regard to case; an empty
        /// term matches every item. A term of " rep " matches "Report.pdf".
        /// </summary>
        private void ApplyFilter()
        {
            if(_full_items.Count>=0)
            {
                var items = _full_items.FindAll(
                sd => sd.Data.FolderName.Contains(_filter_term.Trim(), StringComparison.OrdinalIgnoreCase) ||
                sd.Data.Name.Contains(_filter_term.Trim(), StringComparison.OrdinalIgnoreCase)
                );

                // Below the group root, a back row is put first. It is never filtered out, and
                // Select recognises it by its "back" type and returns to its ID.
                if(_parent_folder_id>0)
                {
                    items.Insert(0, new Selectable<Document>(new Document(_parent_folder_id, 0, "back", "", "..", $"[{CurrentFolder}: {folder_names[_current_folder_id]}]", "0")));
                }

                Items = new ObservableCollection<Selectable<Document>>(items);
                // True only when the list is fully empty, back row included.
                IsFileNotFound = Items.Count == 0;
            }
        }

        /// <summary>
        /// Offers six name, size and date choices. Cancelling or dismissing the sheet matches none
        /// of them and returns without a reload.
        /// </summary>
        private async void ListSortOption()
        {
            string[] lists = new string[]
            {
            SortBy_Name_Asc,
            SortBy_Name_Desc,
            SortBy_Size_Asc,
            SortBy_Size_Desc,
            SortBy_Date_Asc,
            SortBy_Date_Desc,
            }; ;
            var sort_by = string.Empty;
            sort_by = await _pageDialogService.DisplayActionSheetAsync(Sort, ChatPointX.i18n.AppResources.Cancel, null, lists);

            if (sort_by == SortBy_Name_Asc)
            {
                SortBy = 2;
                SortAsc = true;
            }
            else if (sort_by == SortBy_Name_Desc)
            {
                SortBy = 2;
                SortAsc = false;
            }
            else if (sort_by == SortBy_Size_Asc)
            {
                SortBy = 0;
                SortAsc = true;
            }
            else if (sort_by == SortBy_Size_Desc)
            {
                SortBy = 0;
                SortAsc = false;
            }
            else if (sort_by == SortBy_Date_Asc)
            {
                SortBy = 4;
                SortAsc = true;
            }
            else if (sort_by == SortBy_Date_Desc)
            {
                SortBy = 4;
                SortAsc = false;
            }
            else
            {
                return;
            }

            // Sorting is done by the list services through SortBy and SortAsc, so a new order
            // needs a reload of the current folder.
            await GetFolderAndFileList(_current_folder_id);
        }

        private void DownloadFile(Selectable<Document> ss)
        {
            try
            {
                var d = ss.Data;
                // A document link whose target is disconnected is not downloaded again; the copy
                // addressed by MasterHost and MasterID is opened.
                if (d.IsTargetDocLink && d.Target.IsDisconnected)
                {
                    // taget of document link is disconnected. just open it.
                    _downloadService.OpenDownloadedFile(d.MasterHost, d.MasterID, d.Name);
                }
                else if (!d.ShowProgressBar)
                {
                    // start downloaidng
                    d.ShowProgressBar = true;
                    // ShowProgressBar doubles as the in-progress flag, so a second tap during a
                    // download does nothing. Files with a MasterID use the host-and-token
                    // overload. The Document is passed as the model object so the download events
                    // can hand it back.
                    if (d.MasterID > 0)
                    {
                        _downloadService.DownloadFile(d.MasterHost, Helpers.Settings.Token, d.MasterID, d.Name, Convert.ToInt64(d.FileSize), d, true);
                    }
                    else
                    {
                        _downloadService.DownloadFile(d.ID, d.Name, Convert.ToInt64(d.FileSize), d, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// e.ModelObject is the Document given to DownloadFile; writing Progress on it updates that
        /// row. Errors are swallowed so none escape the service's event.
        /// </summary>
        private void OnFileDownloadProgressChanged(object sender, DownloadEventArgs e)
        {
            try
            {
                if (e.ModelObject is Document)
                {
                    Document document = e.ModelObject as Document;
                    if (document != null)
                    {
                        document.Progress = e.Progress;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A saved file is launched after its progress is reset. The finally block also resets
        /// documents whose download was not saved or threw, so the bar is hidden after any
        /// completion event for a Document.
        /// </summary>
        private void OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            Document document = null;
            try
            {
                if (e.ModelObject is Document)
                {
                    document = e.ModelObject as Document;
                    if (e.FileSaved)
                    {
                        if (document != null)
                        {
                            document.ShowProgressBar = false;
                            document.Progress = 0;
                        }
                        _downloadService.LaunchApp(e.FilePath);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (document != null)
                {
                    document.ShowProgressBar = false;
                    document.Progress = 0;
                }
            }
        }

        /// <summary>
        /// LastUserMessage serves as the row's folder caption. Each tap switches it between the
        /// full path and the short "[CurrentFolder: name]" label, comparing with the full path to
        /// decide which to show.
        /// </summary>
        private void ToggleFullFolderPath(Selectable<Document> ss)
        {
            var item = ss.Data;
            var full_path = GetCurrentFolderPath();
            if (item.LastUserMessage != full_path)
            {
                item.LastUserMessage = full_path;
            }
            else
            {
                item.LastUserMessage = $"[{CurrentFolder}: {folder_names[_current_folder_id]}]";
            }
        }

        /// <summary>
        /// Enumerating a Stack starts at the top, and inserting each name at index 0 therefore puts
        /// the root first. With stack [0,10], parent 20, current 30 and names 10 "G", 20 "A", 30
        /// "B", id 0 is skipped and the result is "[G/A/B]". At the group root the result is "[]".
        /// </summary>
        private string GetCurrentFolderPath()
        {
            string result = string.Empty;
            if (_parent_folder_id > 0)
            {
                List<string> full_path = new List<string>();
                foreach(var f in parent_folder_stack)
                {
                    if(f>0)
                    {
                        full_path.Insert(0, folder_names[f]);
                    }
                }
                full_path.Add(folder_names[_parent_folder_id]);
                result = folder_names[_current_folder_id];
                if (full_path.Count > 0)
                {
                    result = string.Join("/", full_path) + "/" + result;
                }
            }
            return $"[{result}]";
        }

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                // Add the below key to parameters for file list page 
                parameters.Add("BackFromDocumentSelector", true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returning by back navigation keeps the current folder, filter and picks; only forward
        /// navigation resets the state.
        /// </summary>
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;

            try
            {
                if (parameters.GetNavigationMode() != NavigationMode.Back)
                {
                    // init vars
                    parent_folder_stack = new Stack<long>();
                    if (parameters.ContainsKey("GroupID"))
                    {
                        _group_id = parameters.GetValue<long>("GroupID");
                        _current_folder_id = _group_id;
                    }
                    // A start folder that is neither 0 nor the group itself replaces
                    // _current_folder_id and _parent_folder_id through GetFolderAncestors.
                    // Otherwise the page opens at the group root.
                    if(parameters.ContainsKey("FolderID"))
                    {
                        var folder_id = parameters.GetValue<long>("FolderID");
                        if (folder_id > 0 && folder_id != _group_id)
                        {
                            await GetFolderAncestors(folder_id);
                        }
                    }
                    if (parameters.ContainsKey("GroupName"))
                    {
                        _group_name = parameters.GetValue<string>("GroupName");
                    }
                    // Set after GetFolderAncestors because UpdateFolderStack clears folder_names.
                    folder_names[_group_id] = _group_name;

                    if (parameters.ContainsKey("DocumentSelector"))
                    {
                        DocumentSelector = parameters.GetValue<DocumentSelector>("DocumentSelector");
                        DocumentSelector.IsConfirmed = false;
                        // A separate list, so picks made here change the selector only when
                        // Confirm runs.
                        _selected_document_ids = DocumentSelector.DocumentIDs.ToList();
                    }
                    await GetFolderAndFileList(_current_folder_id);
                    IsLoading = false;
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// The cached answer is shown first and any error from it is ignored. The remote answer
        /// then rebuilds the stack again, and a null remote result logs the user out.
        /// </summary>
        private async Task GetFolderAncestors(long folder_id)
        {
            dynamic result = string.Empty;

            //from cached data.
            try
            {
                result = await cache_service.GetAllAncestorFoldersByFolderId(folder_id);
                if (result != null)
                {
                    UpdateFolderStack(result, folder_id);
                }
            }
            catch (Exception)
            {
            }

            //from the fresh data
            try
            {
                result = await api_service.GetAllAncestorFoldersByFolderId(folder_id);
                if (result != null)
                {
                    UpdateFolderStack(result, folder_id);
                    return;
                }
                else
                {
                    Common.Logout(_navigationService);
                    return;
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
                return;
            }
        }

        private void UpdateFolderStack(string ancestor_folders_data_src, long folder_id)
        {
            // The JSON must have the shape {"Result":{"Table":[rows]}}. The first row's
            // parent_folderId becomes the parent of the start folder. With an empty table nothing
            // changes, and the page opens at the group.
            var ancestors_list = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(ancestor_folders_data_src);
            List<Dictionary<string, object>> items = ancestors_list["Result"]["Table"];

            if (items.Count > 0)
            {
                _parent_folder_id = Convert.ToInt64(items[0]["parent_folderId"]);
                _current_folder_id = folder_id;
                // The stack needs the outermost ancestor at the bottom. With rows [30, 20, 10] for
                // folder 30, the parent is 20, the reversed rows are [10, 20, 30], and the stack
                // becomes [0,10], the same as tapping down from the root. The start folder and its
                // parent are left out of the stack, but their names are still recorded.
                items.Reverse();
                parent_folder_stack.Clear();
                folder_names.Clear();
                parent_folder_stack.Push(0);

                foreach (Dictionary<string, object> folder in items)
                {
                    var f_id = Convert.ToInt64(folder["id"]);
                    if (folder_id != f_id && _parent_folder_id != f_id)
                    {
                        parent_folder_stack.Push(f_id);
                    }
                    if(!folder_names.ContainsKey(f_id))
                    {
                        folder_names.Add(f_id, Convert.ToString(folder["folder_name"]));
                    }
                    
                }
            }
        }

        /// <summary>
        /// Like GetFolderAncestors, this reads the cache first, ignoring its errors, and then the
        /// remote service. If either remote list is null the user is logged out, and IsLoading is
        /// cleared in every case.
        /// </summary>
        private async Task GetFolderAndFileList(long id)
        {
            try
            {
                dynamic response = string.Empty;
                dynamic folder_list_data_src;

                //from cached data.
                try
                {
                    response = await cache_service.GetFolderList(id, SortBy, SortAsc, 1, 1000);
                    folder_list_data_src = response;

                    response = await cache_service.GetFileList(id, SortBy, SortAsc, 1, 1000);
                    if (response != null && folder_list_data_src != null)
                    {
                        UpdateItemList(id, folder_list_data_src, response);
                    }
                }
                catch (Exception)
                {
                }

                // from remote
                response = await api_service.GetFolderList(id, SortBy, SortAsc, 1, 1000);
                folder_list_data_src = response;

                response = await api_service.GetFileList(id, SortBy, SortAsc, 1, 1000);
                if (response != null)
                {
                    if (folder_list_data_src != null)
                    {
                        UpdateItemList(id, folder_list_data_src, response);
                        return;
                    }
                }

                Common.Logout(_navigationService);
                return;
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
                return;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Both inputs use the same {"Result":{"Table":[rows]}} shape as the ancestor data.
        /// </summary>
        private void UpdateItemList(long id, string folder_list_data_src, string file_list_data_src)
        {
            this.IsLoading = false;
            var items_dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(folder_list_data_src);
            var files_dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(file_list_data_src);
            folder_list = items_dict["Result"]["Table"];
            file_list = files_dict["Result"]["Table"];

            // A response for a folder the user has already left is dropped, so a late cache or
            // remote reply cannot overwrite the current listing.
            if (id != _current_folder_id)
            {
                return;
            }

            _full_items.Clear();
            foreach (var folder in folder_list)
            {
                Document document = new Document("folder", folder);
                // Folders that are links to target documents are listed only when the selector
                // allows them.
                if (DocumentSelector.IncludeTargetDocLinks || !document.IsTargetDocLinkFolder)
                {
                    Selectable<Document> sitem = new Selectable<Document>(document);
                    _full_items.Add(sitem);
                }
            }
            foreach (var file in file_list)
            {
                Selectable<Document> sitem = new Selectable<Document>(new Document("file", file));
                // Files are pre-picked from the id list, and their fresh Document objects are
                // recorded so Confirm passes these on instead of the selector's older copies.
                sitem.Selected = _selected_document_ids.Contains(sitem.Data.ID);
                if (sitem.Selected)
                {
                    _selected_documents[sitem.Data.ID] = sitem.Data;
                }
                _full_items.Add(sitem);
            }

            // Reapplies the current filter term and adds the back row.
            ApplyFilter();
        }

        /// <summary>
        /// Detaches from the download service so it stops calling into this view model once the
        /// page is destroyed.
        /// </summary>
        public void Destroy()
        {
            try
            {
                _downloadService.OnFileDownloaded -= OnFileDownloaded;
                _downloadService.OnFileDownloadProgressChanged -= OnFileDownloadProgressChanged;
            }
            catch (Exception)
            {
            }
        }

        ~DocumentSelectionPageViewModel()
        {
        }
    }
}
