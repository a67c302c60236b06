/*
 * Loads and shows, for one chat message, which members of a group have read it. OnNavigatedTo
 * keeps the message, member list and display options from the navigation parameters, then
 * GetDetail fetches the read-status JSON, first from the cached service and then from the live
 * API, and hands each result to ReloadDetail. ReloadDetail rebuilds Items with one entry per group
 * member, in member-list order, and tapping an entry opens that member's detail page. CanNavigate
 * is cleared while loading and after a tap, and only the end of OnNavigatedTo sets it back, so
 * taps stay blocked until this page is shown again.
 */
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using Microsoft.CSharp.RuntimeBinder;
using MonkeyCache;
using Newtonsoft.Json;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace ChatPointX.ViewModels
{
    public class ChatRoomProMessageDetailPageViewModel : BindableBase, INavigatedAware, IActiveAware
    {
        private INavigationService _navigationService { get; }
        private IPageDialogService _pageDialogService { get; }
        /// <summary>
        /// Two instances of the same service: api_service is built without cache mode and
        /// cache_service with it, and GetDetail reads from the second before the first.
        /// </summary>
        protected ValnoDorAPIService api_service { get; }
        protected ValnoDorAPIService cache_service { get; }

        private bool _canNavigate = true;
        private bool _isNavigatedTo;

        private bool _isActive;
        public event EventHandler IsActiveChanged;

        private ChatRoomMessage _message;
        private ObservableCollection<ChatRoomMessage> _message_items;
        private long _message_margin = 50;

        private ObservableCollection<ChatRoomMessageReadStatus> _items = null;
        private long _group_id = 0;
        private string _file_type;
        private bool _hide_past_messages = false;

        /// <summary>
        /// Members to list, in display order; it must have been passed as GroupMemberList before
        /// ReloadDetail runs.
        /// </summary>
        private List<GroupMember> _group_member_list { get; set; }

        /// <summary>
        /// GetDetail reads this on every load, so a ContactTarget parameter must have arrived on a
        /// forward navigation first.
        /// </summary>
        private ContactTarget _contact_target;

        public DelegateCommand RenameCommand { get; set; }
        public DelegateCommand<ChatRoomMessageReadStatus> ItemTappedCommand { get; set; }

        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }
        public bool IsNavigatedTo
        {
            get { return _isNavigatedTo; }
            set { SetProperty(ref _isNavigatedTo, value); }
        }
        public bool IsActive
        {
            get { return _isActive; }
            // SetProperty calls RaiseIsActiveChanged only when the value actually changes.
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }
        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }
        public ChatRoomMessage Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        public ObservableCollection<ChatRoomMessage> MessageItems
        {
            get { return _message_items; }
            set { SetProperty(ref _message_items, value); }
        }

        public long MessageMargin
        {
            get { return _message_margin; }
            set { SetProperty(ref _message_margin, value); }
        }
        public ObservableCollection<ChatRoomMessageReadStatus> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        public ChatRoomProMessageDetailPageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService
            )
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;

            // set dataservices for cache and non-cache
            api_service = new ValnoDorAPIService(apply_cache_mode: false);
            cache_service = new ValnoDorAPIService(apply_cache_mode: true);

            // set default
            Items = new ObservableCollection<ChatRoomMessageReadStatus>();
            // A member's row of the read list opens the member.
            ItemTappedCommand = new DelegateCommand<ChatRoomMessageReadStatus>(s => GoToUserDetail(s.GroupMember));
        }

        /// <summary>
        /// Runs only while CanNavigate is true and then clears it, so repeated taps open at most
        /// one detail page; CanNavigate is set again at the end of OnNavigatedTo when this page is
        /// returned to.
        /// </summary>
        private async void GoToUserDetail(GroupMember s)
        {
            // ignore if it can't navigate
            if (CanNavigate)
            {
                CanNavigate = false;
                NavigationParameters navigationParams = new NavigationParameters
                {
                    {
                        "GroupMember", s
                    }
                };
                await _navigationService.NavigateAsync(new Uri("UserDetailPage", UriKind.Relative), navigationParams, useModalNavigation: false);
            }
        }

        /// <summary>
        /// Writes the backing field, so no change notification is raised for IsNavigatedTo, here or
        /// in OnNavigatedTo.
        /// </summary>
        public async void OnNavigatedFrom(INavigationParameters parameters)
        {
            // set default flag
            _isNavigatedTo = false;
        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // set flag to ignore navigation command while loading
            CanNavigate = false;
            _isNavigatedTo = true;

            // Returning from another page keeps the stored parameters and reloads from the API
            // alone.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                await GetDetail(is_back_navigation: true);
            }
            else
            {
                // set parameters
                if (parameters.ContainsKey("Message"))
                { Message = parameters.GetValue<ChatRoomMessage>("Message");
                    // The message is also wrapped as a one-item collection for views bound to a
                    // list.
                    MessageItems = new ObservableCollection<ChatRoomMessage> { Message };
                }
                if (parameters.ContainsKey("GroupID"))
                { _group_id = parameters.GetValue<long>("GroupID"); }
                if (parameters.ContainsKey("FileType"))
                { _file_type = parameters.GetValue<string>("FileType"); }
                if (parameters.ContainsKey("HidePastMessages"))
                { _hide_past_messages = parameters.GetValue<bool>("HidePastMessages"); }
                if (parameters.ContainsKey("GroupMemberList"))
                { _group_member_list = parameters.GetValue<List<GroupMember>>("GroupMemberList"); }
                // Written to the field rather than the property, so MessageMargin raises no change
                // notification for this value.
                if (parameters.ContainsKey("MessageMargin"))
                { _message_margin = parameters.GetValue<long>("MessageMargin"); }
                if (parameters.ContainsKey("ContactTarget"))
                { _contact_target = parameters.GetValue<ContactTarget>("ContactTarget"); }
                await GetDetail();
            }

            CanNavigate = true;
        }

        /// <summary>
        /// Cached data is shown first, then the API is always asked with cache_renew set, so the
        /// live result replaces the cached one. A null API result ends in Common.Logout, and any
        /// exception outside the cache step goes to Common.HandleCommonException.
        /// </summary>
        public async Task GetDetail(bool is_back_navigation = false)
        {
            try
            {
                // for read status
                dynamic read_data_src = string.Empty;
                // for conference online status
                string options = _contact_target.IsConnectedConference && _file_type == "#conf.chat#" ? JsonConvert.SerializeObject(new
                {
                    status = new List<string> { "1" }
                }) : null;

                // Skipped on back navigation; errors in this block are swallowed, so a failed
                // cache read never stops the API call below.
                if (!is_back_navigation)
                {
                    // use cache
                    try
                    {
                        // read_data_src is dynamic, so the call to ReloadDetail binds at runtime
                        // and needs the returned value to be a string.
                        read_data_src = await cache_service.GetChatMessageReadStatus(Message.FileID, options);

                        if (read_data_src != null)
                        {
                            ReloadDetail(read_data_src);
                        }
                    }
                    catch (Exception ex2)
                    {
                    }
                }

                // use api
                read_data_src = await api_service.GetChatMessageReadStatus(Message.FileID, options, cache_renew: true);

                if (read_data_src != null)
                {
                    ReloadDetail(read_data_src);
                }
                else
                {
                    // error
                    Common.Logout(_navigationService);
                }
            }
            catch (Exception e)
            {
                // 共通エラーハンドリング
                Common.HandleCommonException(e, _pageDialogService);
            }
        }

        /// <summary>
        /// Expects JSON shaped {"Result":{"Table":[rows]}}, each row holding user_id and
        /// company_id. Example: rows for users 7 and 9, both of company 3, give read_dict keys 7
        /// and 9 and fallback {3: user 7's row}; member 12 of company 3 then gets no row of its own
        /// and user 7's row as fallback.
        /// </summary>
        private void ReloadDetail(string read_data_src)
        {
            List<Dictionary<string, object>> read_data = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(read_data_src)["Result"]["Table"];

            // convert list to dictionary for buffer operation
            Dictionary<long, Dictionary<string, object>> read_dict = new Dictionary<long, Dictionary<string, object>>();
            // provisional company structure with first to match company_id
            Dictionary<long, Dictionary<string, object>> company_fallback_rows = new Dictionary<long, Dictionary<string, object>>();

            foreach (Dictionary<string, object> s in read_data)
            {
                // assign source data set
                long user_id = Convert.ToInt64(s["user_id"]);
                // A later row with the same user_id overwrites the earlier one.
                read_dict[user_id] = s;

                long company_id = Convert.ToInt64(s["company_id"]);
                // Only the first row seen for each company is kept.
                if (!company_fallback_rows.ContainsKey(company_id))
                {
                    // set first original record
                    company_fallback_rows[company_id] = s;
                }
            }

            // clear first
            Items = new ObservableCollection<ChatRoomMessageReadStatus> { };

            // Items was replaced by a fresh collection just above; entries follow
            // _group_member_list order, and table rows for users outside that list are not shown.
            foreach (GroupMember m in _group_member_list)
            {
                // when registered as normal-member
                if (read_dict.ContainsKey(m.ID))
                {
                    ChatRoomMessageReadStatus temp_crmrs = new ChatRoomMessageReadStatus(m, Message, _hide_past_messages, read_dict[m.ID], null);
                    Items.Add(temp_crmrs);
                }
                else
                {
                    // The member's company must appear in the table, otherwise the indexer throws
                    // KeyNotFoundException and the exception handling in GetDetail takes over.
                    ChatRoomMessageReadStatus temp_crmrs = new ChatRoomMessageReadStatus(m, Message, _hide_past_messages, null, company_fallback_rows[m.CompanyID]);
                    Items.Add(temp_crmrs);
                }
            }
        }

        ~ChatRoomProMessageDetailPageViewModel()
        {
        }
    }
}
