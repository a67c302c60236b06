using MonkeyCache.SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ChatPointX.Models;
using ChatPointX.Services;
using FFImageLoading.Forms;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Mvvm;
using Prism.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// Shows one file's details, its group, and per-member download statistics. Data is loaded
    /// first from cache, then from the server, in GetDetail.
    /// </summary>
    public class FileDetailPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        //Define prism service
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;

        //Define Download/Upload service
        private IUploadService _uploadService;
        private IDownloadService _downloadService;

        //Define Event aggregator for internal pub/sub event service
        private IEventAggregator _eventAggregator;

        //Define service for api call
        protected ValnoDorAPIService api_service;
        protected ValnoDorAPIService cache_service;

        #region Public events
        public event EventHandler IsActiveChanged;
        #endregion

        #region Public Commands
        //Diclare your command here for DelegateCommand(params) handling on xaml
        public DelegateCommand<object> ShowFilterCommand { get; set; }
        public DelegateCommand<object> HideFilterCommand { get; set; }
        public DelegateCommand ApplyFilterCommand { get; set; }
        public DelegateCommand RenameCommand { get; set; }
        public DelegateCommand ShareCommand { get; set; }
        public DelegateCommand DownloadCommand { get; set; }
        public DelegateCommand OpenNoteViewerCommand { get; set; }
        public DelegateCommand GoToGroupDetailCommand { get; set; }
        public DelegateCommand GoToFileKeyCommand { get; set; }
        public DelegateCommand GoToPhotoAnalysisCommand { get; set; }
        public DelegateCommand ViewInFolderCommand { get; set; }
        public DelegateCommand SearchRelatedMessagesCommand { get; set; }
        public DelegateCommand<DocumentDownloadStatus> ItemTappedCommand { get; set; }
        #endregion

        #region Public Properties
        //Define your public properties for xaml's binding data & event
        private bool _canNavigate = true;
        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        private bool _isNavigatedTo;
        public bool IsNavigatedTo
        {
            get { return _isNavigatedTo; }
            set { SetProperty(ref _isNavigatedTo, value); }
        }

        private bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }

        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        private bool _showFilter;
        public bool ShowFilter
        {
            get { return _showFilter; }
            set { SetProperty(ref _showFilter, value); }
        }

        private string _filter_term = string.Empty;
        public string FilterTerm
        {
            get { return _filter_term; }
            set { SetProperty(ref _filter_term, value); }
        }

        private bool _isRecordNotFound;
        public bool IsRecordNotFound
        {
            get { return _isRecordNotFound; }
            set { SetProperty(ref _isRecordNotFound, value); }
        }

        private long _folderID;
        private long _documentID;

        private ChatGroup _group;
        public ChatGroup Group
        {
            get { return _group; }
            set { SetProperty(ref _group, value); }
        }

        private long _groupID;
        public long GroupID
        {
            get { return _groupID; }
            set { SetProperty(ref _groupID, value); }
        }

        private string _groupName;
        public string GroupName
        {
            get { return _groupName; }
            set { SetProperty(ref _groupName, value); }
        }

        private bool _isOwner;
        public bool IsOwner
        {
            get { return _isOwner; }
            set { SetProperty(ref _isOwner, value); }
        }

        private long _owner_user_id;
        public long OwnerUserID
        {
            get { return _owner_user_id; }
            set { SetProperty(ref _owner_user_id, value); }
        }

        private string _groupIconImageSource = string.Empty;
        public string GroupIconImageSource
        {
            get { return _groupIconImageSource; }
            set { SetProperty(ref _groupIconImageSource, value); }
        }

        private long _search_hit_count;
        public long SearchHitCount
        {
            get { return _search_hit_count; }
            set { SetProperty(ref _search_hit_count, value); }
        }

        private Document _document;
        public Document Document
        {
            get { return _document; }
            set { SetProperty(ref _document, value); }
        }

        private bool _isPhotoAnalysisVisible;
        public bool IsPhotoAnalysisVisible
        {
            get { return _isPhotoAnalysisVisible; }
            set { SetProperty(ref _isPhotoAnalysisVisible, value); }
        }

        private System.Collections.ObjectModel.ObservableCollection<DocumentDownloadStatus> _group_member_items;
        public System.Collections.ObjectModel.ObservableCollection<DocumentDownloadStatus> GroupMemberItems
        {
            get { return _group_member_items; }
            set { SetProperty(ref _group_member_items, value); }
        }
        #endregion

        #region Protected Properties
        protected Dictionary<string, object> group_owner = new Dictionary<string, object>();
        protected List<Dictionary<string, object>> group_member_list = new List<Dictionary<string, object>>();

        protected List<Dictionary<string, object>> statistics = new List<Dictionary<string, object>>();
        protected Dictionary<long, Dictionary<string, object>> statistics_dict = new Dictionary<long, Dictionary<string, object>>();
        #endregion

        //Defined all constructor here
        public FileDetailPageViewModel (INavigationService navigationService, 
                                       IPageDialogService pageDialogService, 
                                       IUploadService uploadService,
                                       IDownloadService downloadService,
                                       IEventAggregator eventAggregator)
        {
            //Initialize services
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;

            _uploadService = uploadService;
            _downloadService = downloadService;
            // These handlers are removed in Destroy, so the download service no longer calls into
            // this view model after the page is gone.
            _downloadService.OnFileDownloaded += OnFileDownloaded;
            _downloadService.OnFileDownloadProgressChanged += OnFileDownloadProgressChanged;

            _eventAggregator = eventAggregator;

            // api_service, built with false, serves the server pass of GetDetail. cache_service
            // serves the cached pass.
            api_service = new ValnoDorAPIService(false);
            cache_service = new ValnoDorAPIService();

            ShowFilterCommand = new DelegateCommand<object>(ShowFilterBar);
            HideFilterCommand = new DelegateCommand<object>(HideFilterBar);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);

            ShareCommand = new DelegateCommand(ShareFile);
            DownloadCommand = new DelegateCommand(DownloadFile);

            OpenNoteViewerCommand = new DelegateCommand(OpenNoteViewer);

            GoToGroupDetailCommand = new DelegateCommand(GoToGroupDetail);
            GoToFileKeyCommand = new DelegateCommand(GoToFileKey);
            GoToPhotoAnalysisCommand = new DelegateCommand(GoToPhotoAnalysis);

            ViewInFolderCommand = new DelegateCommand(ViewInFolder);
            SearchRelatedMessagesCommand = new DelegateCommand(SearchRelatedMessages);

            ItemTappedCommand = new DelegateCommand<DocumentDownloadStatus>(GoToUserDetail);

            GroupMemberItems = new System.Collections.ObjectModel.ObservableCollection<DocumentDownloadStatus>();
        }

        #region Private functions
        private void ShowFilterBar(object obj)
        {
            ShowFilter = true;

            // The command parameter must be the filter Entry. Any other object throws
            // InvalidCastException.
            Entry filter = (Entry)obj;
            filter.Focus();
        }

        private void HideFilterBar(object obj)
        {
            // The term is cleared before ApplyFilter so the full member list is restored when the
            // bar closes.
            ShowFilter = false;
            FilterTerm = string.Empty;
            ApplyFilter();
        }

        /// <summary>
        /// Rebuilds the list from the raw member dictionaries rather than from GroupMemberItems, so
        /// clearing the term brings back the full list. Matching is a case-insensitive substring
        /// test on the trimmed term, and an empty term matches everyone. Nothing happens while
        /// group_member_list is empty.
        /// </summary>
        private void ApplyFilter()
        {
            if (group_member_list.Count > 0)
            {
                System.Collections.ObjectModel.ObservableCollection<DocumentDownloadStatus> collection = new System.Collections.ObjectModel.ObservableCollection<DocumentDownloadStatus>();

                if (!Group.Target.IsConnectedConference && (FilterTerm.Trim() == string.Empty || group_owner["username"].ToString().ToLower().Contains(FilterTerm.Trim().ToLower())))
                {
                    GroupMember groupMember = new GroupMember(group_owner);
                    DocumentDownloadStatus documentStatus = new DocumentDownloadStatus(groupMember, Document, GetUserDownloadStatistics(groupMember.ID));
                    documentStatus.GroupMember.GroupAdmin = true;
                    collection.Add(documentStatus);
                }

                if (Group.Target.TargetType == "contact_in")
                {
                    if (FilterTerm.Trim() == string.Empty || Group.Target.ContactUserName.ToLower().Contains(FilterTerm.Trim().ToLower()))
                    {
                        collection.Add(new DocumentDownloadStatus(new GroupMember(Group.Target), Document, GetUserDownloadStatistics(Group.Target.ContactUserID)));
                    }
                }
                else
                {
                    Dictionary<string, GroupMember> admin_user = new Dictionary<string, GroupMember>(StringComparer.OrdinalIgnoreCase);
                    foreach (Dictionary<string, object> item in group_member_list)
                    {
                        if (Group.Target.IsConnectedConference)
                        {
                            string code = Convert.ToString(item["system_group_code"]);
                            if (!admin_user.ContainsKey(code))
                            {
                                admin_user.Add(code, null);
                                if (FilterTerm.Trim() == string.Empty || Convert.ToString(item["folder_owner_username"]).ToLower().Contains(FilterTerm.Trim().ToLower()))
                                {
                                    GroupMember admin_member = ConferenceAdmin(item);
                                    collection.Add(new DocumentDownloadStatus(admin_member, Document, GetUserDownloadStatistics(admin_member.ID)));
                                }
                            }
                        }

                        if (FilterTerm.Trim() == string.Empty || item["username"].ToString().ToLower().Contains(FilterTerm.Trim().ToLower()))
                        {
                            GroupMember groupMember = new GroupMember(item);
                            if (Group.Target.IsConnectedConference)
                            {
                                groupMember.UserType = Convert.ToString(item["company_name"]);
                            }
                            collection.Add(new DocumentDownloadStatus(groupMember, Document, GetUserDownloadStatistics(groupMember.ID)));
                        }
                    }
                }

                GroupMemberItems = collection;
                IsRecordNotFound = GroupMemberItems.Count == 0;
            }
        }

        private async void OpenNoteViewer()
        {
            try
            {
                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("ID", Document.ID);
                parameters.Add("IsEditable", Group.IsWritePermitted);
                parameters.Add("IsSearchPermitted", Group.IsSearchPermitted);
                await _navigationService.NavigateAsync(new System.Uri("CustomNavigationPage/NotePage", System.UriKind.Relative), parameters, useModalNavigation: true);
            }
            catch (Exception ex)
            {
                Helpers.Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        private async void ShareFile()
        {
            try
            {
                // A disconnected linked document is shared from its local copy, and no download is
                // started.
                if (Document.IsTargetDocLink && Document.Target.IsDisconnected)
                {
                    string filename = _downloadService.GetLocalFilePath(Document.MasterHost, Document.MasterID, Document.Name);
                    await Xamarin.Essentials.Share.RequestAsync(new Xamarin.Essentials.ShareFileRequest
                    {
                        Title = ChatPointX.i18n.AppResources.ShareFromChatPoint,
                        File = new Xamarin.Essentials.ShareFile(filename)
                    });
                }
                else if (!Document.ShowProgressBar)
                {
                    Document.ShowProgressBar = true;
                    string type = "Share";
                    Document document = Document;
                    // A positive MasterID means the file is fetched from its master host with the
                    // session token. Otherwise it is fetched by its own ID.
                    if (Document.MasterID > 0)
                    {
                        // The anonymous object tags this download as a share. The download
                        // handlers read it back through dynamic member access, so the member names
                        // type and document must stay as they are.
                        _downloadService.DownloadFile(Document.MasterHost, Helpers.Settings.Token, Document.MasterID, Document.Name, Convert.ToInt64(Document.FileSize), new { type, document });
                    }
                    else
                    {
                        _downloadService.DownloadFile(Document.ID, Document.Name, Convert.ToInt64(Document.FileSize), new { type, document });
                    }
                }
            }
            catch (Exception ex)
            {
                Helpers.Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        private void DownloadFile()
        {
            try
            {
                if (Document.IsTargetDocLink && Document.Target.IsDisconnected)
                {
                    _downloadService.OpenDownloadedFile(Document.MasterHost, Document.MasterID, Document.Name);
                }
                else if (!Document.ShowProgressBar)
                {
                    Document.ShowProgressBar = true;
                    if (Document.MasterID > 0)
                    {
                        // The Document itself is passed as the model object, and OnFileDownloaded
                        // launches the file instead of sharing it.
                        _downloadService.DownloadFile(Document.MasterHost, Helpers.Settings.Token, Document.MasterID, Document.Name, Convert.ToInt64(Document.FileSize), Document);
                    }
                    else
                    {
                        _downloadService.DownloadFile(Document.ID, Document.Name, Convert.ToInt64(Document.FileSize), Document);
                    }
                }
            }
            catch (Exception ex)
            {
                Helpers.Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        private void OnFileDownloadProgressChanged(object sender, Events.DownloadEventArgs e)
        {
            try
            {
                if (e.ModelObject is Document)
                {
                    Document document = (Document)e.ModelObject;
                    if (document != null)
                    {
                        document.Progress = e.Progress;
                    }
                }
                else if (e.ModelObject.type == "Share")
                {
                    e.ModelObject.document.Progress = e.Progress;
                }
            }
            catch (Exception)
            {
            }
        }

        private async void OnFileDownloaded(object sender, Events.DownloadEventArgs e)
        {
            Document current_document = null;
            try
            {
                if (e.ModelObject is Document)
                {
                    current_document = (Document)e.ModelObject;
                    if (e.FileSaved)
                    {
                        if (current_document != null)
                        {
                            current_document.ShowProgressBar = false;
                            current_document.Progress = 0;
                        }

                        //Auto launch file
                        _downloadService.LaunchApp(e.FilePath);
                    }
                }
                else if (e.ModelObject.type == "Share")
                {
                    current_document = (Document)e.ModelObject.document;
                    if (e.FileSaved)
                    {
                        if (current_document != null)
                        {
                            current_document.ShowProgressBar = false;
                            current_document.Progress = 0;
                        }

                        //Auto share
                        Xamarin.Essentials.ShareFileRequest request = new Xamarin.Essentials.ShareFileRequest();
                        request.Title = ChatPointX.i18n.AppResources.ShareFromChatPoint;
                        request.File = new Xamarin.Essentials.ShareFile(e.FilePath);
                        await Xamarin.Essentials.Share.RequestAsync(request);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (current_document != null)
                {
                    current_document.ShowProgressBar = false;
                    current_document.Progress = 0;
                }
            }
        }

        private async void GoToUserDetail(DocumentDownloadStatus s)
        {
            // CanNavigate is cleared before the await so a second tap cannot push the page twice.
            // OnNavigatedTo sets it back when the user returns.
            if (CanNavigate)
            {
                CanNavigate = false;
                //Route to user detail page
                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("GroupMember", s.GroupMember);
                await _navigationService.NavigateAsync(new System.Uri($"UserDetailPage", System.UriKind.Relative), parameters, useModalNavigation: false);
            }
        }

        private async void GoToGroupDetail()
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                NavigationParameters parameters = new NavigationParameters();
                // The page is chosen by target type: a contact opens its user detail, a connected
                // conference opens conference management, and any other target opens group detail
                // with the main-page link shown.
                if (Group.Target.IsContact)
                {
                    parameters.Add("ContactTarget", Group.Target);
                    await _navigationService.NavigateAsync(new System.Uri($"UserDetailPage", System.UriKind.Relative), parameters, useModalNavigation: false);
                }
                else if (Group.Target.IsConnectedConference)
                {
                    parameters.Add("ChatGroup", Group);
                    await _navigationService.NavigateAsync(new System.Uri($"ConferenceManagementPage", System.UriKind.Relative), parameters, useModalNavigation: false);
                }
                else
                {
                    parameters.Add("ChatGroup", Group);
                    await _navigationService.NavigateAsync(new System.Uri($"GroupDetailPage?ShowGroupMainPageLink=true", System.UriKind.Relative), parameters, useModalNavigation: false);
                }
            }
        }

        private async void GoToFileKey()
        {
            if (CanNavigate && Document != null)
            {
                CanNavigate = false;
                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("IDs", new List<long>() { Document.ID });
                parameters.Add("Group", Group);
                await _navigationService.NavigateAsync(new System.Uri("FileKeyPage", System.UriKind.Relative), parameters, useModalNavigation: false);
            }
        }

        private async void GoToPhotoAnalysis()
        {
            // Only image documents open photo analysis, which matches the IsImage part of
            // IsPhotoAnalysisVisible.
            if (CanNavigate && Document != null && Document.IsImage)
            {
                CanNavigate = false;
                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("Photo", Document);
                parameters.Add("Group", Group);
                await _navigationService.NavigateAsync(new System.Uri("PhotoAnalysisPage", System.UriKind.Relative), parameters, useModalNavigation: false);
            }
        }

        private async void ViewInFolder()
        {
            if (CanNavigate && Document != null)
            {
                CanNavigate = false;

                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("ChatGroup", Group);
                parameters.Add("ViewingDocument", Document);
                await _navigationService.NavigateAsync(new System.Uri("GroupMainPage", System.UriKind.Relative), parameters, useModalNavigation: false);
            }
        }

        private async void SearchRelatedMessages()
        {
            if (CanNavigate && Document != null)
            {
                CanNavigate = false;

                SearchMessageCriteria _search = new SearchMessageCriteria();
                _search.comment_file_ids = new List<long>() { Document.ID };

                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("SearchMessageCriteria", _search);
                await _navigationService.NavigateAsync(new System.Uri($"SearchMessageResultPage?IsSearchFromChat=false", System.UriKind.Relative), parameters, useModalNavigation: false);
            }
        }
        #endregion

        #region Navigation aware
        async void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters) 
        {
            // The backing field is set directly, so no PropertyChanged is raised.
            _isNavigatedTo = false;
        }

        /// <summary>
        /// CanNavigate stays false while data loads, so the navigation commands do nothing until
        /// the load is finished. It also returns to true here after the page a command opened is
        /// popped.
        /// </summary>
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = false;
            _isNavigatedTo = true;
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                await GetDetail(true);
            }
            else
            {
                // A Document parameter takes precedence. FolderID and DocumentID are read only
                // when no Document is passed.
                if (parameters.ContainsKey("Document"))
                {
                    Document = parameters.GetValue<Document>("Document");
                    _folderID = Document.ParentFolderID;
                    _documentID = Document.ID;
                }
                else
                {
                    if (parameters.ContainsKey("FolderID"))
                    {
                        _folderID = parameters.GetValue<long>("FolderID");
                    }
                    if (parameters.ContainsKey("DocumentID"))
                    {
                        _documentID = parameters.GetValue<long>("DocumentID");
                    }
                }
                await GetDetail(false);
            }

            // This reads Document, which GetDetail has replaced with the loaded copy by this
            // point.
            IsPhotoAnalysisVisible = Document != null && Document.IsImage && (Helpers.Common.GetDomainLevel() >= Helpers.Common.RequiredDomainLevel_PhotoAnalysis);
            CanNavigate = true;
        }

        public async Task GetDetail(bool is_back_navigation = false)
        {
            DateTime now = DateTime.Now;
            try
            {
                object statistics_data_src = string.Empty;
                object ancestor_folders_data_src;
                object group_setting_data_src;
                object group_owner_data_src;
                object file_data_src;
                object group_member_data_src;

                // The cached pass runs only on first arrival, so the page can fill quickly before
                // the server pass overwrites it. Returning via Back skips the cache and reloads
                // from the server only. Each cached step depends on the one before it, so a
                // missing cache entry stops the cached pass silently.
                if (!is_back_navigation)
                {
                    ancestor_folders_data_src = await cache_service.GetAllAncestorFoldersByFolderId(_folderID, false);
                    if (ancestor_folders_data_src != null)
                    {
                        ReloadGroupID((string)ancestor_folders_data_src);

                        // ReloadGroupID has just set GroupID, and ReloadGroupInfo sets OwnerUserID
                        // and Group. The calls that follow use those values, so this order must be
                        // kept.
                        group_setting_data_src = await cache_service.GetChatGroupSettings(new List<long>() { GroupID }, true, false);
                        if (group_setting_data_src != null)
                        {
                            ReloadGroupInfo((string)group_setting_data_src);

                            group_owner_data_src = await cache_service.GetCompanyUser(OwnerUserID);
                            file_data_src = await cache_service.GetFileList(_folderID, (int)(ChatGroup.ItemTypeEnum.FileType), true, 1, 1, new List<long>() { _documentID });
                            // Statistics are requested from the first day of the current month at
                            // midnight. If now is the 17th, the start is the 1st of the same month
                            // and year.
                            statistics_data_src = await cache_service.GetDocumentStatistics(_documentID, new DateTime(now.Year, now.Month, 1), false);

                            if (Group.Target.IsConnectedConference)
                            {
                                group_member_data_src = await cache_service.GetConferenceMemberList(Group.Target.ConferenceID);
                            }
                            else
                            {
                                group_member_data_src = await cache_service.GetChatGroupMemberList(GroupID);
                            }

                            if (group_owner_data_src != null && group_member_data_src != null && file_data_src != null && statistics_data_src != null)
                            {
                                ReloadFileDetail(((string)group_owner_data_src), (string)group_member_data_src, (string)file_data_src, ((string)statistics_data_src));
                            }
                        }
                    }
                }

                //Load data from server
                ancestor_folders_data_src = await api_service.GetAllAncestorFoldersByFolderId(_folderID, false);
                if (ancestor_folders_data_src != null)
                {
                    ReloadGroupID((string)ancestor_folders_data_src);
                }
                else
                {
                    Helpers.Common.Logout(_navigationService);
                }

                group_setting_data_src = await api_service.GetChatGroupSettings(new List<long>() { GroupID }, true, false);
                if (group_setting_data_src != null)
                {
                    ReloadGroupInfo((string)group_setting_data_src);
                }
                else
                {
                    Helpers.Common.Logout(_navigationService);
                }

                group_owner_data_src = await api_service.GetCompanyUser(OwnerUserID);
                file_data_src = await api_service.GetFileList(_folderID, (int)(ChatGroup.ItemTypeEnum.FileType), true, 1, 1, new List<long>() { _documentID });
                statistics_data_src = await api_service.GetDocumentStatistics(_documentID, new DateTime(now.Year, now.Month, 1), true);

                if (Group.Target.IsConnectedConference)
                {
                    group_member_data_src = await api_service.GetConferenceMemberList(Group.Target.ConferenceID);
                }
                else
                {
                    group_member_data_src = await api_service.GetChatGroupMemberList(GroupID);
                }

                if (group_owner_data_src != null && group_member_data_src != null && file_data_src != null && statistics_data_src != null)
                {
                    ReloadFileDetail(((string)group_owner_data_src), (string)group_member_data_src, (string)file_data_src, ((string)statistics_data_src));
                }
                else
                {
                    Helpers.Common.Logout(_navigationService);
                }
            }
            catch (Exception ex)
            {
                Helpers.Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        private void ReloadGroupID(string ancestor_folders_data_src)
        {
            // GroupID is taken from the last row of the ancestor table. With three rows, index 2
            // is used. An empty table throws here, and the exception reaches the catch in
            // GetDetail.
            var dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(ancestor_folders_data_src);

            var folder = dict["Result"]["Table"][(dict["Result"]["Table"].Count) - 1];
            GroupID = Convert.ToInt64(folder["id"]);
        }

        private void ReloadGroupInfo(string chatgroup_settings_data_src)
        {
            var dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(chatgroup_settings_data_src);

            // Only the first settings row is read. An empty table throws.
            var chatgroup = dict["Result"]["Table"][0];
            ChatGroup group = new ChatGroup();
            group.InitFromChatGroupSettings(chatgroup);
            Group = group;

            if (Group.Target.IsContact)
            {
                GroupName = Group.Target.ContactUserName;
                IsOwner = Group.IsOwner;
                OwnerUserID = Group.OwnerUserID;
                GroupIconImageSource = Helpers.Common.GetCompanyUserImageSource(Group.Target.ContactUserID.ToString(), Group.Target.ContactIconFilename);
            }
            else if (Group.Target.IsConnectedConference)
            {
                GroupName = Group.GroupName;
                IsOwner = Group.IsOwner;
                OwnerUserID = Group.OwnerUserID;
                GroupIconImageSource = Helpers.Common.GetChatGroupImageSource(Group.Target.ConferenceUserID.ToString(), Group.Target.ConferenceIconFilename);
            }
            else
            {
                GroupName = Group.GroupName;
                IsOwner = Group.IsOwner;
                OwnerUserID = Group.OwnerUserID;
                GroupIconImageSource = Helpers.Common.GetChatGroupImageSource(OwnerUserID.ToString(), Group.IconFileName);
            }
        }

        private void ReloadFileDetail(string group_owner_data_src, string group_member_data_src, string file_data_src, string statistics_data_src)
        {
            var dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(group_owner_data_src);

            group_owner = dict["Result"]["Table"][0];

            // The file list was filtered to _documentID, and only its first row is used. Document
            // is replaced here, so every status row built below refers to the server copy.
            var file = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(file_data_src)["Result"]["Table"][0];
            Document = new Document("file", file, Group.Target);

            var statistics_dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(statistics_data_src);

            // Statistics come from the "Table_DS" key, not "Table" as in the other results.
            statistics = statistics_dict["Result"]["Table_DS"];
            SearchHitCount = 0;
            // The bare name statistics_dict below would be the local variable declared above, so
            // this. is needed to reach the field. The field is cleared first because a reload must
            // not hit duplicate keys from the previous pass.
            this.statistics_dict.Clear();
            foreach (var record in statistics)
            {
                long user_id = Convert.ToInt64(record["user_id"]);
                // Dictionary.Add throws on a repeated user_id. Two statistics rows for the same
                // user abort the whole reload, and the exception is handled by the catch in
                // GetDetail.
                this.statistics_dict.Add(user_id, record);
                // This is the total across all users. For example, rows with search_hit_count 3
                // and 5 give SearchHitCount = 8.
                SearchHitCount += Convert.ToInt64(record["search_hit_count"]);
            }

            System.Collections.ObjectModel.ObservableCollection<DocumentDownloadStatus> collection = new System.Collections.ObjectModel.ObservableCollection<DocumentDownloadStatus>();
            GroupMember groupMember = new GroupMember(group_owner);
            DocumentDownloadStatus documentStatus = new DocumentDownloadStatus(groupMember, Document, GetUserDownloadStatistics(groupMember.ID));
            documentStatus.GroupMember.GroupAdmin = true;

            // For a contact_in target there are exactly two rows: the owner, labelled with the
            // signed-in company's name, and the contact, labelled with the contact's company.
            // group_member_list is not reassigned on this path.
            if (Group.Target.TargetType == "contact_in")
            {
                documentStatus.GroupMember.UserType = Helpers.Settings.CompanyName;
                collection.Add(documentStatus);

                GroupMember groupMember2 = new GroupMember(Group.Target);
                groupMember2.UserType = Group.Target.ContactCompanyName;
                collection.Add(new DocumentDownloadStatus(groupMember2, Document, GetUserDownloadStatistics(Group.Target.ContactUserID)));
            }
            else
            {
                // For a conference the group owner row is left out, and admins come from the
                // member records instead.
                if (!Group.Target.IsConnectedConference)
                {
                    collection.Add(documentStatus);
                }

                //Parsing group member list
                dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(group_member_data_src);
                group_member_list = dict["Result"]["Table"];
                // Codes are compared case-insensitively, so "abc" and "ABC" share a single admin
                // row.
                Dictionary<string, GroupMember> admin_user = new Dictionary<string, GroupMember>(StringComparer.OrdinalIgnoreCase);
                // For a conference, one admin row is added per distinct system_group_code, just
                // before the first member that has that code. For example, codes A, A, B give:
                // admin A, member, member, admin B, member.
                foreach (var record in group_member_list)
                {
                    if (Group.Target.IsConnectedConference)
                    {
                        string code = Convert.ToString(record["system_group_code"]);
                        if (!admin_user.ContainsKey(code))
                        {
                            GroupMember admin_member = ConferenceAdmin(record);
                            collection.Add(new DocumentDownloadStatus(admin_member, Document, GetUserDownloadStatistics(admin_member.ID)));

                            admin_user.Add(code, groupMember);
                        }
                    }

                    GroupMember current_member = new GroupMember(record);
                    if (Group.Target.IsConnectedConference)
                    {
                        current_member.UserType = Convert.ToString(record["company_name"]);
                    }
                    collection.Add(new DocumentDownloadStatus(current_member, Document, GetUserDownloadStatistics(current_member.ID)));
                }
            }

            GroupMemberItems = collection;
            IsRecordNotFound = GroupMemberItems.Count == 0;
        }

        /// <summary>
        /// The admin row of a conference company, read from the owner fields of one of its members'
        /// records.
        /// </summary>
        private GroupMember ConferenceAdmin(Dictionary<string, object> record)
        {
            GroupMember admin_member = new GroupMember();
            admin_member.ID = Convert.ToInt64(record["folder_owner_user_id"]);
            admin_member.CompanyID = Convert.ToInt64(record["company_id"]);
            admin_member.UserName = Convert.ToString(record["folder_owner_username"]);
            admin_member.UserIconImageSource = Helpers.Common.GetCompanyUserImageSource(Convert.ToString(record["folder_owner_user_id"]), Convert.ToString(record["folder_owner_icon_filename"]));
            admin_member.UserType = Convert.ToString(record["company_name"]);
            admin_member.Email = Convert.ToString(record["folder_owner_email"]);
            admin_member.GroupAdmin = true;
            return admin_member;
        }

        /// <summary>
        /// Returns null for users with no statistics record. DocumentDownloadStatus is given null
        /// in that case.
        /// </summary>
        private Dictionary<string, object> GetUserDownloadStatistics(long user_id)
        {
            Dictionary<string, object> result = null;
            if (statistics_dict.ContainsKey(user_id))
            {
                result = statistics_dict[user_id];
            }
            return result;
        }
        #endregion

        /// <summary>
        /// The handlers must be detached here. Otherwise the download service keeps a reference to
        /// this instance and keeps updating documents of a destroyed page.
        /// </summary>
        void IDestructible.Destroy() 
        {
            _downloadService.OnFileDownloaded -= OnFileDownloaded;
            _downloadService.OnFileDownloadProgressChanged -= OnFileDownloadProgressChanged;
        }

        ~FileDetailPageViewModel()
        {
        }
    }
}
