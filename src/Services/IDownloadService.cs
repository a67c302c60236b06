/*
 * Contract for downloading files by id, by host and token, or by URL into a folder. It also
 * locates, checks and opens local copies, and raises events when a download finishes or its
 * progress changes.
 */
using ChatPointX.Events;
using System;

namespace ChatPointX.Services
{
    public interface IDownloadService
    {
        /// <summary>
        /// The optional d, async and tag default to null, true and an empty string, so callers can
        /// pass only the file details.
        /// </summary>
        string DownloadFile(long file_id, string file_name, long file_size, object d = null, bool async = true, string tag = "", string account_key = "");

        string DownloadFile(string host, string dp_token, long file_id, string file_name, long file_size, object d = null, bool async = true, string tag = "");

        string DownloadFile(string url, string folder, string file_name, long file_size, object d = null, bool async = true, string tag = "");

        string GetLocalFilePath(string host, long file_id, string file_name);

        bool IsLocalFileExists(string host, long file_id, string file_name, long filesize = 0, bool check_valid = false);

        bool OpenDownloadedFile(string host, long file_id, string file_name);

        bool ChooseApp(string filePath);

        bool LaunchApp(string filePath);

        event EventHandler<DownloadEventArgs> OnFileDownloaded;
        event EventHandler<DownloadEventArgs> OnFileDownloadProgressChanged;
    }

}
