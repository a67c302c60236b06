namespace ChatPointX.Models
{
    /// <summary>
    /// A message of a chat room and its attached file.
    /// </summary>
    public class ChatRoomMessage
    {
        public long ID { get; set; }
        public string Message { get; set; }
        /// <summary>Local time as "yyyy-MM-dd HH:mm:ss", so that the text sorts as the time.</summary>
        public string CreatedDate { get; set; }
        public string ImageSource { get; set; }
        public string IconSource { get; set; }
        public long CommentFileID { get; set; }
        public long CommentFileMasterID { get; set; }
        public string CommentFileHost { get; set; }
        public long CommentFileFolderID { get; set; }
        public string CommentFileName { get; set; }
        public string CommentFileType { get; set; }
        public long CommentFileSize { get; set; }
        public bool CommentFilePermanentlyRemoved { get; set; }
    }
}
