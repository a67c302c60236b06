/*
 * Models for a chat room screen: one member's read status of a message, the draft of a message
 * being composed, a link preview and a face found in a photo. ChatRoomMessageReadStatus is built
 * from a group member, a message and optional server dictionaries, and decides whether the member
 * may see the message, has read it, and which translated label to show. OutgoingMessage is a
 * bindable draft whose setters use Prism's SetProperty callbacks to keep derived fields (mention
 * tag, picked-file preview, title) in step with the values they depend on. LinkPreview and
 * PhotoFace are filled once from server dictionaries, turning server times into local times and
 * level numbers into translated labels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Models
{
    /// <summary>
    /// Holds the outcome of the visibility and read checks done in the constructor; only
    /// GroupMember raises change notifications, the other values are set once there.
    /// </summary>
    public class ChatRoomMessageReadStatus : BindableBase
    {
        public long ID { get; set; }
        public long CompanyID { get; set; }
        public long FileID { get; set; }
        public bool CanRead { get; set; } = false;
        public bool IsRead { get; set; } = false;
        private GroupMember _group_member;
        public GroupMember GroupMember
        {
            get => _group_member;
            set => SetProperty(ref _group_member, value);
        }
        /// <summary>
        /// Stays DateTime.MinValue when the server gives no time, so a member with no read time
        /// never counts as having read a message.
        /// </summary>
        public DateTime LastReadTime { get; set; } = DateTime.MinValue;
        public DateTime LastAddTime { get; set; } = DateTime.MinValue;
        public string StatusDescription { get; set; } = string.Empty;


        /// <summary>
        /// groupMember and message must not be null, as both are dereferenced. d, the member's read
        /// record, wins over cd; cd is only consulted when d is null or has no "id". As a side
        /// effect, an empty groupMember.CreatedDate is filled with the join time found in either
        /// dictionary, so the caller's member object is changed.
        /// </summary>
        public ChatRoomMessageReadStatus(GroupMember groupMember, ChatRoomMessage message, bool hide_past_messages, Dictionary<string, object> d, Dictionary<string, object> cd = null)
        {
            GroupMember = groupMember;

            // Kept as text in the same "yyyy-MM-dd HH:mm:ss" layout as the message date, because
            // the visibility test compares the two strings; with no create_datetime in d or cd it
            // stays at the lowest possible value and every message passes the join check.
            string joinDate = DateTime.MinValue.ToString("yyyy-MM-dd HH:mm:ss");
            // Once "id" is present, the company_id, user_files_id, comment_last_read_time and
            // comment_add_time keys must all exist or the indexer throws; only the two times may
            // hold null.
            if (d != null && d.ContainsKey("id"))
            {
                this.ID = Convert.ToInt64(d["id"]);
                this.CompanyID = Convert.ToInt64(d["company_id"]);
                this.FileID = Convert.ToInt64(d["user_files_id"]);
                if (d["comment_last_read_time"] != null) this.LastReadTime = Common.ConvertToLocalDateTime(Convert.ToDateTime(d["comment_last_read_time"]));
                if (d["comment_add_time"] != null) this.LastAddTime = Common.ConvertToLocalDateTime(Convert.ToDateTime(d["comment_add_time"]));
                // A server value replaces the caller's hide_past_messages argument, so the
                // argument is only the fallback when the dictionary lacks the key.
                if (d.ContainsKey("hide_past_messages")) hide_past_messages = Convert.ToBoolean(d["hide_past_messages"]);
                if (d.ContainsKey("create_datetime"))
                {
                    joinDate = Common.ConvertToLocalDateTime(Convert.ToDateTime(d["create_datetime"])).ToString("yyyy-MM-dd HH:mm:ss");
                    // Only an empty member date is filled; a date already set on the member is
                    // kept even if it differs from this join time.
                    if (string.IsNullOrWhiteSpace(groupMember.CreatedDate)) groupMember.CreatedDate = joinDate;
                }
            }
            else if (cd != null)
            {
                // Same join handling as above, but cd carries no ids or read times, so those stay
                // at their defaults.
                if (cd.ContainsKey("hide_past_messages")) hide_past_messages = Convert.ToBoolean(cd["hide_past_messages"]);
                if (cd.ContainsKey("create_datetime"))
                {
                    joinDate = Common.ConvertToLocalDateTime(Convert.ToDateTime(cd["create_datetime"])).ToString("yyyy-MM-dd HH:mm:ss");
                    if (string.IsNullOrWhiteSpace(groupMember.CreatedDate)) groupMember.CreatedDate = joinDate;
                }
            }

            // Both checks compare the date strings as text, which orders them by time only because
            // they share one layout. The join check alone applies when past messages are not
            // hidden; when they are, the member also needs a non-empty created date that is not
            // later than the message. Example: joined at 10:00:00, message at 09:59:59 the same
            // day, so CompareTo is negative and the message is hidden.
            this.CanRead = message.CreatedDate.CompareTo(joinDate) >= 0 &&
                            (!hide_past_messages || (!string.IsNullOrEmpty(groupMember.CreatedDate) &&
                            !(message.CreatedDate.CompareTo(groupMember.CreatedDate) < 0)));

            // A visible message counts as read when the last read time is at or after its
            // creation, e.g. read at 12:00 and message at 11:59 gives Read, while the default
            // MinValue read time always gives Unread.
            this.IsRead = this.CanRead && LastReadTime >= Convert.ToDateTime(message.CreatedDate);
            // Hidden takes precedence, so a message the member cannot see is never labelled Read
            // or Unread.
            this.StatusDescription = !this.CanRead ? AppResources.Hidden :
                                        this.IsRead ? AppResources.Read : AppResources.Unread;
        }
    }

    /// <summary>
    /// Draft of one outgoing message: text, mention, reply target, upload file, link preview and
    /// forwarding source, bound to the compose UI and also kept while sending and retrying.
    /// </summary>
    public class OutgoingMessage : BindableBase
    {
        private string _outGoingText = string.Empty;
        public string OutGoingText
        {
            get => _outGoingText;
            set => SetProperty(ref _outGoingText, value, OutGoingTextChanged);
        }
        private long _outgoingFolderID;
        public long OutGoingFolderID
        {
            get => _outgoingFolderID;
            set => SetProperty(ref _outgoingFolderID, value);
        }
        private long _outGoingMentionUserID;
        public long OutGoingMentionUserID
        {
            get => _outGoingMentionUserID;
            set => SetProperty(ref _outGoingMentionUserID, value);
        }

        private string _outGoingMentionUserTag = string.Empty;
        public string OutGoingMentionUserTag
        {
            get => _outGoingMentionUserTag;
            set => SetProperty(ref _outGoingMentionUserTag, value);
        }
        private string _mentioning_contact = string.Empty;
        public string MentioningContact
        {
            get => _mentioning_contact;
            set => SetProperty(ref _mentioning_contact, value);
        }
        /// <summary>
        /// Runs only when OutGoingText actually changes, since SetProperty skips the callback for
        /// an equal value. The mention tag survives while the text still begins with the contact
        /// being mentioned and is cleared once the user edits that prefix away; an empty
        /// MentioningContact matches any text and simply sets an empty tag.
        /// </summary>
        protected virtual void OutGoingTextChanged()
        {
            if (!OutGoingText.StartsWith(MentioningContact))
            {
                OutGoingMentionUserTag = string.Empty;
                return;
            }
            OutGoingMentionUserTag = MentioningContact;
        }

        private long _outgoingReplyToID;
        public long OutgoingReplyToID
        {
            get => _outgoingReplyToID;
            set => SetProperty(ref _outgoingReplyToID, value);
        }
        private string _outgoingReplyToMessage = "";
        public string OutgoingReplyToMessage
        {
            get => _outgoingReplyToMessage;
            set => SetProperty(ref _outgoingReplyToMessage, value);
        }
        private string _outgoingReplyToUserName = "";
        public string OutgoingReplyToUserName
        {
            get => _outgoingReplyToUserName;
            set => SetProperty(ref _outgoingReplyToUserName, value);
        }
        private string _outgoingReplyToImageSource = "";
        public string OutgoingReplyToImageSource
        {
            get => _outgoingReplyToImageSource;
            set => SetProperty(ref _outgoingReplyToImageSource, value);
        }
        private string _outgoingReplyToIconSource = "";
        public string OutgoingReplyToIconSource
        {
            get => _outgoingReplyToIconSource;
            set => SetProperty(ref _outgoingReplyToIconSource, value);
        }
        private bool _outgoingReplyToShowImageSource;
        public bool OutgoingReplyToShowImageSource
        {
            get => _outgoingReplyToShowImageSource;
            set => SetProperty(ref _outgoingReplyToShowImageSource, value);
        }
        private bool _outgoingReplyToShowIconSource;
        public bool OutgoingReplyToShowIconSource
        {
            get => _outgoingReplyToShowIconSource;
            set => SetProperty(ref _outgoingReplyToShowIconSource, value);
        }
        private bool _outgoingReplyToLinkImageIsLogo;
        public bool OutgoingReplyToLinkImageIsLogo
        {
            get => _outgoingReplyToLinkImageIsLogo;
            set => SetProperty(ref _outgoingReplyToLinkImageIsLogo, value);
        }
        private long _outgoingUploadFileFromFolderID;
        public long OutgoingUploadFileFromFolderID
        {
            get => _outgoingUploadFileFromFolderID;
            set => SetProperty(ref _outgoingUploadFileFromFolderID, value);
        }
        private long _outgoingUploadFileID;
        public long OutgoingUploadFileID
        {
            get => _outgoingUploadFileID;
            set => SetProperty(ref _outgoingUploadFileID, value);
        }
        private string _outgoingUploadFileName = "";
        public string OutgoingUploadFileName
        {
            get => _outgoingUploadFileName;
            set => SetProperty(ref _outgoingUploadFileName, value);
        }
        private string _outgoingUploadFileType = "";
        public string OutgoingUploadFileType
        {
            get => _outgoingUploadFileType;
            set => SetProperty(ref _outgoingUploadFileType, value);
        }

        private string _outgoingUploadFilePath = "";
        public string OutgoingUploadFilePath
        {
            get => _outgoingUploadFilePath;
            set => SetProperty(ref _outgoingUploadFilePath, value, UploadFileChanged);
        }
        /// <summary>
        /// Recomputes the preview and the image flag from the new path, and closes the cropper so
        /// it is never left open over a previously picked file.
        /// </summary>
        protected virtual void UploadFileChanged()
        {
            PickedFileImageSource = Common.GetLocalFileImageSource(OutgoingUploadFilePath);
            IsImageFilePicked = Common.IsImageFile(Common.GetFileExtensionFromFilePath(OutgoingUploadFilePath));
            ShowImageCropper = false;
        }

        private string _pickedFileImageSource = string.Empty;
        public string PickedFileImageSource
        {
            get => _pickedFileImageSource;
            set => SetProperty(ref _pickedFileImageSource, value);
        }
        private bool _isImageFilePicked = false;
        public bool IsImageFilePicked
        {
            get => _isImageFilePicked;
            set => SetProperty(ref _isImageFilePicked, value);
        }
        private bool _showImageCropper = false;
        public bool ShowImageCropper
        {
            get => _showImageCropper;
            set => SetProperty(ref _showImageCropper, value);
        }
        private bool _showPlaybackAudio = false;
        public bool ShowPlaybackAudio
        {
            get => _showPlaybackAudio;
            set => SetProperty(ref _showPlaybackAudio, value);
        }
        private string _outGoingLink = string.Empty;
        public string OutGoingLink
        {
            get => _outGoingLink;
            set => SetProperty(ref _outGoingLink, value);
        }

        private string _outGoingLinkTitle = string.Empty;
        public string OutGoingLinkTitle
        {
            get => _outGoingLinkTitle;
            set => SetProperty(ref _outGoingLinkTitle, value);
        }

        private string _outGoingLinkDesc = string.Empty;
        public string OutGoingLinkDesc
        {
            get => _outGoingLinkDesc;
            set => SetProperty(ref _outGoingLinkDesc, value);
        }

        private string _outGoingLinkImage = string.Empty;
        public string OutGoingLinkImage
        {
            get => _outGoingLinkImage;
            set => SetProperty(ref _outGoingLinkImage, value);
        }

        private bool _outGoingLinkImageIsLogo = false;
        public bool OutGoingLinkImageIsLogo
        {
            get => _outGoingLinkImageIsLogo;
            set => SetProperty(ref _outGoingLinkImageIsLogo, value);
        }

        /// <summary>
        /// Public fields rather than properties, so changes to them raise no binding notifications.
        /// </summary>
        public string ForwardFromHost = string.Empty;
        public string ForwardFromToken = string.Empty;
        public string ForwardFromAccount = string.Empty;
        [Newtonsoft.Json.JsonIgnore]
        ChatRoomMessage _sendingChatRoomMessage;
        /// <summary>
        /// Excluded from JSON so serializing a draft does not pull in the whole message object.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ChatRoomMessage SendingChatRoomMessage
        {
            get => _sendingChatRoomMessage;
            set => SetProperty(ref _sendingChatRoomMessage, value);
        }
        /// <summary>
        /// Plain counter with no change notification; nothing in this class reads or increments it.
        /// </summary>
        public int RetryTimes = 0;

        /// <summary>
        /// Starts at -1, so Title stays empty until an index is first assigned.
        /// </summary>
        private int _index = -1;
        public int Index
        {
            get => _index;
            set => SetProperty(ref _index, value, IndexChanged);
        }
        /// <summary>
        /// Shows the index as 1-based: Index 0 gives the translated "Messages" word followed by "
        /// 1".
        /// </summary>
        protected virtual void IndexChanged()
        {
            Title = AppResources.Messages + " " + (Index + 1).ToString();
        }

        private string _title = string.Empty;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }
        public OutgoingMessage()
        {

        }
    }

    /// <summary>
    /// Link preview of a shared message, built once from a server dictionary; every key read here
    /// must exist or the indexer throws.
    /// </summary>
    public class LinkPreview : BindableBase
    {
        public long FileID { get; set; }
        public long UserID { get; set; }
        public string Address { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public bool IsLogo { get; set; }
        public string Time { get; set; }
        public LinkPreview(Dictionary<string, object> d)
        {
            this.FileID = Convert.ToInt64(d["file_id"]);
            this.UserID = Convert.ToInt64(d["userid"]);
            this.Address = Convert.ToString(d["link"]);
            this.Title = Convert.ToString(d["link_title"]);
            this.Description = Convert.ToString(d["link_desc"]);
            this.Image = Convert.ToString(d["link_image"]);
            // The raw image value is passed through with the page address so
            // AddUriSchemeToMessageLinkImage can give it a usable scheme before the blank check.
            this.Image = Common.AddUriSchemeToMessageLinkImage(this.Address, this.Image);
            // A blank image after that step falls back to the bundled loading picture, so the view
            // always has a source.
            this.Image = string.IsNullOrWhiteSpace(this.Image) ? "cp_loading_link.png" : this.Image;
            this.IsLogo = Convert.ToBoolean(d["link_image_is_logo"]);
            // Converted to local time and cut to minutes for display.
            this.Time = Common.ConvertToLocalDateTime(Convert.ToDateTime(d["change_time"])).ToString("yyyy-MM-dd HH:mm");
        }
    }

    /// <summary>
    /// One face detected in a photo, with its box in X, Y, Width and Height, the face image bytes
    /// and its age, beauty and charisma levels as both raw numbers and translated labels.
    /// </summary>
    public class PhotoFace : BindableBase
    {
        public long ID { get; set; }
        public long FileID { get; set; }
        public decimal Probability { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Gender { get; set; }
        public string AgeLevel { get; set; }
        public string BeautyLevel { get; set; }
        public string CharismaLevel { get; set; }
        public Int16 AgeLevelValue { get; set; }
        public Int16 BeautyLevelValue { get; set; }
        public Int16 CharismaLevelValue { get; set; }
        public float Beauty { get; set; }
        public float Charisma { get; set; }
        public byte[] FaceData { get; set; }
        public ImageSource Face
        {
            get
            {
                // Each read returns a new ImageSource whose factory opens a fresh MemoryStream
                // over FaceData, so the image can be loaded more than once; a null FaceData throws
                // when that stream is opened.
                return ImageSource.FromStream(() => { return new MemoryStream(this.FaceData); });
            }
        }
        public PhotoFace(Dictionary<string, object> d, string lang_code = "en")
        {
            this.ID = Convert.ToInt64(d["id"]);
            this.FileID = Convert.ToInt64(d["file_id"]);
            this.Probability = Convert.ToDecimal(d["probability"]);
            this.X = Convert.ToInt32(d["x"]);
            this.Y = Convert.ToInt32(d["y"]);
            this.Width = Convert.ToInt32(d["width"]);
            this.Height = Convert.ToInt32(d["height"]);
            // Only the exact text "Male" gives the Male label; any other value, including
            // different casing or null, gives Female.
            this.Gender = Convert.ToString(d["face_gender"]) == "Male" ? AppResources.Male : AppResources.Female;
            // The raw level is kept in the *Value property and also in a local used by the label
            // choice below.
            var face_age_level = AgeLevelValue = Convert.ToInt16(d["face_age_level"]);
            var face_beauty_level = BeautyLevelValue = Convert.ToInt16(d["face_beauty_level"]);
            var charisma_level = CharismaLevelValue = Convert.ToInt16(d["charisma_level"]);
            // Levels 1 to 4 pick their own age group; any other value (0, 5, negative) falls into
            // AgeGroup5.
            AgeLevel = face_age_level == 1 ? AppResources.AgeGroup1 :
                                face_age_level == 2 ? AppResources.AgeGroup2 :
                                face_age_level == 3 ? AppResources.AgeGroup3 :
                                face_age_level == 4 ? AppResources.AgeGroup4 : AppResources.AgeGroup5;
            // Beauty and charisma levels 1 to 3 get their own group and every other value shares
            // group 4.
            BeautyLevel = face_beauty_level == 1 ? AppResources.BeautyGroup1 :
                                face_beauty_level == 2 ? AppResources.BeautyGroup2 :
                                face_beauty_level == 3 ? AppResources.BeautyGroup3 : AppResources.BeautyGroup4;
            CharismaLevel = charisma_level == 1 ? AppResources.CharismaGroup1 :
                                charisma_level == 2 ? AppResources.CharismaGroup2 :
                                charisma_level == 3 ? AppResources.CharismaGroup3 : AppResources.CharismaGroup4;
            // These two keys are optional and default to 0, unlike the required keys above.
            this.Beauty = d.ContainsKey("face_beauty") ? Convert.ToSingle(d["face_beauty"]) : 0;
            this.Charisma = d.ContainsKey("charisma") ? Convert.ToSingle(d["charisma"]) : 0;
        }
    }
}
