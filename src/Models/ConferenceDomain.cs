/*
 * Describes one domain taking part in a conference: an observable list of group members plus the
 * domain's details, its representative user and flags that compare the record against the user ID
 * and company code in Settings. The dictionary constructor reads the keyed values, builds both
 * image sources from the representative's ID and derives the role flags in one pass. The
 * parameterless constructor leaves every default in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ChatPointX.Helpers;
using ChatPointX.i18n;

namespace ChatPointX.Models
{
    public class ConferenceDomain : ObservableCollection<GroupMember>
    {
        public long ConferenceID { get; set; }
        public string Domain { get; set; } = string.Empty;
        public string CompanyName { get; set; } = string.Empty;
        public string DomainGroupIconFileName { get; set; } = string.Empty;
        public string DomainGroupImageSource { get; set; } = string.Empty;
        public string Host { get; set; } = string.Empty;
        public long ConferenceHostUserID { get; set; }
        public long RepUserID { get; set; } = 0;
        public string RepUserName { get; set; } = string.Empty;
        public string RepUserEmail { get; set; } = string.Empty;
        public string RepIconFilename { get; set; } = string.Empty;
        public string RepImageSource { get; set; } = string.Empty;
        public int MemberCount { get; set; }
        public string MemberCountDescription 
        {
            get
            {
                // Recomputed on each read from MemberCount, e.g. a count of 5 gives "<label>: 5".
                return $"{i18n.AppResources.NumberOfMembers}: {MemberCount}";
            }
        }
        public string InvitationStatusDescription { get; set; } = string.Empty;
        public bool IsConferenceHost { get; set; }
        public bool IsConferenceHostRep { get; set; }
        public bool IsConferenceParticipantRep { get; set; }
        public bool IsMyDomain { get; set; }
        public bool Dismissable { get; set; } = false;
        public bool IsInvitation { get; set; } = false;
        public long InvitationID { get; set; }

        public ConferenceDomain()
        {
        }

        /// <summary>
        /// Every listed key must be present, or the indexer throws KeyNotFoundException. Null
        /// values become 0 or an empty string through Convert. MemberCount, the invitation fields
        /// and the member items are not set here.
        /// </summary>
        public ConferenceDomain(Dictionary<string, object> d)
        {
            ConferenceID = Convert.ToInt64(d["conference_id"]);
            ConferenceHostUserID = Convert.ToInt64(d["conference_host_user_id"]);
            CompanyName = Convert.ToString(d["company_name"]);
            Domain = Convert.ToString(d["system_group_code"]);
            DomainGroupIconFileName = Convert.ToString(d["folder_icon_filename"]);
            RepUserID = Convert.ToInt64(d["folder_owner_user_id"]);
            RepUserName = Convert.ToString(d["folder_owner_username"]);
            RepUserEmail = Convert.ToString(d["folder_owner_email"]);
            RepIconFilename = Convert.ToString(d["folder_owner_icon_filename"]);
            // Both image sources use RepUserID, so they are built only after the ID fields have
            // been read.
            RepImageSource = Common.GetCompanyUserImageSource(RepUserID.ToString(), RepIconFilename, "");
            DomainGroupImageSource = Common.GetChatGroupImageSource(RepUserID.ToString(), DomainGroupIconFileName);
            // True when this domain's representative is the conference host, e.g. host 42 and
            // representative 42.
            IsConferenceHost = ConferenceHostUserID == RepUserID;
            // Compares the decimal string of the ID with Settings.UserID as text.
            IsConferenceHostRep = ConferenceHostUserID.ToString() == Settings.UserID;
            // Excludes the host representative, so at most one of the two representative flags is
            // true.
            IsConferenceParticipantRep = !IsConferenceHostRep && RepUserID.ToString() == Settings.UserID;
            // Ignores case and surrounding spaces, e.g. " abc " matches "ABC".
            IsMyDomain = Domain.Trim().ToUpper() == Settings.CompanyCode.Trim().ToUpper();
            // Set only when the user is the host representative and the domain is not the user's
            // own company code.
            Dismissable = IsConferenceHostRep && !IsMyDomain;
        }
    }
}
