/*
 * Lists the user's direct contacts and contact invitations by filling the hooks that
 * InvitationTabViewModel calls. ReadLists fetches both lists as JSON. KeepRows parses and filters
 * the rows into contact_list and the inherited invitation_list. BuildGroupItems then turns those
 * two fields into the sections the page shows, filtered by a search term. Taps, accepts, rejects
 * and deletes go to the contact-invitation API calls, and a deletion's result is handed to
 * AnswerInvitation.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Prism.Navigation;
using Prism.Services;
using Prism.Commands;
using Prism.Events;
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// The contacts tab: direct contacts, listed by company, and above them the contact
    /// invitations. One received opens in a popup to accept or reject; one sent (or rejected) can
    /// be deleted.
    /// </summary>
    public class ContactsViewModel : InvitationTabViewModel
    {
        #region -----Private Variables-----
        private string _localizedMessage_NoContactsMessage;
        private string _localizedMessage_ContactNotFound;

        /// <summary>The direct contacts of the last load.</summary>
        protected List<Dictionary<string, object>> contact_list = new List<Dictionary<string, object>>();
        #endregion


        #region -----Public Properties-----
        public DelegateCommand GoToAddContactCommand { get; set; }

        public string LocalizedMessage_NoContactsMessage {
            get { return _localizedMessage_NoContactsMessage; }
            set { SetProperty(ref _localizedMessage_NoContactsMessage, value); }
        }

        public string LocalizedMessage_ContactNotFound {
            get { return _localizedMessage_ContactNotFound; }
            set { SetProperty(ref _localizedMessage_ContactNotFound, value); }
        }
        #endregion


        #region -----Public Constructors-----
        public ContactsViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator)
            : base(navigationService, pageDialogService, eventAggregator) {
            GoToAddContactCommand   = new DelegateCommand(GoToAddContact);
        }
        #endregion


        #region -----Protected Methods-----
        protected override async Task<(string items, string invitations)> ReadLists(ValnoDorAPIService service, bool cache_renew) {
            // The two lists are read one after the other, and each result is cast to string for
            // KeepRows.
            return ((string)await service.GetDirectContactList(cache_renew), (string)await service.GetDirectContactInvitationList(cache_renew));
        }

        protected override void ChangeLanguage(bool is_change_lang) {
            Title = i18n.AppResources.MyContacts;
            LocalizedMessage_LoadingMessage     = i18n.AppResources.LoadingMessage;
            LocalizedMessage_NoContactsMessage  = i18n.AppResources.NoContactsMessage;
            LocalizedMessage_ContactNotFound    = i18n.AppResources.ContactNotFound;
        }

        /// <summary>
        /// An invitation received and rejected is left out. Contacts sort by company code, then name.
        /// </summary>
        protected override void KeepRows(string contact_data_src, string invitation_data_src) {
            // Both inputs must have the shape {"Result":{"Table":[…]}}.
            contact_list    = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(contact_data_src)["Result"]["Table"];
            // An invitation is kept when this account sent it, or when it isn't "Rejected". So a
            // rejected invitation this user sent still shows with its rejected state, while a
            // rejected one received disappears.
            invitation_list = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(invitation_data_src)["Result"]["Table"]
                .FindAll(d => Common.IsMyAccount(Convert.ToString(d["inviter_domain"]), Convert.ToString(d["inviter_login_name"])) || Convert.ToString(d["status"]) != "Rejected");

            contact_list.Sort(delegate(Dictionary<string, object> x, Dictionary<string, object> y) {
                // The key is domain, a colon, then user name. For example, "acme:Bob" sorts before
                // "acme:Carl", which sorts before "beta:Ann", so contacts of one domain end up
                // together.
                return (x["contact_domain"].ToString()+":"+x["contact_user_name"].ToString()).CompareTo(y["contact_domain"].ToString()+":"+y["contact_user_name"].ToString());
            });
        }

        /// <summary>
        /// The invitations first (received, then sent), then one section per company; the term
        /// matches names, ignoring case.
        /// </summary>
        protected override ObservableCollection<ChatGroupGroup> BuildGroupItems(string filter_term) {
            // An empty term matches everything, because every string contains "".
            var term = filter_term.Trim().ToLower();
            var sections = new ObservableCollection<ChatGroupGroup>();

            var invitations = new ChatGroupGroup(i18n.AppResources.Invitations, string.Empty);
            // OrderBy puts false first, so received invitations (IsInvitationSender false) come
            // before sent ones.
            foreach(var invitation in invitation_list.Select(NewInvitation).OrderBy(i => i.IsInvitationSender).Where(i => i.GroupName.ToLower().Contains(term))) {
                invitations.Add(invitation);
            }
            // The Invitations section appears only when at least one invitation passes the filter.
            if(invitations.Count > 0) {
                sections.Add(invitations);
            }

            // The filter matches only contact_user_name, not domain or company.
            foreach(var d in contact_list.Where(d => d["contact_user_name"].ToString().ToLower().Contains(term))) {
                var contact = new ChatGroup(d);
                contact.Description = contact.Target.ContactCompanyName;
                // The section is found by its "domain - company" name. The invitations section is
                // excluded even if its name matches, so contacts never land in it.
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
            // The prefix picks the other party's columns. When this user sent the invitation,
            // d["invitee_user_name"] is read, else d["inviter_user_name"].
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

        /// <summary>
        /// An invitation received opens its popup; one sent asks to delete it; a contact opens the
        /// chat and files shared with that person.
        /// </summary>
        protected override async void ItemTapped(ChatGroup s) {
            // Only invitations this user sent take the delete path. Received invitations and
            // contacts go to the base handler.
            if(s.InvitationID > 0 && s.IsInvitationSender) {
                if(await _pageDialogService.DisplayAlertAsync(i18n.AppResources.Delete, i18n.AppResources.ConfirmMsg_CancelInvitation, i18n.AppResources.OK, i18n.AppResources.Cancel)) {
                    await AnswerInvitation(api_service.DeleteDirectContactInvitation(new List<long>() { s.InvitationID }));
                }
            }
            else {
                base.ItemTapped(s);
            }
        }

        protected override Task<object> AcceptRequest(long invitation_id) {
            // The API takes a list, so the single ID is wrapped in one.
            return api_service.AcceptDirectContactInvitation(new List<long>() { invitation_id });
        }

        protected override Task<object> RejectRequest(long invitation_id) {
            return api_service.RejectDirectContactInvitation(new List<long>() { invitation_id });
        }
        #endregion


        #region -----Private Methods-----
        /// <summary>
        /// The add-contact page gets every contact and invitation (unfiltered), to tell whom it
        /// finds apart.
        /// </summary>
        private void GoToAddContact() {
            // Passing an empty term gives every invitation and contact section with no filter
            // applied.
            GoTo("AddContactPage", new NavigationParameters(){
                {"ContactList", BuildGroupItems(string.Empty)}
            });
        }
        #endregion
    }
}
