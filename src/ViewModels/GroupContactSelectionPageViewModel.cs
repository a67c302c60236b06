/*
 * Drives a page where the user ticks chat groups and contacts to build a GroupContactFilter. On a
 * forward navigation it takes the incoming filter, remembers its group IDs, then loads groups and
 * then contacts. Each load reads the cache service first and then the API service, and both
 * results pass through the same Update method. Each Update method parses the JSON into a flat list
 * of Selectable items, re-ticks remembered IDs and calls ApplyFilter. ApplyFilter rebuilds the
 * sectioned collections the view binds to, putting a capped "frequently used" section on top.
 * Confirm copies the ticked items into the filter and navigates back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using Xamarin.Forms;
using ChatPointX.Views;
namespace ChatPointX.ViewModels
{
    public class GroupContactSelectionPageViewModel : BindableBase, INavigatedAware
    {
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// Both services are the same type. The one built with true is read first in every load,
        /// and its errors are swallowed. The other is then read, and its result replaces the first
        /// on screen.
        /// </summary>
        protected ValnoDorAPIService api_service;
        protected ValnoDorAPIService cache_service;

        private bool _canNavigate = true;
        private bool _isLoading;
        private bool _showFilter;
        private bool _isGroupListVisible;
        private bool _isContactListVisible;
        private bool _isGroupNotFound;
        private bool _isContactNotFound;
        private string _filter_term = string.Empty;

        private GroupContactFilter _groupContactFilter = new GroupContactFilter();
        /// <summary>
        /// These unfiltered flat lists hold the real tick state. ApplyFilter only builds views over
        /// them, and Confirm and Reset work on them directly. Ticks on items hidden by the current
        /// filter term are therefore still kept and confirmed.
        /// </summary>
        private List<Selectable<ChatGroup>> _full_group_items = new List<Selectable<ChatGroup>>();
        private List<Selectable<ChatGroup>> _full_contact_items = new List<Selectable<ChatGroup>>();
        /// <summary>
        /// These bound collections are swapped for new instances on each ApplyFilter rather than
        /// edited in place, so the view is refreshed through property change.
        /// </summary>
        private ObservableCollection<ChatGroupGroupSelectable> _group_items;
        private ObservableCollection<ChatGroupGroupSelectable> _contact_items;
        /// <summary>
        /// One list serves both groups and contacts. It holds the GroupIDs that must come up ticked
        /// when a list is rebuilt, and each Update method keeps the IDs that belong to the other
        /// list.
        /// </summary>
        private List<long> _selected_group_ids = new List<long>();

        protected List<Dictionary<string, object>> chat_group_list = new List<Dictionary<string, object>>();
        /// <summary>
        /// Maps an owner name, compared case-sensitively, or FREQUENT_GROUP_KEY to its section.
        /// ApplyFilter clears and refills it on every pass.
        /// </summary>
        protected Dictionary<string, ChatGroupGroupSelectable> chatgroup_group_dict = new Dictionary<string, ChatGroupGroupSelectable>();
        /// <summary>
        /// Records the GroupIDs already placed in a section during the current ApplyFilter pass.
        /// </summary>
        protected List<long> chatgroup_ids = new List<long>();

        protected List<Dictionary<string, object>> company_user_contact_list = new List<Dictionary<string, object>>();
        protected List<Dictionary<string, object>> direct_contact_list = new List<Dictionary<string, object>>();
        /// <summary>
        /// Both stat lists are filled by UpdateGroupItemList from the group stat response. The
        /// frequent contacts section can only appear once the group load has run, which is why
        /// OnNavigatedTo loads groups first.
        /// </summary>
        protected List<Dictionary<string, object>> frequently_used_group_stat = new List<Dictionary<string, object>>();
        protected List<Dictionary<string, object>> frequently_used_contact_stat = new List<Dictionary<string, object>>();
        
        /// <summary>
        /// Keyed by contact domain, ignoring case, so domains that differ only in letter case share
        /// one section.
        /// </summary>
        protected Dictionary<string,ChatGroupGroupSelectable> contact_group_dict = new Dictionary<string, ChatGroupGroupSelectable>(StringComparer.OrdinalIgnoreCase);

        #region Commands
        public DelegateCommand<object> ShowFilterCommand { get; set; }
        public DelegateCommand<object> HideFilterCommand { get; set; }
        public DelegateCommand ApplyFilterCommand { get; set; }
        public DelegateCommand ShowGroupListCommand { get; set; }
        public DelegateCommand ShowContactListCommand { get; set; }
        public DelegateCommand<Selectable<ChatGroup>> ItemTappedCommand { get; set; }
        public DelegateCommand ConfirmCommand { get; set; }
        public DelegateCommand ResetCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }
        #endregion

        #region Bindings
        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }
        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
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
        public bool IsGroupListVisible
        {
            get { return _isGroupListVisible; }
            set { SetProperty(ref _isGroupListVisible, value); }
        }
        public bool IsContactListVisible
        {
            get { return _isContactListVisible; }
            set { SetProperty(ref _isContactListVisible, value); }
        }
        public bool IsGroupNotFound
        {
            get { return _isGroupNotFound; }
            set { SetProperty(ref _isGroupNotFound, value); }
        }
        public bool IsContactNotFound
        {
            get { return _isContactNotFound; }
            set { SetProperty(ref _isContactNotFound, value); }
        }
        public GroupContactFilter GroupContactFilter
        {
            get { return _groupContactFilter; }
            set { SetProperty(ref _groupContactFilter, value); }
        }
        public ObservableCollection<ChatGroupGroupSelectable> GroupItems
        {
            get { return _group_items; }
            set { SetProperty(ref _group_items, value); }
        }

        public ObservableCollection<ChatGroupGroupSelectable> ContactItems
        {
            get { return _contact_items; }
            set { SetProperty(ref _contact_items, value); }
        }
        #endregion

        public event EventHandler IsActiveChanged;
        /// <summary>
        /// Key of the frequently used section in both section dictionaries. The header text shown
        /// to the user comes from AppResources instead.
        /// </summary>
        private const String FREQUENT_GROUP_KEY = "*Frequent*";
        public GroupContactSelectionPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _eventAggregator = eventAggregator;

            api_service = new ValnoDorAPIService();
            cache_service = new ValnoDorAPIService(true);
            ShowFilterCommand = new DelegateCommand<object>(ShowFilterBar);
            HideFilterCommand = new DelegateCommand<object>(HideFilterBar);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);
            ShowGroupListCommand = new DelegateCommand(ShowGroupList);
            ShowContactListCommand = new DelegateCommand(ShowContactList);
            ItemTappedCommand = new DelegateCommand<Selectable<ChatGroup>>(Select);
            ConfirmCommand = new DelegateCommand(async () => await Confirm());
            ResetCommand = new DelegateCommand(Reset);
            CancelCommand = new DelegateCommand(async () => await Cancel());

            GroupItems = new ObservableCollection<ChatGroupGroupSelectable>();
            ContactItems = new ObservableCollection<ChatGroupGroupSelectable>();

            // The page starts in the loading state with the group list showing and the contact
            // list hidden. IsLoading is cleared only after both loads in OnNavigatedTo finish.
            IsLoading = true;
            IsGroupListVisible = true;
        }

        /// <summary>
        /// Only items with a positive GroupID can be ticked. Taps on any other item do nothing.
        /// </summary>
        private void Select(Selectable<ChatGroup> ss)
        {
            if (ss.Data.GroupID > 0)
                ss.Selected = !ss.Selected;
        }
        private async Task Confirm()
        {
            // CanNavigate blocks a second tap while navigation is in progress. The finally block
            // re-enables it even when GoBackAsync throws.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The filter is cleared and refilled in place from the full lists, not the
                    // filtered views. Apply runs before going back.
                    GroupContactFilter.Reset();
                    GroupContactFilter.Groups.AddRange(_full_group_items.Where(x => x.Selected).Select(y => y.Data).ToList());
                    GroupContactFilter.Contacts.AddRange(_full_contact_items.Where(x => x.Selected).Select(y => y.Data).ToList());
                    GroupContactFilter.Apply();
                    await _navigationService.GoBackAsync();
                }
                catch (Exception ex) { Common.HandleCommonException(ex, _pageDialogService); }
                finally { CanNavigate = true; }
            }
        }
        /// <summary>
        /// Clears only the in-memory ticks. The filter is left unchanged until Confirm, so Cancel
        /// after Reset keeps the earlier selection.
        /// </summary>
        private void Reset()
        {
            _full_group_items.ForEach(x => x.Selected = false);
            _full_contact_items.ForEach(x => x.Selected = false);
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
                catch (Exception ex) { Common.HandleCommonException(ex, _pageDialogService); }
                finally { CanNavigate = true; }
            }
        }
        /// <summary>
        /// The command parameter must be an Entry, since it is cast directly so the search box can
        /// take focus.
        /// </summary>
        private void ShowFilterBar(object obj)
        {
            ShowFilter = true;
            ((Entry)obj).Focus();
        }
        private void HideFilterBar(object obj)
        {
            // Clearing the term and re-running the filter brings back every item when the bar
            // closes, because an empty term matches all names.
            ShowFilter = false;
            FilterTerm = string.Empty;
            ApplyFilter();
        }
        /// <summary>
        /// Rebuilds both sectioned views from the full lists using the trimmed, lowercased filter
        /// term. Each item is matched by substring, and an empty term keeps everything.
        /// </summary>
        private void ApplyFilter()
        {
            // group filter
            if (_full_group_items.Count > 0)
            {
                // This block runs only when groups exist. With an empty full list, GroupItems and
                // IsGroupNotFound keep their previous values.
                var group_items = new ObservableCollection<ChatGroupGroupSelectable>();
                // A group matches when its name, description or owner name contains the term. For
                // example, " Ann " becomes "ann" and matches a group named "Annual plan".
                var filted_group_list = _full_group_items.FindAll(scg =>
                    scg.Data.GroupName.ToLower().Contains(_filter_term.Trim().ToLower()) ||
                    scg.Data.Description.ToLower().Contains(_filter_term.Trim().ToLower()) ||
                    scg.Data.OwnerName.ToLower().Contains(_filter_term.Trim().ToLower()));
                chatgroup_group_dict.Clear();

                // grouping
                chatgroup_ids.Clear();
                var full_group_items_dict = new Dictionary<long, Selectable<ChatGroup>>();
                foreach (var item in filted_group_list)
                {
                    var cg = item.Data;
                    // Sections are created per owner name in the order owners first appear in the
                    // sorted list. Items keep that sorted order inside each section.
                    if (!chatgroup_group_dict.ContainsKey(cg.OwnerName))
                    {
                        // init
                        var group = new ChatGroupGroupSelectable(cg.OwnerName, cg.OwnerImageSource);
                        chatgroup_group_dict.Add(cg.OwnerName, group);
                        group_items.Add(group);
                    }
                    // A GroupID that appears twice, such as in both the my-groups and other-groups
                    // tables, is placed only under the first owner seen and indexed once.
                    if (!chatgroup_ids.Contains(cg.GroupID))
                    {
                        // grouping
                        chatgroup_group_dict[cg.OwnerName].Add(item);
                        full_group_items_dict.Add(cg.GroupID, item);
                        chatgroup_ids.Add(cg.GroupID);
                    }
                }

                // recent used group
                foreach (var item in frequently_used_group_stat)
                {
                    var id = Convert.ToInt64(item["id"]);
                    // Stat entries are walked in their given order. Only IDs that survived the
                    // term filter count, and each adds the same Selectable instance already under
                    // its owner, so ticking it in either section ticks both.
                    if (full_group_items_dict.ContainsKey(id))
                    {
                        string key = FREQUENT_GROUP_KEY;
                        string display_name = AppResources.FrequentlyUsedGroups;
                        if (!chatgroup_group_dict.ContainsKey(key))
                        {
                            var group = new ChatGroupGroupSelectable(display_name, "cp_rank.png");
                            chatgroup_group_dict.Add(key, group);
                            // The frequent section is inserted at the top and seeded with its
                            // first item in the same step.
                            group_items.Insert(0, group);
                            group.Add(full_group_items_dict[id]);
                        }
                        else if (chatgroup_group_dict[key].Count >= 5)
                        {
                            // The section is capped at five. With seven matching stat IDs, the
                            // first five are added and the sixth ends the loop.
                            break;
                        }
                        else
                        {
                            chatgroup_group_dict[key].Add(full_group_items_dict[id]);
                        }
                    }
                }

                GroupItems = group_items;
                // An empty result, for example when no group matches the term, shows the not-found
                // state for groups.
                IsGroupNotFound = GroupItems.Count == 0;
            }

            // contact filter
            if (_full_contact_items.Count > 0)
            {
                var contact_items = new ObservableCollection<ChatGroupGroupSelectable>();
                // Contacts are matched on user name only, with the same trimmed, lowercased term.
                var filted_contact_list = _full_contact_items.FindAll(scontact =>
                    scontact.Data.Target.ContactUserName.ToLower().Contains(_filter_term.Trim().ToLower()));

                contact_group_dict.Clear();
                var full_contact_items_dict = new Dictionary<long, Selectable<ChatGroup>>();
                foreach (var item in filted_contact_list)
                {
                    var cg = item.Data;
                    // One section per contact domain, headed "domain - company name" and shown
                    // with no image. The first item of a new section is added together with the
                    // header.
                    if (!contact_group_dict.ContainsKey(cg.Target.ContactDomain))
                    {
                        var group = new ChatGroupGroupSelectable(string.Format("{0} - {1}", cg.Target.ContactDomain, cg.Target.ContactCompanyName), string.Empty);
                        contact_group_dict.Add(cg.Target.ContactDomain, group);
                        contact_items.Add(group);
                        group.Add(item);
                    }
                    else
                    {
                        contact_group_dict[cg.Target.ContactDomain].Add(item);
                    }
                    // Only contacts with a positive GroupID are indexed for the frequent section,
                    // the same IDs that Select lets the user tick.
                    if (cg.GroupID > 0)
                        full_contact_items_dict.Add(cg.GroupID, item);
                }

                // recent used contact
                foreach (var item in frequently_used_contact_stat)
                {
                    var id = Convert.ToInt64(item["id"]);
                    // Same frequent-section rules as for groups: matches only, placed on top, at
                    // most five, sharing instances with the domain sections.
                    if (full_contact_items_dict.ContainsKey(id))
                    {
                        string key = FREQUENT_GROUP_KEY;
                        string display_name = AppResources.FrequentlyUsedContacts;
                        if (!contact_group_dict.ContainsKey(key))
                        {
                            var group = new ChatGroupGroupSelectable(display_name, "cp_rank.png");
                            contact_group_dict.Add(key, group);
                            contact_items.Insert(0, group);
                            group.Add(full_contact_items_dict[id]);
                        }
                        else if (contact_group_dict[key].Count >= 5)
                        {
                            break;
                        }
                        else
                        {
                            contact_group_dict[key].Add(full_contact_items_dict[id]);
                        }
                    }
                }

                // The new collection replaces the old one, and the not-found flag follows its
                // section count.
                ContactItems = contact_items;
                IsContactNotFound = ContactItems.Count == 0;
            }
        }

        #region Page event handlers

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                // Marks the navigation parameters so the page being returned to can tell the user
                // came back from here. Any error while adding the marker is ignored so leaving the
                // page still proceeds.
                parameters.Add("BackFromGroupContactFilter", true);
            }
            catch(Exception ex) { }
        }
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;
            try
            {
                // Data is loaded only on a forward navigation. Coming back to this page from one
                // above it keeps the current lists and ticks.
                if (parameters.GetNavigationMode() != NavigationMode.Back)
                {
                    if (parameters.ContainsKey("GroupContactFilter"))
                    {
                        // IsConfirmed is cleared on entry. The remembered IDs come from the
                        // incoming filter so its earlier selection shows as ticked.
                        GroupContactFilter = parameters.GetValue<GroupContactFilter>("GroupContactFilter");
                        GroupContactFilter.IsConfirmed = false;
                        _selected_group_ids = GroupContactFilter.GroupIDs;
                    }
                    // Groups must load before contacts, because the group stat response also
                    // supplies the frequent contact stats used by the contact sections.
                    await GetGroupDetail();
                    await GetContactDetail();

                    IsLoading = false;
                }
            }
            catch (Exception ex) { Common.HandleCommonException(ex, _pageDialogService); }
        }


        #endregion

        #region Get data source method

        private async Task GetGroupDetail()
        {
            try
            {
                CanNavigate = true;

                dynamic group_stat_response_content = null;
                dynamic my_chat_group_data_src;
                dynamic other_chat_group_data_src;

                try
                {
                    // In external mode the my-groups source is an empty string. It passes the null
                    // check below but is never parsed, because UpdateGroupItemList skips it in
                    // that mode.
                    if (Settings.IsExternal)
                    {
                        my_chat_group_data_src = string.Empty;
                        other_chat_group_data_src = await cache_service.GetOtherChatGroupList(false);
                        group_stat_response_content = await cache_service.GetFrequentlyUsedGroupStat(false);
                    }
                    else
                    {
                        my_chat_group_data_src = await cache_service.GetMyChatGroupList(false);
                        other_chat_group_data_src = await cache_service.GetOtherChatGroupList(false);
                        group_stat_response_content = await cache_service.GetFrequentlyUsedGroupStat(false);
                    }

                    // Cache pass: shows earlier data quickly. Any failure here is swallowed so the
                    // live request below still runs.
                    if (my_chat_group_data_src != null && other_chat_group_data_src != null && group_stat_response_content != null)
                    {
                        UpdateGroupItemList(my_chat_group_data_src, other_chat_group_data_src, group_stat_response_content);
                    }
                }
                catch (Exception ex) { }

                // Live pass: its result replaces the cached lists, and the ticks made meanwhile
                // are carried over by UpdateGroupItemList.
                if (Settings.IsExternal)
                {
                    my_chat_group_data_src = string.Empty;
                    other_chat_group_data_src = await api_service.GetOtherChatGroupList(false);
                    group_stat_response_content = await api_service.GetFrequentlyUsedGroupStat(false);
                }
                else
                {
                    my_chat_group_data_src = await api_service.GetMyChatGroupList(false);
                    other_chat_group_data_src = await api_service.GetOtherChatGroupList(false);
                    group_stat_response_content = await api_service.GetFrequentlyUsedGroupStat(false);
                }
                // A null from any live call leads to Common.Logout instead of showing partial
                // data.
                if (my_chat_group_data_src != null && other_chat_group_data_src != null && group_stat_response_content != null)
                {
                    UpdateGroupItemList(my_chat_group_data_src, other_chat_group_data_src, group_stat_response_content);
                }
                else
                    Common.Logout(_navigationService);
            }
            catch (Exception ex) { Common.HandleCommonException(ex, _pageDialogService); }
        }
        private async Task GetContactDetail()
        {
            try
            {
                dynamic company_user_data_src = null;
                dynamic cached_direct_contact_src = null;

                try
                {
                    // Cache pass for contacts, with the same pattern as groups: errors are ignored
                    // and a full result is shown at once.
                    company_user_data_src = await cache_service.GetCompanyUserList(true, true, 5);
                    cached_direct_contact_src = await cache_service.GetDirectContactList(false);
                    if (company_user_data_src != null && cached_direct_contact_src != null)
                    {
                        UpdateContactItemList(company_user_data_src, cached_direct_contact_src);
                    }
                }
                catch (Exception ex) { }

                // Live pass for contacts. A null from either call leads to Common.Logout.
                company_user_data_src = await api_service.GetCompanyUserList(true, true, 5);
                cached_direct_contact_src = await api_service.GetDirectContactList(false);
                if (company_user_data_src != null && cached_direct_contact_src != null)
                {
                    UpdateContactItemList(company_user_data_src, cached_direct_contact_src);
                }
                else
                    Common.Logout(_navigationService);
            }
            catch (Exception ex) { Common.HandleCommonException(ex, _pageDialogService); }
        }

        /// <summary>
        /// Each input is JSON of the shape {"Result": {"Table": [rows]}}, and the stat input
        /// carries the "Table_AllGroup" and "Table_MyContact" tables. Group rows are merged,
        /// sorted, wrapped as Selectable items with ticks restored, and then shown through
        /// ApplyFilter.
        /// </summary>
        private void UpdateGroupItemList(string my_chat_group_data_src, string other_chat_group_data_src, string stat_data_src)
        {
            // Carries ticks made on the already shown list into the next load.
            _selected_group_ids = _selected_group_ids.Where(id => !_full_group_items.Any(x => x.Data.GroupID == id)).Concat(_full_group_items.Where(x => x.Selected).Select(x => x.Data.GroupID)).ToList();
            // Shared remembered IDs are rebuilt before clearing: IDs not in the current group list
            // are kept, and the currently ticked groups are added. For example, remembered [3, 7]
            // with group 3 unticked and group 9 ticked gives [7, 9].
            _full_group_items.Clear();
            chat_group_list.Clear();
            // In external mode only the other-groups table is used.
            if (!Settings.IsExternal)
            {
                var my_chat_group_result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(my_chat_group_data_src);
                chat_group_list.AddRange(my_chat_group_result["Result"]["Table"]);
            }
            var other_chat_group_result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(other_chat_group_data_src);
            chat_group_list.AddRange(other_chat_group_result["Result"]["Table"]);

            var group_stat_result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(stat_data_src);
            // Both stat tables replace the previous ones. The contact table is consumed later by
            // the contact part of ApplyFilter.
            frequently_used_group_stat = group_stat_result["Result"]["Table_AllGroup"];
            frequently_used_contact_stat = group_stat_result["Result"]["Table_MyContact"];

            // Rows are ordered by "folder_username:name" text, where the name is the conference
            // name for connected conferences and the folder name otherwise. A row with user "amy"
            // and folder "Sales" sorts as "amy:Sales".
            chat_group_list.Sort(delegate (Dictionary<string, object> x, Dictionary<string, object> y)
            {
                var cta1 = new ContactTarget(x);
                var cta2 = new ContactTarget(y);
                var na = cta1.IsConnectedConference ? x["folder_username"].ToString() + ":" + x["conference_name"].ToString() : x["folder_username"].ToString() + ":" + x["folder_name"].ToString();
                var nb = cta2.IsConnectedConference ? y["folder_username"].ToString() + ":" + y["conference_name"].ToString() : y["folder_username"].ToString() + ":" + y["folder_name"].ToString();
                return na.CompareTo(nb);
            });

            // Each row becomes a new Selectable, ticked when its GroupID is in the remembered
            // list.
            foreach (var x in chat_group_list)
            {
                var stat = new Selectable<ChatGroup>(new ChatGroup(x));
                stat.Selected = _selected_group_ids.Contains(stat.Data.GroupID);
                _full_group_items.Add(stat);
            }

            ApplyFilter();
        }

        /// <summary>
        /// Builds the contact list from company users and direct contacts, restoring ticks from the
        /// shared remembered IDs, then refreshes the views.
        /// </summary>
        private void UpdateContactItemList(string company_user_data_src, string direct_contact_src)
        {
            // Same carry-over as for groups. Remembered IDs not among the current contacts are
            // kept, so group ticks survive a contact reload.
            _selected_group_ids = _selected_group_ids.Where(id => !_full_contact_items.Any(x => x.Data.GroupID == id)).Concat(_full_contact_items.Where(x => x.Selected).Select(x => x.Data.GroupID)).ToList();
            _full_contact_items.Clear();

            var company_user_result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(company_user_data_src);
            company_user_contact_list = company_user_result["Result"]["Table"];

            var direct_contact_result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(direct_contact_src);
            direct_contact_list = direct_contact_result["Result"]["Table"];

            // Company users are ordered by username with string.CompareTo, which is
            // culture-sensitive.
            company_user_contact_list.Sort(delegate (Dictionary<string, object> x, Dictionary<string, object> y)
            {
                return x["username"].ToString().CompareTo(y["username"].ToString());
            });

            // Collects the IDs of company users already added, so the direct-contact loop below
            // can skip their duplicates.
            var tagged_users = new List<long>();
            foreach (var user in company_user_contact_list)
            {
                var u = new User(user);
                // skip SuperUser
                if (u.SuperUser)
                    continue;

                // Super users are skipped above, and the signed-in user is skipped here by
                // comparing the ID as text with Settings.UserID.
                if (u.ID.ToString() != Settings.UserID)
                {
                    var target = new ChatGroup(u);

                    // overwrite by direct contact
                    Predicate<Dictionary<string, object>> predicate = (i) => i.ContainsKey("target_type") && Convert.ToString(i["target_type"]) == "contact_in" && Convert.ToInt64(i["target_contact_id"]) == u.ID;
                    // A "contact_in" direct-contact row for this user replaces the plain company
                    // entry, and the user type becomes its description. Without such a row,
                    // inactive users are dropped, and in external mode every non-contact company
                    // user is dropped.
                    if (direct_contact_list.Exists(predicate))
                    {
                        // contact in
                        target = new ChatGroup(direct_contact_list.Find(predicate));
                        target.Description = u.UserType;
                    }
                    else
                    {
                        // others (from company domain)
                        if (!u.IsActive || Settings.IsExternal)
                            continue;
                    }
                    // Added users are recorded in tagged_users.
                    var stat = new Selectable<ChatGroup>(target);
                    stat.Selected = _selected_group_ids.Contains(stat.Data.GroupID);
                    _full_contact_items.Add(stat);
                    tagged_users.Add(u.ID);
                    
                }
            }

            // other contact in
            foreach (var member in direct_contact_list)
            {
                // Every direct-contact row is added, regardless of target_type, except one whose
                // domain equals the company code (trimmed, case-insensitive) and whose user was
                // already added above.
                var target = new ChatGroup(member);

                var stat = new Selectable<ChatGroup>(target);
                stat.Selected = _selected_group_ids.Contains(stat.Data.GroupID);
                // filter contact in (same domain + exists in company member)
                if (!((target.Target.ContactDomain.Trim().ToUpper() == Settings.CompanyCode.Trim().ToUpper()) 
                    && tagged_users.Contains(target.Target.ContactUserID)))
                {
                    _full_contact_items.Add(stat);
                }
            }

            ApplyFilter();
        }

        #endregion

        #region Display UI control event handlers
        /// <summary>
        /// The two visibility flags are always set as a pair, so exactly one list shows after
        /// either command.
        /// </summary>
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
        #endregion

        ~GroupContactSelectionPageViewModel()
        {
        }

    }

}
