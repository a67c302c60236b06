using System;
using System.Collections.Generic;
using Prism.Mvvm;
using ChatPointX.Helpers;

namespace ChatPointX.Models
{
    /// <summary>
    /// A chat group, a direct contact or a conference, read from a ValnoDor API row (folder_* keys,
    /// with target_* / contact_* / conference_* keys for contacts and conferences). An invitation
    /// shown in a list is a ChatGroup too, with InvitationID set.
    /// </summary>
    public class ChatGroup : BindableBase
    {
        /// <summary>The kinds of item in a group's folders.</summary>
        public enum ItemTypeEnum { FolderType, FileType }

        public long GroupID { get; set; }
        public string GroupName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public long OwnerUserID { get; set; }
        public string OwnerName { get; set; } = string.Empty;
        public string OwnerImageSource { get; set; } = string.Empty;
        /// <summary>False for a company user offered as a contact before a contact (and its chat) exists.</summary>
        public bool IsGroupCreated { get; set; } = true;
        public string IconFileName { get; set; } = string.Empty;
        public string ImageSource { get; set; } = string.Empty;
        public ContactTarget Target { get; set; } = new ContactTarget();

        public bool IsOwner
        {
            get { return OwnerUserID.ToString() == Settings.UserID; }
        }

        bool _notificationAllowed = true;
        /// <summary>Whether this user gets push notifications for the group; a row shows its mute state.</summary>
        public bool NotificationAllowed
        {
            get { return _notificationAllowed; }
            set { SetProperty(ref _notificationAllowed, value); }
        }

        /// <summary>Above 0 for an invitation row: the invitation's id.</summary>
        public long InvitationID { get; set; }
        /// <summary>An invitation this user sent (else one received).</summary>
        public bool IsInvitationSender { get; set; }
        /// <summary>When the invitation was made, local time.</summary>
        public string CreatedDate { get; set; } = string.Empty;
        /// <summary>A conference invitation's host company and number of work domains.</summary>
        public string CountDescription { get; set; } = string.Empty;

        public bool IsAdmin { get; set; }
        public bool IsSupervisor { get; set; }
        /// <summary>Whether this user may add, change or remove the group's files; search, whether they may read them.</summary>
        public bool IsWritePermitted { get; set; } = true;
        public bool IsSearchPermitted { get; set; } = true;
        public bool HidePastMessages { get; set; }
        public int WritePolicyLevel { get; set; } = Common.GroupWritePolicyLevel_AllUsers;
        public string UnreadNum { get; set; } = string.Empty;
        /// <summary>A conference's quick chat: the conference's own group.</summary>
        public string QuickChatGroupName { get; set; } = string.Empty;
        public string QuickChatIconFileName { get; set; } = string.Empty;
        public string QuickChatImageSource { get; set; } = string.Empty;

        public ChatGroup()
        {
        }

        public ChatGroup(Dictionary<string, object> d)
        {
            string Text(string key) => d.TryGetValue(key, out var v) && v != null ? Convert.ToString(v) : string.Empty;
            long Number(string key) => d.TryGetValue(key, out var v) && v != null ? Convert.ToInt64(v) : 0;

            Target = new ContactTarget(d);
            GroupID = Number("folder_id");
            // A contact's row is named after the contact, a conference's group after the conference;
            // the group's own name and icon are its quick chat's.
            GroupName = Target.IsContact ? Target.ContactUserName : Target.IsConnectedConference ? Target.ConferenceName : Text("folder_name");
            QuickChatGroupName = Target.IsConnectedConference ? Text("folder_name") : string.Empty;
            QuickChatIconFileName = Target.IsConnectedConference ? Text("folder_icon_filename") : string.Empty;
            Description = Text("folder_desc");
            OwnerUserID = Number("folder_user_id");
            OwnerName = Text("folder_username");
            IconFileName = Text("folder_icon_filename");
            NotificationAllowed = !d.TryGetValue("notification_allowed", out var n) || n == null || Convert.ToBoolean(n);
            // An administrator's list of a user's groups marks those the administrator supervises.
            IsSupervisor = d.TryGetValue("is_supervisor", out var supervisor) && supervisor != null && Convert.ToBoolean(supervisor);
            ImageSource = Target.IsContact ? Common.GetCompanyUserImageSource(Target.ContactUserID.ToString(), Target.ContactIconFilename)
                : Target.IsConnectedConference ? Common.GetChatGroupImageSource(Target.ConferenceUserID.ToString(), Target.ConferenceIconFilename)
                : Common.GetChatGroupImageSource(OwnerUserID.ToString(), IconFileName);
        }

        /// <summary>A user of the company, as the contact that a chat with the user would be.</summary>
        public ChatGroup(User u)
        {
            Target = new ContactTarget
            {
                TargetType = ContactTarget.TARGETTYPE_CONTACT_LOCAL,
                ContactUserID = u.ID,
                ContactCompanyID = u.CompanyID,
                ContactLoginName = u.LoginName,
                ContactUserName = u.UserName,
                ContactEmail = u.Email,
                ContactDomain = Settings.CompanyCode,
                ContactCompanyName = Settings.CompanyName,
                ContactIconFilename = u.IconFileName,
                ContactIsExternalUser = u.ExternalUser,
            };
            GroupName = u.UserName;
            Description = u.UserType;
            ImageSource = u.UserIconImageSource;
            IsGroupCreated = false;
        }

        /// <summary>A GetChatGroupSettings row: the group, its contact or conference, and this user's rights in it.</summary>
        public void InitFromChatGroupSettings(Dictionary<string, object> d)
        {
            string Text(string key) => d.TryGetValue(key, out var v) && v != null ? Convert.ToString(v) : string.Empty;
            bool Flag(string key, bool otherwise) => d.TryGetValue(key, out var v) && v != null ? Convert.ToBoolean(v) : otherwise;

            Target = new ContactTarget(d);
            GroupID = d.TryGetValue("folder_id", out var id) && id != null ? Convert.ToInt64(id) : 0;
            GroupName = Target.IsContact ? Target.ContactUserName : Text("folder_name");
            Description = Text("folder_desc");
            OwnerUserID = d.TryGetValue("user_id", out var owner) && owner != null ? Convert.ToInt64(owner) : 0;
            IconFileName = Text("icon_filename");
            IsAdmin = Flag("is_admin", false);
            IsSupervisor = Flag("is_supervisor", false);
            IsWritePermitted = Flag("is_write_permitted", true);
            IsSearchPermitted = Flag("is_search_permitted", true);
            HidePastMessages = Flag("hide_past_messages", false);
            WritePolicyLevel = d.TryGetValue("write_policy_level", out var level) && level != null ? Convert.ToInt32(level) : Common.GroupWritePolicyLevel_AllUsers;
            ImageSource = Common.GetChatGroupImageSource(OwnerUserID.ToString(), IconFileName);
        }
    }
}
