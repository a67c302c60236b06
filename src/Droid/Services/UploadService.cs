/*
 * Uploads files for the Android app in two ways. General uploads go through one lazily created
 * FileUploadManager held in a static field: UploadFile reads the bytes, checks the size limit,
 * builds token headers and folder parameters, and hands them to that uploader. The uploader's
 * progress and completion callbacks, wired in the constructor, are re-raised as this service's
 * events. The icon methods instead post a multipart form with a shared HttpClient and read a
 * physical filename from the JSON reply. Each upload method builds base_url from the company host
 * before using it.
 */
using System;
using System.Threading.Tasks;
using ChatPointX.Droid.FileUploader;
using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.Services;
using Plugin.CurrentActivity;
using Xamarin.Forms;

namespace ChatPointX.Droid.Services
{
    public class UploadService : IUploadService
    {
        /// <summary>
        /// Overwritten by every upload method before use, so it holds whichever endpoint was set
        /// last.
        /// </summary>
        protected string base_url = "";

        /// <summary>
        /// One static client serves the three icon posts of all instances.
        /// </summary>
        private static System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
        /// <summary>
        /// Created on first access; with PublicationOnly, concurrent first accesses may each run
        /// the factory, but only one result becomes Value.
        /// </summary>
        private static Lazy<IFileUploader> android_file_uploader = new Lazy<IFileUploader>(()=>new FileUploadManager(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        public event EventHandler<UploadEventArgs> OnFileUploaded;
        public event EventHandler<UploadEventArgs> OnFileUploadProgressChanged;

        /// <summary>
        /// Each new instance adds its own handlers to the shared uploader. With several instances,
        /// one upload's callbacks reach every instance, and each raises its own events.
        /// </summary>
        public UploadService()
        {
            android_file_uploader.Value.FileUploadProgress += (sender, uploadProgress) =>
            {
                FileUploadProgressChanged(sender, uploadProgress);
            };

            android_file_uploader.Value.FileUploadCompleted += (sender, response) =>
            {
                FileUploadCompleted(sender, response);
            };

            android_file_uploader.Value.FileUploadError += (sender, response) =>
            {
                FileUploadError(sender, response);
            };
        }

        /// <summary>
        /// Passing null data makes the main overload read the bytes from file_path.
        /// </summary>
        public async Task<bool> UploadFile(long folder_id, string file_name, string file_path, string tag = "", string account_key = "")
        {
            return await UploadFile(folder_id, file_name, file_path, (byte[])null, tag, account_key);
        }
        /// <summary>
        /// Returns true once the uploader's task completes; the upload's real outcome arrives later
        /// through OnFileUploaded. Returns false when the file exceeds the size limit or any step
        /// throws.
        /// </summary>
        public async Task<bool> UploadFile(long folder_id, string file_name, string file_path, byte[] file_data, string tag="", string account_key="")
        {
            string company_host = Settings.CompanyHost;
            string token = Settings.Token;
            var directory = Settings.AccountDirectory;

            // A known account_key switches host and token to that account's directory entries. An
            // empty or unknown key keeps the current account's settings.
            if (!string.IsNullOrEmpty(account_key) && directory.ContainsKey(account_key))
            {
                company_host = directory[account_key]["CompanyHost"];
                token = directory[account_key]["Token"];
            }
            base_url = company_host + "/dpmobile/upload.aspx";
            // A blank tag falls back to the file name, e.g. tag "" with file_name "a.jpg" gives
            // tag "a.jpg".
            tag = string.IsNullOrWhiteSpace(tag) ? file_name : tag;

            try
            {
                // When both are given, file_data takes precedence and file_path is not read.
                var fileBytes = file_data != null ? file_data : GetBytes(file_path);
                var upload_size = Settings.UploadFilesizeLimit;
                // The limit is in megabytes: with UploadFilesizeLimit 10, anything over 10,485,760
                // bytes is refused before any network call.
                if (fileBytes.Length > upload_size * 1024 * 1024)
                {
                    ChatPointX.Helpers.Common.HandleMaxUploadLimitError(file_name, upload_size);
                    return false;
                }

                var headers = new System.Collections.Generic.Dictionary<string, string>();
                headers.Add("DP-Token", token);
                headers.Add("Content-Length", fileBytes.Length.ToString());

                var parameters = new System.Collections.Generic.Dictionary<string, string>();
                parameters.Add("folder_id", folder_id.ToString());
                parameters.Add("file_name", file_name);

                // The file goes as a single part named UploadedFile, carrying the original file
                // name.
                var items = new ChatPointX.Droid.FileUploader.FileBytesItem[]{
                                new ChatPointX.Droid.FileUploader.FileBytesItem("UploadedFile", fileBytes, file_name)
                            };

                // Awaiting here lets exceptions from the uploader land in the catch below and
                // yield false.
                var result = await android_file_uploader.Value.UploadFileAsync(base_url, items, tag, headers, parameters);

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        #region Upload Events

        /// <summary>
        /// Re-raises the shared uploader's progress with this service as sender. Exceptions thrown
        /// by subscribers are caught here, so they do not propagate back into the uploader's
        /// callback.
        /// </summary>
        private void FileUploadProgressChanged(object sender, FileUploadProgress uploadProgress)
        {
            try
            {
                OnFileUploadProgressChanged?.Invoke(this, new UploadEventArgs(uploadProgress));
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Turns the uploader's completion callback into OnFileUploaded, with the raw response
        /// attached either way.
        /// </summary>
        private void FileUploadCompleted(object sender, FileUploadResponse response)
        {
            try
            {
                long file_id = 0;
                // The server reply is JSON; status 0 means success, and fileid is read only then,
                // so a non-zero status raises OnFileUploaded with success false and file_id
                // 0.
                var respCompleted = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, object>>(response.Message);
                bool success = Convert.ToInt32(respCompleted["status"])==0;
                if (success)
                {
                    if (respCompleted.ContainsKey("fileid"))
                    {
                        file_id = Convert.ToInt64(respCompleted["fileid"]);
                    }
                }
                OnFileUploaded?.Invoke(this, new UploadEventArgs(success, file_id, response));
            }
            catch (Exception ex)
            {
                // Any failure while reading the reply, such as non-JSON text or a missing status
                // key, still raises OnFileUploaded, with success false and file_id 0.
                OnFileUploaded?.Invoke(this, new UploadEventArgs(false, 0, response));
            }
        }

        private void FileUploadError(object sender, FileUploadResponse response)
        {
            try
            {
            }
            catch (Exception ex)
            {
            }
        }

        #endregion Upload Events

        #region Project Management Upload

        /// <summary>
        /// Posts the icon and conference_id as a multipart form, with the token added as a content
        /// header. Returns the server's physical filename, or an empty string when the reply
        /// reports failure or any step throws.
        /// </summary>
        public async Task<string> UploadConferenceIcon(long conference_id, string file_name, string file_path)
        {
            string company_host = Settings.CompanyHost;
            base_url = company_host + "/wcf_filefolder/svc/post/SetConferenceIconJson";

            string icon_filename = string.Empty;
            try
            {
                var request = GetByteArrayContent(file_path);
                var content = new System.Net.Http.MultipartFormDataContent();
                content.Headers.Add("DP-Token", Settings.Token);
                // The file part is sent under the form field name files[0].
                content.Add(request, "files[0]", file_name);
                content.Add(new System.Net.Http.StringContent(conference_id.ToString()), "conference_id");

                var jsonString = (await httpClient.PostAsync(base_url, content)).Content.ReadAsStringAsync().Result;
                // Expects a top-level Result object holding success and ret_val. ret_val is read
                // through dynamic, so a missing physical_filename throws and leaves the result
                // empty.
                var uploadResult = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, dynamic>>>(jsonString);
                if (Convert.ToBoolean(uploadResult["Result"]["success"]))
                {
                    icon_filename = Convert.ToString(uploadResult["Result"]["ret_val"]["physical_filename"]);
                }
            }
            catch (Exception ex)
            {
            }
            return icon_filename;
        }

        #endregion Project Management Upload

        #region ChatPoint Upload

        /// <summary>
        /// Works like UploadConferenceIcon but sends folder_id to a different endpoint; it returns
        /// an empty string on failure.
        /// </summary>
        public async Task<string> UploadChatGroupIcon(long folder_id, string file_name, string file_path)
        {
            string company_host = Settings.CompanyHost;
            base_url = company_host + "/wcf_filefolder/svc/post/SetChatGroupIconJson";

            string icon_filename = string.Empty;
            try
            {
                var request = GetByteArrayContent(file_path);
                var content = new System.Net.Http.MultipartFormDataContent();
                content.Headers.Add("DP-Token", Settings.Token);
                content.Add(request, "files[0]", file_name);
                content.Add(new System.Net.Http.StringContent(folder_id.ToString()), "folder_id");

                var jsonString = (await httpClient.PostAsync(base_url, content)).Content.ReadAsStringAsync().Result;
                var uploadResult = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, dynamic>>>(jsonString);
                if (Convert.ToBoolean(uploadResult["Result"]["success"]))
                {
                    icon_filename = Convert.ToString(uploadResult["Result"]["ret_val"]["physical_filename"]);
                }
            }
            catch (Exception ex)
            {
            }
            return icon_filename;
        }

        /// <summary>
        /// Same flow as the other icon uploads, sending user_id to a different service path.
        /// </summary>
        public async Task<string> UploadCompanyUserIcon(long user_id, string file_name, string file_path)
        {
            string company_host = Settings.CompanyHost;
            base_url = company_host + "/wcf_v2/svc/post/SetUserIconJson";

            string icon_filename = string.Empty;
            try
            {
                var request = GetByteArrayContent(file_path);
                var content = new System.Net.Http.MultipartFormDataContent();
                content.Headers.Add("DP-Token", Settings.Token);
                content.Add(request, "files[0]", file_name);
                content.Add(new System.Net.Http.StringContent(user_id.ToString()), "user_id");

                var jsonString = (await httpClient.PostAsync(base_url, content)).Content.ReadAsStringAsync().Result;
                var uploadResult = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, dynamic>>>(jsonString);
                if (Convert.ToBoolean(uploadResult["Result"]["success"]))
                {
                    icon_filename = Convert.ToString(uploadResult["Result"]["ret_val"]["physical_filename"]);
                }
            }
            catch (Exception ex)
            {
            }
            return icon_filename;
        }

        #endregion ChatPoint Upload

        #region Get Byte Array

        /// <summary>
        /// Reads the whole file into memory and wraps it as HTTP content for a multipart part.
        /// </summary>
        private System.Net.Http.ByteArrayContent GetByteArrayContent(string file_path)
        {
            return new System.Net.Http.ByteArrayContent(this.GetBytes(file_path));
        }

        private byte[] GetBytes(string file_path)
        {
            // Both branches below replace this empty array.
            byte[] bytes = new byte[0];
            if (file_path.StartsWith("content://"))
            {
                var uriFile = Android.Net.Uri.Parse(file_path);
                var fileStream = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.ContentResolver.OpenInputStream(uriFile);
                using (var ms = new System.IO.MemoryStream())
                {
                    // The whole stream is copied into memory before the array is returned, so
                    // memory use grows with file size.
                    fileStream.CopyTo(ms);
                    bytes = ms.ToArray();
                }
            }
            else
            {
                bytes = System.IO.File.ReadAllBytes(file_path);
            }

            return bytes;
        }

        #endregion Get Byte Array
    }
}
