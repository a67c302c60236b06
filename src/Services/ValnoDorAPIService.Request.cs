/*
 * Sends a JSON body to the ValnoDor API with a session token and returns the raw response text,
 * using MonkeyCache's Barrel as an offline and freshness cache. Credentials come from the Settings
 * values, optionally replaced by an entry in AccountDirectory chosen by account key. A "-403"
 * error code in the response triggers one inline re-login through LoginValnoDor and one repeat of
 * the post. MessagingCenter carries the "UpgradeRequired" notice.
 */
using Microsoft.CSharp.RuntimeBinder;
using MonkeyCache.SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using static ChatPointX.Helpers.Settings;

namespace ChatPointX.Services
{
    public partial class ValnoDorAPIService
    {
        /// <summary>
        /// Posts a JSON request with a session token and returns the raw response text, or null
        /// when no token is available, cache mode finds nothing, or re-login cannot recover the
        /// session. The order is fixed: choose credentials, build the URI, then consult the cache.
        /// </summary>
        /// <param name="cache_duration">how long an answer stays fresh in the cache, in seconds</param>
        public async Task<string> ValnoDorRequestAsync(
            string dp_input_json,
            string api_uri,
            bool allow_unauthorized_device = false,
            string account_key = "",
            bool retry = true,
            string in_host = "",
            string in_token = "",
            bool cache_enabled = false,
            int cache_duration = 0,
            bool cache_renew = false)
        {
            // Stays empty only until a response body is read; this same string is cached and
            // returned.
            String result = "";

            string bearer_token = "";
            // Set when credentials came from AccountDirectory, so that after re-login the new
            // token is read back from the same store.
            bool from_account_directory = false;

            // Settings are read into locals once, so an account-key override changes only this
            // call and never the stored defaults.
            string company_host = CompanyHost;
            string company_code = CompanyCode;
            string login_name = LoginName;
            string password = Password;
            string token = Token;
            var account_directory = AccountDirectory;

            // With no caller key, default_account_key is used if set; otherwise the Settings
            // credentials stay.
            if (string.IsNullOrWhiteSpace(account_key) && !string.IsNullOrWhiteSpace(default_account_key))
            {
                account_key = default_account_key;
            }

            //if an account key is provided, override login with its saved credentials
            if (!string.IsNullOrWhiteSpace(account_key) && account_directory.ContainsKey(account_key))
            {
                // The directory entry must supply all five named fields; the whole set replaces
                // the Settings values together.
                company_host = account_directory[account_key]["CompanyHost"];
                company_code = account_directory[account_key]["CompanyCode"];
                login_name = account_directory[account_key]["LoginName"];
                password = account_directory[account_key]["Password"];
                token = account_directory[account_key]["Token"];
                from_account_directory = true;
            }

            if (!string.IsNullOrWhiteSpace(in_host))
            {
                api_uri = in_host + api_uri;
            }
            else
            {
                api_uri = company_host + api_uri;
            }

            var cache_key = company_code + "|" + login_name + "|" + api_uri + "|" + dp_input_json;

            // Cache mode never touches the network, the connectivity check or the token, and
            // answers before any of them.
            if (cache_mode)
            {
                var cached_data = Barrel.Current.Get<string>(cache_key);

                if (!string.IsNullOrWhiteSpace(cached_data))
                {
                    return cached_data;
                }
                else
                {
                    return null;
                }
            }

            // Offline with caching on, stored data is returned; otherwise a tagged exception is
            // thrown. Callers can tell the two offline cases apart by the "#No_Cache#" segment.
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                if (cache_enabled)
                {
                    var cached_data = Barrel.Current.Get<string>(key: cache_key);

                    if (!string.IsNullOrWhiteSpace(cached_data))
                    {
                        return cached_data;
                    }
                    else
                    {
                        throw new Exception(@"#ChatPointX_Exception#No_Internet_Connection#No_Cache#");
                    }
                }
                else
                {
                    throw new Exception(@"#ChatPointX_Exception#No_Internet_Connection#");
                }
            }

            // A fresh, non-empty entry avoids the network; cache_renew forces a new request, and
            // an empty entry falls through to one.
            if (cache_enabled && !cache_renew && !Barrel.Current.IsExpired(key: cache_key))
            {
                var cached_data = Barrel.Current.Get<string>(cache_key);

                if (!string.IsNullOrWhiteSpace(cached_data))
                {
                    return cached_data;
                }
            }

