/*
 * Wraps remote service endpoints for domains, users, system parameters, search keys, folders,
 * files, archives and photos as async methods on the partial ValnoDorAPIService class. Each method
 * copies its arguments into a request model, serializes it with Newtonsoft.Json, appends an
 * endpoint name to wcf_v2_uri or wcf_filefolder_uri, and hands the JSON to GetDataFromValnoDorAPI
 * or, for calls made without a session, GetDataFromValnoDorAPIAnonymously. The dynamic result
 * comes back unchanged, so callers interpret the response themselves. Calls that change data pass
 * cacheEnabled: false, while lookups keep caching and may set a duration or force renewal. List
 * filters are often serialized twice: key conditions become a JSON string that is then embedded in
 * the outer request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ChatPointX.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace ChatPointX.Services
{
    public partial class ValnoDorAPIService
    {
        #region Domain
        /// <summary>
        /// Sends an empty request object. cache_renew is passed through so a caller can force a
        /// fresh result, while the cache setting and duration stay at the callee's defaults.
        /// </summary>
        public async Task<dynamic> GetDomainInfoAndLicense(bool cache_renew = false)
        {
            var rq = new CEmptyRq();
            string json = JsonConvert.SerializeObject(rq);
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "GetDomainInfoAndLicenseJson", jsonData: json, cache_renew: cache_renew);
        }

        /// <summary>
        /// The dynamic request is wrapped unchanged, so the JSON shape sent depends on whatever
        /// object the caller passes. Caching is turned off for this update.
        /// </summary>
        public async Task<dynamic> UpdateDomainInfo(dynamic request)
        {
            var rq = new UpdateDomainInfo<dynamic>(request);
            string json = JsonConvert.SerializeObject(rq);
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "UpdateDomainInfoJson", jsonData: json, cacheEnabled: false);
        }

        /// <summary>
        /// Same pattern as UpdateDomainInfo, but the caller's setting object goes into the
        /// UpdateDomainSetting wrapper.
        /// </summary>
        public async Task<dynamic> UpdateDomainSetting(dynamic setting)
        {
            var rq = new UpdateDomainSetting<dynamic>(setting);
            string json = JsonConvert.SerializeObject(rq);
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "UpdateDomainSettingJson", jsonData: json, cacheEnabled: false);
        }
        #endregion Domain

        #region User

        /// <summary>
        /// Create, update and delete all wrap the record in CCompanyUserRq1 and differ only in the
        /// endpoint name. A change to that wrapper's shape therefore affects all three calls.
        /// </summary>
        public async Task<dynamic> CreateCompanyUser(dynamic userrec)
        {
            var rq = new CCompanyUserRq1<dynamic>(userrec);
            string json = JsonConvert.SerializeObject(rq);
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "CreateUserJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> UpdateCompanyUser(dynamic userrec)
        {
            var rq = new CCompanyUserRq1<dynamic>(userrec);
            string json = JsonConvert.SerializeObject(rq);
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "UpdateUserJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> DeleteCompanyUser(dynamic userrec)
        {
            var rq = new CCompanyUserRq1<dynamic>(userrec);
            string json = JsonConvert.SerializeObject(rq);
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "DeleteUserJson", jsonData: json, cacheEnabled: false);
        }

        /// <summary>
        /// Targets a user by id with only the new password, unlike ChangeCompanyUserPassword, which
        /// names no user. Neither value is checked locally before it is sent.
        /// </summary>
        public async Task<dynamic> SetCompanyUserPassword(long user_id, string new_pwd)
        {
            var rq = new CCompanyUserSetPasswordRq<long, string>(user_id, new_pwd);
            string json = JsonConvert.SerializeObject(rq);
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "SetUserPasswordJson", jsonData: json, cacheEnabled: false);
        }

        /// <summary>
        /// Carries no user id, only the old and new password, so the server must work out the user
        /// from the current session.
        /// </summary>
        public async Task<dynamic> ChangeCompanyUserPassword(string old_pwd, string new_pwd)
        {
            var rq = new CCompanyUserChangePasswordRq<string, string>(old_pwd, new_pwd);
            string json = JsonConvert.SerializeObject(rq);
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "ChangeUserPasswordJson", jsonData: json, cacheEnabled: false);
        }

        /// <summary>
        /// Works before sign-in, so it finds the service host from the company code and uses the
        /// anonymous call. A rejected code returns the plain string "Invalid Company Code" instead
        /// of a service response, so callers of this dynamic result must handle both kinds.
        /// </summary>
        public async Task<dynamic> RecoverCompanyUserPassword(string login_name, string domain_name, string verify_email)
        {
            // Because no session exists, this key is placed in the request body alongside the
            // user's details.
            string api_key = "<API_KEY>";
            // Codes shorter than five characters are rejected with no network call. For example,
            // "abcd" has length 4 and returns the message at once. A null domain_name throws
            // NullReferenceException here.
            if (domain_name.Length < 5)
                return "Invalid Company Code";
            // The host lookup runs only after the length check passes. An empty result is reported
            // with the same message as a short code.
            string host = await GetServiceDestination(domain_name);
            if (host == string.Empty)
                return "Invalid Company Code";
            string json = JsonConvert.SerializeObject(new CCompanyUserRecoverRq<string, string, string, string>(login_name, domain_name, verify_email, api_key));
            // The resolved host is passed explicitly because there is no signed-in context to
            // supply one.
            return await GetDataFromValnoDorAPIAnonymously(host, wcf_v2_uri + "RecoverUserPasswordJson", jsonData: json);
        }

        /// <summary>
        /// Applies the same company-code checks and host resolution as RecoverCompanyUserPassword,
        /// then sends only the new password. The reset token travels as a call argument, not in the
        /// body.
        /// </summary>
        public async Task<dynamic> ResetCompanyUserPassword(string new_pwd, string domain_name, string token)
        {
            if (domain_name.Length < 5)
                return "Invalid Company Code";
            string host = await GetServiceDestination(domain_name);
            if (host == string.Empty)
                return "Invalid Company Code";
            string json = JsonConvert.SerializeObject(new CCompanyUserResetRq<string>(new_pwd));
            // Unlike the other calls, this one passes its arguments by position, including the
            // resolved host and the caller's token. It therefore depends on the exact parameter
            // order of GetDataFromValnoDorAPI.
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "ResetUserPasswordJson", json, false, 5, false, "", host, token, false);
        }

        /// <summary>
        /// With the default user_id, 0 is serialized as is; what the server does with 0 is up to
        /// the endpoint.
        /// </summary>
        public async Task<dynamic> UnsetCompanyUserIcon(long user_id = 0)
        {
            string json = JsonConvert.SerializeObject(new CCompanyUserGetRq<long>(user_id));
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "UnsetUserIconJson", jsonData: json, cacheEnabled: false);
        }

        /// <summary>
        /// enable defaults to false, so a call that supplies only a user id sends a request with
        /// enable set to false.
        /// </summary>
        public async Task<dynamic> EnableCompanyUser2FAJson(long user_id = 0, bool enable = false)
        {
            string json = JsonConvert.SerializeObject(new CCompanyUser2FAEnableRq<long, bool>(user_id, enable));
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "EnableUser2FAJson", jsonData: json, cacheEnabled: false);
        }

        /// <summary>
        /// Builds an optional key-condition filter, wraps it, and lets the caller control caching.
        /// The default is caching on with a duration of 5.
        /// </summary>
        public async Task<dynamic> GetCompanyUserList(bool get_inactive_user = false, bool cache_enabled = true, int cache_duration = 5)
        {
            // Stays null when inactive users are not requested, so the wrapper carries a null
            // filter.
            string json_kc = null;
            if (get_inactive_user)
            {
                // With get_inactive_user true, the filter is a list holding the single string "1",
                // serialized to a JSON string.
                json_kc = JsonConvert.SerializeObject(new CKeyConditions<List<string>>(new List<string>() { "1" }));
            }
            // The filter string is embedded as a string value inside the outer request, which is
            // serialized again. The server must therefore parse the filter out of the string.
            var rq = new WCF2Request<string>(json_kc);
            string json = JsonConvert.SerializeObject(rq);
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "GetUserListJson", jsonData: json, cacheEnabled: cache_enabled, cacheDuration: cache_duration);
        }

        public async Task<dynamic> GetCompanyUser(long user_id)
        {
            string json = JsonConvert.SerializeObject(new CCompanyUserGetRq<long>(user_id));
            // No cache arguments are given, so this lookup uses GetDataFromValnoDorAPI's default
            // caching.
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "GetUserJson", jsonData: json);
        }

        public async Task<dynamic> GetUserForInvitation(string uid)
        {
            var json = JsonConvert.SerializeObject(new CUserForInvitationGetRq<string>(uid));
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "GetUserForInvitationJson", jsonData: json);
        }

        /// <summary>
        /// The host comes from the caller rather than from GetServiceDestination, and no
        /// company-code check happens here. The constant key goes in the body because the call is
        /// anonymous.
        /// </summary>
        public async Task<dynamic> VerifyPublicUserRegistration(string key, string user_name, string email, string host)
        {
            string api_key = "<API_KEY>";
            string json = JsonConvert.SerializeObject(new CUserPublicRegistrationVerifyRq<string, string, string, string>(key, user_name, email, api_key));
            return await GetDataFromValnoDorAPIAnonymously(host, wcf_v2_uri + "VerifyPublicUserRegistrationJson", jsonData: json);
        }

        /// <summary>
        /// Second step of public registration: sends the record id and passcode with the same key
        /// to the host the caller supplies.
        /// </summary>
        public async Task<dynamic> ConfirmPublicUserRegistration(string key, long id, string passcode, string host)
        {
            string api_key = "<API_KEY>";
            string json = JsonConvert.SerializeObject(new CUserPublicRegistrationConfirmRq<string, long, string, string>(key, id, passcode, api_key));
            return await GetDataFromValnoDorAPIAnonymously(host, wcf_v2_uri + "ConfirmPublicUserRegistrationJson", jsonData: json);
        }

        public async Task<dynamic> RequestUserDeviceAuthorization(List<dynamic> request_list)
        {
            // The request list is serialized to a JSON string first and then wrapped, so the list
            // arrives as a string field. The extra flags, including allow_unauthorized_device, are
            // passed through to the transport.
            string json = JsonConvert.SerializeObject(new CWCF3Request<string>(JsonConvert.SerializeObject(request_list)));
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "RequestUserDeviceLoginJson", jsonData: json, cacheEnabled: false, cacheDuration: 0, contentType: true, allow_unauthorized_device: true);
        }

        public async Task<dynamic> UpdateUserDevices(List<dynamic> update_list)
        {
            // Same double serialization as RequestUserDeviceAuthorization, but with the
            // CUserDeviceUpdateRq wrapper and caching turned off.
            string json = JsonConvert.SerializeObject(new CUserDeviceUpdateRq<string>(JsonConvert.SerializeObject(update_list)));
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "UpdateUserDeviceLoginJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> GetUserDeviceList(string device_type = "M")
        {
            // device_type defaults to "M" and is sent unchanged.
            string json = JsonConvert.SerializeObject(new CGetUserDeviceRq<string>(device_type));

            // Caching is enabled, but the duration is 0; the effect of that pair is left to
            // GetDataFromValnoDorAPI.
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "GetUserDevicesJson", jsonData: json, cacheEnabled: true, cacheDuration: 0);
        }

        #endregion User

        #region SystemLov & SearchKey
        public async Task<dynamic> SetSystemGroupPara(string para_name, string para_value)
        {
            // Sends a single name/value pair; para_value is passed as a string with no local
            // conversion or check.
            string json = JsonConvert.SerializeObject(new CSetSysGroupParaRq<string, string>(para_name, para_value));
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "SetSystemGroupParaJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> GetSystemGroupParaList()
        {
            var rq = new CEmptyRq();
            string json = JsonConvert.SerializeObject(rq);
            // Empty request with default caching, like GetDomainInfoAndLicense but without a renew
            // option.
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "GetSystemGroupParaJson", jsonData: json);
        }

        public async Task<dynamic> AddSearchKeyGroup(string searchkey_group, int seq)
        {
            // Adding uses the two-argument form of CSearchKeyGroupRq. Updating uses the
            // three-argument form with the id first, so the generic arity chooses the request
            // shape.
            string json = JsonConvert.SerializeObject(new CSearchKeyGroupRq<string, int>(searchkey_group, seq));
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "NewDocSearchKeyGroupJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> UpdateSearchKeyGroup(long id, string searchkey_group, int seq)
        {
            string json = JsonConvert.SerializeObject(new CSearchKeyGroupRq<long, string, int>(id, searchkey_group, seq));
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "UpdSearchKeyGroupJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> RemoveSearchKeyGroup(long id)
        {
            // The group is removed by id alone.
            string json = JsonConvert.SerializeObject(new CSearchKeyGroupRmRq<long>(id));
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "RemoveSearchKeyGroupJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> AddSearchKey(dynamic cSearchKey, List<dynamic> searchKeyLov = null)
        {
            // searchKeyLov defaults to null and is serialized as null in that case, so a key can
            // be created without any list values.
            string json = JsonConvert.SerializeObject(new CSearchKeyRq<dynamic, List<dynamic>>(cSearchKey, searchKeyLov));
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "NewSearchKeyJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> UpdateSearchKey(long id, dynamic skey, List<dynamic> searchKeyLov = null, List<long> deletedSearchKeyLovIDs = null)
        {
            // Sends the edited key together with values to add or change and ids of values to
            // remove. Either list may be null, and both are serialized as given.
            string json = JsonConvert.SerializeObject(new CSearchKeyRq<long, dynamic, List<dynamic>, List<long>>(id, skey, searchKeyLov, deletedSearchKeyLovIDs));
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "UpdateSearchKeyJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> RemoveSearchKey(long search_key_groupid, long id, bool force_delete)
        {
            // force_delete is passed to the server unchanged; this method does no local dependency
            // check.
            string json = JsonConvert.SerializeObject(new CSearchKeyRmRq<long, long, bool>(search_key_groupid, id, force_delete));
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "DeleteSearchKeyJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> AddSearchKeyLov(long search_keyId, string keyvalue)
        {
            // Adds one list value to the key given by search_keyId.
            string json = JsonConvert.SerializeObject(new CSearchKeyLovRq<long, string>(search_keyId, keyvalue));
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "NewSearchKeyLovJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> UpdateSearchKeyLov(long id, string keyvalue)
        {
            // Uses a separate request type from the add call, keyed by the value's own id, not the
            // key's.
            string json = JsonConvert.SerializeObject(new CSearchKeyLovUpdRq<long, string>(id, keyvalue));
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "UpdateSearchKeyLovJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> UpdateSearchKeyLovSeq(long search_keyId, long id, int newseq)
        {
            // Reuses the CSearchKeyLovRq name with three type arguments to carry the key id, value
            // id and new sequence position.
            string json = JsonConvert.SerializeObject(new CSearchKeyLovRq<long, long, int>(search_keyId, id, newseq));
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "UpdateSearchKeyLovSeqJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> DeleteSearchKeyLov(long id)
        {
            // Reuses CSearchKeyGroupRmRq as the id-only body, so changing that type also changes
            // this request.
            string json = JsonConvert.SerializeObject(new CSearchKeyGroupRmRq<long>(id));
            return await GetDataFromValnoDorAPI(wcf_v2_uri + "DeleteSearchKeyLovJson", jsonData: json, cacheEnabled: false);
        }

        #endregion SystemLov & SearchKey

        #region FileAndFolder

        public async Task<dynamic> GetOtherChatGroupList(bool cache_renew = false)
        {
            // Two filter conditions, each the list ["1"], are serialized to a string and then
            // wrapped in WCF2Request. This follows the same double serialization as
            // GetCompanyUserList.
            var json_kc = JsonConvert.SerializeObject(new CKeyConditions<List<string>, List<string>>(new List<string>() { "1" }, new List<string> { "1" }));
            var json = JsonConvert.SerializeObject(new WCF2Request<string>(json_kc));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetGrantedFolderDSJson", jsonData: json, cacheEnabled: true, cache_renew: cache_renew);
        }

        public async Task<dynamic> GetMyChatGroupList(bool include_direct_contacts = false, bool cache_renew = false)
        {
            // The first three conditions are fixed at ["1"]. The fourth is ["1"] when
            // include_direct_contacts is true and ["0"] otherwise.
            var json_kc = JsonConvert.SerializeObject(new CKeyConditions<List<string>, List<string>, List<string>, List<string>>(
                new List<string>() { "1" },
                new List<string>() { "1" },
                new List<string>() { "1" },
                include_direct_contacts == false ? new List<string> { "0" } : new List<string>() { "1" }));
            var json = JsonConvert.SerializeObject(new WCF2Request<string>(json_kc));
            // Cached with a duration of 3, shorter than the user and search-key lists' default of
            // 5. cache_renew lets a caller force a fresh list.
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetShareOutInternalFolderDsJson", jsonData: json, cacheEnabled: true, cacheDuration: 3, cache_renew: cache_renew);
        }

        public async Task<dynamic> GetFolderList(long parent_folderId, int sortOrder, bool asc, int pageset_no, int page_reccount, List<long> folder_ids = null)
        {
            // A null folder_ids becomes an empty string. Otherwise the ids are comma-joined; for
            // example, [3, 7] becomes "3,7". An empty list also produces an empty string.
            var json = JsonConvert.SerializeObject(new CGetFolderRq<long, int, bool, string, int, int>(parent_folderId, sortOrder, asc, folder_ids == null ? string.Empty : string.Join(",", folder_ids), pageset_no, page_reccount));
            // cacheDuration is 0, and the cache flag is left at the callee's default.
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetFolderDsJson", jsonData: json, cacheDuration: 0);
        }

        public async Task<dynamic> GetFileList(long parent_folderId, int sortorder, bool asc, int pageset_no, int page_reccount, List<long> file_ids = null)
        {
            // The file filter is a single ["1"] condition, serialized to a string before it is
            // placed in the outer request.
            var json_kc = JsonConvert.SerializeObject(new CFileKeyConditions<List<string>>(new List<string>() { "1" }));
            // file_ids are joined the same way as in GetFolderList. A fixed 0 fills the fourth
            // slot, and page_reccount fills two slots, so both receive the same page size.
            var json = JsonConvert.SerializeObject(new CGetFileRq<long, int, bool, int, string, int, int, int, string>(parent_folderId, sortorder, asc, 0, file_ids == null ? string.Empty : string.Join(",", file_ids), pageset_no, page_reccount, page_reccount, json_kc));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetFileDsJson", jsonData: json, cacheDuration: 0);
        }

        public async Task<dynamic> GetRecycleFolderList(List<long> folder_ids, int sortorder, bool asc, int max_record)
        {
            // Folder and file recycle listings share CGetRecycleBinRq with a trailing fixed 0 and
            // differ only in the endpoint.
            var json = JsonConvert.SerializeObject(new CGetRecycleBinRq<List<long>, int, bool, int, int>(folder_ids, sortorder, asc, max_record, 0));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetRecycleFoldersJson", jsonData: json, cacheDuration: 0);
        }

        public async Task<dynamic> GetRecycleFileList(List<long> folder_ids, int sortorder, bool asc, int max_record)
        {
            var json = JsonConvert.SerializeObject(new CGetRecycleBinRq<List<long>, int, bool, int, int>(folder_ids, sortorder, asc, max_record, 0));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetRecycleFilesJson", jsonData: json, cacheDuration: 0);
        }

        public async Task<dynamic> GetAllFoldersByParentFolderIdList(List<long> parent_folder_id_list, string mode = "")
        {
            // The parent ids are comma-joined. A null list throws ArgumentNullException from
            // string.Join before any request is sent. mode defaults to an empty string.
            var json = JsonConvert.SerializeObject(new CAllFoldersByParentFolderIdListRq<string, string>(string.Join(",", parent_folder_id_list), mode));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetAllFoldersByParentFolderIdListJson", jsonData: json);
        }

        public async Task<dynamic> GetAllAncestorFoldersByFolderId(long folder_id, bool include_sys_folder = false)
        {
            // include_sys_folder defaults to false and is passed through as given.
            var json = JsonConvert.SerializeObject(new CGetAllAncestorFoldersRq<long, bool>(folder_id, include_sys_folder));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetAllAncestorFoldersByFolderIdJson", jsonData: json);
        }
        public async Task<dynamic> SearchFiles(dynamic searchCriteria, int sortorder, bool asc, int pageset_no, int page_reccount, bool cache_renew = false)
        {
            // Archive inclusion is always sent as true; callers cannot turn it off through this
            // method.
            bool arch_on = true;
            var json = JsonConvert.SerializeObject(new CFileSearchRq<dynamic, bool, int, bool, int, int>(searchCriteria, arch_on, sortorder, asc, pageset_no, page_reccount));
            // Search results are cached with a duration of 10, and cache_renew forces a fresh
            // query.
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "SearchFilesJson", jsonData: json, cacheDuration: 10, cache_renew: cache_renew);
        }

        #region FileFolder Operation

        public async Task<dynamic> MoveFolderAndFile(List<long> file_ids, List<long> folder_ids, long move_to_folder_id)
        {
            // Files and folders move together in one request to a single target folder.
            var json = JsonConvert.SerializeObject(new CMoveFolderAndFileRq<List<long>, List<long>, long>(file_ids, folder_ids, move_to_folder_id));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "MoveFolderAndFileJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> CopyFile(long file_id, string file_name, long copy_to_folder_id, string copy_from_token = "", string account_key = "")
        {
            // copy_from_token goes in the body, while account_key is not serialized and is given
            // to GetDataFromValnoDorAPI as a separate argument.
            var json = JsonConvert.SerializeObject(new CCopyFileRq<long, string, long, string>(file_id, file_name, copy_to_folder_id, copy_from_token));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "CopyFileJson", jsonData: json, cacheEnabled: false, account_key: account_key);
        }

        public async Task<dynamic> MarkCopiedToMyStorage(long file_id)
        {
            // Takes a single file id, and caching is off because the call changes state.
            var json = JsonConvert.SerializeObject(new CMarkCopiedRq<long>(file_id));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "MarkCopiedToMyStorageJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> RenameFolder(string new_folder_name, long parent_folder_id, long folder_id)
        {
            // Folder and file renames each send the new name with the parent folder id and the
            // item id.
            var json = JsonConvert.SerializeObject(new CRenameFolderRq<string, long, long>(new_folder_name, parent_folder_id, folder_id));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "RenameFolderJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> RenameFile(string new_file_name, long parent_folder_id, long file_id)
        {
            var json = JsonConvert.SerializeObject(new CRenameFileRq<string, long, long>(new_file_name, parent_folder_id, file_id));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "RenameFileJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> RemoveFolder(List<long> folder_ids)
        {
            // Remove, permanent remove and recover use the same id-list request per item type and
            // differ only in the endpoint. The body shape therefore cannot tell the operations
            // apart; the endpoint name does.
            var json = JsonConvert.SerializeObject(new CRmFolderRq<List<long>>(folder_ids));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "RemoveFolderJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> RemoveFile(List<long> file_ids)
        {
            var json = JsonConvert.SerializeObject(new CRmFileRq<List<long>>(file_ids));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "RemoveFileJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> PermanentRemoveFolder(List<long> folder_ids)
        {
            var json = JsonConvert.SerializeObject(new CRmFolderRq<List<long>>(folder_ids));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "PermanentRemoveFolderJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> PermanentRemoveFile(List<long> file_ids)
        {
            var json = JsonConvert.SerializeObject(new CRmFileRq<List<long>>(file_ids));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "PermanentRemoveFileJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> RecoverFolder(List<long> folder_ids)
        {
            var json = JsonConvert.SerializeObject(new CRmFolderRq<List<long>>(folder_ids));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "RecoverFolderJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> RecoverFile(List<long> file_ids)
        {
            var json = JsonConvert.SerializeObject(new CRmFileRq<List<long>>(file_ids));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "RecoverFileJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> ShareFolderToPublic(long folder_id, bool share_external, string share_password)
        {
            // share_password is sent as given with the external-share flag; folders and files use
            // different request types.
            var json = JsonConvert.SerializeObject(new CShareExternalRq<long, bool, string>(folder_id, share_external, share_password));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "ShareFolderExternalJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> ShareFileToPublic(long file_id, bool share_external, string share_password)
        {
            var json = JsonConvert.SerializeObject(new CShareFileExternalRq<long, bool, string>(file_id, share_external, share_password));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "ShareFileExternalJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> GetShareLink(long id, int filetype = 0)
        {
            // filetype defaults to 0 and is sent with the id.
            var json = JsonConvert.SerializeObject(new COnetimeShareRq<long, int>(id, filetype));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetShareLinkJson", jsonData: json);
        }

        #endregion FileFolder Operation

        #region File Search Key

        public async Task<dynamic> GetSearchKeyList(bool get_lov = false, bool get_empty_group = false, bool cache_enabled = true, int cache_duration = 5)
        {
            // Flags become "1" or "0" strings in the filter. For example, get_lov true and
            // get_empty_group false produce ["1"], ["1"], ["0"].
            string json_kc = JsonConvert.SerializeObject(new CKeyConditions<List<string>, List<string>, List<string>>(new List<string>() { "1" }, new List<string>() { get_lov ? "1" : "0" }, new List<string>() { get_empty_group ? "1" : "0" }));
            var json = JsonConvert.SerializeObject(new WCF2Request<string>(json_kc));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetSearchKeysDsJson", jsonData: json, cacheEnabled: cache_enabled, cacheDuration: cache_duration);
        }

        public async Task<dynamic> GetFileSearchKeyIndexList(List<long> file_ids, bool cache_renew = false)
        {
            // Reuses CRmFileRq purely as an id-list body; this is a read with default caching and
            // an optional renew.
            var json = JsonConvert.SerializeObject(new CRmFileRq<List<long>>(file_ids));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetSearchKeyIndexDsJson", jsonData: json, cache_renew: cache_renew);
        }

        public async Task<dynamic> UpdateFileSearchKeyIndex(List<long> file_ids, List<dynamic> search_key_index)
        {
            // Sends the file ids together with the full list of key-index entries to apply to
            // them.
            var json = JsonConvert.SerializeObject(new CUpdateFileKeyIndexListRq<List<long>, List<dynamic>>(file_ids, search_key_index));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "UpdSearchKeyIndexJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> GetSearchKeywordsMatrix(dynamic matrix_criteria, bool cache_renew = false)
        {
            // The criteria object is wrapped unchanged, and the result is cached by default unless
            // cache_renew is set.
            var json = JsonConvert.SerializeObject(new CGetKeywordsMatrixRq<dynamic>(matrix_criteria));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetSearchKeywordsMatrixJson", jsonData: json, cache_renew: cache_renew);
        }

        public async Task<dynamic> UpdateSearchKeywordsMatrix(List<dynamic> matrix_elements, string matrix_pass)
        {
            // matrix_pass is sent in the body alongside the matrix elements.
            var json = JsonConvert.SerializeObject(new CUpdateKeywordsMatrixRq<List<dynamic>, string>(matrix_elements, matrix_pass));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "UpdateSearchKeywordsMatrixJson", jsonData: json, cacheEnabled: false);
        }
        #endregion File Search Key

        #region Archiving
        public async Task<dynamic> SetArchOnFile(List<long> file_ids, bool arch_on)
        {
            // Sets one archive flag for every listed file in a single request.
            string json = JsonConvert.SerializeObject(new CSetArchOnFileRq<List<long>, bool>(file_ids, arch_on));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "SetArchOnFileJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> GetArchFileList(long file_id)
        {
            // Reuses CMarkCopiedRq as a single-id body. Although this only reads, caching is
            // turned off, so each call asks the service again.
            string json = JsonConvert.SerializeObject(new CMarkCopiedRq<long>(file_id));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetArchFilesDsJson", jsonData: json, cacheEnabled: false);
        }

        public async Task<dynamic> RestoreArchFile(long file_id, long arch_file_id)
        {
            // Restore and remove both send the live file id with the archived copy's id and differ
            // only in the endpoint.
            string json = JsonConvert.SerializeObject(new CArchFileActionRq<long, long>(file_id, arch_file_id));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "RestoreArchFileJson", jsonData: json, cacheEnabled: false);
        }
        public async Task<dynamic> RemoveArchFile(long file_id, long arch_file_id)
        {
            string json = JsonConvert.SerializeObject(new CArchFileActionRq<long, long>(file_id, arch_file_id));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "RemoveArchFileJson", jsonData: json, cacheEnabled: false);
        }
        #endregion Archiving

        #region Photo

        public async Task<dynamic> GetPhotoClassList()
        {
            var rq = new CEmptyRq();
            string json = JsonConvert.SerializeObject(rq);
            // Uses the largest cache duration in this file, 86400, compared with 60 for the other
            // photo calls.
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetPhotoClassListJson", jsonData: json, cacheEnabled: true, cacheDuration: 86400);
        }

        public async Task<dynamic> ListPhotoSearchHint(List<long> group_ids, bool cache_renew = false)
        {
            // Hint and photo listings send the same group-id request to different endpoints, each
            // cached with a duration of 60.
            string json = JsonConvert.SerializeObject(new CPhotoListRq<List<long>>(group_ids));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "ListPhotoSearchHintJson", jsonData: json, cacheEnabled: true, cacheDuration: 60, cache_renew: cache_renew);
        }

        public async Task<dynamic> ListPhoto(List<long> group_ids, bool cache_renew = false)
        {
            string json = JsonConvert.SerializeObject(new CPhotoListRq<List<long>>(group_ids));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "ListPhotoJson", jsonData: json, cacheEnabled: true, cacheDuration: 60, cache_renew: cache_renew);
        }

        public async Task<dynamic> SearchPhoto(dynamic search_criteria, int pageset_no, int page_reccount, bool cache_renew = false)
        {
            // Search criteria pass through unchanged with paging values, cached like the other
            // photo calls.
            string json = JsonConvert.SerializeObject(new CPhotoSearchRq<dynamic, int, int>(search_criteria, pageset_no, page_reccount));
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "SearchPhotoJson", jsonData: json, cacheEnabled: true, cacheDuration: 60, cache_renew: cache_renew);
        }
        #endregion Photo
        #endregion FileAndFolder
    }
}
