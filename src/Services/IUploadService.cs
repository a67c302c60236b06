/*
 * Declares an upload contract: two file overloads report success as a bool, three icon uploads
 * return a string, and two events signal completion and progress.
 */
using ChatPointX.Events;
using System;
using System.Threading.Tasks;

namespace ChatPointX.Services
{
    public enum MultiMediaFileType
    {
        Image, Video
    }

    public interface IUploadService
    {
        /// <summary>
        /// Tag and account key default to empty strings when omitted.
        /// </summary>
        Task<bool> UploadFile(long folder_id, string file_name, string file_path, string tag = "", string account_key = "");
        
        /// <summary>
        /// Adds a byte array of file data to the path-based parameters.
        /// </summary>
        Task<bool> UploadFile(long folder_id, string file_name, string file_path, byte[] file_data, string tag = "", string account_key = "");

        Task<string> UploadConferenceIcon(long conference_id, string file_name, string file_path);

        Task<string> UploadChatGroupIcon(long folder_id, string file_name, string file_path);

        Task<string> UploadCompanyUserIcon(long user_id, string file_name, string file_path);

        event EventHandler<UploadEventArgs> OnFileUploaded;

        event EventHandler<UploadEventArgs> OnFileUploadProgressChanged;
    }
}