            // Token precedence is in_token, then the account or Settings token; with neither, the
            // call ends before any request is made.
            if (!string.IsNullOrWhiteSpace(in_token))
            {
                bearer_token = in_token;
            }
            else if (!string.IsNullOrWhiteSpace(token))
            {
                bearer_token = token;
            }
            else
            {
                return null;
            }

            try
            {
                var content = new StringContent(dp_input_json, Encoding.UTF8, "application/json");
                // The token travels in a custom "DP-Token" header, not in Authorization.
                content.Headers.Add("DP-Token", bearer_token);

                dynamic response = await client.PostAsync(api_uri, content);

                result = await response.Content.ReadAsStringAsync();

                //check for relogin required
                dynamic res = Newtonsoft.Json.JsonConvert.DeserializeObject(result);
                // The body must parse as JSON with a "Result" member; session expiry is signalled
                // by a Result object whose error_code is "-403".
                var res_result = res["Result"];

                if (res_result is JObject && res_result["error_code"] == "-403")
                {
                    // With retry off, an expired session ends the call with null instead of
                    // logging in.
                    if (!retry)
                    {
                        return null;
                    }

                    //login
                    var login_json = await LoginValnoDor(
                        login_name,
                        password,
                        company_code,
                        string.Empty,
                        bearer_token,
                        from_account_directory
                        );

                    //check if login successfull
                    dynamic login_res =
                        Newtonsoft.Json.JsonConvert.DeserializeObject(login_json);

                    // The upgrade flag is checked before validity, so an upgrade notice and
                    // exception win even over a valid login.
                    if ((bool)login_res["Result"]["login_info"]["upgrade_available"])
                    {
                        MessagingCenter.Send(this, "UpgradeRequired");
                        throw new Exception(@"#ChatPointX_Exception#Upgrade_Required#");
                    }

                    bool login_valid = login_res["Result"]["valid"];
                    string login_error = login_res["Result"]["error"];

                    // An unauthorized device continues only when allowed, using the session token
                    // taken directly from the login response.
                    if (!login_valid && login_error == "Device Not Authorized")
                    {
                        if (!allow_unauthorized_device)
                        {
                            return null;
                        }

                        string new_token = login_res["Result"]["login_info"]["session_token"];

                        bearer_token = new_token;
                    }
                    else
                    {
                        //relogin failed
                        if (!login_valid)
                        {
                            return null;
                        }

                        // For other outcomes the token is read back from AccountDirectory or Token
                        // rather than from login_res. If the account key is gone, the old
                        // bearer_token is kept.
                        if (from_account_directory)
                        {
                            var updated_account_directory = AccountDirectory;

                            if (updated_account_directory.ContainsKey(account_key))
                            {
                                bearer_token = updated_account_directory[account_key]["Token"];
                            }
                        }
                        else
                        {
                            bearer_token = Token;
                        }
                    }

                    //retry the function
                    content = new StringContent(dp_input_json, Encoding.UTF8, "application/json");
                    // A new StringContent is built for the repeat, since the first one was already
                    // sent.
                    content.Headers.Add("DP-Token", bearer_token);

                    response = await client.PostAsync(api_uri, content);

                    result = await response.Content.ReadAsStringAsync();

                    res = Newtonsoft.Json.JsonConvert.DeserializeObject(result);
                    res_result = res["Result"];

                    // A second "-403" gives null, so each call tries re-login at most once.
                    if (res_result is JObject && res_result["error_code"] == "-403")
                    {
                        return null;
                    }
                }

                // Only responses that passed the expiry check are stored. With cache_duration 300
                // an entry stays fresh for five minutes; with 0 it is stale at once and serves
                // only offline or failure fallbacks.
                if (cache_enabled)
                {
                    Barrel.Current.Add(
                        key: cache_key,
                        data: result,
                        expireIn: TimeSpan.FromSeconds(cache_duration));
                }
            }
            catch (Exception e)
            {
                //if request fails, try to serve cached request
                if (e is HttpRequestException && cache_enabled)
                {
                    // Only HttpRequestException falls back to the cache. Parse errors, the upgrade
                    // exception and other exceptions are rethrown unchanged.
                    var cached_data = Barrel.Current.Get<string>(key: cache_key);

                    if (!string.IsNullOrWhiteSpace(cached_data))
                    {
                        return cached_data;
                    }
                }

                throw e;
            }

            // Returns the body text as received, without checking the HTTP status code.
            return result;
        }
    }
}
