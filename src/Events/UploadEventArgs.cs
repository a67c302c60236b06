using System;

namespace ChatPointX.Events
{
    /// <summary>
    /// An upload's progress or end. The platform's uploader fills FileUploadProgress (Tag, Percentage)
    /// while it sends, and FileSaved, FileID and FileUploadResponse (Tag, Message: the server's JSON)
    /// at the end; they are dynamic because those types live in the platform head.
    /// </summary>
    public class UploadEventArgs : EventArgs
    {
        public UploadEventArgs(object fileUploadProgress) => FileUploadProgress = fileUploadProgress;

        public UploadEventArgs(bool fileSaved, long fileId, object fileUploadResponse)
        {
            FileSaved = fileSaved;
            FileID = fileId;
            FileUploadResponse = fileUploadResponse;
        }

        public dynamic FileUploadProgress { get; }
        public dynamic FileUploadResponse { get; }
        public bool FileSaved { get; }
        public long FileID { get; }

        /// <summary>What the upload was for (a Document), when the uploader knows it.</summary>
        public object Attachment { get; set; }
    }
}
