/*
 * Builds one recent-list row from a server dictionary, filled once in the constructor with no
 * change notifications. Plain fields are read first. The row's kind then picks both the name and
 * the picture shown. Last, the comment is prefixed with its writer, and its time is converted to
 * local time in minutes.
 */
using System;
using System.Collections.Generic;
using ChatPointX.Helpers;

namespace ChatPointX.Models
{
    /// <summary>
    /// One conversation of the recent list, read from a row of GetRecentDocumentCommentsDSJson: a
    /// group chat ("#chat#", or a contact's when the row names a contact target), a conference
    /// chat ("#conf.chat#") or the discussion of a file (its file type), with its last message and
    /// how many messages the user has not read.
    /// </summary>
    public class RecentMessage
    {
        public string Type { get; set; }
        public long FileID { get; set; }
        public long ParentFolderID { get; set; }
        public long FolderUserID { get; set; }
        public string PhysicalFileName { get; set; }
        public string ChatRoomName { get; set; }
        public string LastUserMessage { get; set; }
        public string Time { get; set; }
        public long UnreadNum { get; set; }
        public string ImageSource { get; set; }
        public ContactTarget Target { get; set; }

        public bool IsConferenceChat => Type == "#conf.chat#";

        public RecentMessage(Dictionary<string, object> d)
        {
            // Missing keys and null values give empty text or zero instead of throwing.
            string Text(string key) => d.TryGetValue(key, out var v) && v != null ? Convert.ToString(v) : string.Empty;
            long Number(string key) => d.TryGetValue(key, out var v) && v != null ? Convert.ToInt64(v) : 0;

            Type = Text("filetype");
            FileID = Number("file_id");
            ParentFolderID = Number("folder_id");
            FolderUserID = Number("folder_user_id");
            PhysicalFileName = Text("physical_filename");
            UnreadNum = Number("unread_num");
            Target = new ContactTarget(d);

            // The contact check comes first, so a contact's chat shows the other user's name and
            // icon rather than the group folder's.
            if (Target.IsContact)
            {
                ChatRoomName = Target.ContactUserName;
                ImageSource = Common.GetCompanyUserImageSource(Target.ContactUserID.ToString(), Target.ContactIconFilename);
            }
            else if (Target.IsConnectedConference)
            {
                ChatRoomName = Target.ConferenceName;
                // Conference and group chat pictures are both keyed by the folder id and differ
                // only in which icon file name is passed.
                ImageSource = Common.GetChatGroupImageSource(ParentFolderID.ToString(), Target.ConferenceIconFilename);
            }
            else if (Type == "#chat#" || Type == "#conf.chat#")
            {
                ChatRoomName = Text("folder_name");
                ImageSource = Common.GetChatGroupImageSource(ParentFolderID.ToString(), Text("folder_icon_filename"));
            }
            else
            {
                ChatRoomName = Text("filename");
                // Any other type is a file discussion, shown with the same picture call that
                // Document uses for ImageSource (true argument), keyed by the folder owner and the
                // stored file name.
                ImageSource = Common.GetFileImageSource(Type, FolderUserID.ToString(), PhysicalFileName, true);
            }

            var user = Text("comment_username");
            // With comment_username u and comment hi the text is "u: hi"; with no writer only the
            // comment is shown.
            LastUserMessage = string.IsNullOrEmpty(user) ? Text("comment") : user + ": " + Text("comment");
            Time = d.TryGetValue("comment_add_time", out var added) && added != null
                ? Common.ConvertToLocalDateTime(Convert.ToDateTime(added)).ToString("yyyy-MM-dd HH:mm")
                : string.Empty;
        }
    }
}
