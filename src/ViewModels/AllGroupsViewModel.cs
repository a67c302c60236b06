/*
 * Shows the groups and conferences other users share with this user, plus the conference
 * invitations this user received. ReadLists fetches both lists as raw JSON text, KeepRows parses
 * and sorts them into chat_group_list and invitation_list, and BuildGroupItems turns those two
 * fields into filtered list sections, so KeepRows has to run before BuildGroupItems. Accepting or
 * rejecting an invitation sends its ID through AcceptRequest or RejectRequest, and
 * InvitationAnswered refreshes the user's own group list before the base handling runs.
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
    /// The other-groups tab: groups and conferences shared with this user, listed under their
    /// owners, and above them the conference invitations this user received, which open in a
    /// popup to accept or reject.
    /// </summary>
    public class AllGroupsViewModel : InvitationTabViewModel
    {
        #region -----Private Variables-----
        /// <summary>
        /// Backing fields for two localized messages. ChangeLanguage sets them through their
        /// properties.
        /// </summary>
        private string _localizedMessage_NoOtherChatGroupsMessage;
        private string _localizedMessage_GroupNotFound;

        /// <summary>The other groups of the last load.</summary>
        protected List<Dictionary<string, object>> chat_group_list = new List<Dictionary<string, object>>();
        #endregion


        #region -----Public Properties-----
        public DelegateCommand GoToAddGroupCommand { get; set; }

        public string LocalizedMessage_NoOtherChatGroupsMessage {
            get { return _localizedMessage_NoOtherChatGroupsMessage; }
            set { SetProperty(ref _localizedMessage_NoOtherChatGroupsMessage, value); }
        }

        public string LocalizedMessage_GroupNotFound {
            get { return _localizedMessage_GroupNotFound; }
            set { SetProperty(ref _localizedMessage_GroupNotFound, value); }
        }
        #endregion


        #region -----Public Constructors-----
        public AllGroupsViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator)
            : base(navigationService, pageDialogService, eventAggregator) {
            GoToAddGroupCommand     = new DelegateCommand(() => GoTo("AddChatGroupPage"));
        }
        #endregion


        #region -----Protected Methods-----
        /// <summary>
        /// The two requests run one after the other, not in parallel. If the group list request
        /// throws, the invitation list is never requested.
        /// </summary>
        protected override async Task<(string items, string invitations)> ReadLists(ValnoDorAPIService service, bool cache_renew) {
            return ((string)await service.GetOtherChatGroupList(cache_renew), (string)await service.GetConferenceInvitationList(0, cache_renew));
        }

        /// <summary>
        /// Every call resets the title and all three messages from the current resources, whatever
        /// is_change_lang is.
        /// </summary>
        protected override void ChangeLanguage(bool is_change_lang) {
            Title = i18n.AppResources.AllGroups;
            LocalizedMessage_LoadingMessage             = i18n.AppResources.LoadingMessage;
            LocalizedMessage_NoOtherChatGroupsMessage   = i18n.AppResources.NoOtherChatGroupsMessage;
            LocalizedMessage_GroupNotFound              = i18n.AppResources.GroupNotFound;
        }

        /// <summary>
        /// Invitations are kept only when this user received them and has not rejected them.
        /// Groups sort by owner, then name.
        /// </summary>
        protected override void KeepRows(string chat_group_data_src, string invitation_data_src) {
            // Both payloads must hold a Result object whose Table is a list of rows, or the
            // indexers throw KeyNotFoundException. An invitation is kept only when its
            // invitee_user_id, as a string, equals Settings.UserID and its status is not
            // "Rejected", so "Pending" rows stay.
            chat_group_list     = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(chat_group_data_src)["Result"]["Table"];
            invitation_list     = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(invitation_data_src)["Result"]["Table"]
                .FindAll(d => Convert.ToString(d["invitee_user_id"]) == Settings.UserID && Convert.ToString(d["status"]) != "Rejected");

            // The sort key is the owner name, a colon, and then the conference name for a
            // connected conference or the folder name for a plain group. For example, owner "ann"
            // with conference "Sales" sorts as "ann:Sales". The comparison is culture-sensitive
            // string.CompareTo.
            chat_group_list.Sort(delegate(Dictionary<string, object> x, Dictionary<string, object> y) {
                string x_sort = new ContactTarget(x).IsConnectedConference ? x["folder_username"].ToString()+":"+x["conference_name"].ToString() : x["folder_username"].ToString()+":"+x["folder_name"].ToString();
                string y_sort = new ContactTarget(y).IsConnectedConference ? y["folder_username"].ToString()+":"+y["conference_name"].ToString() : y["folder_username"].ToString()+":"+y["folder_name"].ToString();
                return x_sort.CompareTo(y_sort);
            });
        }

        /// <summary>
        /// The invitations first, then one section per owner; the term matches group names and
        /// descriptions, and conference names of invitations, ignoring case.
        /// </summary>
        protected override ObservableCollection<ChatGroupGroup> BuildGroupItems(string filter_term) {
            // An empty or blank term trims to "", and every string contains "", so everything
            // matches.
            var term = filter_term.Trim().ToLower();
            var sections = new ObservableCollection<ChatGroupGroup>();

            // The invitations section is created first and added only if something matched, so
            // when it is shown it is always the first section.
            var invitations = new ChatGroupGroup(i18n.AppResources.Invitations, string.Empty);
            foreach(var d in invitation_list.Where(d => Convert.ToString(d["conference_name"]).ToLower().Contains(term))) {
                invitations.Add(NewInvitation(d));
            }
            if(invitations.Count > 0) {
                sections.Add(invitations);
            }

            // A group matches on its name or its description. A null description is skipped, so
            // only the name is tested.
            foreach(var d in chat_group_list.Where(d => d["folder_name"].ToString().ToLower().Contains(term) || (d["folder_desc"] != null && d["folder_desc"].ToString().ToLower().Contains(term)))) {
                var group = new ChatGroup(d);
                // The invitations section is excluded from the lookup, so an owner whose name
                // equals the invitations title still gets a section of their own. Sections appear
                // in the order of the first matching row for each owner name.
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
            // InvitationID carries the row's id, which accept and reject later use.
            // CountDescription reads as the inviter's company followed by the localized domain
            // count in parentheses. CreatedDate is converted to local time and formatted as
            // "yyyy-MM-dd HH:mm".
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

        /// <summary>
        /// Each call sends a one-element list, so exactly one invitation is answered per call.
        /// </summary>
        protected override Task<object> AcceptRequest(long invitation_id) {
            return api_service.AcceptConferencetInvitation(new List<long>() { invitation_id });
        }

        protected override Task<object> RejectRequest(long invitation_id) {
            return api_service.RejectConferenceInvitation(new List<long>() { invitation_id });
        }

        /// <summary>
        /// After an invitation is answered the cached list of my groups is renewed too, as an
        /// accepted conference takes part through a group of this user's.
        /// </summary>
        protected override async Task InvitationAnswered() {
            // The refresh is awaited before the base handling runs, so the renewed list is already
            // stored when it does.
            await api_service.GetMyChatGroupList(false, true);
            await base.InvitationAnswered();
        }
        #endregion
    }
}
