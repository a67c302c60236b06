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
    /// The contacts tab: direct contacts, listed by company, and above them the contact
    /// invitations. One received opens in a popup to accept or reject; one sent (or rejected) can
    /// be deleted.
    /// </summary>
    public class ContactsViewModel : Prism.Mvvm.BindableBase, IActiveAware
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
        private string _localizedMessage_NoContactsMessage;
        private string _localizedMessage_ContactNotFound;

        private ObservableCollection<ChatGroupGroup> _groupItems;
        private ChatGroup _selectedInvitation;

        /// <summary>Rows of the last load: the direct contacts and the contact invitations.</summary>
        protected List<Dictionary<string, object>> contact_list = new List<Dictionary<string, object>>();
        protected List<Dictionary<string, object>> invitation_list = new List<Dictionary<string, object>>();
        #endregion


        #region -----Public Properties-----
        public DelegateCommand GoToAddContactCommand { get; set; }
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

        public string LocalizedMessage_NoContactsMessage {
            get { return _localizedMessage_NoContactsMessage; }
            set { SetProperty(ref _localizedMessage_NoContactsMessage, value); }
        }

        public string LocalizedMessage_ContactNotFound {
            get { return _localizedMessage_ContactNotFound; }
            set { SetProperty(ref _localizedMessage_ContactNotFound, value); }
        }

        public ObservableCollection<ChatGroupGroup> GroupItems {
            get { return _groupItems; }
            set { SetProperty(ref _groupItems, value); }
        }

        public event EventHandler IsActiveChanged;
        #endregion


        #region -----Public Constructors-----
        public ContactsViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator) {
            _navigationService      = navigationService;
            _pageDialogService      = pageDialogService;
            _eventAggregator        = eventAggregator;

            ItemTappedCommand       = new DelegateCommand<ChatGroup>(ItemTapped);
            AcceptInvitationCommand = new DelegateCommand<ChatGroup>(AcceptInvitation);
            RejectInvitationCommand = new DelegateCommand<ChatGroup>(RejectInvitation);
            CloseInvitationCommand  = new DelegateCommand(CloseInvitation);

            GoToAddContactCommand   = new DelegateCommand(GoToAddContact);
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
                    var cache_contacts = (string)await cache_service.GetDirectContactList(false);
                    var cache_invitations = (string)await cache_service.GetDirectContactInvitationList();
                    if(cache_contacts != null && cache_invitations != null) {
                        UpdateContactItemList(cache_contacts, cache_invitations);
                    }
                }
                catch(Exception ex) {}
                await LoadContactItemList();
            }
        }

        /// <summary>
        /// Reads both lists from the server (renewing their cache); a null answer is a lost session.
        /// </summary>
        private async Task LoadContactItemList() {
            try {
                var contacts = (string)await api_service.GetDirectContactList(true);
                var invitations = (string)await api_service.GetDirectContactInvitationList(true);
                if(contacts != null && invitations != null) {
                    UpdateContactItemList(contacts, invitations);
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
            Title = i18n.AppResources.MyContacts;
            LocalizedMessage_LoadingMessage     = i18n.AppResources.LoadingMessage;
            LocalizedMessage_NoContactsMessage  = i18n.AppResources.NoContactsMessage;
            LocalizedMessage_ContactNotFound    = i18n.AppResources.ContactNotFound;
        }

        /// <summary>
        /// Both answers are {"Result":{"Table":[rows]}}. An invitation received and rejected is
        /// left out. Contacts sort by company code, then name.
        /// </summary>
        private void UpdateContactItemList(string contact_data_src, string invitation_data_src) {
            IsLoading       = false;
            contact_list    = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(contact_data_src)["Result"]["Table"];
            invitation_list = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(invitation_data_src)["Result"]["Table"]
                .FindAll(d => Common.IsMyAccount(Convert.ToString(d["inviter_domain"]), Convert.ToString(d["inviter_login_name"])) || Convert.ToString(d["status"]) != "Rejected");

            contact_list.Sort(delegate(Dictionary<string, object> x, Dictionary<string, object> y) {
                return (x["contact_domain"].ToString()+":"+x["contact_user_name"].ToString()).CompareTo(y["contact_domain"].ToString()+":"+y["contact_user_name"].ToString());
            });

            GroupItems                  = BuildGroupItems(string.Empty);
            IsRecordNotFound            = GroupItems.Count == 0;
            IsRecordNotFoundByFilter    = false;
        }

        /// <summary>
        /// The invitations first (received, then sent), then one section per company; the term
        /// matches names, ignoring case.
        /// </summary>
        private ObservableCollection<ChatGroupGroup> BuildGroupItems(string filter_term) {
            var term = filter_term.Trim().ToLower();
            var sections = new ObservableCollection<ChatGroupGroup>();

            var invitations = new ChatGroupGroup(i18n.AppResources.Invitations, string.Empty);
            foreach(var invitation in invitation_list.Select(NewInvitation).OrderBy(i => i.IsInvitationSender).Where(i => i.GroupName.ToLower().Contains(term))) {
                invitations.Add(invitation);
            }
            if(invitations.Count > 0) {
                sections.Add(invitations);
            }

            foreach(var d in contact_list.Where(d => d["contact_user_name"].ToString().ToLower().Contains(term))) {
                var contact = new ChatGroup(d);
                contact.Description = contact.Target.ContactCompanyName;
                var section_name = $"{contact.Target.ContactDomain} - {contact.Target.ContactCompanyName}";
                var section = sections.FirstOrDefault(s => s != invitations && s.GroupName == section_name);
                if(section == null) {
                    section = new ChatGroupGroup(section_name, string.Empty);
                    sections.Add(section);
                }
                section.Add(contact);
            }
            return sections;
        }

        /// <summary>
        /// An invitation row as a list item about the other person: the invitee of one this user
        /// sent, else the inviter. Description is their company, and for one sent its state.
        /// </summary>
        private ChatGroup NewInvitation(Dictionary<string, object> d) {
            var is_sender   = Common.IsMyAccount(Convert.ToString(d["inviter_domain"]), Convert.ToString(d["inviter_login_name"]));
            var other       = is_sender ? "invitee_" : "inviter_";
            var company     = Convert.ToString(d[other + "company_name"]);
            return new ChatGroup() {
                InvitationID        = Convert.ToInt64(d["id"]),
                IsInvitationSender  = is_sender,
                GroupName           = Convert.ToString(d[other + "user_name"]),
                Description         = !is_sender ? company
                                    : $"{company} - {(Convert.ToString(d["status"]) == "Rejected" ? i18n.AppResources.InvitationRejectedStatusMessage : i18n.AppResources.InvitationSentStatusMessage)}",
                ImageSource         = Common.GetCompanyUserImageSource(Convert.ToString(d[other + "user_id"]), Convert.ToString(d[other + "icon_filename"])),
                CreatedDate         = Common.ConvertToLocalDateTime(Convert.ToDateTime(d["create_datetime"])).ToString("yyyy-MM-dd HH:mm"),
                Target              = new ContactTarget() {
                    TargetType          = ContactTarget.TARGETTYPE_CONTACT_LOCAL,
                    ContactUserID       = Convert.ToInt64(d[other + "user_id"]),
                    ContactLoginName    = Convert.ToString(d[other + "login_name"]),
                    ContactUserName     = Convert.ToString(d[other + "user_name"]),
                    ContactDomain       = Convert.ToString(d[other + "domain"]),
                    ContactCompanyName  = company,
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
        /// An invitation received opens its popup; one sent asks to delete it; a contact opens the
        /// chat and files shared with that person.
        /// </summary>
        private async void ItemTapped(ChatGroup s) {
            if(s.InvitationID > 0 && !s.IsInvitationSender) {
                SelectedInvitation      = s;
                IsInvitationModalOpened = true;
            }
            else if(s.InvitationID > 0) {
                if(await _pageDialogService.DisplayAlertAsync(i18n.AppResources.Delete, i18n.AppResources.ConfirmMsg_CancelInvitation, i18n.AppResources.OK, i18n.AppResources.Cancel)) {
                    await AnswerInvitation(api_service.DeleteDirectContactInvitation(new List<long>() { s.InvitationID }));
                }
            }
            else if(CanNavigate == true) {
                CanNavigate = false;
                var nav_param = new NavigationParameters(){
                    {"ChatGroup", s}
                };
                await _navigationService.NavigateAsync(new Uri("GroupMainPage", UriKind.Relative), nav_param);
            }
        }

        private async void AcceptInvitation(ChatGroup s) {
            await AnswerInvitation(api_service.AcceptDirectContactInvitation(new List<long>() { s.InvitationID }));
        }

        private async void RejectInvitation(ChatGroup s) {
            await AnswerInvitation(api_service.RejectDirectContactInvitation(new List<long>() { s.InvitationID }));
        }

        /// <summary>
        /// On success the popup closes and both lists are read again, so an accepted invitation
        /// shows as a contact.
        /// </summary>
        private async Task AnswerInvitation(Task<object> request) {
            try {
                var res = await request;
                if(res != null) {
                    var result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>((string)res);
                    if(Convert.ToBoolean(result["Result"]["success"]) == true) {
                        CloseInvitation();
                        await LoadContactItemList();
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

        /// <summary>
        /// The add-contact page gets every contact and invitation (unfiltered), to tell whom it
        /// finds apart.
        /// </summary>
        private async void GoToAddContact() {
            if(CanNavigate == true) {
                CanNavigate = false;
                var nav_param = new NavigationParameters(){
                    {"ContactList", BuildGroupItems(string.Empty)}
                };
                await _navigationService.NavigateAsync(new Uri("AddContactPage", UriKind.Relative), nav_param);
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
