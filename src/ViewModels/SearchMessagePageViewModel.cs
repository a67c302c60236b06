/*
 * Collects message-search criteria (text, date range, flags, and either a group scope or a single
 * document) from bound properties and passes them to the search result page through Prism
 * navigation parameters. The constructor and Reset set the date range to run from midnight one
 * year back up to the current moment. OnNavigatedTo seeds the group or document scope once,
 * guarded by _has_initialized, and Search does nothing until that has happened. CanNavigate acts
 * as a one-shot guard: Search clears it before navigating and every OnNavigatedTo sets it again,
 * so repeated taps push only one result page. ShowGroupContactFilter hands the view model's
 * GroupContactFilter object to a modal selection page.
 */
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChatPointX.ViewModels
{
    public class SearchMessagePageViewModel : BindableBase, INavigatedAware, IActiveAware
    {
        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        protected ValnoDorAPIService api_service;

        public DelegateCommand ResetCommand { get; set; }
        public DelegateCommand SearchCommand { get; set; }
        public DelegateCommand ShowGroupContactFilterCommand { get; set; }

        /// <summary>
        /// Set only by the first forward or tab-change arrival in OnNavigatedTo; later arrivals
        /// leave GroupID, GroupName and DocumentID as they are, and Search stays inert while it is
        /// false.
        /// </summary>
        bool _has_initialized;

        /// <summary>
        /// Starts true, is cleared by Search just before it navigates, and is set back to true on
        /// every OnNavigatedTo, including a return from the result page.
        /// </summary>
        bool _canNavigate;
        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            // The callback runs only when SetProperty actually changes the value, so
            // IsActiveChanged fires on transitions, not on repeated assignments of the same state.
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

        string _groupName;
        public string GroupName
        {
            get { return _groupName; }
            set { SetProperty(ref _groupName, value); }
        }

        GroupContactFilter _group_contact_filter;
        public GroupContactFilter GroupContactFilter
        {
            get { return _group_contact_filter; }
            set { SetProperty(ref _group_contact_filter, value); }
        }

        bool _isGroupContactFilterVisible;
        public bool IsGroupContactFilterVisible
        {
            get { return _isGroupContactFilterVisible; }
            set {SetProperty(ref _isGroupContactFilterVisible, value); }
        }

        /// <summary>
        /// When positive, the search is limited to this file: Search ignores the group filter and
        /// OnNavigatedTo hides it.
        /// </summary>
        long _documentID;
        public long DocumentID
        {
            get { return _documentID; }
            set { SetProperty(ref _documentID, value); }
        }

        /// <summary>
        /// Holds a full date-time string, but Search keeps only its date part and takes the time of
        /// day from DateFrom_Time.
        /// </summary>
        string _date_from_date;
        public string DateFrom_Date
        {
            get { return _date_from_date; }
            set { SetProperty(ref _date_from_date, value); }
        }

        TimeSpan _date_from_time;
        public TimeSpan DateFrom_Time
        {
            get { return _date_from_time; }
            set { SetProperty(ref _date_from_time, value); }
        }

        string _date_to_date;
        public string DateTo_Date
        {
            get { return _date_to_date; }
            set { SetProperty(ref _date_to_date, value); }
        }

        TimeSpan _date_to_time;
        public TimeSpan DateTo_Time
        {
            get { return _date_to_time; }
            set { SetProperty(ref _date_to_time, value); }
        }

        string _search_message;
        public string SearchMessage 
        {
            get { return _search_message; }
            set { SetProperty(ref _search_message, value); }
        }

        bool _is_my_message;
        public bool IsMyMessage
        {
            get { return _is_my_message; }
            set { SetProperty(ref _is_my_message, value); }
        }

        bool _is_reply_message;
        public bool IsReplyMessage
        {
            get { return _is_reply_message; }
            set { SetProperty(ref _is_reply_message, value); }
        }

        bool _is_file_attached;
        public bool IsFileAttached
        {
            get { return _is_file_attached; }
            set { SetProperty(ref _is_file_attached, value); }
        }

        bool _is_document_chat;
        public bool IsDocumentChat
        {
            get { return _is_document_chat; }
            set { SetProperty(ref _is_document_chat, value); }
        }

        bool _is_search_from_chat;
        public bool IsSearchFromChat
        {
            get { return _is_search_from_chat; }
            set { SetProperty(ref _is_search_from_chat, value); }
        }

        public SearchMessagePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _canNavigate = true;
            _groupName = string.Empty;
            _group_contact_filter = new GroupContactFilter();

            // The lower bound is one year back at midnight; for example, if this runs at 14:30,
            // the range starts at 00:00:00 on the same calendar day a year earlier.
            var dateTimeNow = DateTime.Now;
            dateTimeNow = dateTimeNow.AddYears(-1);
            _date_from_date = dateTimeNow.ToString("MM/dd/yyyy HH:mm:ss");
            _date_from_time = new TimeSpan(0, 0, 0);

            // The upper bound is today's date plus the current time of day, so by default the
            // range ends at the moment of construction.
            dateTimeNow = DateTime.Now;
            _date_to_date = dateTimeNow.ToString("MM/dd/yyyy HH:mm:ss");
            dateTimeNow = DateTime.Now;
            _date_to_time = dateTimeNow.TimeOfDay;

            _search_message = string.Empty;

            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            
            api_service = new ValnoDorAPIService(false, "");

            // None of the commands has a CanExecute predicate; Search guards itself through
            // CanNavigate and _has_initialized instead.
            ResetCommand = new DelegateCommand(Reset);
            SearchCommand = new DelegateCommand(Search);
            ShowGroupContactFilterCommand = new DelegateCommand(ShowGroupContactFilter);
        }

        /// <summary>
        /// Restores the constructor's defaults for dates, text and flags only; DocumentID, GroupID,
        /// the group filter and IsSearchFromChat are left untouched, so the scope set on arrival
        /// survives a reset.
        /// </summary>
        void Reset()
        {
            var dateTimeNow = DateTime.Now;
            dateTimeNow = dateTimeNow.AddYears(-1);
            DateFrom_Date = dateTimeNow.ToString("MM/dd/yyyy HH:mm:ss");
            DateFrom_Time = new TimeSpan(0, 0, 0);

            dateTimeNow = DateTime.Now;
            DateTo_Date = dateTimeNow.ToString("MM/dd/yyyy HH:mm:ss");
            dateTimeNow = DateTime.Now;
            DateTo_Time = dateTimeNow.TimeOfDay;

            SearchMessage = string.Empty;

            IsMyMessage = false;
            IsReplyMessage = false;
            IsFileAttached = false;
            IsDocumentChat = false;
        }

        async void Search()
        {
            if (CanNavigate)
            {
                if (_has_initialized)
                {
                    // Cleared before the await so that a second tap while NavigateAsync is still
                    // pending is ignored; only OnNavigatedTo sets it back to true.
                    CanNavigate = false;

                    var searchMessageCriteria = new SearchMessageCriteria();
                    // A separate filter object is built for the result page; it stays empty when
                    // the search is scoped to a document.
                    var groupContactFilter = new GroupContactFilter();

                    // Document scope takes precedence: with DocumentID > 0 only file_ids is set,
                    // and group_ids keeps whatever the criteria object starts with.
                    if (DocumentID > 0)
                    {
                        searchMessageCriteria.file_ids = new List<long>() { DocumentID };
                    }
                    else
                    {
                        searchMessageCriteria.group_ids = GroupContactFilter.GroupIDs;

                        // ToList gives the result page its own list, so later edits to this page's
                        // filter list do not change it.
                        groupContactFilter.GroupIDs = GroupContactFilter.GroupIDs.ToList();
                        groupContactFilter.Description = GroupContactFilter.Description;
                    }

                    if (IsMyMessage)
                    {
                        // Settings.UserID goes through Convert.ToInt64, so it must hold a value
                        // convertible to a long or the search throws here.
                        searchMessageCriteria.sender_ids.Add(Convert.ToInt64(Settings.UserID));
                    }

                    searchMessageCriteria.replyMessageOnly = IsReplyMessage;
                    searchMessageCriteria.uploadFileOnly = IsFileAttached;
                    searchMessageCriteria.documentChatOnly = IsDocumentChat;
                    searchMessageCriteria.comments = SearchMessage;

                    // Both dates are parsed with the exact "MM/dd/yyyy HH:mm:ss" pattern that the
                    // constructor and Reset write. With a null provider, "/" means the current
                    // culture's date separator, so the bound strings must keep that form or
                    // ParseExact throws FormatException. The time span is then added to the parsed
                    // value's date, converted to universal time and formatted for the service.
                    searchMessageCriteria.date_from = Common.ConvertToWCFDate(Common.ConvertToUniversalDateTime(DateTime.ParseExact(DateFrom_Date, "MM/dd/yyyy HH:mm:ss", null).Date.Add(DateFrom_Time)));
                    searchMessageCriteria.date_to = Common.ConvertToWCFDate(Common.ConvertToUniversalDateTime(DateTime.ParseExact(DateTo_Date, "MM/dd/yyyy HH:mm:ss", null).Date.Add(DateTo_Time)));

                    // The result page has to read these exact keys, "SearchMessageCriteria" and
                    // "GroupContactFilter", to receive the criteria.
                    var parameters = new NavigationParameters();
                    parameters.Add("SearchMessageCriteria", searchMessageCriteria);
                    parameters.Add("GroupContactFilter", groupContactFilter);

                    //On Android, navigation doesn't work properly without a query string,
                    //so some query string is passed here. The property name, IsSearchFromChat, doesn't matter.
                    await _navigationService.NavigateAsync(new Uri(string.Format("SearchMessageResultPage?IsSearchFromChat={0}", IsSearchFromChat), UriKind.Relative), parameters, useModalNavigation: false);
                }
            }
        }

        /// <summary>
        /// Opens the selection page modally inside CustomNavigationPage under the key
        /// "GroupContactFilter"; unlike Search, this path has no CanNavigate guard.
        /// </summary>
        async void ShowGroupContactFilter()
        {
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add("GroupContactFilter", GroupContactFilter);
            
            await _navigationService.NavigateAsync(new Uri("CustomNavigationPage/GroupContactSelectionPage", UriKind.Relative), navigationParameters, useModalNavigation: true);
        }

        /// <summary>
        /// Adds the current GroupID and GroupName to the outgoing parameters so the next page
        /// receives this page's scope; any exception from adding them is swallowed so leaving the
        /// page is not interrupted.
        /// </summary>
        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                parameters.Add("GroupID", GroupID);
                parameters.Add("GroupName", GroupName);
            }
            catch (Exception)
            {
            }
        }

        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Every arrival re-enables Search, which is how the guard set in Search is
                // released after the result page is popped.
                CanNavigate = true;

                // A plain back navigation skips initialization, so criteria the user edited before
                // opening the result or selection page are kept; a tab change or forward
                // navigation goes to the else branch.
                if (!parameters.ContainsKey("TabbedPageChange") && parameters.GetNavigationMode() == NavigationMode.Back)
                {
                    if (parameters.ContainsKey("BackFromGroupContactFilter") && parameters.GetValue<bool>("BackFromGroupContactFilter") && GroupContactFilter.IsConfirmed)
                    {
                    }
                }
                else
                {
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

                        if (parameters.ContainsKey("DocumentID"))
                        {
                            DocumentID = parameters.GetValue<long>("DocumentID");
                        }

                        // For example, DocumentID 42 sets IsSearchFromChat and leaves the filter
                        // untouched; DocumentID 0 with GroupID 7 presets the filter to the single
                        // group 7 described by GroupName; with both zero the filter stays as
                        // constructed.
                        if (DocumentID > 0)
                        {
                            IsSearchFromChat = true;
                        }
                        else
                        {
                            if (GroupID > 0)
                            {
                                GroupContactFilter.GroupIDs = new List<long>() { GroupID };
                                GroupContactFilter.Description = GroupName;
                            }
                        }

                        // The group filter is offered only when no document scopes the search.
                        IsGroupContactFilterVisible = DocumentID == 0;

                        _has_initialized = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception raised during arrival, such as a parameter that cannot be read as
                // the requested type, is passed to the shared handler together with the dialog
                // service.
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        ~SearchMessagePageViewModel()
        {
        }
    }
}
