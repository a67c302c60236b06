/*
 * Builds a conference room name from the saved company settings and a dynamic chat description,
 * then opens a meeting for it in the system browser. The constructor works out the room name once.
 * StartConferenceCall then asks the company's token endpoint for a token tied to that room, puts
 * the room, token and an encoded chat title into the meeting URL, and launches it. The call
 * returns false when the room or token is empty, or after an exception has been passed to
 * Common.HandleCommonException.
 */
using ChatPointX.Helpers;
using ChatPointX.Models;
using Newtonsoft.Json;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ChatPointX.Services
{
    public class JitsiVideoConferenceService
    {
        private const string TOKEN_URL_PATH = "/token";
        private const string DEFAULT_TOKEN_URL = "https://dev.conference-server.example/token";
        private const string CONFERENCE_CALL_URL = "https://meet.conference-server.example/{0}?jwt={1}#config.subject=\"{2}\"";

        /// <summary>
        /// A single static client serves every instance.
        /// </summary>
        static HttpClient http_client = new HttpClient();

        IPageDialogService pageDialogService;
        dynamic info;
        string room_name = string.Empty;

        public JitsiVideoConferenceService(
            dynamic info,
            IPageDialogService pageDialogService = null)
        {
            this.info = info;
            this.pageDialogService = pageDialogService;
            // Computed here because GetUserToken sends this value as the room in its request.
            this.room_name = GetConferenceRoomName();
        }

        public async Task<bool> StartConferenceCall()
        {
            try
            {
                string user_token = await GetUserToken();

                string conference_call_info = info.ChatRoomName;
                conference_call_info = WebUtility.UrlEncode(conference_call_info);
                // UrlEncode turns spaces into '+', so they are put back: "Team Chat" becomes
                // "Team+Chat" and then "Team Chat" again. A literal '+' in the name was already
                // encoded as %2B, so it is left alone.
                conference_call_info = conference_call_info.Replace("+", " ");

                string url = string.Format(
                    CONFERENCE_CALL_URL,
                    room_name,
                    user_token,
                    conference_call_info);

                // The token is requested and the URL built even when the room name is empty; the
                // browser opens only when both values are non-blank.
                if (!string.IsNullOrWhiteSpace(room_name)
                    && !string.IsNullOrWhiteSpace(user_token))
                {
                    await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, pageDialogService);

                return false;
            }
        }

        public bool IsConferenceRoomValid()
        {
            return !string.IsNullOrWhiteSpace(room_name);
        }

        string GetConferenceRoomName()
        {
            string conf_room_name = string.Empty;

            Uri uri = new Uri(Settings.CompanyHost.ToLower());
            // The first label of the host name; a host given as an IP address (which the directory
            // allows) has no dot and is taken whole.
            string company_host = uri.Host.Split('.')[0];

            string company_code = Settings.CompanyCode.ToUpper();

            // The cast requires info to be dictionary-backed, such as an ExpandoObject; any other
            // dynamic type throws InvalidCastException.
            ContactTarget ct = ((IDictionary<string, object>)info).ContainsKey("ContactTarget") ? info.ContactTarget : new ContactTarget();

            if (ct.IsContact)
            {
                if (info.FileType == "#chat#" && ct.IsConnectedContact)
                {
                    var source = company_host; // this device's company
                    var target = string.IsNullOrWhiteSpace(ct.ContactHost) ? company_host : new Uri(ct.ContactHost.ToLower()).Host.Split('.')[0]; // the contact's company

                    // Both hosts are ordered so that each side of a direct chat arrives at the
                    // same room name. Equal hosts skip the sort, because SortedList.Add would
                    // throw on a duplicate key.
                    if (!String.Equals(source, target, StringComparison.Ordinal))
                    {
                        var internalNames = new SortedList<String, String>();
                        internalNames.Add(source, source);
                        internalNames.Add(target, target);

                        // With source "beta" and target "alpha", this gives source "alpha" and
                        // target "beta", so contact 7 maps to "DirectContactAalphaBbetaC7" on both
                        // devices.
                        source = internalNames.Values[0];
                        target = internalNames.Values[1];
                    }

                    conf_room_name = string.Format("DirectContactA{0}B{1}C{2}", source, target, ct.ContactID);
                }
            }
            else if (ct.IsConference)
            {
                var source = company_host; // this device's company

                if (info.FileType == "#chat#")
                {
                    // A conference opened from a regular chat is keyed by company code, while a
                    // connected conference is keyed by the conference user ID.
                    conf_room_name = string.Format("ConferencePrivateA{0}B{1}C{2}", source, ct.ConferenceID, company_code);
                }
                else if (info.FileType == "#conf.chat#" && ct.IsConnectedConference)
                {
                    conf_room_name = string.Format("ConferenceA{0}B{1}C{2}", source, ct.ConferenceID, ct.ConferenceUserID);
                }
            }
            else
            {
                if (info.FileType == "#chat#")
                {
                    // Collaboration rooms are keyed by the folder ID taken from info.
                    conf_room_name = string.Format("CollaborationA{0}B{1}C{2}", company_host, info.FolderID, company_code);
                }
            }

            return conf_room_name;
        }

        async Task<string> GetUserToken()
        {
            string user_token = string.Empty;

            try
            {
                string user_company = Settings.CompanyCode.ToUpper();
                string user_login = Settings.LoginName.ToLower();

                string url = DEFAULT_TOKEN_URL;

                if (!string.IsNullOrWhiteSpace(Settings.CompanyHost))
                {
                    url = Settings.CompanyHost + TOKEN_URL_PATH;
                }

                var post_data = new
                {
                    context = new
                    {
                        user = new
                        {
                            avatar = Common.GetCompanyUserImageSource(Settings.UserID, Settings.IconFileName),
                            name = Settings.UserName,
                            email = $"{Settings.UserName}@{Settings.CompanyName}",
                            moderator = $"{user_company}:{user_login}"
                        },
                        aud = user_company
                    },
                    room = room_name
                };

                StringContent content = new StringContent(JsonConvert.SerializeObject(post_data), Encoding.UTF8, "application/json");

                HttpResponseMessage resp = await http_client.PostAsync(url, content);

                // The body is read as a flat JSON object of string values. A missing or blank
                // "token" entry leaves the result empty.
                var jsonDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(await resp.Content.ReadAsStringAsync());
                if (jsonDic.ContainsKey("token") && !string.IsNullOrWhiteSpace(jsonDic["token"]))
                {
                    user_token = jsonDic["token"];
                }
            }
            catch (Exception ex)
            {
                // Exceptions reach the catch in StartConferenceCall, which reports them and
                // returns false.
                throw ex;
            }

            return user_token;
        }
    }
}
