/*
 * Builds a display-ready photo-classification record from one dictionary row keyed by column name.
 * The constructor reads every field, localizes the class name for the given language, and resolves
 * the image source from the folder owner. When the row points to a master record, it replaces that
 * source with one built from the master's user and host. All properties are plain auto-properties,
 * so later changes raise no change notifications.
 */
using ChatPointX.Helpers;
using Prism.Mvvm;
using System;
using System.Collections.Generic;

namespace ChatPointX.Models
{
    public class PhotoClass : BindableBase
    {
        public string ClassType { get; set; }
        public string ClassName { get; set; }
        public long FileID { get; set; }
        public long FolderID { get; set; }
        public long FolderUserID { get; set; }
        public string FileType { get; set; }
        public string FileName { get; set; }
        public string PhysicalFileName { get; set; }
        public string ImageSource { get; set; }
        public decimal Probability { get; set; }
        public long ObjectCount { get; set; }
        public long FileCount { get; set; }

        /// <summary>
        /// Every key read here except master_id must be present, or the dictionary indexer throws.
        /// </summary>
        public PhotoClass(Dictionary<string, object> d, string lang_code = "en")
        {
            ClassType = Convert.ToString(d["class_type"]);
            ClassName = Common.GetLocalizedPhotoClass(Convert.ToString(d["class_name"]), lang_code);
            FileID = Convert.ToInt64(d["id"]);
            FolderID = Convert.ToInt64(d["folder_id"]);
            FolderUserID = Convert.ToInt64(d["folder_user_id"]);
            FileType = Convert.ToString(d["filetype"]);
            FileName = Convert.ToString(d["filename"]);
            PhysicalFileName = Convert.ToString(d["physical_filename"]);
            // This default source uses the folder owner's ID with the true flag and an empty host.
            // It stays only for rows without a positive master_id.
            ImageSource = Common.GetFileImageSource(FileType, FolderUserID.ToString(), PhysicalFileName, true, "");

            // master_id is the only optional key; once it is positive, master_user_id and
            // master_host must also exist. A missing master_id, or a value of 0 or less, keeps the
            // folder-owner source.
            if(d.ContainsKey("master_id") && Convert.ToInt64(d["master_id"]) > 0)
            {
                var userID = Convert.ToInt64(d["master_user_id"]);
                var host = Convert.ToString(d["master_host"]);
                // Uses the master's user ID with the false flag and the master host, but keeps
                // this row's file type and physical file name.
                ImageSource = Common.GetFileImageSource(FileType, userID.ToString(), PhysicalFileName, false, host);
            }


            Probability = Convert.ToDecimal(d["probability"]);
            ObjectCount = Convert.ToInt64(d["obj_count"]);
            FileCount = Convert.ToInt64(d["file_count"]);
        }
    }
}
