/*
 * Drives a group's main page by listing the current folder as selectable rows. The rows are built
 * from raw folder and file dictionaries plus any uploads still in progress, with filtering,
 * sorting, a three-column media grid, chat entry points and many file actions exposed as Prism
 * commands. The constructor stores the injected services, creates the collections empty and sets a
 * date-descending default sort. It then binds each command to its handler and subscribes to
 * aggregator events and to the upload and download services' completion and progress events.
 * ApplyFilter turns folder_list, file_list, uploading_documents, CurrentFolderID, parent_folder_id
 * and folder_names into the bound Items and MediaItems, so those fields must agree before it runs.
 * Sorting updates SortBy and SortAsc and reloads the current folder, and chat navigation passes
 * through GoGroupChat, gated by CanNavigate.
 */
using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.Views;
using Newtonsoft.Json;
using Prism;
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
using System.Net.Http;
using System.Threading;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
    public partial class GroupMainPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        #region -- Private helpers --
        /// <summary>
        /// Injected by the constructor and kept for the view model's lifetime; the upload and
        /// download services also deliver completion and progress events to handlers attached in
        /// the constructor.
        /// </summary>
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;
        private IUploadService _uploadService;
        private IDownloadService _downloadService;
        private IMultiMediaPickerService _multiMediaPickerService;
        private IEventAggregator _eventAggregator;
        #endregion

        #region -- Services --
        /// <summary>
        /// Two separate instances of the same service type, both created in the constructor; the
        /// second is built with its flag argument set to true, so keep calls routed to the instance
        /// they were written for.
        /// </summary>
        protected ValnoDorAPIService api_service;
        protected ValnoDorAPIService cache_service;
        #endregion



        #region -- Public properties --
        /// <summary>
        /// Raised through RaiseIsActiveChanged from the IsActive setter, and only when the value
        /// really changes, because SetProperty skips its callback for an equal value.
        /// </summary>
        public event EventHandler IsActiveChanged;
        #endregion

        #region -- Public actions --
        /// <summary>
        /// Public field with no value until it is assigned from outside; any caller must check it
        /// for null before invoking it.
        /// </summary>
        public Action<Selectable<Document>> UpdateSelectedItems;
        #endregion

        #region -- Public commands --
        /// <summary>
        /// The parameter for ShowFilterCommand must be the filter Entry, since ShowFilterBar casts
        /// it; HideFilterBar ignores its parameter.
        /// </summary>
        public DelegateCommand<object> ShowFilterCommand { get; set; }
        public DelegateCommand<object> HideFilterCommand { get; set; }
        public DelegateCommand ApplyFilterCommand { get; set; }
        public DelegateCommand ShowSortCommand { get; set; }
        public DelegateCommand ShowMediaCommand { get; set; }
        public DelegateCommand GoToConferenceManagementCommand { get; set; }
        public DelegateCommand GoToSearchCommand { get; set; }
        public DelegateCommand GoToGroupDetailsCommand { get; set; }
        public DelegateCommand OnQuickChatCommand { get; set; }
        public DelegateCommand OnConferenceChatCommand { get; set; }
        public DelegateCommand UploadCommand { get; set; }

        public DelegateCommand GroupActionCommand { get; set; }
        public DelegateCommand CreateNoteCommand { get; set; }
        public DelegateCommand ConfirmCreateNoteCommand { get; set; }
        public DelegateCommand ConfirmCreateNoteAndNextCommand { get; set; }
        public DelegateCommand CancelCreateNoteCommand { get; set; }
        public DelegateCommand CreateSubFolderCommand { get; set; }
        public DelegateCommand ConfirmCreateSubFolderCommand { get; set; }
        public DelegateCommand CancelCreateSubFolderCommand { get; set; }

        public DelegateCommand GoToFileDetailCommand { get; set; }
        public DelegateCommand RenameCommand { get; set; }
        public DelegateCommand CancelRenameCommand { get; set; }
        public DelegateCommand MoveCommand { get; set; }
        public DelegateCommand CancelMoveCommand { get; set; }
        public DelegateCommand CopyCommand { get; set; }
        public DelegateCommand CancelCopyCommand { get; set; }
        public DelegateCommand ReceiveForwardCommand { get; set; }
        public DelegateCommand CancelReceiveForwardCommand { get; set; }
        public DelegateCommand ShareLinkCommand { get; set; }
        public DelegateCommand CancelShareLinkCommand { get; set; }
        public DelegateCommand OpenShareLinkCommand { get; set; }
        public DelegateCommand CopyShareLinkCommand { get; set; }
        public DelegateCommand ShareShareLinkCommand { get; set; }

        public DelegateCommand CheckDeleteGroupConfirmTextCommand { get; set; }
        public DelegateCommand ConfirmDeleteGroupCommand { get; set; }
        public DelegateCommand CancelDeleteGroupCommand { get; set; }

        public DelegateCommand CancelSelectionModeCommand { get; set; }
        public DelegateCommand SelectionModeActionCommand { get; set; }
        public DelegateCommand CancelSelectionModeActionCommand { get; set; }
        /// <summary>
        /// Commands typed on Selectable&lt;Document&gt; receive the tapped or acted-on row itself,
        /// so their handlers work on the wrapper and reach the document through its Data.
        /// </summary>
        public DelegateCommand<Selectable<Document>> ItemTappedCommand { get; set; }
        public DelegateCommand<Selectable<Document>> FileKeyCommand { get; set; }
        public DelegateCommand<Selectable<Document>> FileDownloadCommand { get; set; }
        public DelegateCommand<Selectable<Document>> FileFolderMoreActionCommand { get; set; }
        public DelegateCommand<Selectable<Document>> ToggleFullFolderPathCommand { get; set; }
        public DelegateCommand<Selectable<Document>> OpenNoteViewerCommand { get; set; }

        public DelegateCommand<Selectable<Document>> ActivateSelectionModeCommand { get; set; }
        public DelegateCommand<Selectable<Document>> SelectCommand { get; set; }

        /// <summary>
        /// Receives whichever object from ActionList was tapped and passes it on to GoAction, so
        /// its type depends on what was put into ActionList.
        /// </summary>
        public DelegateCommand<object> ListActionItemTappedCommand { get; set; }
        #endregion

        #region -- Constructor --
        /// <summary>
        /// All dependencies arrive through injection, while the two API service instances are
        /// created here rather than injected.
        /// </summary>
        public GroupMainPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator,
            IUploadService uploadService, IDownloadService downloadService, IMultiMediaPickerService multiMediaPickerService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _eventAggregator = eventAggregator;
            _uploadService = uploadService;
            _downloadService = downloadService;
            _multiMediaPickerService = multiMediaPickerService;

            api_service = new ValnoDorAPIService();
            cache_service = new ValnoDorAPIService(true);

            // Every collection and lookup is created before anything can bind to it or call
            // ApplyFilter, which reads uploading_documents, folder_list and file_list without null
            // checks.
            Items = new ObservableCollection<Selectable<Document>>();
            MediaItems = new ObservableCollection<List<Selectable<Document>>>();
            SelectedItems = new ObservableCollection<Selectable<Document>>();
            ActionList = new ObservableCollection<object>();
            selected_folder_ids = new List<long>();
            selected_file_ids = new List<long>();
            parent_folder_stack = new Stack<long>();
            folder_names = new Dictionary<long, string>();
            uploading_documents = new Dictionary<long, List<Document>>();
            conference_domains = new Dictionary<string, ConferenceDomain>();
            folder_list = new List<Dictionary<string, object>>();
            file_list = new List<Dictionary<string, object>>();
            // Sort code 4 is date and SortAsc false means descending, which matches the last sort
            // option: its index 5 gives 5 / 2 = 2, mapping to 4, and 5 % 2 = 1, meaning
            // descending.
            SortBy = 4;
            SortAsc = false;

            // ShowFilterCommand and HideFilterCommand carry an object parameter; the rest of this
            // block takes none, up to the row-typed commands further down.
            ShowFilterCommand = new DelegateCommand<object>(ShowFilterBar);
            HideFilterCommand = new DelegateCommand<object>(HideFilterBar);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);
            ShowSortCommand = new DelegateCommand(ListSortOption);
            ShowMediaCommand = new DelegateCommand(ShowMediaCollection);
            GoToConferenceManagementCommand = new DelegateCommand(GoToConferenceManagement);
            GoToSearchCommand = new DelegateCommand(GoToSearch);
            GoToGroupDetailsCommand = new DelegateCommand(GoToGroupDetails);
            OnQuickChatCommand = new DelegateCommand(StartQuickChat);
            OnConferenceChatCommand = new DelegateCommand(StartConferenceChat);
            UploadCommand = new DelegateCommand(ListUploadOption);
            GroupActionCommand = new DelegateCommand(ListGroupActionAsync);
            CreateNoteCommand = new DelegateCommand(GoCreateNote);
            ConfirmCreateNoteCommand = new DelegateCommand(ConfirmCreateNote);
            ConfirmCreateNoteAndNextCommand = new DelegateCommand(ConfirmCreateNoteAndNext);
            CancelCreateNoteCommand = new DelegateCommand(CancelCreateNote);
            CreateSubFolderCommand = new DelegateCommand(GoCreateSubFolder);
            ConfirmCreateSubFolderCommand = new DelegateCommand(ConfirmCreateSubFolder);
            CancelCreateSubFolderCommand = new DelegateCommand(CancelCreateSubFolder);
            GoToFileDetailCommand = new DelegateCommand(GoToFileDetail);
            RenameCommand = new DelegateCommand(Rename);
            CancelRenameCommand = new DelegateCommand(CancelRename);
            MoveCommand = new DelegateCommand(Move);
            CancelMoveCommand = new DelegateCommand(CancelMove);
            CopyCommand = new DelegateCommand(Copy);
            CancelCopyCommand = new DelegateCommand(CancelCopy);
            ReceiveForwardCommand = new DelegateCommand(ReceiveForward);
            CancelReceiveForwardCommand = new DelegateCommand(CancelReceiveForward);
            ShareLinkCommand = new DelegateCommand(ShareLink);
            CancelShareLinkCommand = new DelegateCommand(CancelShareLink);
            OpenShareLinkCommand = new DelegateCommand(OpenShareLink);
            CopyShareLinkCommand = new DelegateCommand(CopyShareLink);
            ShareShareLinkCommand = new DelegateCommand(ShareShareLink);
            CheckDeleteGroupConfirmTextCommand = new DelegateCommand(CheckDeleteGroupConfirmText);
            ConfirmDeleteGroupCommand = new DelegateCommand(ConfirmDeleteGroup);
            CancelDeleteGroupCommand = new DelegateCommand(CancelDeleteGroup);
            CancelSelectionModeCommand = new DelegateCommand(CancelSelectionMode);
            SelectionModeActionCommand = new DelegateCommand(ListSelectionModeAction);
            CancelSelectionModeActionCommand = new DelegateCommand(CancelSelectionModeAction);
            // Tapping a row routes to GoChat with that row's Selectable<Document> wrapper.
            ItemTappedCommand = new DelegateCommand<Selectable<Document>>(GoChat);
            FileKeyCommand = new DelegateCommand<Selectable<Document>>(GoFileKey);
            FileDownloadCommand = new DelegateCommand<Selectable<Document>>(DownloadFile);
            FileFolderMoreActionCommand = new DelegateCommand<Selectable<Document>>(ListFileFolderMoreAction);
            ToggleFullFolderPathCommand = new DelegateCommand<Selectable<Document>>(ToggleFullFolderPath);
            OpenNoteViewerCommand = new DelegateCommand<Selectable<Document>>(OpenNoteViewer);
            ActivateSelectionModeCommand = new DelegateCommand<Selectable<Document>>(ActivateSelectionMode);
            SelectCommand = new DelegateCommand<Selectable<Document>>(Select);
            ListActionItemTappedCommand = new DelegateCommand<object>(GoAction);

            // The aggregator subscriptions keep these handlers reachable from the event aggregator
            // once the view model exists.
            _eventAggregator.GetEvent<RenameChatGroupEvent>().Subscribe(RenameChatGroup);
            _eventAggregator.GetEvent<ChangeChatGroupIconEvent>().Subscribe(ChangeChatGroupIcon);
            _eventAggregator.GetEvent<GroupMainUploadCompleteEvent>().Subscribe(UploadComplete);
            // Service events can fire while the page is not shown; OnFileDownloaded forwards each
            // finished download to OnDocumentSaved.
            _downloadService.OnFileDownloaded += OnFileDownloaded;
            _downloadService.OnFileDownloadProgressChanged += OnFileDownloadProgressChanged;
            _uploadService.OnFileUploaded += OnFileUploaded;
            _uploadService.OnFileUploadProgressChanged += OnFileUploadProgressChanged;
        }
        #endregion

        #region -- Public properties --

        /// <summary>
        /// Navigation gate: GoGroupChat returns at once while this is false, clears it before
        /// navigating and sets it back only when navigation fails, so after a success it stays
        /// false until it is set again.
        /// </summary>
        public bool CanNavigate
        {
            get => _canNavigate;
            set
            {
                SetProperty(ref _canNavigate, value);
            }
        }

        public bool IsNavigatedTo
        {
            get => _isNavigatedTo;
            set
            {
                SetProperty(ref _isNavigatedTo, value);
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                SetProperty(ref _isLoading, value);
            }
        }

        /// <summary>
        /// IActiveAware flag; the setter passes RaiseIsActiveChanged to SetProperty so that
        /// listeners hear only real changes.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                SetProperty(ref _isActive, value, RaiseIsActiveChanged);
            }
        }

        /// <summary>
        /// Virtual so a subclass can add work on activation changes; with no subscribers the
        /// null-conditional call does nothing.
        /// </summary>
        protected virtual void RaiseIsActiveChanged()
        {
            this.IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Set true by ShowFilterBar and false by HideFilterBar, which also clears the term and
        /// relists.
        /// </summary>
        public bool ShowFilter
        {
            get => _showFilter;
            set
            {
                SetProperty(ref _showFilter, value);
            }
        }

        /// <summary>
        /// May be null or padded with spaces, since ApplyFilter treats null as empty and trims it;
        /// setting it does not refilter by itself, and ApplyFilter must run for the list to change.
        /// </summary>
        public string FilterTerm
        {
            get => _filter_term;
            set
            {
                SetProperty(ref _filter_term, value);
            }
        }

        /// <summary>
        /// Sort field code as ListSortOption writes it: 2 is name, 0 is size, 4 is date; changing
        /// it alone does not reload the list.
        /// </summary>
        public int SortBy
        {
            get => _sortBy;
            set
            {
                SetProperty(ref _sortBy, value);
            }
        }

        public bool SortAsc
        {
            get => _sortAsc;
            set
            {
                SetProperty(ref _sortAsc, value);
            }
        }

        /// <summary>
        /// Set by ApplyFilter when Items is empty; inside a sub-folder the back row is always
        /// listed, so there this stays false.
        /// </summary>
        public bool IsFileNotFound
        {
            get => _isFileNotFound;
            set
            {
                SetProperty(ref _isFileNotFound, value);
            }
        }

        /// <summary>
        /// True only when a non-empty term matched no row; it is computed before the back row is
        /// added, so a sub-folder can show the back row and still report no match.
        /// </summary>
        public bool IsFileNotFoundByFilter
        {
            get => _isFileNotFoundByFilter;
            set
            {
                SetProperty(ref _isFileNotFoundByFilter, value);
            }
        }

        /// <summary>
        /// Switched by ShowMediaCollection; MediaItems is rebuilt by ApplyFilter whether or not
        /// this is on.
        /// </summary>
        public bool ShowMedia
        {
            get => _showMedia;
            set
            {
                SetProperty(ref _showMedia, value);
            }
        }

        public bool ShowCreateNote
        {
            get => _showCreateNote;
            set
            {
                SetProperty(ref _showCreateNote, value);
            }
        }

        public string NoteName
        {
            get => _note_name;
            set
            {
                SetProperty(ref _note_name, value);
            }
        }

        public bool ShowCreateSubFolder
        {
            get => _showCreateSubFolder;
            set
            {
                SetProperty(ref _showCreateSubFolder, value);
            }
        }

        public string SubFolderName
        {
            get => _subfolder_name;
            set
            {
                SetProperty(ref _subfolder_name, value);
            }
        }

        public bool ShowRename
        {
            get => _showRename;
            set
            {
                SetProperty(ref _showRename, value);
            }
        }

        public string RenameFolderFileName
        {
            get => _rename_folder_file_name;
            set
            {
                SetProperty(ref _rename_folder_file_name, value);
            }
        }

        public bool ShowShareLink
        {
            get => _showShareLink;
            set
            {
                SetProperty(ref _showShareLink, value);
            }
        }

        public bool ShowShareLinkActions
        {
            get => _showShareLinkActions;
            set
            {
                SetProperty(ref _showShareLinkActions, value);
            }
        }

        public string ShareLinkUri
        {
            get => _share_link_uri;
            set
            {
                SetProperty(ref _share_link_uri, value);
            }
        }

        public bool ShareLinkEnabled
        {
            get => _share_link_enabled;
            set
            {
                SetProperty(ref _share_link_enabled, value);
            }
        }

        public string ShareLinkPassword
        {
            get => _share_link_password;
            set
            {
                SetProperty(ref _share_link_password, value);
            }
        }

        public bool ShowMove
        {
            get => _showMove;
            set
            {
                SetProperty(ref _showMove, value);
            }
        }

        public bool ShowCopy
        {
            get => _showCopy;
            set
            {
                SetProperty(ref _showCopy, value);
            }
        }

        public string MovingDocumentMessage
        {
            get => _moving_document_message;
            set
            {
                SetProperty(ref _moving_document_message, value);
            }
        }

        public string CopyingDocumentMessage
        {
            get => _copying_document_message;
            set
            {
                SetProperty(ref _copying_document_message, value);
            }
        }

        public Document SelectedDocument
        {
            get => _selected_document;
            set
            {
                SetProperty(ref _selected_document, value);
            }
        }

        public bool ShowDeleteGroup
        {
            get => _showDeleteGroup;
            set
            {
                SetProperty(ref _showDeleteGroup, value);
            }
        }

        public bool ShowDeleteGroupConfirmButton
        {
            get => _showDeleteGroupConfirmButton;
            set
            {
                SetProperty(ref _showDeleteGroupConfirmButton, value);
            }
        }

        public string DeleteGroupTitle
        {
            get => _deleteGroupTitle;
            set
            {
                SetProperty(ref _deleteGroupTitle, value);
            }
        }

        public string DeleteGroupMessage
        {
            get => _deleteGroupMessage;
            set
            {
                SetProperty(ref _deleteGroupMessage, value);
            }
        }

        public string DeleteGroupConfirmText
        {
            get => _deleteGroupConfirmText;
            set
            {
                SetProperty(ref _deleteGroupConfirmText, value);
            }
        }

        /// <summary>
        /// ShowFilterBar calls CancelSelectionMode before opening the filter bar, so opening the
        /// filter always leaves selection mode first.
        /// </summary>
        public bool IsSelectionMode
        {
            get => _isSelectionMode;
            set
            {
                SetProperty(ref _isSelectionMode, value);
            }
        }

        public bool IsReceivingForward
        {
            get => _isReceivingForward;
            set
            {
                SetProperty(ref _isReceivingForward, value);
            }
        }

        public string ReceivingForwardDocumentMessage
        {
            get => _receivingForwardDocumentMessage;
            set
            {
                SetProperty(ref _receivingForwardDocumentMessage, value);
            }
        }

        public string ActionSheetName
        {
            get => _actionSheetName;
            set
            {
                SetProperty(ref _actionSheetName, value);
            }
        }

        /// <summary>
        /// Holds items of any type; a tapped entry comes back through ListActionItemTappedCommand.
        /// </summary>
        public ObservableCollection<object> ActionList
        {
            get => _action_list;
            set
            {
                SetProperty(ref _action_list, value);
            }
        }

        public bool ShowActionList
        {
            get => _showActionList;
            set
            {
                SetProperty(ref _showActionList, value);
            }
        }

        public bool IsLongActionList
        {
            get => _isLongActionList;
            set
            {
                SetProperty(ref _isLongActionList, value);
            }
        }

        /// <summary>
        /// ApplyFilter reads Group null-safely, but GoQuickChat, GoConferenceChat and GoGroupChat
        /// dereference Group and Group.Target directly, so both must be set before a chat command
        /// runs.
        /// </summary>
        public ChatGroup Group
        {
            get => _group;
            set
            {
                SetProperty(ref _group, value);
            }
        }

        /// <summary>
        /// Also serves as the root folder's ID: ApplyFilter treats CurrentFolderID equal to GroupID
        /// as the root, where no back row is added, and GoGroupChat sends it as both ChatID and
        /// FolderID.
        /// </summary>
        public long GroupID
        {
            get => _groupID;
            set
            {
                SetProperty(ref _groupID, value);
            }
        }

        public string GroupName
        {
            get => _groupName;
            set
            {
                SetProperty(ref _groupName, value);
            }
        }

        public bool IsOwner
        {
            get => _isOwner;
            set
            {
                SetProperty(ref _isOwner, value);
            }
        }

        public bool IsOwnerOrAdmin
        {
            get => _isOwnerOrAdmin;
            set
            {
                SetProperty(ref _isOwnerOrAdmin, value);
            }
        }

        public string GroupUnreadNum
        {
            get => _group_unreadNum;
            set
            {
                SetProperty(ref _group_unreadNum, value);
            }
        }

        public string GroupIconImageSource
        {
            get => _groupIconImageSource;
            set
            {
                SetProperty(ref _groupIconImageSource, value);
            }
        }

        /// <summary>
        /// ApplyFilter replaces this collection as a whole instead of editing it, so bindings pick
        /// up the new list through the property change.
        /// </summary>
        public ObservableCollection<Selectable<Document>> Items
        {
            get => _items;
            set
            {
                SetProperty(ref _items, value);
            }
        }

        /// <summary>
        /// Each inner list is one row of exactly three media cells, padded with invisible blanks by
        /// ApplyFilter.
        /// </summary>
        public ObservableCollection<List<Selectable<Document>>> MediaItems
        {
            get => _media_items;
            set
            {
                SetProperty(ref _media_items, value);
            }
        }

        public ObservableCollection<Selectable<Document>> SelectedItems
        {
            get => _selected_items;
            set
            {
                SetProperty(ref _selected_items, value);
            }
        }

        /// <summary>
        /// Plain auto-properties that raise no change notification, so the bindings do not see
        /// later writes.
        /// </summary>
        public double MediaItemWidth { get; set; }

        public double FileListFooterHeight { get; set; }

        /// <summary>
        /// Key into uploading_documents and folder_names; only this class can set it.
        /// </summary>
        public long CurrentFolderID { get; private set; }

        public bool IsTargetDocLinkFolder
        {
            get => is_target_doc_link_folder;
            set
            {
                SetProperty(ref is_target_doc_link_folder, value);
            }
        }
        #endregion

        #region -- Private helpers --
        /// <summary>
        /// Raw rows for the current folder, one dictionary per folder or file; ApplyFilter wraps
        /// each one in a Document tagged "folder" or "file".
        /// </summary>
        protected List<Dictionary<string, object>> folder_list;
        protected List<Dictionary<string, object>> file_list;

        private bool _canNavigate;
        private bool _isNavigatedTo;
        private bool _isLoading;
        private bool _isActive;
        private bool _showFilter;
        private string _filter_term;
        private int _sortBy;
        private bool _sortAsc;
        private bool _isFileNotFound;
        private bool _isFileNotFoundByFilter;
        private bool _showMedia;
        private bool _showCreateNote;
        private string _note_name;
        private bool _showCreateSubFolder;
        private string _subfolder_name;
        private bool _showRename;
        private string _rename_folder_file_name;
        private bool _showShareLink;
        private bool _showShareLinkActions;
        private string _share_link_uri;
        private bool _share_link_enabled;
        private string _share_link_password;
        private bool _showMove;
        private bool _showCopy;
        private string _moving_document_message;
        private string _copying_document_message;
        private Document _selected_document;
        private bool _showDeleteGroup;
        private bool _showDeleteGroupConfirmButton;
        private string _deleteGroupTitle;
        private string _deleteGroupMessage;
        private string _deleteGroupConfirmText;
        private bool _isSelectionMode;
        private bool _isReceivingForward;
        private string _receivingForwardDocumentMessage;
        private string _actionSheetName;
        private ObservableCollection<object> _action_list;
        private bool _showActionList;
        private bool _isLongActionList;
        private ChatGroup _group;
        private long _groupID;
        private string _groupName;
        private bool _isOwner;
        private bool _isOwnerOrAdmin;
        private string _group_unreadNum;
        private string _groupIconImageSource;
        private ObservableCollection<Selectable<Document>> _items;
        private ObservableCollection<List<Selectable<Document>>> _media_items;
        private ObservableCollection<Selectable<Document>> _selected_items;
        /// <summary>
        /// Keep folder and file IDs in separate lists, because the rows mix both kinds.
        /// </summary>
        private List<long> selected_folder_ids;
        private List<long> selected_file_ids;

        /// <summary>
        /// Public hooks with no value until they are assigned from outside.
        /// </summary>
        public Selectable<Document> ScrollToDocument;
        public ScrollToPosition ScrollToPosition;
        public Action<Selectable<Document>, ScrollToPosition> ScrollToDocumentAction;

        private Document viewing_document;
        /// <summary>
        /// ID of the folder above the current one; ApplyFilter gives it to the back row, and
        /// ListSortOption passes it when reloading.
        /// </summary>
        private long parent_folder_id;
        private bool is_target_doc_link_folder;
        private Stack<long> parent_folder_stack;
        /// <summary>
        /// Display names by folder ID; whenever CurrentFolderID is not GroupID it must be present
        /// here, or the indexer in ApplyFilter throws KeyNotFoundException.
        /// </summary>
        private Dictionary<long, string> folder_names;
        /// <summary>
        /// Documents still uploading, grouped by the folder they go to; only the current folder's
        /// entry is listed, ahead of its folders and files.
        /// </summary>
        private Dictionary<long, List<Document>> uploading_documents;
        private Dictionary<string, ConferenceDomain> conference_domains;

        /// <summary>
        /// Leaving selection mode first keeps the filter bar and selection mode apart; the cast
        /// below fails for a parameter that is not an Entry, and a null parameter fails on Focus.
        /// </summary>
        private void ShowFilterBar(object obj)
        {
            CancelSelectionMode();
            this.ShowFilter = true;
            ((Entry)obj).Focus();
        }

        /// <summary>
        /// Clearing the term before ApplyFilter brings back the full unfiltered list; for example,
        /// hiding the filter with "rep" typed lists every row again.
        /// </summary>
        private void HideFilterBar(object obj)
        {
            this.ShowFilter = false;
            this.FilterTerm = string.Empty;
            ApplyFilter();
        }
        #endregion


        #region -- Filter, sort, media view, chats, downloads --
        /// <summary>Lists the folder's rows that match FilterTerm: uploads in progress first, then folders and files; the back row ("..") heads every sub-folder.</summary>
        private void ApplyFilter()
        {
            // A null term becomes empty and spaces are trimmed, so "  rep " filters on "rep".
            var term = (FilterTerm ?? string.Empty).Trim();
            // Rows carry the contact or conference they come from; a group's own rows carry none.
            var target = string.IsNullOrEmpty(Group?.Target?.TargetType) ? null : Group.Target;
            var items = new List<Selectable<Document>>();
            // In-progress uploads are wrapped with the single-argument constructor, unlike folder
            // and file rows, which get false and OnItemSelectionChanged.
            if (uploading_documents.ContainsKey(CurrentFolderID))
                items.AddRange(uploading_documents[CurrentFolderID].Select(d => new Selectable<Document>(d)));
            // Folders precede files, and within each kind rows keep the order of folder_list and
            // file_list, which is the order the last load produced.
            foreach (var row in folder_list)
                items.Add(new Selectable<Document>(new Document("folder", row, target), false, OnItemSelectionChanged));
            foreach (var row in file_list)
                items.Add(new Selectable<Document>(new Document("file", row, target), false, OnItemSelectionChanged));
            // The match ignores case and also applies to uploading rows; an empty term keeps every
            // row, since any string contains the empty string.
            items = items.FindAll(x => x.Data.Name.Contains(term, StringComparison.OrdinalIgnoreCase));
            IsFileNotFoundByFilter = term.Length > 0 && items.Count == 0;
            // The back row goes in after filtering, so no term can hide it; its ID is
            // parent_folder_id and its label names the current folder from folder_names.
            if (CurrentFolderID != GroupID)
            {
                items.Insert(0, new Selectable<Document>(new Document(parent_folder_id, 0, "back", "", "..", $"[{AppResources.CurrentFolder}: {folder_names[CurrentFolderID]}]", "0")));
            }
            Items = new ObservableCollection<Selectable<Document>>(items);
            // The back row counts here, so an empty sub-folder still lists one row.
            IsFileNotFound = Items.Count == 0;
            // The media view shows the listed images and videos three to a row.
            var media = Items.Where(x => x.Data.IsFile && (Common.IsImageFile(x.Data.FileType) || Common.IsVideoFile(x.Data.FileType))).ToList();
            // Pads the media list with hidden blank cells to a multiple of three: 7 media give 2
            // blanks and 9 cells, while 0 media stay at 0 and produce no rows.
            while (media.Count % 3 != 0)
                media.Add(new Selectable<Document>(new Document(0, 0, "blank", "", "", "", "0") { IsVisible = false }));
            // After padding, (Count + 2) / 3 equals Count / 3; with 9 cells it gives 3 rows, and
            // row i takes cells 3i through 3i + 2.
            MediaItems = new ObservableCollection<List<Selectable<Document>>>(
                Enumerable.Range(0, (media.Count + 2) / 3).Select(i => media.Skip(i * 3).Take(3).ToList()));
        }

        /// <summary>
        /// The option order pairs each field as ascending then descending, which is what the index
        /// arithmetic below relies on.
        /// </summary>
        private async void ListSortOption()
        {
            var lists = new[] { AppResources.SortBy_Name_Asc, AppResources.SortBy_Name_Desc, AppResources.SortBy_Size_Asc,
                AppResources.SortBy_Size_Desc, AppResources.SortBy_Date_Asc, AppResources.SortBy_Date_Desc };
            // Cancel or dismissal returns a value that is not in the list, so IndexOf yields -1
            // and nothing changes.
            var sort_by = await _pageDialogService.DisplayActionSheetAsync(AppResources.Sort, AppResources.Cancel, null, lists);
            // As GetFileList takes them: 2 is name, 0 is size and 4 is date.
            var index = Array.IndexOf(lists, sort_by);
            if (index < 0)
                return;
            // Index / 2 picks the field and the parity picks the direction; for example, "size
            // descending" is index 3, so 3 / 2 = 1 maps to 0 and 3 % 2 = 1 means descending.
            SortBy = new[] { 2, 0, 4 }[index / 2];
            SortAsc = index % 2 == 0;
            // Reloads the current folder under its present parent with the new sort values; the
            // two false flags are passed through unchanged.
            await GetFolderAndFileList(CurrentFolderID, parent_folder_id, false, false);
        }

        /// <summary>Switches between the list and the media view.</summary>
        public void ShowMediaCollection()
        {
            // Only flips the view; the contents of both views come from ApplyFilter.
            ShowMedia = !ShowMedia;
        }

        /// <summary>
        /// Quick chat uses the quick-chat name for a connected conference and the group name
        /// otherwise; for the icon, a contact's icon wins, then the conference's quick-chat icon,
        /// then the group icon.
        /// </summary>
        private Task GoQuickChat() => GoGroupChat("chat", (Group.Target.IsConnectedConference) ? Group.QuickChatGroupName : GroupName,
            (Group.Target.IsContact) ? Group.Target.ContactIconFilename : (Group.Target.IsConnectedConference) ? Group.QuickChatIconFileName : Group.IconFileName);

        /// <summary>
        /// Conference chat always uses the group name, taking the contact icon for a contact target
        /// and the group icon otherwise.
        /// </summary>
        private Task GoConferenceChat() => GoGroupChat("conf.chat", GroupName, (Group.Target.IsContact) ? Group.Target.ContactIconFilename : Group.IconFileName);

        /// <summary>Opens the group's chat as SendFileToGroupChat does, without forwarding anything.</summary>
        private async Task GoGroupChat(string type, string name, string icon)
        {
            // Clearing the gate before the await stops a second tap from starting a second
            // navigation while this one is in flight.
            if (!CanNavigate)
                return;
            CanNavigate = false;
            // ChatRoomPro reads its settings from this ExpandoObject by member name, so these
            // names have to stay as they are.
            dynamic ChatRoomInfo = new System.Dynamic.ExpandoObject();
            ChatRoomInfo.ChatRoomName = name;
            ChatRoomInfo.Type = type;
            ChatRoomInfo.ChatID = GroupID;
            // Opens at the group's root folder, since GroupID doubles as that folder's ID.
            ChatRoomInfo.FolderID = GroupID;
            ChatRoomInfo.IsDownloadable = false;
            ChatRoomInfo.IsScrollWaitRequired = false;
            // The chat type is wrapped in '#' marks, so "chat" becomes "#chat#" and "conf.chat"
            // becomes "#conf.chat#".
            ChatRoomInfo.FileType = "#" + type + "#";
            ChatRoomInfo.FolderUserID = Group.OwnerUserID;
            ChatRoomInfo.PhysicalFileName = icon;
            ChatRoomInfo.ContactTarget = Group.Target;
            // Only a failed navigation re-opens the gate; after a success CanNavigate stays false.
            var result = await _navigationService.NavigateAsync("ChatRoomPro", new NavigationParameters { { "ChatRoomInfo", ChatRoomInfo } });
            if (!result.Success)
                CanNavigate = true;
        }

        /// <summary>A download finished: opened, shared or uploaded here as OnDocumentSaved decides.</summary>
        private void OnFileDownloaded(object sender, DownloadEventArgs e) =>
            OnDocumentSaved(new FileSavedEvent { ModelObject = e.ModelObject, FileSaved = e.FileSaved, FilePath = e.FilePath });
        #endregion

        #region -- Timer related --
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the local time of
        /// construction in 100-nanosecond ticks.
        /// </summary>
        private long _timer_ticks = DateTime.Now.Ticks;
        #endregion
    }
}
