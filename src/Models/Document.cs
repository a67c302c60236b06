using System;
using System.Collections.Generic;
using ChatPointX.Helpers;
using Prism.Mvvm;

namespace ChatPointX.Models
{
    /// <summary>
    /// A file or folder of a group's document store, read from a ValnoDor API row.
    /// </summary>
    public class Document : BindableBase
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
        public string FolderName { get; set; } = string.Empty;
        public bool IsFile => Type == "file";
        public bool IsVideo => IsFile && Common.IsVideoFile(FileType);
        /// <summary>False only for the blank cells that fill the media view's last row.</summary>
        public bool IsVisible { get; set; } = true;
        /// <summary>A document that stands in this store for one in a contact's store (MasterHost).</summary>
        public bool IsTargetDocLink => Target != null && MasterID > 0;
        /// <summary>A folder that holds a contact's shared documents.</summary>
        public bool IsTargetDocLinkFolder => Type == "folder" && Target != null;
        public string DisplayFileSize => !IsFile ? string.Empty : FileSize < 1024 ? $"{FileSize} B" : FileSize < 1024 * 1024 ? $"{FileSize / 1024d:0.#} KB" : $"{FileSize / 1024d / 1024d:0.#} MB";

        /// <summary>Rights are checked by the server on each action; the rows it sends carry none.</summary>
        public bool HasOwnerRight { get; set; } = true;
        /// <summary>Notes and mail files are shown, not downloaded.</summary>
        public bool IsDownloadableFile => IsFile && !Common.IsNote(FileType) && FileType?.ToLower() != "msg";
        public bool IsLocalFileExist { get; set; }
        public int ImageSourceRetry { get; set; }
        /// <summary>A found photo's classes (localized), offered as related searches.</summary>
        public List<string> ImageClasses { get; } = new List<string>();
        public bool IsDownloading { get; set; }
        public bool IsHighlighted { get; set; }
        public string ImageName { get; set; } = string.Empty;
        public string file_path { get; set; } = string.Empty;
        public string Link { get; set; } = string.Empty;
        /// <summary>Where an upload row came from ("CrossForward" for a forward from another account).</summary>
        public string Comments { get; set; } = string.Empty;
        /// <summary>The group (or contact) the document is kept in, and whether the user may change it.</summary>
        public long GroupID { get; set; }
        public string GroupName { get; set; } = string.Empty;
        public bool IsWritePermitted { get; set; } = true;

        private string _lastUserMessage = string.Empty;
        public string LastUserMessage { get => _lastUserMessage; set => SetProperty(ref _lastUserMessage, value); }

        private bool _showProgressBar;
        public bool ShowProgressBar { get => _showProgressBar; set => SetProperty(ref _showProgressBar, value); }

        private double _progress;
        public double Progress { get => _progress; set => SetProperty(ref _progress, value); }

        public bool IsImage => IsFile && Common.IsImageFile(FileType);
        public bool IsNote => IsFile && Common.IsNote(FileType);

        /// <summary>The size a photo is shown at, set from the loaded picture's proportions.</summary>
        private double _imageSource_Width;
        public double ImageSource_Width { get => _imageSource_Width; set => SetProperty(ref _imageSource_Width, value); }

        private double _imageSource_Height;
        public double ImageSource_Height { get => _imageSource_Height; set => SetProperty(ref _imageSource_Height, value); }

        /// <summary>A row that is no API row: the "back" row, an upload in progress, a placeholder.</summary>
        public Document(long id, long parent_folder_id, string type, string file_type, string name, string last_user_message, string file_size)
        {
            ID = id;
            ParentFolderID = parent_folder_id;
            Type = type;
            FileType = file_type;
            Name = name;
            LastUserMessage = last_user_message;
            FileSize = Convert.ToInt64(file_size);
        }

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
            FolderName = Text("folder_name");
            FolderUserID = Number("folder_user_id");
            PhysicalFileName = Text("physical_filename");
            MasterID = Number("master_id");
            MasterHost = Text("master_host");
            UploadedBy = Text("upload_user_name");
            GroupID = Number("group_id");
            GroupName = Text("group_name");
            if (d.TryGetValue("is_write_permitted", out var write_permitted) && write_permitted != null) IsWritePermitted = Convert.ToBoolean(write_permitted);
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
