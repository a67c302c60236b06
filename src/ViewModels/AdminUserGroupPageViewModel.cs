/*
 * Backs an admin page that shows the chat groups and direct contacts of one user (received as the
 * "User" navigation parameter) and lets the admin turn supervision on or off for that user's
 * groups. On forward navigation it loads the group list and then the contact list, each first from
 * a service built with true (cache_service) and then from one built with false (api_service). Each
 * response rebuilds a full item list, and ApplyFilter regroups that list by owner or by domain
 * into the bound collections. Checkbox state is compared against supervise_on_group_ids, the
 * groups supervised when last loaded: Confirm sends the differences and reloads, and Reset
 * restores them. The CanNavigate flag keeps commands from running over one another while one is in
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Prism.Navigation;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using Prism.Events;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace ChatPointX.ViewModels
{
    public class AdminUserGroupPageViewModel : BindableBase, INavigatedAware
    {
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// Both services come from the same class: api_service is built with false and
        /// cache_service with true. The load methods query cache_service first and api_service
        /// second.
        /// </summary>
        protected ValnoDorAPIService api_service;
        protected ValnoDorAPIService cache_service;

        public event EventHandler IsActiveChanged;

        public DelegateCommand UpgradeDomainCommand { get; set; }
        public DelegateCommand ContactUsCommand { get; set; }
        public DelegateCommand<object> ShowFilterCommand { get; set; }
        public DelegateCommand<object> HideFilterCommand { get; set; }
        public DelegateCommand ApplyFilterCommand { get; set; }
        public DelegateCommand ShowGroupListCommand { get; set; }
        public DelegateCommand ShowContactListCommand { get; set; }
        public DelegateCommand<Selectable<ChatGroup>> ItemTappedCommand { get; set; }
        public DelegateCommand ConfirmCommand { get; set; }
        public DelegateCommand ResetCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }
        public DelegateCommand<string> ShowHelpCommand { get; set; }
        public DelegateCommand HideHelpCommand { get; set; }

        /// <summary>
        /// Acts as a busy flag: Confirm, Reset, Cancel and GoToGroupMain do nothing while it is
        /// false and set it back to true when they finish.
        /// </summary>
        private bool _canNavigate = true;

        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        private bool _isLoading;

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        /// <summary>
        /// Set to true by the ToggleEditing callback that is handed to every group Selectable. Set
        /// back to false by Reset and by a successful Confirm.
        /// </summary>
        private bool _isEditing;

        public bool IsEditing
        {
            get { return _isEditing; }
            set { SetProperty(ref _isEditing, value); }
        }

        /// <summary>
        /// Set in the constructor to true only for the Pro or Enterprise plan codes. It is never
        /// recomputed after the page is created.
        /// </summary>
        private bool _isMonitoringAllowed = true;

        public bool IsMonitoringAllowed
        {
            get { return _isMonitoringAllowed; }
            set
            {
                SetProperty(ref _isMonitoringAllowed, value);
            }
        }

        /// <summary>
        /// Recomputed on every contact load from the "user_monitoring" flag of the first
        /// "extensions" row.
        /// </summary>
        private bool _isMonitoringExtensionAuthorized = true;

        public bool IsMonitoringExtensionAuthorized
        {
            get { return _isMonitoringExtensionAuthorized; }
            set
            {
                SetProperty(ref _isMonitoringExtensionAuthorized, value);
            }
        }

        private bool _show_upgrade_icon;
        public bool ShowUpgradeIcon
        {
            get
            {
                return _show_upgrade_icon;
            }
            set
            {
                SetProperty(ref _show_upgrade_icon, value, "ShowUpgradeIcon");
            }
        }

        private bool _showFilter;

        public bool ShowFilter
        {
            get { return _showFilter; }
            set { SetProperty(ref _showFilter, value); }
        }

        /// <summary>
        /// Matched as a trimmed, lower-cased substring. An empty term matches every item because
        /// Contains("") is true.
        /// </summary>
        private string _filter_term = string.Empty;

        public string FilterTerm
        {
            get { return _filter_term; }
            set { SetProperty(ref _filter_term, value); }
        }

        private bool _isGroupListVisible;

        public bool IsGroupListVisible
        {
            get { return _isGroupListVisible; }
            set { SetProperty(ref _isGroupListVisible, value); }
        }

        private bool _isContactListVisible;

        public bool IsContactListVisible
        {
            get { return _isContactListVisible; }
            set { SetProperty(ref _isContactListVisible, value); }
        }

        private bool _isGroupNotFound;

        public bool IsGroupNotFound
        {
            get { return _isGroupNotFound; }
            set { SetProperty(ref _isGroupNotFound, value); }
        }

        private bool _isContactNotFound;

        public bool IsContactNotFound
        {
            get { return _isContactNotFound; }
            set { SetProperty(ref _isContactNotFound, value); }
        }

        private bool _isHelpVisible;

        public bool IsHelpVisible
        {
            get { return _isHelpVisible; }
            set { SetProperty(ref _isHelpVisible, value); }
        }

        private string _help_text = string.Empty;

        public string HelpText
        {
            get { return _help_text; }
            set { SetProperty(ref _help_text, value); }
        }

        /// <summary>
        /// These lists hold every loaded item, unfiltered. The bound GroupItems and ContactItems
        /// are rebuilt from them each time ApplyFilter runs.
        /// </summary>
        private List<Selectable<ChatGroup>> _full_group_items = new List<Selectable<ChatGroup>>();
        private List<Selectable<ChatGroup>> _full_contact_items = new List<Selectable<ChatGroup>>();

        private User _user;

        public User User
        {
            get { return _user; }
            set { SetProperty(ref _user, value);  }
        }

        /// <summary>
        /// Filled from the first "Table_Me" row of a contact load. GoToGroupMain opens it in place
        /// of the tapped row when that row is the signed-in user's own contact.
        /// </summary>
        private ChatGroup _my_contact;

        public ChatGroup MyContact
        {
            get { return _my_contact; }
            set { SetProperty(ref _my_contact, value); }
        }

        private ObservableCollection<ChatGroupGroupSelectable> _group_items;

        public ObservableCollection<ChatGroupGroupSelectable> GroupItems 
        {
            get { return _group_items; } 
            set { SetProperty(ref _group_items, value); } 
        }

        private ObservableCollection<ChatGroupGroupSelectable> _contact_items;

        public ObservableCollection<ChatGroupGroupSelectable> ContactItems
        {
            get { return _contact_items; }
            set { SetProperty(ref _contact_items, value); }
        }

        protected List<Dictionary<string, object>> chat_group_list = new List<Dictionary<string, object>>();

        /// <summary>
        /// Maps an owner name to its section in GroupItems. It is cleared and rebuilt on each
        /// filter pass, and its keys are compared case-sensitively.
        /// </summary>
        protected Dictionary<string, ChatGroupGroupSelectable> chatgroup_group_dict = new Dictionary<string, ChatGroupGroupSelectable>();

        /// <summary>
        /// Records the GroupIDs already placed during one filter pass, so a group that appears
        /// twice in the source list is added only once.
        /// </summary>
        protected List<Int64> chatgroup_ids = new List<Int64>();

        /// <summary>
        /// Holds the IDs of groups that were supervised when the list was last loaded. Confirm
        /// compares the current checkboxes against it, and Reset copies it back into them.
        /// </summary>
        protected List<Int64> supervise_on_group_ids = new List<Int64>();

        public Action<Selectable<ChatGroup>> ToggleEditing;

        protected List<Dictionary<string, object>> company_user_contact_list = new List<Dictionary<string, object>>();

        protected List<Dictionary<string, object>> direct_contact_list = new List<Dictionary<string, object>>();

        /// <summary>
        /// Sections contacts by ContactDomain with a case-insensitive key comparer, so "A.com" and
        /// "a.com" share one section.
        /// </summary>
        protected Dictionary<string, ChatGroupGroupSelectable> contact_group_dict = new Dictionary<string, ChatGroupGroupSelectable>(StringComparer.OrdinalIgnoreCase);

        List<long> _selected_group_ids = new List<long>();

        public AdminUserGroupPageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IEventAggregator eventAggregator)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _eventAggregator = eventAggregator;
            api_service = new ValnoDorAPIService(false);
            cache_service = new ValnoDorAPIService(true);

            UpgradeDomainCommand = new DelegateCommand(UpgradeDomain);
            ContactUsCommand = new DelegateCommand(ContactUs);
            ShowFilterCommand = new DelegateCommand<object>(ShowFilterBar);
            HideFilterCommand = new DelegateCommand<object>(HideFilterBar);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);
            ShowGroupListCommand = new DelegateCommand(ShowGroupList);
            ShowContactListCommand = new DelegateCommand(ShowContactList);
            ItemTappedCommand = new DelegateCommand<Selectable<ChatGroup>>(GoToGroupMain);
            ConfirmCommand = new DelegateCommand(async () => await Confirm());
            ResetCommand = new DelegateCommand(Reset);
            CancelCommand = new DelegateCommand(async () => await Cancel());
            ShowHelpCommand = new DelegateCommand<string>(ShowHelp);
            HideHelpCommand = new DelegateCommand(HideHelp);

            GroupItems = new ObservableCollection<ChatGroupGroupSelectable>();
            ContactItems = new ObservableCollection<ChatGroupGroupSelectable>();

            ToggleEditing = (Selectable<ChatGroup> selectable) =>
            {
                IsEditing = true;
            };

            // Monitoring is allowed only on the Pro or Enterprise plan. The upgrade icon appears
            // only when monitoring is not allowed, the company domain is upgradable, and the
            // signed-in user is an admin or owner.
            IsMonitoringAllowed = Settings.PlanCode == Common.PlanCode_Pro || Settings.PlanCode == Common.PlanCode_Enterprise;
            ShowUpgradeIcon = !IsMonitoringAllowed && Common.IsUpgradableDomain(Settings.CompanyCode) && (Settings.IsAdmin || Settings.IsOwner);

            // The page starts in its loading state with the group tab showing. OnNavigatedTo
            // clears IsLoading after both lists have loaded.
            IsLoading = true;
            IsGroupListVisible = true;
        }

        private async void UpgradeDomain()
        {
            await Browser.OpenAsync(Common.GetWebSiteProductProURL(), BrowserLaunchMode.SystemPreferred);
        }

        private async void ContactUs()
        {
            await Browser.OpenAsync(Common.GetWebSiteContactUsURL(), BrowserLaunchMode.SystemPreferred);
        }

        /// <summary>
        /// Turns the checkbox differences into at most two calls: one turning supervision on (true)
        /// and one turning it off (false). Each response must be JSON with a "Result" object
        /// holding "success" and, when it fails, "error_code".
        /// </summary>
        private async Task Confirm()
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new List<Int64>();
                    var new_supervise_off_group_ids = new List<Int64>();
                    // Example: supervise_on_group_ids is {1,2} and the checked groups are {2,3}.
                    // Group 3 is checked but not supervised, so it goes into param to be turned
                    // on. Group 1 is supervised but unchecked, so it goes into
                    // new_supervise_off_group_ids. Group 2 has not changed and is not sent.
                    foreach (var group in _full_group_items)
                    {
                        if (group.Selected && !supervise_on_group_ids.Contains(group.Data.GroupID))
                        {
                            param.Add(group.Data.GroupID);
                        }
                        else if (!group.Selected && supervise_on_group_ids.Contains(group.Data.GroupID) )
                        {
                            new_supervise_off_group_ids.Add(group.Data.GroupID);
                        }
                    }
                    string error_code = string.Empty;
                    string error_msg = string.Empty;
                    bool reload = false;
                    if (param.Count> 0)
                    {
                        dynamic response = await api_service.SetChatGroupSupervisorForAdmin(param, true);
                        if (response != null)
                        {
                            var jsonResult = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(response);
                            if (!Convert.ToBoolean(jsonResult["Result"]["success"]))
                            {
                                error_code = Convert.ToString(jsonResult["Result"]["error_code"]);
                            }
                            else
                            {
                                reload = true;
                            }
                        }
                        else
                        {
                            // A null response is treated as the error code "-999", which falls
                            // through to the generic system error message below.
                            error_code = "-999";
                        }
                    }
                    // The turn-off call runs only if the turn-on call was skipped or succeeded.
                    // After a turn-on failure the unchecked groups are not sent.
                    if (string.IsNullOrWhiteSpace(error_code) && new_supervise_off_group_ids.Count>0)
                    {
                        dynamic response = await api_service.SetChatGroupSupervisorForAdmin(new_supervise_off_group_ids, false);
                        if (response != null)
                        {
                            var jsonResult = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(response);
                            if (!Convert.ToBoolean(jsonResult["Result"]["success"]))
                            {
                                error_code = Convert.ToString(jsonResult["Result"]["error_code"]);
                            }
                            else
                            {
                                reload = true;
                            }
                        }
                        else
                        {
                            error_code = "-999";
                        }
                    }
                    // Runs if either call succeeded, even when the other one failed. It calls the
                    // list request again with true and discards the result, then reloads through
                    // GetGroupDetail, which rebuilds supervise_on_group_ids from the server's
                    // answer.
                    if (reload)
                    {
                        await api_service.GetUserChatGroupListForAdmin(User.ID, true);
                        await GetGroupDetail();
                        IsEditing = false;
                    }
                    if (!string.IsNullOrWhiteSpace(error_code))
                    {
                        // "-900" maps to the no-admin-privileges message. Every other code,
                        // including the local "-999", maps to the system error message.
                        if (error_code == "-900")
                        {
                            error_msg = AppResources.ErrorMsg_NoAdminPrivileges;
                        }
                        else
                        {
                            error_msg = AppResources.ErrorMsg_SystemError;
                        }
                        if (!string.IsNullOrWhiteSpace(error_msg))
                        {
                            await _pageDialogService.DisplayAlertAsync(AppResources.Error, error_msg, AppResources.OK);
                        }
                    }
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
        /// Discards unsaved checkbox changes by setting each group's Selected back to whether its
        /// ID is in supervise_on_group_ids. No server call is made.
        /// </summary>
        private void Reset()
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                foreach (var group in _full_group_items)
                {
                    group.Selected = supervise_on_group_ids.Contains(group.Data.GroupID);
                }
                IsEditing = false;
                CanNavigate = true;
            }
        }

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

        #region Filter
        /// <summary>
        /// The command parameter is cast to Entry so the filter box can take focus. Any other
        /// parameter type throws an InvalidCastException.
        /// </summary>
        private void ShowFilterBar(object obj)
        {
            ShowFilter = true;
            ((Entry)obj).Focus();
        }
        /// <summary>
        /// Clears the term before reapplying the filter, so both lists return to their full,
        /// unfiltered content.
        /// </summary>
        private void HideFilterBar(object obj)
        {
            ShowFilter = false;
            FilterTerm = string.Empty;
            ApplyFilter();
        }
        /// <summary>
        /// Rebuilds both tabs from the full lists on each call and replaces the bound collections
        /// rather than editing them. The NotFound flags follow from the results.
        /// </summary>
        private void ApplyFilter()
        {
            if (_full_group_items.Count > 0)
            {
                var ret_groups = new ObservableCollection<ChatGroupGroupSelectable>();
                // Groups are matched on name, description or owner name, case-insensitively. The
                // order of the sorted source list is kept.
                var filtered_list = _full_group_items.FindAll(scg =>
                     scg.Data.GroupName.ToLower().Contains(_filter_term.Trim().ToLower()) ||
                     scg.Data.Description.ToLower().Contains(_filter_term.Trim().ToLower()) ||
                     scg.Data.OwnerName.ToLower().Contains(_filter_term.Trim().ToLower())
                );
                chatgroup_group_dict.Clear();
                chatgroup_ids.Clear();
                foreach (var item in filtered_list)
                {
                    var chatGroup = item.Data;
                    // Adds a new owner section the first time an owner name appears, so sections
                    // are ordered by each owner's first matching group.
                    if (!chatgroup_group_dict.ContainsKey(chatGroup.OwnerName))
                    {
                        var groupSelectable = new ChatGroupGroupSelectable(chatGroup.OwnerName, chatGroup.OwnerImageSource);
                        chatgroup_group_dict.Add(chatGroup.OwnerName, groupSelectable);
                        ret_groups.Add(groupSelectable);
                    }
                    if (!chatgroup_ids.Contains(chatGroup.GroupID))
                    {
                        chatgroup_group_dict[chatGroup.OwnerName].Add(item);
                        chatgroup_ids.Add(chatGroup.GroupID);
                    }
                }
                GroupItems = ret_groups;
                IsGroupNotFound = GroupItems.Count == 0;
            }
            else
            {
                IsGroupNotFound = true;
                GroupItems = new ObservableCollection<ChatGroupGroupSelectable>();
            }
            if (_full_contact_items.Count > 0)
            {
                var ret_groups = new ObservableCollection<ChatGroupGroupSelectable>();
                // Contacts are matched only on ContactUserName. The "[You]" prefix added to
                // GroupName therefore has no effect on filtering.
                var filtered_list = _full_contact_items.FindAll(scontact =>
                     scontact.Data.Target.ContactUserName.ToLower().Contains(_filter_term.Trim().ToLower())
                );
                contact_group_dict.Clear();
                foreach (var item in filtered_list)
                {
                    var chatGroup = item.Data;
                    if (!contact_group_dict.ContainsKey(chatGroup.Target.ContactDomain))
                    {
                        // The section header is formatted as "domain - company name", for example
                        // "a.com - Acme". Its second argument is string.Empty, whereas group
                        // sections pass the owner's image source.
                        var groupSelectable = new ChatGroupGroupSelectable(string.Format("{0} - {1}", chatGroup.Target.ContactDomain, chatGroup.Target.ContactCompanyName), string.Empty);
                        contact_group_dict.Add(chatGroup.Target.ContactDomain, groupSelectable);
                        ret_groups.Add(groupSelectable);
                        groupSelectable.Add(item);
                    }
                    else
                    {
                        contact_group_dict[chatGroup.Target.ContactDomain].Add(item);
                    }
                }
                ContactItems = ret_groups;
                IsContactNotFound = ContactItems.Count == 0;
            }
            else
            {
                IsContactNotFound = true;
                ContactItems = new ObservableCollection<ChatGroupGroupSelectable>();
            }
        }
        #endregion

        private void ShowGroupList()
        {
            IsGroupListVisible = true;
            IsContactListVisible = false;
        }

        private void ShowContactList()
        {
            IsGroupListVisible = false;
            IsContactListVisible = true;
        }

        /// <summary>
        /// A row for the signed-in user (ContactUserID equal to Settings.UserID) is replaced by
        /// MyContact. Navigation happens only when the chosen group is non-null and has a positive
        /// GroupID, so a tap on the own row before any "Table_Me" data has loaded does nothing.
        /// </summary>
        private async void GoToGroupMain(Selectable<ChatGroup> ss)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                var param = new NavigationParameters();
                var chat_group = ss.Data;
                if (ss.Data.Target.ContactUserID == Convert.ToInt64(Settings.UserID))
                {
                    chat_group = MyContact;
                }
                if (chat_group != null && chat_group.GroupID > 0)
                {
                    param.Add("ChatGroup", chat_group);
                    await _navigationService.NavigateAsync(new Uri("GroupMainPage", UriKind.Relative), param, false, true);
                }
                CanNavigate = true;
            }
        }

        #region HelpBox
        private void ShowHelp(string s)
        {
            HelpText = s;
            IsHelpVisible = true;
        }

        public void HideHelp()
        {
            IsHelpVisible = false;
        }
        #endregion

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Loading is skipped on back navigation, so returning from GroupMainPage keeps the current
        /// lists and any unsaved checkbox changes. The user is read from parameters before
        /// GetGroupDetail runs, because both load methods dereference User.
        /// </summary>
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;
            try
            {
                if (parameters.GetNavigationMode() != NavigationMode.Back)
                {
                    // Current User
                    if (parameters.ContainsKey("User"))
                    {
                        User = parameters.GetValue<User>("User");
                    }
                    // Groups load before contacts, and IsLoading stays true until both have
                    // finished. If either load throws, the exception goes to the catch below and
                    // IsLoading is not cleared.
                    await GetGroupDetail();
                    await GetContactDetail();
                    IsLoading = false;
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }
        /// <summary>
        /// The two fetches can fill the list twice: the cache_service result is shown first, if
        /// there is one, and the api_service result then replaces it. Errors from the cache_service
        /// step are swallowed, but a null api_service response logs the user out.
        /// </summary>
        private async Task GetGroupDetail()
        {
            try
            {
                CanNavigate = true;
                dynamic response;
                if (User.ExternalUser == false)
                {
                    try
                    {
                        response = await cache_service.GetUserChatGroupListForAdmin(User.ID, false);
                        if (response != null)
                        {
                            UpdateGroupItemList(response);
                        }
                    }
                    catch (Exception){};
                    response = await api_service.GetUserChatGroupListForAdmin(User.ID, false);
                    if (response != null)
                    {
                        UpdateGroupItemList(response);
                    }
                    else
                    {
                        Common.Logout(_navigationService, "", false);
                    }
                }
                else
                {
                    IsGroupNotFound = true;
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }
        /// <summary>
        /// Follows the same cache-then-api sequence as GetGroupDetail, but for direct contacts, and
        /// it has no check for external users.
        /// </summary>
        private async Task GetContactDetail()
        {
            try
            {
                CanNavigate = true;
                dynamic response;
                try
                {
                    response = await cache_service.GetUserDirectContactListForAdmin(User.ID, false);
                    if (response != null)
                    {
                        UpdateContactItemList(response);
                    }
                }
                catch (Exception){};

                response = await api_service.GetUserDirectContactListForAdmin(User.ID, false);
                if (response != null)
                {
                    UpdateContactItemList(response);
                }
                else
                {
                    Common.Logout(_navigationService, "",false);
                }

            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// Expects the JSON shape Result.Table, a list of row dictionaries. It clears the full list
        /// and the supervised IDs first, so a second call fully replaces the data from the first.
        /// </summary>
        private void UpdateGroupItemList(string chat_group_data_src)
        {
            _full_group_items.Clear();
            supervise_on_group_ids.Clear();
            var chat_group_list = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(chat_group_data_src)["Result"]["Table"];
            // Rows are sorted by "folder_username:conference_name" for connected conferences and
            // by "folder_username:folder_name" otherwise. For example, owner "ann" with folder
            // "Sales" sorts under "ann:Sales". string.CompareTo uses culture-sensitive comparison.
            chat_group_list.Sort(delegate (Dictionary<string, object> x, Dictionary<string, object> y)
            {
                var chatGroupX = new ContactTarget(x);
                var chatGroupY = new ContactTarget(y);

                string nameX = chatGroupX.IsConnectedConference ? (x["folder_username"].ToString() + ':' + x["conference_name"].ToString()) : (x["folder_username"].ToString() + ':' + x["folder_name"].ToString());
                string nameY = chatGroupY.IsConnectedConference ? (y["folder_username"].ToString() + ':' + y["conference_name"].ToString()) : (y["folder_username"].ToString() + ':' + y["folder_name"].ToString());
                return nameX.CompareTo(nameY);
            });
            foreach (var chat_group in chat_group_list)
            {
                var cg = new ChatGroup(chat_group);
                // A row starts checked when the ChatGroup's IsSupervisor is true. ToggleEditing is
                // passed in as the callback, and it sets IsEditing to true.
                var ss = new Selectable<ChatGroup>(cg, cg.IsSupervisor, ToggleEditing);
                _full_group_items.Add(ss);
                if (ss.Selected)
                {
                    supervise_on_group_ids.Add(ss.Data.GroupID);
                }
            }
            ApplyFilter();
        }
        /// <summary>
        /// Expects Result.Table (the user's direct contacts), Result.Table_Me (the signed-in user's
        /// own contact) and Result.extensions. A missing key throws, and the calling method catches
        /// and reports the error.
        /// </summary>
        private void UpdateContactItemList(string direct_contact_data_src)
        {
            _full_contact_items.Clear();
            var json_result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(direct_contact_data_src);
            var direct_contact_list = json_result["Result"]["Table"];
            var direct_contact_list_me = json_result["Result"]["Table_Me"];
            var extensions = json_result["Result"]["extensions"];
            // The extension counts as unauthorized only when the first extensions row has
            // "user_monitoring" and it converts to false. An empty list, or a row without the key,
            // leaves it authorized.
            if (extensions.Count > 0 && extensions[0].ContainsKey("user_monitoring") && !Convert.ToBoolean(extensions[0]["user_monitoring"]))
            {
                IsMonitoringExtensionAuthorized = false;
            }
            else
            {
                IsMonitoringExtensionAuthorized = true;
            }
            foreach (var direct_contact in direct_contact_list)
            {
                var cg = new ChatGroup(direct_contact);
                var selectable_group = new Selectable<ChatGroup>(cg);
                // The signed-in user's own contact gets a "[You] " style prefix on its GroupName,
                // taken from the localized AppResources.You.
                if (cg.Target.ContactUserID == Convert.ToInt64(Settings.UserID))
                {
                    cg.GroupName = string.Format("[{0}] ", AppResources.You) + cg.GroupName;
                }
                _full_contact_items.Add(selectable_group);
            }
            // MyContact is replaced only when Table_Me has rows. An empty Table_Me leaves any
            // earlier value in place.
            if (direct_contact_list_me.Count > 0)
            {
                MyContact = new ChatGroup(direct_contact_list_me[0]);
            }
            ApplyFilter();
        }

        ~AdminUserGroupPageViewModel()
        {
        }
    }
}
