/*
 * Backs a page that shows the results of a message search, fetched once from the API and then
 * narrowed locally by a text filter. Navigation parameters supply the search criteria, which
 * SearchMessage sends to the API service. It stores the raw rows in message_list, and ApplyFilter
 * rebuilds the bound Items collection from them. Tapping a result opens a chat room or a detail
 * page, and the CanNavigate flag blocks repeat navigation until the page is shown again. Downloads
 * are started through the injected download service, whose progress and completion events update
 * the matching Message until Destroy unsubscribes them.
 */
using System;
using Prism;
using Prism.Mvvm;
using Prism.Events;
using Prism.Services;
using Prism.Navigation;
using Prism.Commands;
using ChatPointX.Services;
using ChatPointX.Events;
using i18n = ChatPointX.i18n;
using ChatPointX.Views;
using ChatPointX.Models;
using ChatPointX.Helpers;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace ChatPointX.ViewModels
{
    public class SearchMessageResultPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        #region Private Properties
        private bool _canNavigate = true;
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;
        private IDownloadService _downloadService;
        protected ValnoDorAPIService api_service;
        private bool _isLoading;
        private bool _isActive;
        private bool _showFilter = false;
        private string _filter_term = string.Empty;
        private bool _isSearchFromChat = false;
        private bool _isMessageNotFound = false;
        private string _highlight_text = string.Empty;
        /// <summary>
        /// Starts as a non-null instance, so the back-navigation check in OnNavigatedTo can read
        /// IsConfirmed and GroupIDs even when no filter was passed in.
        /// </summary>
        private GroupContactFilter _group_contact_filter = new GroupContactFilter();
        private bool _isGroupContactFilterVisible = false;
        private SearchMessageCriteria _search_message_criteria;
        private ObservableCollection<Message> _items;
        #endregion

        #region Event
        public event EventHandler IsActiveChanged;
        #endregion

        #region "Public Properties"
        public DelegateCommand<object> ShowFilterCommand { get; set; }
        public DelegateCommand<object> HideFilterCommand { get; set; }
        public DelegateCommand ApplyFilterCommand { get; set; }
        public DelegateCommand ShowGroupContactFilterCommand { get; set; }
        public DelegateCommand<Message> ItemTappedCommand { get; set; }
        public DelegateCommand<Message> FileDownloadCommand { get; set; }
        public DelegateCommand<Message> GoToChatRoomDetailCommand { get; set; }
        public bool CanNavigate { get { return _canNavigate; } set { SetProperty(ref _canNavigate, value); } }
        public bool IsLoading { get { return _isLoading; } set { SetProperty(ref _isLoading, value); } }
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // The SetProperty overload with a callback runs RaiseIsActiveChanged only when the
                // value actually changes, so setting the same value twice raises no event.
                SetProperty(ref _isActive, value, RaiseIsActiveChanged);
            }
        }
        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }
        public bool ShowFilter { get { return _showFilter; } set { SetProperty(ref _showFilter, value); } }
        public string FilterTerm { get { return _filter_term; } set { SetProperty(ref _filter_term, value); } }
        public bool IsSearchFromChat { get { return _isSearchFromChat; } set { SetProperty(ref _isSearchFromChat, value); } }
        public bool IsMessageNotFound { get { return _isMessageNotFound; } set { SetProperty(ref _isMessageNotFound, value); } }
        public string HighlightText { get { return _highlight_text; } set { SetProperty(ref _highlight_text, value); } }
        public GroupContactFilter GroupContactFilter { get { return _group_contact_filter; } set { SetProperty(ref _group_contact_filter, value); } }
        public bool IsGroupContactFilterVisible { get { return _isGroupContactFilterVisible; } set { SetProperty(ref _isGroupContactFilterVisible, value); } }
        public SearchMessageCriteria SearchMessageCriteria { get { return _search_message_criteria; } set { SetProperty(ref _search_message_criteria, value); } }
        public ObservableCollection<Message> Items { get { return _items; } set { SetProperty(ref _items, value); } }
        #endregion

        /// <summary>
        /// Raw rows from the last search, each a column-name-to-value dictionary. ApplyFilter
        /// builds Items from this list and never changes it, so clearing the filter can restore the
        /// full result without calling the API again.
        /// </summary>
        protected List<Dictionary<string, object>> message_list = new List<Dictionary<string, object>>();

        public SearchMessageResultPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IDownloadService downloadService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _downloadService = downloadService;
            // These subscriptions are removed in IDestructible.Destroy. Without that, the service
            // would keep calling back into this view model after the page is gone.
            _downloadService.OnFileDownloaded += OnFileDownloaded;
            _downloadService.OnFileDownloadProgressChanged += OnFileDownloadProgressChanged;
            this.api_service = new ValnoDorAPIService(false, "");
            ShowFilterCommand = new DelegateCommand<object>(ShowFilterBar);
            HideFilterCommand = new DelegateCommand<object>(HideFilterBar);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);
            ShowGroupContactFilterCommand = new DelegateCommand(ShowGroupContactFilter);
            ItemTappedCommand = new DelegateCommand<Message>(GoChat);
            FileDownloadCommand = new DelegateCommand<Message>(DownloadFile);
            GoToChatRoomDetailCommand = new DelegateCommand<Message>(GoToChatRoomDetail);
            this.Items = new ObservableCollection<Message>();
            // IsLoading stays true until SearchMessage receives a non-null result.
            this.IsLoading = true;
        }

        void ShowFilterBar(object obj)
        {
            // The command parameter must be an Entry; any other object makes the cast throw.
            this.ShowFilter = true;
            ((Entry)obj).Focus();
        }

        void HideFilterBar(object obj)
        {
            // An empty term makes ApplyFilter hide the bar and show every row.
            this.FilterTerm = string.Empty;
            this.ApplyFilter();
        }

        /// <summary>
        /// Rebuilds Items from message_list using FilterTerm, and sets IsMessageNotFound when
        /// nothing matches. A blank or whitespace-only term shows every row. Otherwise a row is
        /// kept when its name, poster or comment text contains the trimmed term, ignoring case.
        /// </summary>
        void ApplyFilter()
        {
            ObservableCollection<Message> filtered_items = new ObservableCollection<Message>();
            var filtered_messages = new List<Dictionary<string, object>>();
            if (this.FilterTerm.Trim() == string.Empty)
            {
                this.ShowFilter = false;
                // This shares the same list reference, which is fine because it is only read
                // below.
                filtered_messages = message_list;
            }
            else
            {
                filtered_messages = this.message_list.FindAll(delegate (Dictionary<string, dynamic> d)
                {
                    // Rows of type "#chat#" are matched on folder_name, and all other rows on
                    // filename. Each of these keys, plus username and comments, must exist in
                    // every row, or the indexer throws.
                    string file_type = Convert.ToString(d["filetype"]).ToString();

                    string item_text = string.Empty;

                    if (file_type == "#chat#")
                    {
                        item_text = Convert.ToString(d["folder_name"]).ToString();
                    }
                    else
                    {
                        item_text = Convert.ToString(d["filename"]).ToString();
                    }

                    string message_poster = Convert.ToString(d["username"]).ToString();
                    string message_content = Convert.ToString(d["comments"]).ToString();

                    // Example: a FilterTerm of " Rep " becomes "rep", which matches a filename
                    // "Report.pdf", a poster "repo_admin", or a comment containing "REPLY".
                    return item_text.ToLower().Contains(FilterTerm.Trim().ToLower()) || message_poster.ToLower().Contains(this.FilterTerm.Trim().ToLower()) || message_content.ToLower().Contains(this.FilterTerm.Trim().ToLower());
                });
            }

            if (filtered_messages.Count > 0)
            {
                this.IsMessageNotFound = false;
                foreach (Dictionary<string, dynamic> d in filtered_messages)
                {
                    filtered_items.Add(new Message(d));
                }
            }
            else
            {
                this.IsMessageNotFound = true;
            }

            // Assigning a new collection, rather than clearing the old one, raises a single
            // property change for the bound list.
            this.Items = filtered_items;
            // After every filter pass, a default-constructed Message is inserted at position 0 of
            // the new collection.
            CastReleaseMemoryMagic();
        }

        async void ShowGroupContactFilter()
        {
            NavigationParameters parameters = new NavigationParameters();
            // The same GroupContactFilter instance held here is passed to the modal page.
            // OnNavigatedTo then reads its IsConfirmed and GroupIDs when the page comes back.
            parameters.Add("GroupContactFilter", this.GroupContactFilter);
            await _navigationService.NavigateAsync("CustomNavigationPage/GroupContactSelectionPage", parameters, useModalNavigation: true);
        }

        async void GoChat(Message s)
        {
            if (this.CanNavigate)
            {
                // Messages whose FileType is "#dummy#" are ignored on tap, and CanNavigate is left
                // unchanged for them.
                if (s.FileType != "#dummy#")
                {
                    // This blocks further taps until OnNavigatedTo sets the flag back to true when
                    // this page is shown again.
                    this.CanNavigate = false;

                    var parameters = new NavigationParameters();

                    dynamic ChatRoomParameters = new System.Dynamic.ExpandoObject();

                    ChatRoomParameters.ChatRoomName = s.ChatRoomName;
                    ChatRoomParameters.Type = "doc";
                    ChatRoomParameters.ChatID = s.FileID;
                    ChatRoomParameters.FolderID = s.ParentFolderID;
                    ChatRoomParameters.MessageID = s.ID;
                    // Only plain chat rows ("#chat#") are marked as not downloadable. Every other
                    // file type, including "#conf.chat#", is passed as downloadable.
                    ChatRoomParameters.IsDownloadable = s.FileType != "#chat#";
                    ChatRoomParameters.FileType = s.FileType;
                    ChatRoomParameters.FolderUserID = s.FolderUserID;
                    ChatRoomParameters.PhysicalFileName = s.PhysicalFileName;
                    ChatRoomParameters.ContactTarget = s.Target;

                    parameters.Add("ChatRoomInfo", ChatRoomParameters);

                    if (this.IsSearchFromChat)
                    {
                        // With Prism relative navigation, each "../" pops one page before
                        // ChatRoomPro is pushed. A search started from a chat therefore replaces
                        // three pages of the stack, not adding on top of them.
                        await _navigationService.NavigateAsync("../../../ChatRoomPro", parameters, false, true);
                    }
                    else
                    {
                        await _navigationService.NavigateAsync("ChatRoomPro", parameters, false, true);
                    }

                }
            }
        }

        /// <summary>
        /// Picks the detail page by FileType. A "#chat#" row opens the contact's user page or the
        /// group page. A "#conf.chat#" row opens conference management only when the target is a
        /// connected conference, otherwise the group page. Any other row opens the file page using
        /// ParentFolderID and FileID.
        /// </summary>
        async void GoToChatRoomDetail(Message s)
        {
            if (this.CanNavigate)
            {
                // CanNavigate is cleared before any route is chosen, so every branch below blocks
                // repeat taps.
                this.CanNavigate = false;
                var parameters = new NavigationParameters();
                if (s.FileType == "#chat#")
                {
                    if (s.Target.IsContact)
                    {
                        parameters.Add("ContactTarget", s.Target);
                        await _navigationService.NavigateAsync("UserDetailPage", parameters, false, true);
                    }
                    else
                    {
                        await _navigationService.NavigateAsync("GroupDetailPage?GroupID=" + s.ParentFolderID + "&ShowGroupMainPageLink=true", useModalNavigation: false, animated: true);
                    }
                }
                else if (s.FileType == "#conf.chat#")
                {
                    if (s.Target.IsConnectedConference)
                    {
                        parameters.Add("GroupID", s.ParentFolderID);
                        parameters.Add("ContactTarget", s.Target);
                        await _navigationService.NavigateAsync("ConferenceManagementPage", parameters, false, true);
                    }
                    else
                    {
                        await _navigationService.NavigateAsync("GroupDetailPage?GroupID=" + s.ParentFolderID + "&ShowGroupMainPageLink=true", useModalNavigation: false, animated: true);
                    }
                }
                else
                {
                    await _navigationService.NavigateAsync("FileDetailPage?FolderID=" + s.ParentFolderID + "&DocumentID=" + s.FileID, useModalNavigation: false, animated: true);
                }
            }
        }

        void DownloadFile(Message s)
        {
            try
            {
                // ShowProgressBar doubles as an in-progress flag, so a second tap on a message
                // that is already downloading starts nothing. It is set before the call, so it is
                // already true when the service starts.
                if (!s.ShowProgressBar)
                {
                    s.ShowProgressBar = true;
                    _downloadService.DownloadFile(s.FileID, s.FileName, s.FileSize, s);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        void OnFileDownloadProgressChanged(object sender, DownloadEventArgs e)
        {
            try
            {
                // Treats the event's ModelObject as the Message whose progress bar is bound to
                // Progress. Exceptions here are swallowed so that a progress update cannot end the
                // download.
                Message current_document = e.ModelObject;
                if (current_document != null)
                {
                    current_document.Progress = e.Progress;
                }
            }
            catch (Exception)
            {
            }
        }

        void OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            Message current_document = null;
            try
            {
                current_document = e.ModelObject;
                // The downloaded file is opened only when it was saved. A failed download just
                // resets the progress bar.
                if (e.FileSaved)
                {
                    if (current_document != null)
                    {
                        current_document.ShowProgressBar = false;
                        current_document.Progress = 0;
                    }

                    _downloadService.LaunchApp(e.FilePath);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on success, on failure and after a swallowed exception, so the progress bar
                // is always cleared and the message can be downloaded again.
                if (current_document != null)
                {
                    current_document.ShowProgressBar = false;
                    current_document.Progress = 0;
                }
            }
        }

        #region INavigatedAware

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Reset on every arrival, including back navigation, which re-enables the tap
                // handlers that cleared it.
                this.CanNavigate = true;

                if (parameters.GetNavigationMode() == NavigationMode.Back)
                {
                    if (parameters.ContainsKey("BackFromGroupContactFilter"))
                    {
                        bool isBack = parameters.GetValue<bool>("BackFromGroupContactFilter");
                        // A new search runs only when the filter was confirmed and its group set
                        // differs. The check looks at the count and at any criteria ID missing
                        // from the filter. Example: criteria [1,2] against filter [2,3] have equal
                        // counts, but Except yields [1], so the search runs again. Criteria [1,2]
                        // against filter [2,1] are left alone.
                        if (isBack && this.GroupContactFilter.IsConfirmed && (this.SearchMessageCriteria.group_ids.Count != this.GroupContactFilter.GroupIDs.Count || this.SearchMessageCriteria.group_ids.Except(this.GroupContactFilter.GroupIDs).ToList().Count > 0))
                        {
                            this.SearchMessageCriteria.group_ids = this.GroupContactFilter.GroupIDs.ToList();
                            await this.SearchMessage();
                        }
                    }
                }
                else
                {
                    if (parameters.ContainsKey("SearchMessageCriteria"))
                    {
                        this.SearchMessageCriteria = parameters.GetValue<SearchMessageCriteria>("SearchMessageCriteria");
                        this.HighlightText = this.SearchMessageCriteria.comments;
                        // This search is awaited before IsSearchFromChat and GroupContactFilter
                        // are read from the parameters below.
                        await this.SearchMessage();
                    }

                    if (parameters.ContainsKey("IsSearchFromChat"))
                    {
                        this.IsSearchFromChat = parameters.GetValue<bool>("IsSearchFromChat");
                    }

                    if (parameters.ContainsKey("GroupContactFilter"))
                    {
                        this.GroupContactFilter = parameters.GetValue<GroupContactFilter>("GroupContactFilter");
                    }
                    // The group/contact filter is offered only when the search has no folder, file
                    // or comment-file restriction. This reads SearchMessageCriteria, so an arrival
                    // without it fails here, and the failure goes to the common exception handler.
                    this.IsGroupContactFilterVisible = (this.SearchMessageCriteria.folder_ids.Count == 0 && this.SearchMessageCriteria.file_ids.Count == 0 && this.SearchMessageCriteria.comment_file_ids.Count == 0);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// Fetches one page of results, passing page 1 and 500 as arguments. The response JSON has
        /// a "Result" object whose "Table" holds the rows. The rows are serialized again and parsed
        /// into a list of dictionaries, so each row has the shape ApplyFilter expects. Reapplying
        /// the current FilterTerm keeps an active filter in place over new results.
        /// </summary>
        private async Task SearchMessage()
        {
            try
            {
                var result = await this.api_service.SearchMessages(this.SearchMessageCriteria, 1, 500);
                if (result != null)
                {
                    this.IsLoading = false;

                    var result_return_code = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>((string)result);
                    this.message_list = JsonConvert.DeserializeObject<List<Dictionary<string, dynamic>>>(JsonConvert.SerializeObject(result_return_code["Result"]["Table"]));
                    this.ApplyFilter();
                }
                else
                {
                    // A null result is treated as a lost session, and the user is logged out
                    // instead of being shown an empty list.
                    Common.Logout(_navigationService, "", false);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        private void CastReleaseMemoryMagic()
        {
            Message message = new Message();
            this.Items.Insert(0, message);
        }
        #endregion

        #region IDestructible
        void IDestructible.Destroy()
        {
            // Unsubscribes the same handler methods that the constructor attached.
            _downloadService.OnFileDownloaded -= OnFileDownloaded;
            _downloadService.OnFileDownloadProgressChanged -= OnFileDownloadProgressChanged;
            this.Items = null;
            this.message_list = null;
            this.SearchMessageCriteria = null;
        }
        #endregion

        ~SearchMessageResultPageViewModel()
        {
        }
    }
}
