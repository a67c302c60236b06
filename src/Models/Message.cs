/*
 * Turns one message-search row into a Message, reading each field leniently so that missing or
 * null keys give empty text or zero. It then picks the room name the list shows from the row's
 * contact target, its chat type or its file name. ShowProgressBar and Progress are the only
 * properties that raise change notifications, so they are the ones that can be updated after the
 * message is shown.
 */
using System;
using System.Collections.Generic;
using Prism.Mvvm;
using ChatPointX.Helpers;

namespace ChatPointX.Models
{
    /// <summary>
    /// One message of a message search, read from a row of SearchDocumentCommentsJson: in a group
    /// chat ("#chat#", or a contact's when the row names a contact target), a conference chat
    /// ("#conf.chat#") or the discussion of a file (its file type). A blank one has FileType
    /// "#dummy#".
    /// </summary>
    public class Message : BindableBase
    {
        public long ID { get; set; }
        /// <summary>
        /// This default marks a Message from the parameterless constructor as blank. The row
        /// constructor overwrites it, and a row without filetype gets an empty string, which is not
        /// blank.
        /// </summary>
        public string FileType { get; set; } = "#dummy#";
        public long FileID { get; set; }
        public string FileName { get; set; } = string.Empty;
        public long FileSize { get; set; }
        public long ParentFolderID { get; set; }
        public long FolderUserID { get; set; }
        public string PhysicalFileName { get; set; } = string.Empty;
        public string ChatRoomName { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string Comments { get; set; } = string.Empty;
        public string Time { get; set; } = string.Empty;
        public ContactTarget Target { get; set; } = new ContactTarget();

        public bool IsDummy => FileType == "#dummy#";
        /// <summary>
        /// Chat messages and blanks have no file behind them. Any other file type, even an empty
        /// one, counts as downloadable.
        /// </summary>
        public bool IsDownloadable => FileType != "#chat#" && FileType != "#conf.chat#" && FileType != "#dummy#";

        bool _showProgressBar;
        public bool ShowProgressBar
        {
            get { return _showProgressBar; }
            set { SetProperty(ref _showProgressBar, value); }
        }

        int _progress;
        public int Progress
        {
            get { return _progress; }
            set { SetProperty(ref _progress, value); }
        }

        public Message()
        {
        }

        public Message(Dictionary<string, object> d)
        {
            // Absent keys and null values read as empty text or zero. A value that Convert cannot
            // turn into a number still throws.
            string Text(string key) => d.TryGetValue(key, out var v) && v != null ? Convert.ToString(v) : string.Empty;
            long Number(string key) => d.TryGetValue(key, out var v) && v != null ? Convert.ToInt64(v) : 0;

            ID = Number("id");
            FileType = Text("filetype");
            FileID = Number("file_id");
            FileName = Text("filename");
            FileSize = Number("filesize");
            ParentFolderID = Number("folder_id");
            FolderUserID = Number("folder_user_id");
            PhysicalFileName = Text("physical_filename");
            UserName = Text("username");
            Comments = Text("comments");
            Target = new ContactTarget(d);

            // A contact target wins over a connected conference, and both win over the row's own
            // type. So a contact's chat row, though typed #chat#, shows the contact's name rather
            // than the folder name.
            if (Target.IsContact)
                ChatRoomName = Target.ContactUserName;
            else if (Target.IsConnectedConference)
                ChatRoomName = Target.ConferenceName;
            else if (FileType == "#chat#" || FileType == "#conf.chat#")
                ChatRoomName = Text("folder_name");
            else
                ChatRoomName = FileName;

            // The stored time is converted to local time and cut to minutes. A missing time leaves
            // the text empty rather than showing a default date.
            Time = d.TryGetValue("add_time", out var added) && added != null
                ? Common.ConvertToLocalDateTime(Convert.ToDateTime(added)).ToString("yyyy-MM-dd HH:mm")
                : string.Empty;
        }
    }
}
