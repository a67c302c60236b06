/*
 * Resolves a host and token, builds a target path under the app's external files folder and runs
 * one download, on a pool thread or inline. The body goes to a .part file that replaces the target
 * only when the transfer ends with no error reported to its Progress, so a file at the final path
 * is a finished one. Progress turns byte counts into whole-percent events. Each download ends with
 * one OnFileDownloaded event on the main thread, whether it saved the file, got a non-2xx reply or
 * threw.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ChatPointX.Droid.FileUploader;
using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.Services;
using Square.OkHttp3;
using Square.OkIO;
using Xamarin.Forms;

namespace ChatPointX.Droid.Services
{
    /// <summary>
    /// Downloads a file by id from its company host ({host}/dpmobile/download.aspx?file_id=N with the
    /// DP-Token header: a 2xx reply is the file, any other carries the server's JSON) into the app's
    /// files folder as ChatPoint/{host}/{file id}/{name}, and returns that path. Progress (percent) and
    /// the end are raised on the main thread; at the end FileSaved tells whether the file is there and
    /// Message holds the server's reply or the error otherwise. Opening a file hands it to a viewer:
    /// the stand-in phone prints "[open] path".
    /// </summary>
    public class DownloadService : IDownloadService
    {
        public event EventHandler<DownloadEventArgs> OnFileDownloaded;
        public event EventHandler<DownloadEventArgs> OnFileDownloadProgressChanged;

        private static string FilesFolder => Path.Combine(Android.App.Application.Context.GetExternalFilesDir("").AbsolutePath, "ChatPoint");

        public string DownloadFile(long file_id, string file_name, long file_size, object d = null, bool async = true, string tag = "", string account_key = "")
        {
            string host = Settings.CompanyHost, token = Settings.Token;
            var directory = Settings.AccountDirectory;
            // A known account key switches to that account's host and token; an empty or unknown
            // key keeps the current company's.
            if (!string.IsNullOrEmpty(account_key) && directory.ContainsKey(account_key))
            {
                host = directory[account_key]["CompanyHost"];
                token = directory[account_key]["Token"];
            }
            return DownloadFile(host, token, file_id, file_name, file_size, d, async, tag);
        }

        public string DownloadFile(string host, string dp_token, long file_id, string file_name, long file_size, object d = null, bool async = true, string tag = "") =>
            Download(Host(host) + "/dpmobile/download.aspx?file_id=" + file_id, dp_token, GetLocalFilePath(host, file_id, file_name), file_size, d, async, tag);

        /// <summary>Downloads the address into folder (within the files folder unless absolute).</summary>
        public string DownloadFile(string url, string folder, string file_name, long file_size, object d = null, bool async = true, string tag = "") =>
            Download(url, null, Path.Combine(FilesFolder, folder, Path.GetFileName(file_name)), file_size, d, async, tag);

        /// <summary>
        /// Only the name's last segment is kept, e.g. file 42 named "a/b.pdf" ends in …/42/b.pdf
        /// under the host's folder.
        /// </summary>
        public string GetLocalFilePath(string host, long file_id, string file_name) =>
            Path.Combine(FilesFolder, HostFolder(Host(host)), file_id.ToString(), Path.GetFileName(file_name));

        /// <summary>check_valid also asks for the given size, when one is given.</summary>
        public bool IsLocalFileExists(string host, long file_id, string file_name, long filesize = 0, bool check_valid = false)
        {
            var file = new FileInfo(GetLocalFilePath(host, file_id, file_name));
            // Without check_valid, or with no size (0 or less), existence alone counts; e.g.
            // check_valid with size 1000 and a 900-byte file gives false.
            return file.Exists && (!check_valid || filesize <= 0 || file.Length == filesize);
        }

        public bool OpenDownloadedFile(string host, long file_id, string file_name) =>
            IsLocalFileExists(host, file_id, file_name) && LaunchApp(GetLocalFilePath(host, file_id, file_name));

        public bool ChooseApp(string filePath) => Open("[open with]", filePath);

        public bool LaunchApp(string filePath) => Open("[open]", filePath);

        private static bool Open(string what, string filePath)
        {
            if (!File.Exists(filePath)) return false;
            // Opening only writes a line to the console; a missing file returns false and prints
            // nothing.
            Console.WriteLine($"{what} {filePath}");
            return true;
        }

        /// <summary>
        /// An empty host falls back to the current company host; trailing slashes are dropped so
        /// the path joins with one slash.
        /// </summary>
        private static string Host(string host) => string.IsNullOrEmpty(host) ? Settings.CompanyHost : host.TrimEnd('/');

        /// <summary>The host's name and port as a folder name, e.g. "http://[::1]:5080" gives "__1__5080".</summary>
        private static string HostFolder(string host) =>
            new string((Uri.TryCreate(host, UriKind.Absolute, out var uri) ? uri.Authority : host)
                .Select(c => char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_').ToArray());

        private string Download(string url, string token, string path, long file_size, object d, bool async, string tag)
        {
            void download()
            {
                var progress = new Progress(this, d, tag, file_size);
                var end = new DownloadEventArgs { ModelObject = d, Tag = tag, FilePath = path };
                try
                {
                    // A new client for each download, so the interceptor feeds only this
                    // download's Progress.
                    var client = new OkHttpClient.Builder().AddNetworkInterceptor(new ProgressInterceptor(tag, progress)).Build();
                    var request = new Request.Builder().Url(url);
                    // The URL overload passes no token, so no DP-Token header is sent.
                    if (token != null) request.AddHeader("DP-Token", token);
                    var response = client.NewCall(request.Build()).Execute();
                    // A non-2xx reply writes nothing to disk: its body becomes the Message and
                    // FileSaved stays false.
                    if (!response.IsSuccessful) end.Message = response.Body().String();
                    else
                    {
                        var part = path + ".part";
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        using (var file = File.Create(part))
                        {
                            var source = response.Body().Source();
                            // Read fills the buffer with up to 64 KiB and returns -1 at the end;
                            // ReadByteArray empties it on each pass, so the buffer does not grow.
                            var buffer = new OkBuffer();
                            while (source.Read(buffer, 65536) > 0) file.Write(buffer.ReadByteArray());
                        }
                        // An error reported to Progress discards the partial file, even though the
                        // stream ended normally.
                        if (progress.Error != null)
                        {
                            File.Delete(part);
                            end.Message = progress.Error;
                        }
                        else
                        {
                            File.Move(part, path, true);
                            end.FileSaved = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    end.Message = e.Message;
                }
                Device.BeginInvokeOnMainThread(() => OnFileDownloaded?.Invoke(this, end));
            }

            // When async, the path is returned before the file exists; the result is known only
            // from OnFileDownloaded.
            if (async) Task.Run(download);
            else download();
            return path;
        }

        /// <summary>Turns the byte counts of one download into percent events, one per whole percent.</summary>
        private class Progress : ICountProgressListener
        {
            private readonly DownloadService service;
            private readonly object model;
            private readonly string tag;
            private readonly long fileSize;
            private int lastPercent = -1;

            public Progress(DownloadService service, object model, string tag, long fileSize)
            {
                this.service = service;
                this.model = model;
                this.tag = tag;
                this.fileSize = fileSize;
            }

            public string Error { get; private set; }

            public void OnProgress(string tag, long bytesWritten, long contentLength)
            {
                // The reply's length when known, else the caller's file_size; e.g. no length,
                // file_size 2000 and 500 bytes give 25.
                var total = contentLength > 0 ? contentLength : fileSize;
                var percent = total > 0 ? (int)Math.Min(100, bytesWritten * 100 / total) : 0;
                if (percent == lastPercent) return;
                lastPercent = percent;
                // Uses the tag given to the constructor, not the one passed in.
                var args = new DownloadEventArgs { ModelObject = model, Tag = this.tag, Progress = percent };
                Device.BeginInvokeOnMainThread(() => service.OnFileDownloadProgressChanged?.Invoke(service, args));
            }

            /// <summary>
            /// Only stored here; Download checks it after the stream ends.
            /// </summary>
            public void OnError(string tag, string error) => Error = error;
        }
    }
}
