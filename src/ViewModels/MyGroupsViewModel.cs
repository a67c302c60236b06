/*
 * Shows the chat groups the user belongs to as a bindable list of ChatGroup items, with commands
 * that open group, add, search and settings pages. Each time the view becomes active,
 * RaiseIsActiveChanged fetches the group list twice, first from cache_service and then from
 * api_service, and sends each JSON result through UpdateGroupItemList. That method keeps the
 * parsed rows in chat_group_list, sorts them, rebuilds Items and starts a background preload of
 * group details. ApplyFilter, driven by ApplyFilterEvent, rebuilds Items from those stored rows
 * without fetching again. All navigation commands share the CanNavigate gate, which only a
 * reactivation opens again.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;
using Prism;
using Prism.Navigation;
using Prism.Services;
using Prism.Commands;
using Prism.Events;
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Events;
using ChatPointX.Services;
using ChatPointX.Views;

namespace ChatPointX.ViewModels
{
    public class MyGroupsViewModel : Prism.Mvvm.BindableBase, IActiveAware
    {
        #region -----Private Variables-----
        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        IEventAggregator _eventAggregator;

        /// <summary>
        /// Two service instances: the one built with true is read first on activation so its list
        /// can be shown, then api_service's result replaces it; api_service also handles the
        /// notification setting update.
        /// </summary>
        protected ValnoDorAPIService api_service, cache_service;

        /// <summary>
        /// Each navigation command clears this before navigating, so a quick second tap can't push
        /// another page; only RaiseIsActiveChanged sets it back to true.
        /// </summary>
        private bool _canNavigate                                   = true;
        /// <summary>
        /// _isPreLoadingData stops UpdateGroupItemList from starting a second preload task while
        /// one is still running.
        /// </summary>
        private bool _isLoading, _isPreLoadingData, _isRecordNotFound, _isRecordNotFoundByFilter;
        private bool _isActive;

        private string _title;
        private string _localizedMessage_LoadingMessage;
        private string _localizedMessage_LoginWelcomeMsg;
        private string _localizedMessage_NoMyChatGroupsMessage;
        private string _localizedMessage_NoMyChatGroupsMessage_AddGroup;
        private string _localizedMessage_NoMyChatGroupsMessage_Search;
        private string _localizedMessage_NoMyChatGroupsMessage_Settings;
        private string _localizedMessage_GroupNotFound;
        
        private ObservableCollection<ChatGroup> _items;

        /// <summary>
        /// Raw rows of the last parsed response, shaped Result -&gt; Table -&gt; list of rows;
        /// replaced whole on each UpdateGroupItemList and read by ApplyFilter.
        /// </summary>
        protected Dictionary<string, Dictionary<string, List<Dictionary<string, dynamic>>>> chat_group_list = new Dictionary<string, Dictionary<string, List<Dictionary<string, dynamic>>>>();
        #endregion


        #region -----Public Properties-----
        public DelegateCommand GoToAddGroupCommand { get; set; }

        public DelegateCommand GoToSearchCommand { get; set; }

        public DelegateCommand GoToSettingsCommand { get; set; }

        public DelegateCommand<ChatGroup> ItemTappedCommand { get; set; }

        public DelegateCommand<ChatGroup> GoToGroupDetailCommand { get; set; }

        public DelegateCommand<ChatGroup> ToggleGroupAllowNotificationCommand { get; set; }

        public bool CanNavigate {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        public bool IsLoading {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        public bool IsPreLoadingData {
            get { return _isPreLoadingData; }
            set { SetProperty(ref _isPreLoadingData, value); }
        }

        public bool IsRecordNotFound {
            get { return _isRecordNotFound; }
            set { SetProperty(ref _isRecordNotFound, value); }
        }

        public bool IsRecordNotFoundByFilter {
            get { return _isRecordNotFoundByFilter; }
            set { SetProperty(ref _isRecordNotFoundByFilter, value); }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set {
                // Prism's SetProperty runs the callback only when the value actually changes, so
                // setting true twice in a row loads the list once.
                SetProperty(ref _isActive, value, RaiseIsActiveChanged);
            }
        }

        /// <summary>
        /// Being async void, nothing awaits this; errors from the API load are caught below and
        /// passed to HandleCommonException instead of escaping.
        /// </summary>
        protected virtual async void RaiseIsActiveChanged() {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
            if(IsActive == true) {
                try {
                    CanNavigate = true;
                    _eventAggregator.GetEvent<ShowNavBarFilterEvent>().Publish(true);

                    #region Update Cached Page Data
                    // Cache errors are swallowed on purpose so a bad or missing cache entry never
                    // stops the fresh API load that follows.
                    dynamic cache_res = string.Empty;
                    try {
                        cache_res = await cache_service.GetMyChatGroupList(false, false);
                        if (cache_res != null) {
                            this.UpdateGroupItemList(cache_res);
                        }
                    }
                    catch(Exception ex) {}
                    #endregion

                    #region Load New Page Data
                    dynamic res = string.Empty;
                    // A null from the cache is just skipped, but a null from the API is treated as
                    // a lost session and logs the user out.
                    res = await api_service.GetMyChatGroupList(false, false);
                    if(res != null) {
                        this.UpdateGroupItemList(res);
                    }
                    else {
                        Common.Logout(_navigationService, "", false);
                    }
                    #endregion
                }
                catch(Exception ex) {
                    Common.HandleCommonException(ex, _pageDialogService);
                }
            }
        }

        public string Title {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public string LocalizedMessage_LoadingMessage {
            get { return _localizedMessage_LoadingMessage; }
            set { SetProperty(ref _localizedMessage_LoadingMessage, value); }
        }

        public string LocalizedMessage_LoginWelcomeMsg {
            get { return _localizedMessage_LoginWelcomeMsg; }
            set { SetProperty(ref _localizedMessage_LoginWelcomeMsg, value); }
        }

        public string LocalizedMessage_NoMyChatGroupsMessage {
            get { return _localizedMessage_NoMyChatGroupsMessage; }
            set { SetProperty(ref _localizedMessage_NoMyChatGroupsMessage, value); }
        }

        public string LocalizedMessage_NoMyChatGroupsMessage_AddGroup {
            get { return _localizedMessage_NoMyChatGroupsMessage_AddGroup; }
            set { SetProperty(ref _localizedMessage_NoMyChatGroupsMessage_AddGroup, value); }
        }

        public string LocalizedMessage_NoMyChatGroupsMessage_Search {
            get { return _localizedMessage_NoMyChatGroupsMessage_Search; }
            set { SetProperty(ref _localizedMessage_NoMyChatGroupsMessage_Search, value); }
        }

        public string LocalizedMessage_NoMyChatGroupsMessage_Settings {
            get { return _localizedMessage_NoMyChatGroupsMessage_Settings; }
            set { SetProperty(ref _localizedMessage_NoMyChatGroupsMessage_Settings, value); }
        }

        public string LocalizedMessage_GroupNotFound {
            get { return _localizedMessage_GroupNotFound; }
            set { SetProperty(ref _localizedMessage_GroupNotFound, value); }
        }
        
        public ObservableCollection<ChatGroup> Items {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        public event EventHandler IsActiveChanged;
        #endregion


        #region -----Public Constructors-----
        public MyGroupsViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator) {
            _navigationService      = navigationService;
            _pageDialogService      = pageDialogService;
            _eventAggregator        = eventAggregator;

            // Commands taking a ChatGroup receive the tapped item as their parameter.
            ItemTappedCommand       = new DelegateCommand<ChatGroup>(GoToGroupMain);
            GoToGroupDetailCommand  = new DelegateCommand<ChatGroup>(GoToGroupDetail);
            ToggleGroupAllowNotificationCommand = new DelegateCommand<ChatGroup>(ToggleGroupAllowNotification);

            GoToAddGroupCommand     = new DelegateCommand(GoToAddGroup);
            GoToSearchCommand       = new DelegateCommand(GoToSearch);
            GoToSettingsCommand     = new DelegateCommand(GoToSettings);

            api_service             = new ValnoDorAPIService();
            cache_service           = new ValnoDorAPIService(true);

            Items                   = new ObservableCollection<ChatGroup>();

            // Fills the labels at once; the subscription reruns it on each language change, and
            // the bool argument isn't read.
            ChangeLanguage(true);
            eventAggregator.GetEvent<ChangeLanguageEvent>().Subscribe(ChangeLanguage);
            eventAggregator.GetEvent<ApplyFilterEvent>().Subscribe(ApplyFilter);

            // Stays true until the first UpdateGroupItemList call, whether its data came from the
            // cache or the API.
            IsLoading               = true;
        }

        ~MyGroupsViewModel() {
        }
        #endregion


        #region -----Private Methods-----
        private void ChangeLanguage(bool is_change_lang) {
            Title = i18n.AppResources.MyGroups;
            LocalizedMessage_LoadingMessage                     = i18n.AppResources.LoadingMessage;
            LocalizedMessage_LoginWelcomeMsg                    = i18n.AppResources.LoginWelcomeMsg;
            LocalizedMessage_NoMyChatGroupsMessage              = i18n.AppResources.NoMyChatGroupsMessage;
            LocalizedMessage_NoMyChatGroupsMessage_AddGroup     = i18n.AppResources.NoMyChatGroupsMessage_AddGroup;
            LocalizedMessage_NoMyChatGroupsMessage_Search       = i18n.AppResources.NoMyChatGroupsMessage_Search;
            LocalizedMessage_NoMyChatGroupsMessage_Settings     = i18n.AppResources.NoMyChatGroupsMessage_Settings;
            LocalizedMessage_GroupNotFound                      = i18n.AppResources.GroupNotFound;
        }

        /// <summary>
        /// Does nothing until a list has loaded with at least one row, so an early filter leaves
        /// Items as is. Matching is a case-insensitive substring test of the trimmed term against
        /// folder_name, or folder_desc when it isn't null: " team " matches "Sales TEAM". An empty
        /// term matches every row. Rows keep the sorted order, since UpdateGroupItemList sorts the
        /// stored list in place.
        /// </summary>
        private void ApplyFilter(string filter_term) {
            if(IsActive == true) {
                if(chat_group_list.ContainsKey("Result") && chat_group_list["Result"]["Table"].Count > 0) {
                    ObservableCollection<ChatGroup> list = new ObservableCollection<ChatGroup>();
                    foreach(Dictionary<string, object> d in chat_group_list["Result"]["Table"].FindAll(delegate (Dictionary<string, dynamic> d) {return (d["folder_name"].ToString().ToLower().Contains(filter_term.Trim().ToLower()) || (d["folder_desc"] != null && d["folder_desc"].ToString().ToLower().Contains(filter_term.Trim().ToLower())));})) {
                        list.Add(new ChatGroup(d));
                    }
                    Items                       = list;
                    // Set only when the unfiltered list had groups, so the empty-list message and
                    // the no-match message never show together.
                    IsRecordNotFoundByFilter    = !IsRecordNotFound && Items.Count == 0;
                }
            }
        }

        /// <summary>
        /// The tapped group is passed under the key "ChatGroup"; CanNavigate stays false until the
        /// view is activated again.
        /// </summary>
        private async void GoToGroupMain(ChatGroup s) {
            if(CanNavigate == true) {
                CanNavigate = false;
                var nav_param = new NavigationParameters(){
                    {"ChatGroup", s}
                };
                await _navigationService.NavigateAsync(new Uri("GroupMainPage", UriKind.Relative), nav_param);
            }
        }

        private async void GoToGroupDetail(ChatGroup s) {
            if(CanNavigate == true) {
                CanNavigate = false;
                var nav_param = new NavigationParameters(){
                    {"ChatGroup", s}
                };
                // Groups tied to a connected conference open the conference management page;
                // others open the detail page with a query flag asking it to show a link to the
                // group's main page.
                if(s.Target.IsConnectedConference) {
                    await _navigationService.NavigateAsync(new Uri("ConferenceManagementPage", UriKind.Relative), nav_param);
                }
                else {
                    await _navigationService.NavigateAsync(new Uri("GroupDetailPage?ShowGroupMainPageLink=true", UriKind.Relative), nav_param);
                }
            }
        }

        private async void GoToAddGroup() {
            if(CanNavigate == true) {
                CanNavigate = false;
                await _navigationService.NavigateAsync(new Uri("AddChatGroupPage", UriKind.Relative));
            }
        }

        private async void GoToSearch() {
            if(CanNavigate == true) {
                CanNavigate = false;
                await _navigationService.NavigateAsync(new Uri("SearchTabbedPage?selectedTab=SearchPage", UriKind.Relative));
            }
        }

        private async void GoToSettings() {
            if(CanNavigate == true) {
                CanNavigate = false;
                await _navigationService.NavigateAsync(new Uri("SettingsPage", UriKind.Relative));
            }
        }

        /// <summary>
        /// The flag is flipped on the item first so the bound switch changes at once, then the new
        /// value is sent to the server.
        /// </summary>
        private async void ToggleGroupAllowNotification(ChatGroup s) {
            s.NotificationAllowed = !s.NotificationAllowed;
            await UpdateChatGroupUserSettings(s);
        }

        /// <summary>
        /// Expects a JSON string from the list services; a response without Result or Table throws,
        /// and the caller's catch handles it.
        /// </summary>
        private void UpdateGroupItemList(string chat_group_data_src) {
            IsLoading                               = false;       
            chat_group_list                         = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, dynamic>>>>>(chat_group_data_src);
            ObservableCollection<ChatGroup> list    = new ObservableCollection<ChatGroup>();
            
            // Sorts by "owner:name", using conference_name for connected conferences and
            // folder_name otherwise, so groups cluster by folder_username: "alice:Zeta" sorts
            // before "bob:Alpha". The sort changes chat_group_list itself, which ApplyFilter then
            // relies on.
            chat_group_list["Result"]["Table"].Sort(delegate(Dictionary<string, dynamic> x, Dictionary<string, dynamic> y){
                var x_target    = new ContactTarget(x);
                var y_target    = new ContactTarget(y);
                string x_sort   = x_target.IsConnectedConference ? x["folder_username"].ToString()+":"+x["conference_name"].ToString() : x["folder_username"].ToString()+":"+x["folder_name"].ToString();
                string y_sort   = y_target.IsConnectedConference ? y["folder_username"].ToString()+":"+y["conference_name"].ToString() : y["folder_username"].ToString()+":"+y["folder_name"].ToString();
                return x_sort.CompareTo(y_sort);
            });

            List <Int64> group_ids = new List<Int64>();
            foreach(Dictionary<string, dynamic> d in chat_group_list["Result"]["Table"]) {
                ChatGroup m = new ChatGroup(d);
                list.Add(m);
                group_ids.Add(m.GroupID);
            }
            // Runs at most one preload at a time; if a call arrives while one is running, the ids
            // from that newer list are not preloaded. The task uses its own service instance with
            // the account key and clears the flag from a background thread when done.
            if(IsPreLoadingData == false) {
                IsPreLoadingData = true;
                Task.Run(async () => {
                    var new_api_service = new ValnoDorAPIService(false, Common.GetAccountKey());
                    await new_api_service.PreloadGroupDetail(group_ids);
                    IsPreLoadingData = false;
                });
            }
            Items                               = list;
            // IsRecordNotFound is taken from the full list. The filter flag is reset because the
            // new list replaces any filtered view; the last filter term is not applied again.
            IsRecordNotFound                    = Items.Count == 0;
            IsRecordNotFoundByFilter            = false;
        }

        /// <summary>
        /// Sends a one-item list holding folder_id and notification_allowed. On success it calls
        /// GetMyChatGroupList again, but the result is dropped and Items is not rebuilt here. A
        /// null response logs out, and errors such as a missing success key go to
        /// HandleCommonException.
        /// </summary>
        private async Task UpdateChatGroupUserSettings(ChatGroup s) {
            try{
                Dictionary<string, dynamic> json_object = new Dictionary<string, dynamic>();
                json_object.Add("folder_id", s.GroupID);
                json_object.Add("notification_allowed", s.NotificationAllowed);

                var res = await api_service.SetChatGroupUserSettings(new List<dynamic>(){json_object});
                if(res != null) {
                    Dictionary<string, Dictionary<string, dynamic>> result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>((string)res);
                    if(Convert.ToBoolean(result["Result"]["success"]) == true) {
                        await api_service.GetMyChatGroupList(false, true);
                    }
                }
                else {
                    Common.Logout(_navigationService, "", false);
                }
            }
            catch(Exception ex) {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }
        #endregion
    }
}
