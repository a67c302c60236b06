/*
 * Holds one message of the chat list and works out what it shows. It is filled one of two ways. A
 * server row goes through typed readers: time is converted to local, a file-only reply gets
 * decorated text, and SetFileAndKind picks image, file icon or link display. An OutgoingMessage is
 * copied with the current time and shown while sending. DisplayMessage, IsSelected, Progress and
 * ShowProgressBar raise change notifications so a shown cell updates; IsSelected also reports each
 * change through a weakly held callback.
 */
using System;
using System.Collections.Generic;
using ChatPointX.Helpers;
using Prism.Mvvm;

namespace ChatPointX.Models
{
    /// <summary>
    /// A message of a chat room and its attached file, as a row of GetDocumentCommentsJson gives
    /// it, or (while it is being sent) as the outgoing message it comes from.
    /// </summary>
    public class ChatRoomMessage : BindableBase
    {
        public long ID { get; set; }
        public long FileID { get; set; }
        public long UserID { get; set; }
        public string UserName { get; set; } = string.Empty;
        /// <summary>"me" for the signed-in user's own messages, else "others".</summary>
        public string Type { get; set; } = "others";
        public string Message { get; set; } = string.Empty;
        /// <summary>Local time as "yyyy-MM-dd HH:mm:ss", so that the text sorts as the time.</summary>
        public string CreatedDate { get; set; } = string.Empty;
        public string DisplayDate { get; set; } = string.Empty;
        public string DisplayTime { get; set; } = string.Empty;
        public bool MarkDeleted { get; set; }
        public bool AllowDelete { get; set; }

        public long ReplyToID { get; set; }
        public string ReplyToMessage { get; set; } = string.Empty;
        public string ReplyToUserName { get; set; } = string.Empty;
        public string ReplyToImageSource { get; set; } = string.Empty;
        public string ReplyToIconSource { get; set; } = string.Empty;
        public bool ReplyToShowImageSource { get; set; }
        public bool ReplyToShowIconSource { get; set; }
        public bool ReplyToLinkImageIsLogo { get; set; }

        public string ImageSource { get; set; } = string.Empty;
        public string IconSource { get; set; } = string.Empty;
        public int ImageSourceRetry { get; set; }
        public long CommentFileID { get; set; }
        public long CommentFileMasterID { get; set; }
        public string CommentFileHost { get; set; } = string.Empty;
        public long CommentFileFolderID { get; set; }
        public string CommentFileName { get; set; } = string.Empty;
        public string CommentFileType { get; set; } = string.Empty;
        public double CommentFileSize { get; set; }
        public bool CommentFilePermanentlyRemoved { get; set; }
        public bool CommentFileDownloadable { get; set; }
        public string DisplayFileSize { get; set; } = string.Empty;
        public string DisplayFileNameSize { get; set; } = string.Empty;
        public bool ShowPdfThumb { get; set; }
        public bool ShowVideoThumb { get; set; }

        public long MentionUserID { get; set; }
        public string MentionUserTag { get; set; } = string.Empty;

        public string Link { get; set; } = string.Empty;
        public string LinkTitle { get; set; } = string.Empty;
        public string LinkDesc { get; set; } = string.Empty;
        public string LinkImage { get; set; } = string.Empty;
        public bool LinkImageIsLogo { get; set; }

        public bool ShowReplyTo { get; set; }
        public bool ShowImage { get; set; }
        public bool ShowFile { get; set; }
        public bool ShowLink { get; set; }

        public bool UpdateUI { get; set; }
        public bool IsSearchingMessage { get; set; }

        /// <summary>Told of each change of IsSelected (the chat's UpdateSelectedItems).</summary>
        public WeakReference<Action<ChatRoomMessage>> onSelectCallBack;

        /// <summary>
        /// Set once at the end of each constructor; the row constructor replaces the text with the
        /// localized "Remove" word in brackets when the message is marked deleted.
        /// </summary>
        private string _display_message = string.Empty;
        public string DisplayMessage
        {
            get => _display_message;
            set => SetProperty(ref _display_message, value);
        }

