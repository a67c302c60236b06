/*
 * Shows one member's profile page: the chat groups shared with that member, a filter over them,
 * and ways to search that member's files and messages or open a shared group. OnNavigatedTo takes
 * the member from whichever navigation parameter is present and calls GetDetail, which shows
 * cached data first and then the API data, both through ReloadUserDetail. ReloadUserDetail fills
 * the sorted raw list the filter reads and the folder id list both searches use, and GetDetail
 * then adds subfolders to that id list. CanNavigate acts as a latch so only one navigation starts
 * per visit to the page.
 */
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
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
    public class UserDetailPageViewModel: BindableBase, INavigatedAware, Prism.IActiveAware
    {
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;
        private IUploadService _uploadService;
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// The constructor builds api_service with false and cache_service with true; on a forward
        /// visit GetDetail reads the cache one first and the API one second, so the page is filled
        /// twice.
        /// </summary>
        protected ValnoDorAPIService api_service;
        protected ValnoDorAPIService cache_service;

        /// <summary>
        /// Each navigating command sets this to false before it navigates, and only OnNavigatedTo
        /// sets it back to true, so repeated taps while a page push is pending start at most one
        /// navigation.
        /// </summary>
        private bool _canNavigate = true;
        public event EventHandler IsActiveChanged;

        public DelegateCommand<object> ShowFilterCommand { get; set; }
        public DelegateCommand<object> HideFilterCommand { get; set; }
        public DelegateCommand ApplyFilterCommand { get; set; }
        public DelegateCommand ShowIconViewCommand { get; set; }
        public DelegateCommand HideIconViewCommand { get; set; }
        public DelegateCommand SearchFileCommand { get; set; }
        public DelegateCommand SearchMessageCommand { get; set; }
        public DelegateCommand<ChatGroup> ItemTappedCommand { get; set; }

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
            // SetProperty runs the callback only when the value actually changes, so
            // IsActiveChanged fires on transitions and not when the same value is assigned again.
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

        /// <summary>
        /// Raw rows of the last load, sorted by folder_name; ApplyFilter rebuilds CommonGroupItems
        /// from these, so filtering needs no new request.
        /// </summary>
        protected List<Dictionary<string, object>> common_group_list = new List<Dictionary<string, object>>();
        /// <summary>
        /// Ids passed to both searches: each common group's id, the first direct contact row's id,
        /// and after the API load every folder returned for those ids, kept free of duplicates by
        /// the Contains check in GetDetail.
        /// </summary>
        private List<long> all_common_folder_ids = new List<long>();

        private bool _isRecordNotFound = false;
        public bool IsRecordNotFound
        {
            get { return _isRecordNotFound; }
            set { SetProperty(ref _isRecordNotFound, value); }
        }

        private bool _isIconViewVisible = false;
        public bool IsIconViewVisible
        {
            get { return _isIconViewVisible; }
            set { SetProperty(ref _isIconViewVisible, value); }
        }

        private GroupMember _group_member;
        public GroupMember GroupMember
        {
            get { return _group_member; }
            set { SetProperty(ref _group_member, value); }
        }

        private ObservableCollection<ChatGroup> _common_group_items;
        public ObservableCollection<ChatGroup> CommonGroupItems
        {
            get { return _common_group_items; }
            set { SetProperty(ref _common_group_items, value); }
        }

        public UserDetailPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IUploadService uploadService, IEventAggregator eventAggregator)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _uploadService = uploadService;
            _eventAggregator = eventAggregator;

            api_service = new ValnoDorAPIService(false, "");
            cache_service = new ValnoDorAPIService(true, "");

            ShowFilterCommand = new DelegateCommand<object>(ShowFilterBar);
            HideFilterCommand = new DelegateCommand<object>(HideFilterBar);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);
            ShowIconViewCommand = new DelegateCommand(ShowIconView);
            HideIconViewCommand = new DelegateCommand(HideIconView);
            SearchFileCommand = new DelegateCommand(SearchFile);
            SearchMessageCommand = new DelegateCommand(SearchMessage);
            ItemTappedCommand = new DelegateCommand<ChatGroup>(GoToGroupDetail);

            CommonGroupItems = new ObservableCollection<ChatGroup>();
        }

        /// <summary>
        /// The command parameter must be an Entry, or the cast throws; the bar is shown before the
        /// Entry gets focus.
        /// </summary>
        private void ShowFilterBar(object obj)
        {
            ShowFilter = true;
            ((Entry)obj).Focus();
        }

        private void HideFilterBar(object obj)
        {
            ShowFilter = false;
            // Clearing the term before ApplyFilter makes the rebuilt list hold every loaded group
            // again.
            FilterTerm = string.Empty;
            ApplyFilter();
        }

        private void ApplyFilter()
        {
            // With no loaded rows, CommonGroupItems and IsRecordNotFound stay as ReloadUserDetail
            // left them.
            if (common_group_list.Count > 0)
            {
                ObservableCollection<ChatGroup> common_group_items = new ObservableCollection<ChatGroup>();
                foreach (Dictionary<string, object> r in common_group_list)
                {
                    // Case-insensitive substring match on the trimmed term: " Sal " becomes "sal"
                    // and keeps a group named "Sales Team"; a blank or all-space term keeps every
                    // row.
                    if (FilterTerm.Trim() == string.Empty || r["folder_name"].ToString().ToLower().Contains(FilterTerm.Trim().ToLower()))
                    {
                        common_group_items.Add(new ChatGroup(r));
                    }
                }

                // A new collection is assigned instead of editing the bound one, so the view gets
                // one property change rather than one event per row.
                CommonGroupItems = common_group_items;
                IsRecordNotFound = CommonGroupItems.Count == 0;
            }
        }

        private void ShowIconView()
        {
            IsIconViewVisible = true;
        }

        public void HideIconView()
        {
            IsIconViewVisible = false;
        }

        private async void SearchFile()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                // Results are limited to the shared folders and their subfolders and to files
                // uploaded by this member; GroupMember must be set, or reading its ID throws.
                SearchCriteria s = new SearchCriteria();
                s.folder_ids = all_common_folder_ids;
                s.uploadby_id = GroupMember.ID;
                NavigationParameters p = new NavigationParameters();
                p.Add("SearchCriteria", s);
                
                await _navigationService.NavigateAsync("SearchDocumentResultPage", p);
            }
        }

        private async void SearchMessage()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                SearchMessageCriteria s = new SearchMessageCriteria();
                s.folder_ids = all_common_folder_ids;
                // sender_ids is added to, not assigned, so this uses the list that
                // SearchMessageCriteria itself provides.
                s.sender_ids.Add(GroupMember.ID);
                NavigationParameters p = new NavigationParameters();
                p.Add("SearchMessageCriteria", s);
                // Since this is the user list, then search from chat is not allowed. Otherwise, there will be forwarding issues afterwards.
                await _navigationService.NavigateAsync("SearchMessageResultPage?IsSearchFromChat=false", p);
            }
        }

        private async void GoToGroupDetail(ChatGroup s)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                NavigationParameters p = new NavigationParameters();
                p.Add("ChatGroup", s);

                // Groups whose target is a connected conference open the conference management
                // page; all others open the group detail page with ShowGroupMainPageLink set to
                // true.
                if (s.Target.IsConnectedConference)
                {
                    await _navigationService.NavigateAsync("ConferenceManagementPage", p);
                }
                else
                {
                    await _navigationService.NavigateAsync("GroupDetailPage?ShowGroupMainPageLink=true", p);
                }
            }
        }

        async void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            // Only the backing field is written, so no change notification is raised for
            // IsNavigatedTo here.
            _isNavigatedTo = false;
        }

        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            // Reopening the latch here is what lets the commands navigate again after coming back
            // from a pushed page.
            CanNavigate = true;
            _isNavigatedTo = true;
            // On back navigation the member from the earlier visit is kept and only the API data
            // is reloaded; a forward visit first reads the member from the parameters.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                GetDetail(true);
            }
            else
            {
                // The first key found wins, in the order GroupMember, User, ContactTarget; with
                // none of them GroupMember keeps its old value, and if that is null GetDetail's
                // read of its ID ends in the outer catch.
                if (parameters.ContainsKey("GroupMember"))
                {
                    GroupMember = parameters.GetValue<GroupMember>("GroupMember");
                }
                else if (parameters.ContainsKey("User"))
                {
                    User u = parameters.GetValue<User>("User");
                    GroupMember = new GroupMember(u);
                }
                else if (parameters.ContainsKey("ContactTarget"))
                {
                    ContactTarget u = parameters.GetValue<ContactTarget>("ContactTarget");
                    GroupMember = new GroupMember(u);
                }

                GetDetail(false);
            }
        }

        /// <summary>
        /// Callers cannot await this async void method; exceptions outside the cache stage end in
        /// the outer catch and go to HandleCommonException.
        /// </summary>
        public async void GetDetail(bool is_back_navigation = false)
        {
            try
            {
                dynamic common_group_data_src = string.Empty;
                dynamic direct_contact_src = string.Empty;
                dynamic result;

                // Only forward visits read the cache; any error in this stage is swallowed so the
                // API stage below still runs.
                if (!is_back_navigation)
                {
                    try
                    {
                        result = await cache_service.GetCommonChatGroupList(GroupMember.ID);
                        common_group_data_src = result;

                        result = await cache_service.GetDirectContactByTarget(GroupMember.ID);
                        direct_contact_src = result;

                        // The page is reloaded only when both cached answers are present, since
                        // ReloadUserDetail parses both.
                        if (common_group_data_src != null && direct_contact_src != null)
                        {
                            ReloadUserDetail(common_group_data_src, direct_contact_src);
                        }
                    }
                    catch (Exception) { }
                }

                result = await api_service.GetCommonChatGroupList(GroupMember.ID);
                common_group_data_src = result;

                result = await api_service.GetDirectContactByTarget(GroupMember.ID);
                direct_contact_src = result;
                // A null answer from either API call logs the user out instead of showing partial
                // data.
                if (common_group_data_src != null && direct_contact_src != null)
                {
                    ReloadUserDetail(common_group_data_src, direct_contact_src);
                    // Subfolders are requested only when there is at least one id; the list also
                    // holds the direct contact row id added by ReloadUserDetail.
                    if (all_common_folder_ids.Count > 0)
                    {
                        dynamic folder_list = await api_service.GetAllFoldersByParentFolderIdList(all_common_folder_ids);
                        if (folder_list != null)
                        {
                            // The answer is parsed as an object whose "Result" key holds folder
                            // rows; each folder_id not yet present is appended, so ids [5, 9] with
                            // returned folders 9 and 12 become [5, 9, 12].
                            foreach (Dictionary<string, object> r in JsonConvert.DeserializeObject<Dictionary<string, List<Dictionary<string, object>>>>(folder_list)["Result"])
                            {
                                if (!all_common_folder_ids.Contains(Convert.ToInt64(r["folder_id"])))
                                {
                                    all_common_folder_ids.Add(Convert.ToInt64(r["folder_id"]));
                                }
                            }
                        }
                        else
                        {
                            // A null folder answer is handled the same way as a null group or
                            // contact answer.
                            Common.Logout(_navigationService);
                        }
                    }
                }
                else
                {
                    Common.Logout(_navigationService);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// Both strings must be JSON with a "Result" object holding a "Table" row list; a missing
        /// key throws KeyNotFoundException, which GetDetail catches.
        /// </summary>
        private void ReloadUserDetail(string common_group_data_src, string direct_contact_src)
        {
            Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>> common_group_dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(common_group_data_src);
            common_group_list = common_group_dict["Result"]["Table"];
            // Sort the result by group name
            common_group_list.Sort((x, y) => x["folder_name"].ToString().CompareTo(y["folder_name"].ToString()));

            Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>> direct_contact_dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(direct_contact_src);

            ObservableCollection<ChatGroup> common_group_items = new ObservableCollection<ChatGroup>();
            // Clearing before refilling makes the cache pass and the API pass each start from
            // scratch, which drops subfolder ids from an earlier load until GetDetail adds them
            // again.
            all_common_folder_ids.Clear();
            foreach (Dictionary<string, object> r in common_group_list)
            {
                common_group_items.Add(new ChatGroup(r));
                all_common_folder_ids.Add(Convert.ToInt64(r["id"]));
            }

            CommonGroupItems = common_group_items;
            IsRecordNotFound = CommonGroupItems.Count == 0;

            // Only the first direct contact row is used and its id joins the searched folder ids;
            // with no row nothing is added.
            List<Dictionary<string, object>> target_type = direct_contact_dict["Result"]["Table"];
            if (target_type.Count > 0)
            {
                long user_type = Convert.ToInt64(target_type[0]["id"]);
                all_common_folder_ids.Add(user_type);
            }
        }

        ~UserDetailPageViewModel()
        {
        }
    }
}
