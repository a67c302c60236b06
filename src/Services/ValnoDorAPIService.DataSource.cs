using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using ChatPointX.Helpers;

namespace ChatPointX.Services
{
    /// <summary>
    /// APIのデータソース先を認証用APIサーバから取得して切り替える機能を持つサービス
    /// </summary>
    public partial class ValnoDorAPIService
    {

        /// <summary>
        /// アカウント情報からアクセス先のURIを取得する
        /// </summary>
        /// <param name="domain_code"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private async Task<string> GetServiceDestination(string domain_code)
        {
            string result = string.Empty;
            string url = Settings.DirectoryUrl;
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                throw new Exception("#ChatPointX_Exception#No_Internet_Connection#");
            }
            HttpClient client = new HttpClient();

            var input_json = JsonConvert.SerializeObject(new row<string>(domain_code));
            StringContent queryString = new StringContent(input_json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(url + "GetServiceDestinationJson", queryString);

            if (response != null)
            {
                dynamic output_dsjson = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());

                string host_address = string.Empty;
                if (((Newtonsoft.Json.Linq.JArray)output_dsjson["Result"]["Table"]).Count > 0)
                {
                    host_address = output_dsjson["Result"]["Table"][0]["host_address"];


                    System.Net.IPAddress address;
                    if (System.Net.IPAddress.TryParse(host_address, out address)) // IPアドレスかどうか
                        result = "http://" + host_address;                        // IPアドレスの場合HTTPにする（社内用環境はHTTPオンリー、IPアドレス指定時はHTTPSにショートカットされない）    
                    else
                        result = "https://" + host_address;
                }
            }
            return result;
        }