        /// <summary>The text the message's label shows; the chat's ChatroomMessageConverter makes its spans.</summary>
        public string FormattedDisplayMessage => DisplayMessage;

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            // SetProperty runs the lambda only when the value really changes, so setting the same
            // value again calls nothing. The callback is held weakly, so once its target is
            // collected, TryGetTarget fails and selection changes go unreported.
            set => SetProperty(ref _isSelected, value, () =>
            {
                if (onSelectCallBack != null && onSelectCallBack.TryGetTarget(out var callback) && callback != null) callback(this);
            });
        }

        private double _progress;
        public double Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        private bool _showProgressBar;
        public bool ShowProgressBar
        {
            get => _showProgressBar;
            set => SetProperty(ref _showProgressBar, value);
        }

        public ChatRoomMessage()
        {
        }

        public ChatRoomMessage(Dictionary<string, dynamic> d)
        {
            // The three readers give "", 0 or false for a missing key or a null value; a present
            // value is converted, so its type must suit the conversion.
            string S(string key) => d.ContainsKey(key) && d[key] != null ? Convert.ToString(d[key]) : string.Empty;
            long L(string key) => d.ContainsKey(key) && d[key] != null ? Convert.ToInt64(d[key]) : 0;
            bool B(string key) => d.ContainsKey(key) && d[key] != null && Convert.ToBoolean(d[key]);

            ID = L("id");
            FileID = L("file_id");
            UserID = L("user_id");
            UserName = S("username");
            // The ids are compared as text; if Settings.UserID is empty, every row counts as
            // "others".
            Type = UserID.ToString() == Settings.UserID ? "me" : "others";
            Message = S("comments");
            // add_time is indexed without a check, unlike every other key, so each row must carry
            // it. The local time feeds the three date strings, and DisplayDate is also what groups
            // messages by day.
            var created = Common.ConvertToLocalDateTime(Convert.ToDateTime(d["add_time"]));
            CreatedDate = created.ToString("yyyy-MM-dd HH:mm:ss");
            DisplayDate = created.ToString("yyyy-MM-dd");
            DisplayTime = created.ToString("HH:mm");
            MarkDeleted = B("mark_deleted");
            AllowDelete = B("allow_delete");

            ReplyToID = L("reply_to_id");
            ReplyToMessage = S("reply_to_comments");
            ReplyToUserName = S("reply_to_username");
            var reply_file_type = S("reply_to_comment_file_type");
            // A reply to a message that had only a file has no text to quote. Its text is built
            // from the file's type and name; the empty original is passed along.
            if (string.IsNullOrWhiteSpace(ReplyToMessage) && L("reply_to_comment_file_id") > 0)
            {
                ReplyToMessage = Common.GetDecoratedReplytoMessageWithCommentFile(reply_file_type, S("reply_to_comment_file_name"), ReplyToMessage);
            }

            CommentFileID = L("comment_file_id");
            CommentFileMasterID = L("comment_file_master_id");
            CommentFileHost = S("comment_file_host");
            CommentFileFolderID = L("comment_file_folder_id");
            CommentFileName = S("comment_file_name");
            CommentFileType = S("comment_file_type");
            // Size is in bytes, kept as double so the MB/KB division below keeps fractions.
            CommentFileSize = d.ContainsKey("comment_file_size") && d["comment_file_size"] != null ? Convert.ToDouble(d["comment_file_size"]) : 0;
            CommentFilePermanentlyRemoved = B("comment_file_permanently_removed");
            CommentFileDownloadable = B("comment_file_downloadable");

            MentionUserID = L("mention_user_id");
            MentionUserTag = S("mention_user_tag");
            Link = S("link");
            LinkTitle = S("link_title");
            LinkDesc = S("link_desc");
            LinkImage = S("link_image");
            LinkImageIsLogo = B("link_image_is_logo");

            // Must come after every field above is set: it reads ReplyToID, Link, CommentFileID,
            // the removed flag, size and type.
            SetFileAndKind(S("folder_user_id"), S("comment_file_physical_filename"));
            DisplayMessage = MarkDeleted ? "(" + i18n.AppResources.Remove + ")" : Message;
        }

