/*
 * Wraps chat, direct-contact, conference, text-template and statistics operations of a remote
 * service as async methods on the partial class ValnoDorAPIService. Each method puts its arguments
 * into an anonymous object and serializes it to a JSON string with Newtonsoft.Json. It then
 * appends an operation name to one of two shared base URI fields, wcf_filefolder_uri or
 * wcf_stat_uri, awaits GetDataFromValnoDorAPI and returns that result unchanged as object. The
 * methods keep no state of their own and need no call order. They differ only in operation name,
 * body shape and the caching and posting flags they pass on: reads mostly enable caching, and
 * writes turn it off.
 */
using ChatPointX.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ChatPointX.Services
{
    public partial class ValnoDorAPIService
    {

        /// <summary>
        /// Sends the ids as a JSON array under file_ids; a null list is serialized as null, with no
        /// local check. The call is cached with cache_hours 5, and cache_renew is forwarded so a
        /// caller can ask for renewal.
        /// </summary>
        public async Task<object> AnalyzePhoto(List<long> file_ids, bool cache_renew = false)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                file_ids = file_ids
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "AnalyzePhotoJson", allParameter, cache_enabled: true, cache_hours: 5, cache_renew: cache_renew, post_as_json: true);
        }

        /// <summary>
        /// Caching is off for this write, yet cache_hours 5 is still passed. The text is sent as
        /// given, so a null text becomes a JSON null field.
        /// </summary>
        public async Task<object> SetImageText(long file_id, string text)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                file_id = file_id,
                text = text
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "SetImageTextJson", allParameter, cache_enabled: false, cache_hours: 5, cache_renew: false, post_as_json: true);
        }

        /// <summary>
        /// The device token is the only body field. With caching off, every call, including a
        /// repeat with the same token, goes on to GetDataFromValnoDorAPI.
        /// </summary>
        public async Task<object> RegisterRemoteNotification(string registered_token)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                registered_token = registered_token
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "RegisterUserDeviceRemoteNotificationJson", allParameter, cache_enabled: false, cache_hours: 5, cache_renew: false, post_as_json: true);
        }

        /// <summary>
        /// The token and status strings are sent exactly as given; no allowed status values are
        /// checked here.
        /// </summary>
        public async Task<object> UpdateRemoteNotificationStatus(string registered_token, string status, string account_key = "")
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                registered_token = registered_token,
                status = status
            });
            // account_key is passed to GetDataFromValnoDorAPI, not placed in the JSON body. The
            // default empty string is passed as it is.
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "UpdateUserDeviceRemoteNotificationRegistrationStatusJson", allParameter, cache_enabled: false, cache_hours: 5, cache_renew: false, account_key: account_key, post_as_json: true);
        }

        /// <summary>
        /// Both bounds default to 0 and are always sent, 0 included. Caching and renewal are both
        /// left to the caller, so a paging screen can turn the cache off for one request.
        /// </summary>
        public async Task<object> GetChatMessageList(string type, long id, int maxRecord, long lower_bound_id = 0, long upper_bound_id = 0, DateTime max_date = default(DateTime), bool cache_enabled = true, bool cache_renew = false)
        {
            // Holds the body without max_date; it is replaced below when a date is supplied.
            string allParameter = JsonConvert.SerializeObject(new
            {
                type = type,
                id = id,
                maxRecord = maxRecord,
                lower_bound_id = lower_bound_id,
                upper_bound_id = upper_bound_id,
            });
            // default(DateTime) is DateTime.MinValue, so a caller passing MinValue explicitly gets
            // the same body as one who leaves the argument out: no max_date field.
            if (max_date != default(DateTime)) {
                // Re-serializes all five fields plus max_date. Convert.ToDateTime on a DateTime
                // gives back the same value, and the output of Common.ConvertToWCFDate becomes the
                // field.
                allParameter = JsonConvert.SerializeObject(new
                {
                    type = type,
                    id = id,
                    maxRecord = maxRecord,
                    lower_bound_id = lower_bound_id,
                    upper_bound_id = upper_bound_id,
                    max_date = Common.ConvertToWCFDate(Convert.ToDateTime(max_date))
                });
            }
            // post_as_json is not named here, unlike the photo and notification calls, so
            // GetDataFromValnoDorAPI's own default applies.
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetDocumentCommentsJson", allParameter, cache_enabled: cache_enabled, cache_hours: 5, cache_renew: cache_renew);
        }

        /// <summary>
        /// All seven message fields go in one body. mention_user and comment_link are plain objects
        /// serialized in whatever shape they have at run time, so the caller decides their
        /// structure. account_key goes to GetDataFromValnoDorAPI, not into the body.
        /// </summary>
        public async Task<object> AddChatMessage(long file_id, string comments, bool mark_flag, long reply_to_id, long comment_file_id, object mention_user, object comment_link, string account_key = "")
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                file_id = file_id,
                comments = comments,
                mark_flag = mark_flag,
                reply_to_id = reply_to_id,
                comment_file_id = comment_file_id,
                mention_user = mention_user,
                comment_link = comment_link
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "AddDocumentCommentsJson", allParameter, cache_enabled: false, cache_hours: 5, cache_renew: false, account_key: account_key);
        }

        /// <summary>
        /// options defaults to null and is then sent as a null options field rather than left out,
        /// under Newtonsoft's default null handling.
        /// </summary>
        public async Task<object> GetChatMessageReadStatus(long file_id, string options = null, bool cache_renew = false)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                file_id = file_id,
                options = options
            });
            // Cached with the default duration; pass cache_renew for a status newer than the cached one.
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetDocumentCommentReadStatusJson", allParameter, cache_enabled: true, cache_renew: cache_renew);
        }

        /// <summary>
        /// Only cache_enabled is named (false), so every other option takes
        /// GetDataFromValnoDorAPI's defaults.
        /// </summary>
        public async Task<object> UpdateChatMessageReadStatus(long file_id)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                file_id = file_id
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "UpdateDocumentCommentReadStatusJson", allParameter, cache_enabled: false);
        }

        /// <summary>
        /// The ids go under the key id_list, not ids. PermanentRemoveChatMessages and
        /// RecoverChatMessages build this same body.
        /// </summary>
        public async Task<object> RemoveChatMessages(long file_id, List<long> ids)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                file_id = file_id,
                id_list = ids,
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "DeleteDocumentCommentsJson", allParameter, cache_enabled: false, cache_hours: 5, cache_renew: false);
        }

        /// <summary>
        /// Same body as RemoveChatMessages; only the operation name differs, so swapping the two
        /// names changes which action the service is asked for.
        /// </summary>
        public async Task<object> PermanentRemoveChatMessages(long file_id, List<long> ids)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                file_id = file_id,
                id_list = ids,
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "PermanentDeleteDocumentCommentsJson", allParameter, cache_enabled: false, cache_hours: 5, cache_renew: false);
        }

        /// <summary>
        /// Same body again, sent to the recover operation. An empty list is sent as an empty JSON
        /// array, with no local check.
        /// </summary>
        public async Task<object> RecoverChatMessages(long file_id, List<long> ids)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                file_id = file_id,
                id_list = ids,
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "RecoverDocumentCommentsJson", allParameter, cache_enabled: false, cache_hours: 5, cache_renew: false);
        }

        /// <summary>
        /// folder_sub_type_list is first serialized into a JSON string and then embedded as that
        /// string. The service therefore gets escaped JSON text inside the body, not a nested
        /// object. With quick_chat_only true, the field holds the text of an object whose
        /// chatgroup_sub_type_list contains "1"; with false it is null.
        /// </summary>
        public async Task<object> GetUnreadChatMessageCount(List<long> folder_id_list, List<long> file_id_list, bool quick_chat_only = false)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                folder_id_list = folder_id_list,
                file_id_list = file_id_list,
                folder_sub_type_list = quick_chat_only ? JsonConvert.SerializeObject(new
                {
                    chatgroup_sub_type_list = new List<string>() { "1" }
                }) : null
            });
            // Caching is on, but the method has no cache_renew parameter, so a caller cannot ask
            // for a fresh count through it.
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetUnreadDocumentCommentCountDSJson", allParameter, cache_enabled: true);
        }

        /// <summary>
        /// active_user defaults to true and is the only body field; account_key is passed to
        /// GetDataFromValnoDorAPI separately.
        /// </summary>
        public async Task<object> GetRecentChatMessageList(bool active_user = true, string account_key = "")
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                active_user = active_user
            });
            // Every caller wants the live list (the cache-mode service reads the cache anyway):
            // without renewing, a fresh cache entry answered the 15 s poll for 5 hours.
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetRecentDocumentCommentsDSJson", allParameter, cache_enabled: true, cache_hours: 5, cache_renew: true, account_key: account_key);
        }

        /// <summary>
        /// search_criteria is embedded in whatever JSON shape its runtime object gives. The call is
        /// cached with cache_hours 20 and cache_renew fixed at false.
        /// </summary>
        public async Task<object> SearchMessages(object search_criteria, int pageset_no, int page_reccount)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                search_criteria = search_criteria,
                pageset_no = pageset_no,
                page_reccount = page_reccount
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "SearchDocumentCommentsJson", allParameter, cache_enabled: true, cache_hours: 20, cache_renew: false);
        }
        /// <summary>
        /// Paging defaults to page 1 with 1000 records. sort_order 0 and asc false are sent as
        /// given, and all five fields always appear in the body.
        /// </summary>
        public async Task<object> SearchSiteLinks(object search_criteria, int sort_order = 0, bool asc = false, int pageset_no = 1, int page_reccount = 1000)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                search_criteria = search_criteria,
                sort_order = sort_order,
                asc = asc,
                pageset_no = pageset_no,
                page_reccount = page_reccount
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "SearchSiteLinksJson", allParameter, cache_enabled: true, cache_hours: 20, cache_renew: false);
        }
        /// <summary>
        /// type is sent under the key chatgroup_sub_type; its default empty string is sent as an
        /// empty string, not null.
        /// </summary>
        public async Task<object> CreateChatGroup(string group_name, string type = "")
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                group_name = group_name,
                chatgroup_sub_type = type
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "CreateChatGroupJson", allParameter, cache_enabled: false);
        }

        /// <summary>
        /// folder_id is renamed to parent_folder_id in the body, so the key the service reads
        /// differs from the parameter name.
        /// </summary>
        public async Task<object> CreateChatGroupSubFolder(long folder_id, string folder_name)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                parent_folder_id = folder_id,
                folder_name = folder_name
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "CreateChatGroupSubFolderJson", allParameter, cache_enabled: false);
        }

        /// <summary>
        /// Sends the folder id and the new name under group_name; not cached.
        /// </summary>
        public async Task<object> RenameChatGroup(long folder_id, string group_name)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                folder_id = folder_id,
                group_name = group_name
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "RenameChatGroupJson", allParameter, cache_enabled: false);
        }

        /// <summary>
        /// The description is sent as given; a null description becomes a JSON null.
        /// </summary>
        public async Task<object> UpdateChatGroupDesc(long folder_id, string folder_desc)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                folder_id = folder_id,
                folder_desc = folder_desc
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "UpdateChatGroupDescJson", allParameter, cache_enabled: false);
        }

        /// <summary>
        /// Cached with no renew option, so a caller cannot force fresh data through this method.
        /// </summary>
        public async Task<object> GetCommonChatGroupList(long compare_to_user_id)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                compare_to_user_id = compare_to_user_id
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetCommonChatGroupsJson", allParameter, cache_enabled: true);
        }

        /// <summary>
        /// The admin target id is the only body field; the caller controls cache_renew.
        /// </summary>
        public async Task<object> GetUserChatGroupListForAdmin(long admin_target_user_id, bool cache_renew = false)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                admin_target_user_id = admin_target_user_id
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetUserChatGroupsForAdminJson", allParameter, cache_enabled: true, cache_renew: cache_renew);
        }
        /// <summary>
        /// Same body shape and caching as GetUserChatGroupListForAdmin, sent to the direct-contact
        /// operation.
        /// </summary>
        public async Task<object> GetUserDirectContactListForAdmin(long admin_target_user_id, bool cache_renew = false)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                admin_target_user_id = admin_target_user_id
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetUserDirectContactsForAdminJson", allParameter, cache_enabled: true, cache_renew: cache_renew);
        }
        /// <summary>
        /// A single supervise_privs flag is sent beside the whole folder id list, so every id in
        /// one call gets the same value.
        /// </summary>
        public async Task<object> SetChatGroupSupervisorForAdmin(List<long> folder_ids, bool supervise_privs)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                folder_ids = folder_ids, supervise_privs = supervise_privs
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "SetChatGroupSupervisorForAdminJson", allParameter, cache_enabled: false);
        }

        /// <summary>
        /// The third argument, false, is passed by position rather than by name, unlike most calls
        /// here. The whole note object goes under note, and account_key is forwarded separately.
        /// </summary>
        public async Task<object> CreateChatGroupNote(object note, string account_key = "")
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                note = note
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "CreateChatGroupNoteJson", allParameter, false, account_key: account_key);
        }

        /// <summary>
        /// Same body shape as CreateChatGroupNote; only the operation name tells create and update
        /// apart.
        /// </summary>
        public async Task<object> UpdateChatGroupNote(object note, string account_key = "")
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                note = note
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "UpdateChatGroupNoteJson", allParameter, false, account_key: account_key);
        }
        /// <summary>
        /// Reading a note also passes false by position, like the note writes, while most other
        /// reads here name cache_enabled as true.
        /// </summary>
        public async Task<object> GetChatGroupNote(long note_id, string account_key = "")
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                note_id = note_id
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetChatGroupNoteByIDJson", allParameter, false, account_key: account_key);
        }
        /// <summary>
        /// user_folder_privs is embedded as a real JSON array of whatever objects the caller
        /// supplies, unlike the settings calls below, which send their list as a string.
        /// </summary>
        public async Task<object> UpdateChatGroupMembers(long folder_id, List<object> user_folder_privs)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                folder_id = folder_id,
                user_folder_privs = user_folder_privs
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "UpdateUserFolderPrivsJson", allParameter, cache_enabled: false);
        }

        /// <summary>
        /// The member list is cached, and cache_renew is forwarded so a caller can ask for renewal
        /// after a membership change.
        /// </summary>
        public async Task<object> GetChatGroupMemberList(long folder_id, bool cache_renew = false)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                folder_id = folder_id
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetChatGroupMembersDsJson", allParameter, cache_enabled: true, cache_renew: cache_renew);
        }

        /// <summary>
        /// include_groups_without_settings defaults to false and is always sent, alongside the
        /// folder id array.
        /// </summary>
        public async Task<object> GetChatGroupSettings(List<long> folder_ids, bool include_groups_without_settings = false, bool cache_renew = false)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                folder_ids = folder_ids,
                include_groups_without_settings = include_groups_without_settings
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetChatGroupSettingsJson", allParameter, cache_enabled: true, cache_renew: cache_renew);
        }
        /// <summary>
        /// setting_list is serialized twice. The inner call turns the list into a JSON string, and
        /// the outer call embeds that string as a quoted value. Example: a list holding one object
        /// {"a":1} gives the body {"setting_list":"[{\"a\":1}]"}.
        /// </summary>
        public async Task<object> SetChatGroupSettings(List<object> setting_list)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                setting_list = JsonConvert.SerializeObject(setting_list)
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "SetChatGroupSettingsJson", allParameter, cache_enabled: false);
        }

        /// <summary>
        /// Same double encoding as SetChatGroupSettings, sent to the per-user settings operation.
        /// </summary>
        public async Task<object> SetChatGroupUserSettings(List<object> setting_list)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                setting_list = JsonConvert.SerializeObject(setting_list)
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "SetChatGroupUserSettingsJson", allParameter, cache_enabled: false);
        }
        /// <summary>
        /// The folder id is the only body field; not cached.
        /// </summary>
        public async Task<object> UnsetChatGroupIcon(long folder_id)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                folder_id = folder_id
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "UnsetChatGroupIconJson", allParameter, cache_enabled: false);
        }

        /// <summary>
        /// contact_target is embedded in its own JSON shape. CreateDirectContactInvitation and
        /// CreateConferenceInvitation build the same body.
        /// </summary>
        public async Task<object> CreateDirectContact(object contact_target)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                contact_target = contact_target
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "CreateDirectContactJson", allParameter, cache_enabled: false);
        }

        /// <summary>
        /// Sends the folder ids under folder_ids. DeleteDirectContact builds the same body, so only
        /// the operation name separates disconnecting from deleting.
        /// </summary>
        public async Task<object> DisconnectDirectContact(List<long> folder_ids)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                folder_ids = folder_ids
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "DisconnectDirectContactJson", allParameter, cache_enabled: false);
        }

        /// <summary>
        /// Same body as DisconnectDirectContact, sent to the delete operation.
        /// </summary>
        public async Task<object> DeleteDirectContact(List<long> folder_ids)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                folder_ids = folder_ids
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "DeleteDirectContactJson", allParameter, cache_enabled: false);
        }

        /// <summary>
        /// statusList is a JSON string built from three fixed one-element lists and double-encoded
        /// like the settings lists, so callers cannot change these filters. The call is cached with
        /// cache_hours 3 and posted as JSON.
        /// </summary>
        public async Task<object> GetDirectContactList(bool cache_renew = false)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                statusList = JsonConvert.SerializeObject(new
                {
                    subscriptionStatusList = new List<string>() { "1" },
                    visibilityStatusList = new List<string>() { "1" },
                    sortingOrderList = new List<string>() { "1" }
                })
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetDirectContactListJson", allParameter, cache_enabled: true, cache_hours: 3, cache_renew: cache_renew, post_as_json: true);
        }

        /// <summary>
        /// Cached with cache_hours 3 and no renew option; the target id is the only body field.
        /// </summary>
        public async Task<object> GetDirectContactByTarget(long target_contact_id)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                target_contact_id = target_contact_id
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetDirectContactByTargetJson", allParameter, cache_enabled: true, cache_hours: 3);
        }

        /// <summary>
        /// Same contact_target body as CreateDirectContact, sent to the invitation operation.
        /// </summary>
        public async Task<object> CreateDirectContactInvitation(object contact_target)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                contact_target = contact_target
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "CreateDirectContactInvitationJson", allParameter, cache_enabled: false);
        }

        /// <summary>
        /// Accept, reject and delete of direct-contact invitations all send the same invitation_ids
        /// array and differ only in operation name.
        /// </summary>
        public async Task<object> AcceptDirectContactInvitation(List<long> invitation_ids)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                invitation_ids = invitation_ids
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "AcceptDirectContactInvitationJson", allParameter, cache_enabled: false);
        }

        /// <summary>
        /// Same body as AcceptDirectContactInvitation, sent to the reject operation.
        /// </summary>
        public async Task<object> RejectDirectContactInvitation(List<long> invitation_ids)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                invitation_ids = invitation_ids
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "RejectDirectContactInvitationJson", allParameter, cache_enabled: false);
        }
        /// <summary>
        /// Same body again, sent to the delete operation.
        /// </summary>
        public async Task<object> DeleteDirectContactInvitation(List<long> invitation_ids)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                invitation_ids = invitation_ids
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "DeleteDirectContactInvitationJson", allParameter, cache_enabled: false);
        }

        /// <summary>
        /// The empty anonymous object serializes to {}, so the body is an empty JSON object, not an
        /// empty string.
        /// </summary>
        public async Task<object> GetDirectContactInvitationList(bool cache_renew = false)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetDirectContactInvitationListJson", allParameter, cache_enabled: true, cache_renew: cache_renew, post_as_json: true);
        }

        /// <summary>
        /// Sends the conference id and one representative user id; not cached.
        /// </summary>
        public async Task<object> AddConferenceParticipantDomainRepresentatives(long conference_id, long rep_user_id)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                conference_id = conference_id,
                rep_user_id = rep_user_id
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "AddConferenceParticipantDomainRepresentativesJson", allParameter, cache_enabled: false);
        }
        /// <summary>
        /// The new name goes under conference_name, alongside the id.
        /// </summary>
        public async Task<object> RenameConference(long conference_id, string conference_name)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                conference_id = conference_id,
                conference_name = conference_name
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "RenameConferenceJson", allParameter, cache_enabled: false);
        }
        /// <summary>
        /// The description is sent as given, next to the conference id.
        /// </summary>
        public async Task<object> UpdateConferenceDesc(long conference_id, string conference_desc)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                conference_id = conference_id,
                conference_desc = conference_desc
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "UpdateConferenceDescJson", allParameter, cache_enabled: false);
        }
        /// <summary>
        /// The conference id is the only body field.
        /// </summary>
        public async Task<object> UnsetConferenceIcon(long conference_id)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                conference_id = conference_id
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "UnsetConferenceIconJson", allParameter, cache_enabled: false);
        }
        /// <summary>
        /// Same single-id body as UnsetConferenceIcon and DisbandConference; only the operation
        /// name differs.
        /// </summary>
        public async Task<object> QuitConference(long conference_id)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                conference_id = conference_id
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "QuitConferenceJson", allParameter, cache_enabled: false);
        }
        /// <summary>
        /// Unlike DisbandConference, this also sends rep_user_id, so the body names a
        /// representative user as well as the conference.
        /// </summary>
        public async Task<object> DismissConference(long conference_id, long rep_user_id)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                conference_id = conference_id,
                rep_user_id = rep_user_id
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "DismissConferenceJson", allParameter, cache_enabled: false);
        }

        /// <summary>
        /// Only the conference id is sent; not cached.
        /// </summary>
        public async Task<object> DisbandConference(long conference_id)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                conference_id = conference_id
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "DisbandConferenceJson", allParameter, cache_enabled: false);
        }

        /// <summary>
        /// Cached, and cache_renew is forwarded for callers that need the current members.
        /// </summary>
        public async Task<object> GetConferenceMemberList(long conference_id, bool cache_renew = false)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                conference_id = conference_id
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetConferenceMembersJson", allParameter, cache_enabled: true, cache_renew: cache_renew);
        }
        
        /// <summary>
        /// cache_hours is given as 2 * 60, which is 120, with no renew option.
        /// </summary>
        public async Task<object> GetConferenceDomainAllList(long conference_id)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                conference_id = conference_id
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetConferenceDomainsAllJson", allParameter, cache_enabled: true, cache_hours: 2 * 60);
        }

        /// <summary>
        /// Same contact_target body as the direct-contact invitation, sent to the conference
        /// invitation operation.
        /// </summary>
        public async Task<object> CreateConferenceInvitation(object contact_target)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                contact_target = contact_target
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "CreateConferenceInvitationJson", allParameter, cache_enabled: false);
        }

        /// <summary>
        /// Accept, reject and delete of conference invitations share the invitation_ids body.
        /// </summary>
        public async Task<object> AcceptConferencetInvitation(List<long> invitation_ids)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                invitation_ids = invitation_ids
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "AcceptConferenceInvitationJson", allParameter, cache_enabled: false);
        }

        /// <summary>
        /// Same body as AcceptConferencetInvitation, sent to the reject operation.
        /// </summary>
        public async Task<object> RejectConferenceInvitation(List<long> invitation_ids)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                invitation_ids = invitation_ids
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "RejectConferenceInvitationJson", allParameter, cache_enabled: false);
        }
        /// <summary>
        /// Same body again, sent to the delete operation.
        /// </summary>
        public async Task<object> DeleteConferenceInvitation(List<long> invitation_ids)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                invitation_ids = invitation_ids
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "DeleteConferenceInvitationJson", allParameter, cache_enabled: false);
        }
        /// <summary>
        /// conference_id defaults to 0, which is sent as 0 rather than left out. The call is cached
        /// with cache_hours 5.
        /// </summary>
        public async Task<object> GetConferenceInvitationList(long conference_id = 0, bool cache_renew = false)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                conference_id = conference_id
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetConferenceInvitationListJson", allParameter, cache_enabled: true, cache_hours: 5, cache_renew: cache_renew);
        }
        /// <summary>
        /// The empty body serializes to {}. The call is cached with cache_hours 5 and posted as
        /// JSON.
        /// </summary>
        public async Task<object> GetChatTextTemplateList(bool cache_renew = false)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {

            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetChatTextTemplateJson", allParameter, cache_enabled: true, cache_hours: 5, cache_renew: cache_renew, post_as_json: true);
        }

        /// <summary>
        /// template_list is embedded directly as a JSON array, not double-encoded like the settings
        /// lists, and posted as JSON.
        /// </summary>
        public async Task<object> SetChatTextTemplates(List<object> template_list)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                template_list = template_list
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "SetChatTextTemplateJson", allParameter, cache_enabled: false, post_as_json: true);
        }

        /// <summary>
        /// The ids go under deleted_template_ids; an empty list is sent as an empty array.
        /// </summary>
        public async Task<object> DeleteChatTextTemplates(List<long> deleted_template_ids)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                deleted_template_ids = deleted_template_ids
            });
            return await GetDataFromValnoDorAPI(wcf_filefolder_uri + "DeleteChatTextTemplateJson", allParameter, cache_enabled: false, post_as_json: true);
        }

        /// <summary>
        /// Uses wcf_stat_uri rather than wcf_filefolder_uri, with an empty {} body and cache_hours
        /// 3600.
        /// </summary>
        public async Task<object> GetFrequentlyUsedGroupStat(bool cache_renew = false)
        {
            string allParameter = JsonConvert.SerializeObject(new
            {
                
            });
            return await GetDataFromValnoDorAPI(wcf_stat_uri + "GetFrequentlyUsedGroupStatJson", allParameter, cache_enabled: true, cache_hours: 3600, cache_renew: cache_renew, post_as_json: true);
        }

        /// <summary>
        /// Picks the cache_hours value from the date. It starts at 3 * 60 * 60 = 10800 and becomes
        /// 42 * 60 * 60 = 151200 only when periodicity is true and stat_date falls in a calendar
        /// month before the current local one.
        /// </summary>
        public async Task<object> GetUserStatistics(bool periodicity, DateTime stat_date, long s_user_id = 0, bool cache_renew = false)
        {
            int hour = 3 * 60 * 60;
            if (periodicity)
            {
                // Compares the year first, then the month within the same year; the day is
                // ignored. Example: if the local date is in the fifth month, a stat_date in the
                // fourth month of that year or any month of the year before gives 151200. Any day
                // of the fifth month or later stays at 10800.
                if (stat_date.Year < DateTime.Now.Year || (stat_date.Year == DateTime.Now.Year && stat_date.Month < DateTime.Now.Month))
                {
                    hour = 42 * 60 * 60;
                }
            }
            // stat_date is converted with Common.ConvertToUniversalDateTime before
            // Common.ConvertToWCFDate, while the month test above used the local clock.
            string allParameter = JsonConvert.SerializeObject(new
            {
                periodicity = periodicity,
                stat_date = Common.ConvertToWCFDate(Common.ConvertToUniversalDateTime(Convert.ToDateTime(stat_date))),
                s_user_id = s_user_id
            });
            return await GetDataFromValnoDorAPI(wcf_stat_uri + "GetUserStatisticsJson", allParameter, cache_enabled: true, cache_hours: hour, cache_renew: cache_renew, post_as_json: true);
        }

        /// <summary>
        /// Same cache_hours rule and date conversion as GetUserStatistics; s_company_id is required
        /// here and always sent.
        /// </summary>
        public async Task<object> GetDomainStatistics(bool periodicity, DateTime stat_date, long s_company_id, bool cache_renew = false)
        {
            int hour = 3 * 60 * 60;
            if (periodicity)
            {
                if (stat_date.Year < DateTime.Now.Year || (stat_date.Year == DateTime.Now.Year && stat_date.Month < DateTime.Now.Month))
                {
                    hour = 42 * 60 * 60;
                }
            }
            string allParameter = JsonConvert.SerializeObject(new
            {
                periodicity = periodicity,
                stat_date = Common.ConvertToWCFDate(Common.ConvertToUniversalDateTime(Convert.ToDateTime(stat_date))),
                s_company_id = s_company_id
            });
            return await GetDataFromValnoDorAPI(wcf_stat_uri + "GetDomainStatisticsJson", allParameter, cache_enabled: true, cache_hours: hour, cache_renew: cache_renew, post_as_json: true);
        }

        /// <summary>
        /// Same cache_hours rule and date conversion as GetUserStatistics, with group_id first in
        /// the body.
        /// </summary>
        public async Task<object> GetGroupStatistics(long group_id, bool periodicity, DateTime stat_date, bool cache_renew = false)
        {
            int hour = 3 * 60 * 60;
            if (periodicity)
            {
                if (stat_date.Year < DateTime.Now.Year || (stat_date.Year == DateTime.Now.Year && stat_date.Month < DateTime.Now.Month))
                {
                    hour = 42 * 60 * 60;
                }
            }
            string allParameter = JsonConvert.SerializeObject(new
            {
                group_id = group_id,
                periodicity = periodicity,
                stat_date = Common.ConvertToWCFDate(Common.ConvertToUniversalDateTime(Convert.ToDateTime(stat_date))),
            });
            return await GetDataFromValnoDorAPI(wcf_stat_uri + "GetGroupStatisticsJson", allParameter, cache_enabled: true, cache_hours: hour, cache_renew: cache_renew, post_as_json: true);
        }

        /// <summary>
        /// host is not put in the body; it is passed to GetDataFromValnoDorAPI as host_domain. The
        /// cache_hours rule and date conversion match the other statistics calls.
        /// </summary>
        public async Task<object> GetChatPointStatistics(string host, bool periodicity, DateTime stat_date, bool cache_renew = false)
        {
            int hour = 3 * 60 * 60;
            if (periodicity)
            {
                if (stat_date.Year < DateTime.Now.Year || (stat_date.Year == DateTime.Now.Year && stat_date.Month < DateTime.Now.Month))
                {
                    hour = 42 * 60 * 60;
                }
            }
            string allParameter = JsonConvert.SerializeObject(new
            {
                periodicity = periodicity,
                stat_date = Common.ConvertToWCFDate(Common.ConvertToUniversalDateTime(Convert.ToDateTime(stat_date)))
            });
            return await GetDataFromValnoDorAPI(wcf_stat_uri + "GetChatPointStatisticsJson", allParameter, cache_enabled: true, cache_hours: hour, cache_renew: cache_renew, post_as_json: true, host_domain: host);
        }

        /// <summary>
        /// Uses a fixed cache_hours of 60 and has no periodicity rule. The date goes through the
        /// same universal-time and WCF conversion as the other statistics calls.
        /// </summary>
        public async Task<object> GetDocumentStatistics(long file_id, DateTime stat_date, bool cache_renew = false)
        {
            int hour = 60;
            string allParameter = JsonConvert.SerializeObject(new
            {
                file_id = file_id,
                stat_date = Common.ConvertToWCFDate(Common.ConvertToUniversalDateTime(Convert.ToDateTime(stat_date))),
            });
            return await GetDataFromValnoDorAPI(wcf_stat_uri + "GetDocumentStatisticsJson", allParameter, cache_enabled: true, cache_hours: hour, cache_renew: cache_renew, post_as_json: true);
        }
    }
}