        /// <summary>
        /// ValnoDorAPIを使用してサーバにアクセスし、データを取得する
        /// </summary>
        /// <param name="api_uri">デバイス紐づけAPI</param>
        /// <param name="dp_input_json">APIの引数に渡すパラメータ一式</param>
        /// <param name="cache_enabled">API結果をキャッシュするかどうか</param>
        /// <param name="cache_duration">キャッシュの保持時間(分単位)</param>
        /// <param name="cache_renew">キャッシュ内に保存されているデータを更新するかどうか</param>
        /// <param name="account_key">アカウント情報に含まれるURIを替えるときに使用するキー</param>
        /// <param name="retry">ネットワークエラーの際のリトライ要否</param>
        /// <param name="jsonData">dp_input_json under the name the account, domain and search-key calls use; those calls cache unless cacheEnabled is false</param>
        /// <param name="cache_hours">the cache's lifetime in hours, in place of cache_duration</param>
        /// <param name="host_domain">the host to send to, as in_host</param>
        /// <param name="post_as_json">every request is posted as JSON, so both flags only say so</param>
        /// <returns>API結果のオブジェクト</returns>
        private async Task<object> GetDataFromValnoDorAPI(string api_uri, string dp_input_json = null, bool cache_enabled = false, int cache_duration = 5, bool cache_renew = false, string account_key = "", string in_host = "", string in_token = "", bool retry = true, bool allow_unauthorized_device = false,
            string jsonData = null, bool cacheEnabled = true, int? cacheDuration = null, int? cache_hours = null, bool post_as_json = true, bool contentType = true, string host_domain = "")
        {
            if (jsonData != null)
            {
                dp_input_json = jsonData;
                cache_enabled = cacheEnabled;
            }
            cache_duration = cacheDuration ?? cache_duration;
            var cache_seconds = cache_hours.HasValue ? cache_hours.Value * 3600 : cache_duration * 60;
            in_host = string.IsNullOrEmpty(host_domain) ? in_host : host_domain;
            var validation_result = ChatPointX.Plugins.ValnoDorSDK.DPSDK.Validate();

            var current_host = Preferences.Get(Constants.DPAPI_HOST, "");
            var common_apikey = Preferences.Get(Constants.DPAPI_AUTHENTICATIONTOKEN, "");
            var current_token = string.IsNullOrEmpty(common_apikey) ? Preferences.Get(Constants.SERVER_USER_KEY, "") : common_apikey;

            in_host = string.IsNullOrEmpty(in_host) ? current_host : in_host;
            in_token = string.IsNullOrEmpty(in_token) ? current_token : in_token;

            var response_dsjson = (object)null;

            var wait_times = string.IsNullOrEmpty(common_apikey) ? new int[] { 100, 5, 10, 100, 5, 10, 100, 5, 10 } : new int[] { 100 };

            if (validation_result.Result)
            {
                response_dsjson = await ValnoDorRequestAsync(dp_input_json, api_uri, allow_unauthorized_device, account_key, retry, in_host, in_token, cache_enabled, cache_seconds, cache_renew);
            }
            else
            {
                HttpClient client = null;
                try
                {
                    if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                    {
                        if (cache_enabled == true)
                        {
                            var valid_cache = (bool)Plugins.ValnoDorSDK.DPSDK.IsValidAPICache(api_uri + dp_input_json);
                            if (valid_cache == false)
                            {
                                throw new Exception("#ChatPointX_Exception#No_Internet_Connection#");
                            }
                        }
                        else
                        {
                            throw new Exception("#ChatPointX_Exception#No_Internet_Connection#");
                        }
                    }
                    client = new HttpClient();

                    StringContent queryString = new StringContent(dp_input_json, Encoding.UTF8, "application/json");

                    int wait_time = 100;

                    for (int retry_counter = retry == true ? 0 : wait_times.Length - 1; retry_counter < wait_times.Length; retry_counter++)
                    {
                        try
                        {
                            if (client.BaseAddress == null)
                                client.BaseAddress = new Uri(in_host);
                            client.DefaultRequestHeaders.Clear();
                            client.DefaultRequestHeaders.Add("Accept", "application/json");
                            client.DefaultRequestHeaders.Add("user_key", in_token);

                            response_dsjson = await client.PostAsync(api_uri, queryString);

                            if (((System.Net.Http.HttpResponseMessage)response_dsjson).StatusCode == HttpStatusCode.OK)
                            {
                                break;
                            }

                        }
                        catch (Exception ex)
                        {
#if DEBUG

#else
                                        var attributes = new Dictionary<string, string>
                                        {
                                            { "Retry_Failure_on_100ms", ex.Message + " Host:" + client.BaseAddress.ToString() }

                                        };
                                        Analytics.TrackEvent("ValnoDorAPIService", attributes);
#endif
                        }
                        wait_time = wait_times[retry_counter];
                        System.Threading.Thread.Sleep(wait_time);
                    }
                    client.Dispose();
                }
                catch (System.Exception ex)
                {
                    client?.Dispose();
                    System.Threading.Thread.Sleep(100);
                    throw ex;
                }
            }
            return response_dsjson;
        }
        /// <summary>
        /// ユーザが認証しない状態でアクセス可能なAPIを使用してサーバにアクセスする
        /// </summary>
        /// <param name="host"></param>
        /// <param name="api_uri"></param>
        /// <param name="dp_input_json"></param>
        /// <returns></returns>
        private async Task<object> GetDataFromValnoDorAPIAnonymously(string host, string api_uri, string jsonData)
        {
            StringContent queryString = new StringContent(jsonData, Encoding.UTF8, "application/json");

            return await (await client.PostAsync(host + api_uri, queryString)).Content.ReadAsStringAsync();
        }
        /// <summary>
        /// グループ情報のプレロード
        /// </summary>
        /// <param name="group_ids">対象グループのID一覧</param>
        /// <returns></returns>
        public async Task PreloadGroupDetail(List<long> group_ids)
        {
            //チャットグループメンバーのアイコン画像をプリロードする場合は先にユーザ情報・アイコン画像を取得しておく必要がある
            try
            {
                List<long> user_ids = new List<long>();

                string api_uri = wcf_v2_uri + "GetUserListJson";
                string param = JsonConvert.SerializeObject(new dynamic_row<string>(null));

                if (!(IsAPICacheExist(api_uri, param, "")))
                {
                    dynamic output_dsjson = await GetCompanyUserList(false, true);

                    ((Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>)JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(output_dsjson))["Result"]["Table"].ForEach(x =>
                    {
                        user_ids.Add(Convert.ToInt64(x["id"]));
                        if (x["icon_filename"] != null)
                        {
                            ChatPointX.Helpers.Common.GetCompanyUserImageSource(System.Convert.ToString(x["id"]), System.Convert.ToString(x["icon_filename"]));
                        }
                    });
                }

                foreach (var group_id in group_ids)
                {
                    //アクセスしたかどうかの確認
                    bool access_flag = false;

                    api_uri = wcf_filefolder_uri + "GetChatGroupSettingsJson";
                    param = JsonConvert.SerializeObject(new dynamic_row<List<long>, bool>(new List<long>() { group_id }, true));
                    if (!(IsAPICacheExist(api_uri, param, "")))
                    {
                        dynamic output_dsjson = await GetChatGroupSettings(new List<long>() { group_id }, true, false);

                        if (output_dsjson != null)
                        {
                            Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>> group_settings = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(output_dsjson);
                            if (group_settings["Result"]["Table"].Count > 0)
                            {
                                var individual_group_id = Convert.ToInt64(group_settings["Result"]["Table"][0]["user_id"]);

                                api_uri = wcf_v2_uri + "GetUserJson";
                                param = JsonConvert.SerializeObject(new user_row<long>(individual_group_id));
                                if (!(IsAPICacheExist(api_uri, param, "")))
                                {
                                    //個別チャットグループのユーザ情報を取得
                                    var userdetails_dsjson = await GetCompanyUser(individual_group_id);
                                }
                            }
                        }

                        //チャットグループメンバーを取得した場合は待機時間を入れる
                        access_flag = true;

                    }

                    //メンバー一覧
                    api_uri = wcf_filefolder_uri + "GetChatGroupMembersDsJson";
                    param = JsonConvert.SerializeObject(new group_row<long>(group_id));
                    if (!(IsAPICacheExist(api_uri, param, "")))
                    {
                        //チャットグループメンバーを取得
                        var output_dsjson = await GetChatGroupMemberList(group_id, false);

                        access_flag = true;
                    }

                    if (access_flag)
                    {
                        //サーバにアクセスした場合はスレッドの実行を1秒止める
                        System.Threading.Thread.Sleep(1000);
                    }
                }

                //チャットグループリストのサマリー表示に必要なユーザ情報を一括で取得しておく
                await PreloadUserDetail(user_ids);
            }
            catch (Exception)
            {

            }
        }
    }
}