        /// <summary>A message on its way: what the composer holds, shown in the "Sending" group.</summary>
        public ChatRoomMessage(OutgoingMessage m)
        {
            // No server id exists yet, so ID is -1.
            ID = -1;
            // An empty Settings.UserID becomes 0 rather than a failed conversion.
            UserID = Convert.ToInt64(string.IsNullOrEmpty(Settings.UserID) ? "0" : Settings.UserID);
            UserName = Settings.UserName;
            Type = "me";
            Message = m.OutGoingText ?? string.Empty;
            var now = DateTime.Now;
            // Plain local time, the same form the row constructor produces after conversion, so
            // sending and stored messages sort together by CreatedDate.
            CreatedDate = now.ToString("yyyy-MM-dd HH:mm:ss");
            DisplayDate = now.ToString("yyyy-MM-dd");
            DisplayTime = now.ToString("HH:mm");
            ReplyToID = m.OutgoingReplyToID;
            ReplyToMessage = m.OutgoingReplyToMessage ?? string.Empty;
            ReplyToUserName = m.OutgoingReplyToUserName ?? string.Empty;
            CommentFileName = m.OutgoingUploadFileName ?? string.Empty;
            CommentFileType = Common.GetFileExtensionFromFilePath(CommentFileName);
            // The mention is kept only if the text still begins with the mentioned contact. If the
            // user has edited that prefix away, the message is sent without a mention.
            if (!string.IsNullOrEmpty(m.MentioningContact) && Message.StartsWith(m.MentioningContact))
            {
                MentionUserID = m.OutGoingMentionUserID;
                MentionUserTag = m.OutGoingMentionUserTag;
            }
            Link = m.OutGoingLink ?? string.Empty;
            LinkTitle = m.OutGoingLinkTitle ?? string.Empty;
            LinkDesc = m.OutGoingLinkDesc ?? string.Empty;
            LinkImage = m.OutGoingLinkImage ?? string.Empty;
            LinkImageIsLogo = m.OutGoingLinkImageIsLogo;
            ShowReplyTo = ReplyToID > 0;
            ShowFile = !string.IsNullOrEmpty(CommentFileName);
            ShowLink = !string.IsNullOrEmpty(Link);
            // Example: text "hi" with file "a.png" shows "hi [a.png]"; no text gives " [a.png]",
            // trimmed to "[a.png]".
            DisplayMessage = string.IsNullOrEmpty(CommentFileName) ? Message : (Message + " [" + CommentFileName + "]").Trim();
        }

        private void SetFileAndKind(string folder_user_id, string physical_filename)
        {
            ShowReplyTo = ReplyToID > 0;
            // A link preview shows only on messages without an attached file; whitespace-only Link
            // counts as none.
            ShowLink = !string.IsNullOrWhiteSpace(Link) && CommentFileID <= 0;
            // A removed file, or none, leaves size text empty and ShowImage, ShowFile and both
            // thumbs false.
            if (CommentFileID > 0 && !CommentFilePermanentlyRemoved)
            {
                // 1048576 bytes is one MB. Example: 1572864 bytes is at least that, giving "1.5
                // MB"; 2048 gives "2 KB"; 500 gives 500/1024 rounded, "0.49 KB".
                DisplayFileSize = CommentFileSize >= 1048576 ? Math.Round(CommentFileSize / 1048576, 2) + " MB" : Math.Round(CommentFileSize / 1024, 2) + " KB";
                DisplayFileNameSize = CommentFileName + " (" + DisplayFileSize + ")";
                ShowPdfThumb = Common.IsPdfFile(CommentFileType);
                ShowVideoThumb = Common.IsVideoFile(CommentFileType);
                // Images get a picture source (true) shown as the message's image; any other type
                // gets an icon source (false) and shows as a file row.
                if (Common.IsImageFile(CommentFileType))
                {
                    ShowImage = true;
                    ImageSource = Common.GetFileImageSource(CommentFileType, folder_user_id, physical_filename, true, CommentFileHost);
                }
                else
                {
                    ShowFile = true;
                    IconSource = Common.GetFileImageSource(CommentFileType, folder_user_id, physical_filename, false, CommentFileHost);
                }
            }
        }
    }
}
