using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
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

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// The other-groups tab: groups and conferences shared with this user, listed under their
    /// owners, and above them the conference invitations this user received, which open in a
    /// popup to accept or reject.
    /// </summary>
    public class AllGroupsViewModel : Prism.Mvvm.BindableBase, IActiveAware
    {
        #region -----Private Variables-----
        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        IEventAggregator _eventAggregator;

        protected ValnoDorAPIService api_service, cache_service;

        private bool _canNavigate = true;
        private bool _isLoading, _isRecordNotFound, _isRecordNotFoundByFilter, _isInvitationModalOpened;
        private bool _isActive;

        private string _title;
        private string _localizedMessage_LoadingMessage;
        private string _localizedMessage_NoOtherChatGroupsMessage;
        private string _localizedMessage_GroupNotFound;

        private ObservableCollection<ChatGroupGroup> _groupItems;
        private ChatGroup _selectedInvitation;

        /// <summary>Rows of the last load: the other groups, and the pending invitations received.</summary>
        protected List<Dictionary<string, object>> chat_group_list = new List<Dictionary<string, object>>();
        protected List<Dictionary<string, object>> invitation_list = new List<Dictionary<string, object>>();
        #endregion


        #region -----Public Properties-----
        public DelegateCommand GoToAddGroupCommand { get; set; }
        public DelegateCommand GoToSearchCommand { get; set; }
        public DelegateCommand GoToSettingsCommand { get; set; }
        public DelegateCommand<ChatGroup> ItemTappedCommand { get; set; }
        public DelegateCommand<ChatGroup> AcceptInvitationCommand { get; set; }
        public DelegateCommand<ChatGroup> RejectInvitationCommand { get; set; }
        public DelegateCommand CloseInvitationCommand { get; set; }

        public bool CanNavigate {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        public bool IsLoading {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        public bool IsRecordNotFound {
            get { return _isRecordNotFound; }
            set { SetProperty(ref _isRecordNotFound, value); }
        }

        public bool IsRecordNotFoundByFilter {
            get { return _isRecordNotFoundByFilter; }
            set { SetProperty(ref _isRecordNotFoundByFilter, value); }
        }

        public bool IsInvitationModalOpened {
            get { return _isInvitationModalOpened; }
            set { SetProperty(ref _isInvitationModalOpened, value); }
        }

        public ChatGroup SelectedInvitation {
            get { return _selectedInvitation; }
            set { SetProperty(ref _selectedInvitation, value); }
        }

        public bool IsActive {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }

        public string Title {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public string LocalizedMessage_LoadingMessage {
            get { return _localizedMessage_LoadingMessage; }
            set { SetProperty(ref _localizedMessage_LoadingMessage, value); }
        }

        public string LocalizedMessage_NoOtherChatGroupsMessage {
            get { return _localizedMessage_NoOtherChatGroupsMessage; }
            set { SetProperty(ref _localizedMessage_NoOtherChatGroupsMessage, value); }
        }

        public string LocalizedMessage_GroupNotFound {
            get { return _localizedMessage_GroupNotFound; }
            set { SetProperty(ref _localizedMessage_GroupNotFound, value); }
        }

        public ObservableCollection<ChatGroupGroup> GroupItems {
            get { return _groupItems; }
            set { SetProperty(ref _groupItems, value); }
        }

        public event EventHandler IsActiveChanged;
        #endregion


        #region -----Public Constructors-----
        public AllGroupsViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator) {
            _navigationService      = navigationService;
            _pageDialogService      = pageDialogService;
            _eventAggregator        = eventAggregator;

            ItemTappedCommand       = new DelegateCommand<ChatGroup>(ItemTapped);
            AcceptInvitationCommand = new DelegateCommand<ChatGroup>(AcceptInvitation);
            RejectInvitationCommand = new DelegateCommand<ChatGroup>(RejectInvitation);
            CloseInvitationCommand  = new DelegateCommand(CloseInvitation);

            GoToAddGroupCommand     = new DelegateCommand(GoToAddGroup);
            GoToSearchCommand       = new DelegateCommand(GoToSearch);
            GoToSettingsCommand     = new DelegateCommand(GoToSettings);

            api_service             = new ValnoDorAPIService();
            cache_service           = new ValnoDorAPIService(true);

            GroupItems              = new ObservableCollection<ChatGroupGroup>();

            ChangeLanguage(true);
            eventAggregator.GetEvent<ChangeLanguageEvent>().Subscribe(ChangeLanguage);
            eventAggregator.GetEvent<ApplyFilterEvent>().Subscribe(ApplyFilter);

            IsLoading               = true;
        }
        #endregion


        #region -----Public Methods-----
        public void CloseInvitation() {
            IsInvitationModalOpened = false;
        }
        #endregion


        #region -----Private Methods-----
        /// <summary>
        /// Each activation shows the cached lists first, then the server's.
        /// </summary>
        protected virtual async void RaiseIsActiveChanged() {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
            if(IsActive == true) {
                CanNavigate = true;
                _eventAggregator.GetEvent<ShowNavBarFilterEvent>().Publish(true);
                try {
                    string cache_groups = await cache_service.GetOtherChatGroupList(false);
                    var cache_invitations = (string)await cache_service.GetConferenceInvitationList(0, false);
                    if(cache_groups != null && cache_invitations != null) {
                        UpdateGroupItemList(cache_groups, cache_invitations);
                    }
                }
                catch(Exception ex) {}
                await LoadGroupItemList();
            }
        }

        /// <summary>
        /// Reads both lists from the server (renewing their cache); a null answer is a lost session.
        /// </summary>
        private async Task LoadGroupItemList() {
            try {
                string groups = await api_service.GetOtherChatGroupList(true);
                var invitations = (string)await api_service.GetConferenceInvitationList(0, true);
                if(groups != null && invitations != null) {
                    UpdateGroupItemList(groups, invitations);
                }
                else {
                    Common.Logout(_navigationService, "", false);
                }
            }
            catch(Exception ex) {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        private void ChangeLanguage(bool is_change_lang) {
            Title = i18n.AppResources.AllGroups;
            LocalizedMessage_LoadingMessage             = i18n.AppResources.LoadingMessage;
            LocalizedMessage_NoOtherChatGroupsMessage   = i18n.AppResources.NoOtherChatGroupsMessage;
            LocalizedMessage_GroupNotFound              = i18n.AppResources.GroupNotFound;
        }

        /// <summary>
        /// Both answers are {"Result":{"Table":[rows]}}. Invitations are kept only when this user
        /// received them and has not rejected them. Groups sort by owner, then name.
        /// </summary>
        private void UpdateGroupItemList(string chat_group_data_src, string invitation_data_src) {
            IsLoading           = false;
            chat_group_list     = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(chat_group_data_src)["Result"]["Table"];
            invitation_list     = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(invitation_data_src)["Result"]["Table"]
                .FindAll(d => Convert.ToString(d["invitee_user_id"]) == Settings.UserID && Convert.ToString(d["status"]) != "Rejected");

            chat_group_list.Sort(delegate(Dictionary<string, object> x, Dictionary<string, object> y) {
                string x_sort = new ContactTarget(x).IsConnectedConference ? x["folder_username"].ToString()+":"+x["conference_name"].ToString() : x["folder_username"].ToString()+":"+x["folder_name"].ToString();
                string y_sort = new ContactTarget(y).IsConnectedConference ? y["folder_username"].ToString()+":"+y["conference_name"].ToString() : y["folder_username"].ToString()+":"+y["folder_name"].ToString();
                return x_sort.CompareTo(y_sort);
            });

            GroupItems                  = BuildGroupItems(string.Empty);
            IsRecordNotFound            = GroupItems.Count == 0;
            IsRecordNotFoundByFilter    = false;
        }

        /// <summary>
        /// The invitations first, then one section per owner; the term matches group names and
        /// descriptions, and conference names of invitations, ignoring case.
        /// </summary>
        private ObservableCollection<ChatGroupGroup> BuildGroupItems(string filter_term) {
            var term = filter_term.Trim().ToLower();
            var sections = new ObservableCollection<ChatGroupGroup>();

            var invitations = new ChatGroupGroup(i18n.AppResources.Invitations, string.Empty);
            foreach(var d in invitation_list.Where(d => Convert.ToString(d["conference_name"]).ToLower().Contains(term))) {
                invitations.Add(NewInvitation(d));
            }
            if(invitations.Count > 0) {
                sections.Add(invitations);
            }

            foreach(var d in chat_group_list.Where(d => d["folder_name"].ToString().ToLower().Contains(term) || (d["folder_desc"] != null && d["folder_desc"].ToString().ToLower().Contains(term)))) {
                var group = new ChatGroup(d);
                var section = sections.FirstOrDefault(s => s != invitations && s.GroupName == group.OwnerName);
                if(section == null) {
                    section = new ChatGroupGroup(group.OwnerName, string.Empty);
                    sections.Add(section);
                }
                section.Add(group);
            }
            return sections;
        }

        /// <summary>
        /// An invitation row as a list item: the conference, who invited, their company and the
        /// number of work domains taking part.
        /// </summary>
        private ChatGroup NewInvitation(Dictionary<string, object> d) {
            return new ChatGroup() {
                InvitationID        = Convert.ToInt64(d["id"]),
                GroupName           = Convert.ToString(d["conference_name"]),
                Description         = Convert.ToString(d["conference_description"]),
                OwnerUserID         = Convert.ToInt64(d["inviter_user_id"]),
                OwnerName           = Convert.ToString(d["inviter_user_name"]),
                ImageSource         = Common.GetChatGroupImageSource(Convert.ToString(d["inviter_user_id"]), Convert.ToString(d["conference_icon_filename"])),
                CountDescription    = $"{d["inviter_company_name"]} ({string.Format(i18n.AppResources.ConferenceNumOfDomains, d["domain_count"])})",
                CreatedDate         = Common.ConvertToLocalDateTime(Convert.ToDateTime(d["create_datetime"])).ToString("yyyy-MM-dd HH:mm"),
                Target              = new ContactTarget() {
                    TargetType      = ContactTarget.TARGETTYPE_CONFERENCE,
                    ConferenceID    = Convert.ToInt64(d["conference_id"]),
                    ConferenceName  = Convert.ToString(d["conference_name"]),
                },
            };
        }

        private void ApplyFilter(string filter_term) {
            if(IsActive == true) {
                GroupItems                  = BuildGroupItems(filter_term);
                IsRecordNotFoundByFilter    = !IsRecordNotFound && GroupItems.Count == 0;
            }
        }

        /// <summary>
        /// An invitation opens its popup; a group opens its files and chat.
        /// </summary>
        private async void ItemTapped(ChatGroup s) {
            if(s.InvitationID > 0) {
                SelectedInvitation      = s;
                IsInvitationModalOpened = true;
                return;
            }
            if(CanNavigate == true) {
                CanNavigate = false;
                var nav_param = new NavigationParameters(){
                    {"ChatGroup", s}
                };
                await _navigationService.NavigateAsync(new Uri("GroupMainPage", UriKind.Relative), nav_param);
            }
        }

        private async void AcceptInvitation(ChatGroup s) {
            await AnswerInvitation(api_service.AcceptConferencetInvitation(new List<long>() { s.InvitationID }));
        }

        private async void RejectInvitation(ChatGroup s) {
            await AnswerInvitation(api_service.RejectConferenceInvitation(new List<long>() { s.InvitationID }));
        }

        /// <summary>
        /// On success the popup closes and both lists are read again; the cached list of my groups
        /// is renewed too, as an accepted conference takes part through a group of this user's.
        /// </summary>
        private async Task AnswerInvitation(Task<object> request) {
            try {
                var res = await request;
                if(res != null) {
                    var result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>((string)res);
                    if(Convert.ToBoolean(result["Result"]["success"]) == true) {
                        CloseInvitation();
                        await api_service.GetMyChatGroupList(false, true);
                        await LoadGroupItemList();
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
        #endregion
    }
}
