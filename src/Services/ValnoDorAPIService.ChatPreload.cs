/*
 * Preloads the newest messages of a list of chat rooms, and can resolve a company code to a
 * service host and fetch that company's info without a login. For each room, it uses a cache key
 * built from the same URI and parameters as the request to decide whether a fetch is needed. When
 * one is, it requests the latest 15 messages, loads thumbnail images for every attachment and then
 * updates read status, pausing one second before the next room. The cache check and the company
 * lookup both return early on missing data rather than calling further endpoints.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Web;
using ChatPointX.Helpers;
using ChatPointX.Models;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using System.Runtime.CompilerServices;

namespace ChatPointX.Services
{
    public partial class ValnoDorAPIService
    {

        /// <summary>
        /// Static, so one instance is shared by every ValnoDorAPIService object in the process.
        /// </summary>
        static HttpClient client = new HttpClient();

        /// <summary>
        /// Each entry is read through dynamic, so it must expose type, id and unread_num. Any
        /// exception, from binding or from the network, ends preloading for all remaining rooms and
        /// is not rethrown to the caller.
        /// </summary>
        public async Task PreloadChatRoomRecentMessages(List<object> chatrooms)
        {
            try
            {
                bool chatroom_preloaded = false;

                foreach (dynamic chat in chatrooms)
                {
                    // Reset per room so the one-second pause follows only rooms that were actually
                    // fetched.
                    chatroom_preloaded = false;

                    // *** Get The Recent Messages *** //
                    string type = chat.type;
                    long id = chat.id;
                    long unread_num = Convert.ToInt64(chat.unread_num);

                    int limit = 15;
                    int offset = 0;
                    int batch_change = 0;


                    // These values form only the cache key passed to IsAPICacheExist. No request
                    // is sent with this JSON here.
                    string api_uri = wcf_filefolder_uri + "GetDocumentCommentsJson";
                    string dp_input_json = JsonConvert.SerializeObject(new
                    {
                        i = type,
                        cid = id,
                        take = limit,
                        offset_sign = offset,
                        batch_change = batch_change
                    });


                    // A room is fetched when nothing is cached for its key, or when it has unread
                    // messages even if cached. For example, a cached room with unread_num 3 is
                    // fetched, while a cached room with 0 is skipped with no pause.
                    if (IsAPICacheExist(api_uri, dp_input_json) == false || unread_num > 0)
                    {

                        var response = await GetChatMessageList(type, id, limit, 0, 0, default(DateTime), true, false);

                        dynamic json_dyn = response;
                        Dictionary<string, Dictionary<string, dynamic>> dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(json_dyn);

                        // Serializing and deserializing again turns the dynamic Table value into a
                        // list of plain dictionaries that can be indexed by column name.
                        List<Dictionary<string, object>> message_rows = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(JsonConvert.SerializeObject(dict["Result"]["Table"]));
                        long chatroom_file_id = Convert.ToInt64(Convert.ToString(dict["Result"]["file_id"]));

                        foreach (var p in message_rows)
                        {
                            // The null check comes before Convert.ToInt64, and rows with no
                            // attachment or a non-positive file id are skipped.
                            if (p["comment_file_id"] != null && Convert.ToInt64(p["comment_file_id"]) > 0)
                            {
                                var _file_type = Convert.ToString(p["comment_file_type"]);
                                long _file_folder_owner_id = Convert.ToInt64(p["comment_file_folder_owner_id"]);
                                string _file_physical_file_name = Convert.ToString(p["comment_physical_file_name"]);
                                if (Common.IsImageFile(_file_type))
                                {
                                    // AI, SVG and WebP images are shown through a .jpg rendition.
                                    // For example, "logo.svg" becomes "logo.jpg". A name with no
                                    // dot makes Substring throw, which ends the whole preload.
                                    if (Common.IsAiFile(_file_type) || Common.IsSvgFile(_file_type) || Common.IsWebpFile(_file_type))
                                    {
                                        int dotindex = _file_physical_file_name.LastIndexOf(".");
                                        string filename_without_ext = _file_physical_file_name.Substring(0, dotindex);
                                        string _file_physical_file_name_jpg = filename_without_ext + ".jpg";
                                        Common.GetFileImageSource(_file_type, _file_folder_owner_id.ToString(), _file_physical_file_name_jpg, false);
                                    }
                                    else
                                    {
                                        // Other image types are loaded under their stored physical
                                        // name unchanged.
                                        Common.GetFileImageSource(_file_type, _file_folder_owner_id.ToString(), _file_physical_file_name, false);
                                    }
                                }
                                else if (Common.IsVideoFile(_file_type))
                                {
                                    // Videos use a .jpg of the same base name, so "clip.mp4"
                                    // becomes "clip.jpg".
                                    int dotindex = _file_physical_file_name.LastIndexOf(".");
                                    string filename_without_ext = _file_physical_file_name.Substring(0, dotindex);
                                    string _file_physical_file_name_jpg = filename_without_ext + ".jpg";

                                    Common.GetFileImageSource(_file_type, _file_folder_owner_id.ToString(), _file_physical_file_name_jpg, false);
                                }
                                else if (Common.IsPdfFile(_file_type) || Common.IsMSDocFile(_file_type))
                                {
                                    int dotindex = _file_physical_file_name.LastIndexOf(".");
                                    string filename_without_ext = _file_physical_file_name.Substring(0, dotindex);
                                    string _file_physical_file_name_jpg = filename_without_ext + ".jpg";


                                    // Same name rewrite as for video, but the last argument passed
                                    // is true instead of false.
                                    Common.GetFileImageSource(_file_type, _file_folder_owner_id.ToString(), _file_physical_file_name_jpg, true);
                                }

                            }
                        }



                        // *** Update The Message Read Status *** //
                        string read_status_options = null;

                        // Only conf.chat rooms send options. Every other room type passes null.
                        if (type == "conf.chat")
                        {
                            read_status_options = JsonConvert.SerializeObject(new { login_name_list = new List<string>() { "1" } });

                        }


                        // Uses the file id returned in the response, not the room id taken from
                        // the input list.
                        await GetChatMessageReadStatus(chatroom_file_id, read_status_options);

                        chatroom_preloaded = true;
                    }


                    if (chatroom_preloaded)
                    {
                        // Task.Delay yields rather than blocking the calling thread; it spaces
                        // out the requests made for consecutive preloaded rooms.
                        await Task.Delay(1000);     // pause between each chatroom preloaded
                    }

                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns true only when the cache holds a non-blank string for the key. Host, company
        /// code and login come from Settings unless an account key is found in the account
        /// directory. A blank account_key falls back to default_account_key when that is set.
        /// </summary>
        bool IsAPICacheExist(string api_uri, string dp_input_json, string account_key = "")
        {
            string in_company_host = Settings.CompanyHost;
            string in_company_code = Settings.CompanyCode;
            string in_login_name = Settings.LoginName;


            if (String.IsNullOrWhiteSpace(account_key) && String.IsNullOrWhiteSpace(default_account_key) == false)
            {
                account_key = default_account_key;
            }

            var account_dir = Settings.AccountDirectory;

            // If the key is not in the directory, the Settings values are kept.
            if (String.IsNullOrWhiteSpace(account_key) == false && account_dir.ContainsKey(account_key))
            {
                in_company_host = account_dir[account_key]["CompanyHost"];
                in_company_code = account_dir[account_key]["CompanyCode"];
                in_login_name = account_dir[account_key]["LoginName"];

            }
            // The host is prefixed here so that the same endpoint on different hosts gets
            // different cache entries.
            api_uri = in_company_host + api_uri;

            // Key shape is "{code}|{login}|{host}{uri}|{json}", so any change in the parameter
            // JSON, even field order, misses the cache.
            string cache_id = $@"{in_company_code}|{in_login_name}|{api_uri}|{dp_input_json}";

            var current_cache = MonkeyCache.SQLite.Barrel.Current.Get<string>(cache_id);

            if (String.IsNullOrWhiteSpace(current_cache))
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// Runs in two steps: resolve the company code to a host, then post the registration key to
        /// that host. Failures return a message as results with an empty service_base, so callers
        /// can tell success by a non-empty host.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal async Task<(object results, string service_base)> GetDataFromValnoDorAPIAnonymouslyCompanyCode(string domain_name, string key)
        {
            try
            {
                string databaseKeyPhrase = "YOUR_DATABASE_KEY_PHRASE";

                // Codes shorter than 5 characters, such as "abcd", are rejected before any network
                // call. A null code throws and reaches the catch below.
                if (domain_name.Length < 5)
                {
                    return ("Invalid Company Code", string.Empty);
                }

                // *** !!! Step 1 - Get Service Destination (Local IP or Cloud Folder Name) !!! *** //

                var host = await GetServiceDestination(domain_name);
                // Only an exactly empty host counts as unknown here.
                if (host == string.Empty)
                {
                    return ("Invalid Company Code", string.Empty);
                }

                // *** !!! Step 2 - Get Company Info Through Public Registration Key and DataKeyPhrase !!! *** //

                var dp_input_json = JsonConvert.SerializeObject(new
                {
                    publicRegistrationKey = key,
                    databaseKeyPhrase = databaseKeyPhrase
                });

                // The host from step 1 is passed as the base for the anonymous call.
                var result = await GetDataFromValnoDorAPIAnonymously(host, $@"{wcf_v2_uri}GetCompanyInfoByPublicUserRegistrationKeyJson", dp_input_json);

                return (result, host); ;
            }
            catch (Exception ex)
            {

                // The exception text is returned in place of a result, paired with an empty host.
                return (ex.Message, string.Empty);
            }
        }

    }
}
