/*
 * Signs a user in to a company's service by posting credentials as JSON and returns the raw
 * response body, or a short error string. Before posting, it picks the target host: it takes the
 * current session's host, or one stored for another account during a silent login, and looks up a
 * new host when the company code differs. A valid reply updates the account directory keyed by
 * "COMPANY|login". Only a non-silent login also replaces the active session in Settings.
 * Subscribers are then notified through MessagingCenter.
 */
using ChatPointX.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using Plugin.Connectivity;
using System.Net;
using HtmlAgilityPack;
using System.Resources;
namespace ChatPointX.Services
{
    public partial class ValnoDorAPIService
    {
        /// <summary>
        /// Returns the response JSON on a completed request, "Invalid Company Code" or "Max Allowed
        /// Free Domain Exceeded" on local rejection, and an empty string when no response object
        /// comes back. When silent_login is true, only the account directory is written and the
        /// active Settings session is left as it was.
        /// </summary>
        public async Task<string> LoginValnoDor(string login_name, string password, string company_code, string tfa_pin = "", string tfa_token = "", bool silent_login = false)
        {
            // The check runs before any input is touched, so no Settings are read or written when
            // offline.
            if (!CrossConnectivity.Current.IsConnected)
            {
                throw new Exception("#ChatPointX_Exception#No_Internet_Connection#");
            }

            // Normalizing here keeps directory keys stable, so " Bob " with "abc12" becomes the
            // key "ABC12|bob". A null argument throws at this point.
            login_name = login_name.Trim().ToLower();
            company_code = company_code.Trim().ToUpper();

            // Defaults to the currently active session, so a normal re-login to the same company
            // reuses its host without a lookup.
            string login_company_host_dest = Settings.CompanyHost;
            string login_company_code = Settings.CompanyCode;

            Dictionary<string, Dictionary<string, dynamic>> user_account_dir = Settings.AccountDirectory;
            string account_key = company_code + "|" + login_name;

            if (silent_login)         //5.1.0.3  Option to open more than 1 account
            {
                // A silent login for a different account uses the host and code saved for that
                // account. If none is saved, the active session's values stay, and the
                // company-code comparison below decides whether a lookup is needed.
                if (company_code != Settings.CompanyCode || login_name != Settings.LoginName)
                {
                    if (account_key != string.Empty && user_account_dir.ContainsKey(account_key))
                    {
                        login_company_host_dest = user_account_dir[account_key]["CompanyHost"];
                        login_company_code = user_account_dir[account_key]["CompanyCode"];
                    }
                }
            }

            // For example, an active code "ABC12" with a requested "XYZ34" triggers a host lookup.
            // A requested code shorter than five characters is rejected before any network call.
            if (login_company_code != company_code)
            {
                if (company_code.Length < 5) { return "Invalid Company Code"; }

                login_company_host_dest = await GetServiceDestination(company_code);

                if (login_company_host_dest == string.Empty) { return "Invalid Company Code"; }
            }

            var jsonData = JsonConvert.SerializeObject(new
            {
                login_name = login_name,
                password = password,
                company_code = company_code,
                group_only = false,
                tfa_pin = tfa_pin,
                requestinfo = new
                {
                    appversion = Settings.Version,
                    applicationtype = "ChatPoint",
                    deviceid = Common.GetDeviceId(),
                    platform = Common.GetPlatform(),
                    timezoneinfo = "-1",
                    langauge = "ENG"
                }
            });

            // DP-Token carries the two-factor token and is sent even when empty, which is the
            // default.
            var formContent = new StringContent(jsonData, Encoding.UTF8, "application/json");
            formContent.Headers.Add("DP-Token", tfa_token);

            // The URL is built by plain concatenation, so the host and wcf_v2_uri must supply
            // their own slashes.
            HttpResponseMessage resp = await client.PostAsync(login_company_host_dest + wcf_v2_uri + "ValidLoginJson", formContent);

            // Holds the session token on success. It is also copied into Settings and the
            // directory.
            string msg_out = "";

            string returnCbMessage = "";

            // The body is parsed whatever the HTTP status, so it must be JSON with Result.valid.
            // Otherwise the dynamic access throws.
            if (resp != null)
            {
                returnCbMessage = await resp.Content.ReadAsStringAsync();

                dynamic dynObj = JsonConvert.DeserializeObject(returnCbMessage);

                if ((bool)dynObj["Result"]["valid"])
                {
                    // The dynamic JToken values convert implicitly to the declared string, bool
                    // and int types. A missing field fails here, before any state is written.
                    msg_out = dynObj["Result"]["login_info"]["session_token"];
                    string nameOnAccount = dynObj["Result"]["login_info"]["loginuserid"];
                    string loginnameOnAccount = dynObj["Result"]["login_info"]["username"];
                    string companynameOnAccount = dynObj["Result"]["login_info"]["companyname"];
                    string planCodeOnAccount = dynObj["Result"]["login_info"]["plan_code"];
                    string iconNameOnAccount = dynObj["Result"]["login_info"]["icon_filename"];
                    bool owner = dynObj["Result"]["login_info"]["team_owner"];
                    bool admin = dynObj["Result"]["login_info"]["team_admin"];
                    bool externalUser = dynObj["Result"]["login_info"]["external_user"];
                    bool createGroup = dynObj["Result"]["login_info"]["allow_create_cp_group"];
                    bool inviteContact = dynObj["Result"]["login_info"]["allow_invite_cp_contact"];
                    bool adminUser = dynObj["Result"]["login_info"]["allow_admin_cp_user"];
                    bool adminSearchKey = dynObj["Result"]["login_info"]["allow_admin_cp_search_key"];
                    bool adminDevice = dynObj["Result"]["login_info"]["allow_admin_cp_device"];

                    // Admins and owners always get group creation and contact invites. Only owners
                    // are forced onto the three admin rights. For example, admin=true, owner=false
                    // with adminUser=false leaves adminUser false.
                    createGroup = admin || owner ? true : createGroup;        //5.1.0.6  Update Admin and Owner of these roles
                    inviteContact = admin || owner ? true : inviteContact;
                    adminUser = owner ? true : adminUser;
                    adminSearchKey = owner ? true : adminSearchKey;
                    adminDevice = owner ? true : adminDevice;

                    int uploadFilesizeLimit = dynObj["Result"]["login_info"]["upload_filesize_limit"];

                    // Free-plan cap for accounts the user added directly. The code counts stored
                    // entries on the free plan that are not external. For example, with a maximum
                    // of 2 and two such entries already stored, a new key is refused. Re-logging
                    // into one of the stored keys still passes. Nothing has been saved yet when
                    // this returns.
                    if (planCodeOnAccount == Common.PlanCode_Free && !externalUser)
                    {     //5.1.0.3   If user login was added by another user, dont check max freeplan counter
                        if (user_account_dir.Values.Where(x => x["PlanCode"] == Common.PlanCode_Free && !x["IsExternal"]).Count() >= Common.Max_Allowed_PlanCode_Free &&
                            !user_account_dir.ContainsKey(account_key))
                        {
                            return "Max Allowed Free Domain Exceeded";
                        }
                    }

                    // On a non-silent login with an upgrade pending, only UpgradeRequired is set
                    // and the previous active session values stay. A silent login never touches
                    // these Settings.
                    bool upgradeOnserver = dynObj["Result"]["login_info"]["upgrade_available"];
                    if (!silent_login)
                    {
                        if (upgradeOnserver)
                        {
                            Settings.UpgradeRequired = true;
                        }
                        else
                        {
                            // Makes this account the active session. It includes the password and
                            // token as received.
                            Settings.CompanyHost = login_company_host_dest;
                            Settings.UserID = nameOnAccount;
                            Settings.LoginName = login_name;
                            Settings.Password = password;
                            Settings.CompanyCode = company_code;
                            Settings.UserName = loginnameOnAccount;
                            Settings.CompanyName = companynameOnAccount;
                            Settings.PlanCode = planCodeOnAccount;
                            Settings.IconFileName = iconNameOnAccount;
                            Settings.IsOwner = owner;
                            Settings.IsAdmin = admin;
                            Settings.IsExternal = externalUser;
                            Settings.AllowCreateCpGroup = createGroup;
                            Settings.AllowInviteCpContact = inviteContact;
                            Settings.AllowAdminCpUser = adminUser;
                            Settings.AllowAdminCpSearchKey = adminSearchKey;
                            Settings.AllowAdminCpDevice = adminDevice;
                            Settings.UploadFilesizeLimit = uploadFilesizeLimit;
                            Settings.Token = msg_out;
                            Settings.UpgradeRequired = false;
                        }
                    }


                    // An existing entry is refreshed in place. LoginName and CompanyCode are not
                    // rewritten because they already form the key. The stored token is left
                    // unchanged while an upgrade is pending.
                    if (user_account_dir.ContainsKey(account_key))
                    {
                        user_account_dir[account_key]["CompanyHost"] = login_company_host_dest;
                        user_account_dir[account_key]["UserID"] = nameOnAccount;
                        user_account_dir[account_key]["Password"] = password;
                        user_account_dir[account_key]["UserName"] = loginnameOnAccount;
                        user_account_dir[account_key]["CompanyName"] = companynameOnAccount;
                        user_account_dir[account_key]["PlanCode"] = planCodeOnAccount;
                        user_account_dir[account_key]["IconFileName"] = iconNameOnAccount;
                        user_account_dir[account_key]["IsOwner"] = owner;
                        user_account_dir[account_key]["IsAdmin"] = admin;
                        user_account_dir[account_key]["IsExternal"] = externalUser;
                        user_account_dir[account_key]["AllowCreateCpGroup"] = createGroup;
                        user_account_dir[account_key]["AllowInviteCpContact"] = inviteContact;
                        user_account_dir[account_key]["AllowAdminCpUser"] = adminUser;
                        user_account_dir[account_key]["AllowAdminCpSearchKey"] = adminSearchKey;
                        user_account_dir[account_key]["AllowAdminCpDevice"] = adminDevice;
                        user_account_dir[account_key]["UploadFilesizeLimit"] = uploadFilesizeLimit;
                        if (!upgradeOnserver) { user_account_dir[account_key]["Token"] = msg_out; }

                        // Assigning the directory back passes the modified dictionary to the
                        // Settings setter.
                        Settings.AccountDirectory = user_account_dir;
                    }
                    else
                    {
                        // A new entry stores every field, including LoginName and CompanyCode. The
                        // entry starts with an empty token when an upgrade is pending.
                        var login_value = new Dictionary<string, object>
                        {
                            {"CompanyHost", login_company_host_dest},
                            {"UserID", nameOnAccount},
                            {"LoginName", login_name},
                            {"Password", password},
                            {"CompanyCode", company_code},
                            {"PlanCode", planCodeOnAccount},
                            {"UserName", loginnameOnAccount},
                            {"CompanyName", companynameOnAccount},
                            {"IconFileName", iconNameOnAccount},
                            {"IsOwner", owner },
                            {"IsAdmin", admin },
                            {"IsExternal", externalUser },
                            {"AllowCreateCpGroup", createGroup },
                            {"AllowInviteCpContact", inviteContact },
                            {"AllowAdminCpUser", adminUser },
                            {"AllowAdminCpSearchKey", adminSearchKey },
                            {"AllowAdminCpDevice", adminDevice },
                            {"UploadFilesizeLimit", uploadFilesizeLimit },
                            {"Token", upgradeOnserver ? string.Empty : msg_out }
                        };

                        user_account_dir.Add(account_key, login_value);

                        Settings.AccountDirectory = user_account_dir;
                    }

                    // Sent after every valid login, silent or not and with or without a pending
                    // upgrade. It is not sent after a failed one.
                    Xamarin.Forms.MessagingCenter.Send(this, "SyncShareDataLogin", account_key);
                }
                else
                {
                    // Of all failure replies, only a non-silent "Device Not Authorized" changes
                    // state. Every other error leaves Settings untouched and reaches the caller
                    // only through the returned body.
                    if (!silent_login)     //5.1.0.3  ChatPoint's Device Authorization
                    {
                        string resultErrorMessage = dynObj["Result"]["error"];

                        if (resultErrorMessage == "Device Not Authorized")
                        {
                            // The host, login, company code and password are kept so the device
                            // can be authorized later. Profile fields are blanked and every
                            // permission is cleared. Token holds the error text instead of a
                            // session token.
                            Settings.CompanyHost = login_company_host_dest;
                            Settings.UserID = string.Empty;
                            Settings.LoginName = login_name;
                            Settings.UserName = string.Empty;
                            Settings.Password = password;
                            Settings.CompanyCode = company_code;
                            Settings.CompanyName = string.Empty;
                            Settings.PlanCode = string.Empty;
                            Settings.IconFileName = string.Empty;
                            Settings.Token = resultErrorMessage;
                            Settings.UpgradeRequired = false;
                            Settings.IsAdmin = false;
                            Settings.IsOwner = false;
                            Settings.IsExternal = false;
                            Settings.AllowCreateCpGroup = false;
                            Settings.AllowInviteCpContact = false;
                            Settings.AllowAdminCpUser = false;
                            Settings.AllowAdminCpSearchKey = false;
                            Settings.AllowAdminCpDevice = false;
                            Settings.UploadFilesizeLimit = 0;
                        }
                    }
                }
            }

            // Callers parse this raw JSON themselves to tell a valid login from a rejected one. An
            // empty string means no response object was received.
            return returnCbMessage;
        }
    }
}
