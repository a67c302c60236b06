using System;
using System.Collections.Generic;
using ChatPointX.Helpers;

namespace ChatPointX.Models
{
    /// <summary>
    /// A file or folder of a group's document store, read from a ValnoDor API row.
    /// </summary>
    public class Document
    {
        public long ID { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string FileType { get; set; }
        public long FileSize { get; set; }
        public long ParentFolderID { get; set; }
        public string FolderPath { get; set; }
        public long FolderUserID { get; set; }
        public string PhysicalFileName { get; set; }
        public long MasterID { get; set; }
        public string MasterHost { get; set; }
        public DateTime UploadedTime { get; set; }
        public string UploadedBy { get; set; }
        public string ImageSource { get; set; }
        public string ImageSourceL { get; set; }
        public ContactTarget Target { get; set; }

        /// <summary>type is "file" or "folder"; d is the API row.</summary>
        public Document(string type, Dictionary<string, object> d, ContactTarget target = null)
        {
            string Text(string key) => d.TryGetValue(key, out var v) && v != null ? Convert.ToString(v) : string.Empty;
            long Number(string key) => d.TryGetValue(key, out var v) && v != null ? Convert.ToInt64(v) : 0;

            Type = type;
            Target = target;
            ID = Number("id");
            Name = type == "folder" ? Text("name") : Text("filename");
            FileType = Text("filetype");
            FileSize = Number("filesize");
            ParentFolderID = type == "folder" ? Number("parent_folder_id") : Number("folder_id");
            FolderPath = Text("folder_path");
            FolderUserID = Number("folder_user_id");
            PhysicalFileName = Text("physical_filename");
            MasterID = Number("master_id");
            MasterHost = Text("master_host");
            UploadedBy = Text("upload_user_name");
            if (d.TryGetValue("upload_datetime", out var uploaded) && uploaded != null)
            {
                UploadedTime = Common.ConvertToLocalDateTime(Convert.ToDateTime(uploaded));
            }
            if (type == "file")
            {
                var host = MasterID > 0 ? MasterHost : string.Empty;
                ImageSource = Common.GetFileImageSource(FileType, FolderUserID.ToString(), PhysicalFileName, true, host);
                ImageSourceL = Common.GetFileImageSource(FileType, FolderUserID.ToString(), PhysicalFileName, false, host);
            }
        }
    }
}
