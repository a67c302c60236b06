/*
 * Works out which chat group the current room belongs to, sets the room's permission flags from
 * that group's settings, and rebuilds the member list from server result tables.
 * GetChatGroupSettings runs two passes: first against cache_service, where any failure is silently
 * ignored, then against api_service, whose results overwrite whatever the cache pass set. Each
 * pass sets GroupID, _owner_user_id, HidePastMessages, IsWritePermitted and IsSearchPermitted.
 * Every helper parses the same JSON shape, a "Result" object whose "Table" is a list of row
 * dictionaries.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Prism;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;


using ChatPointX.Services;
using ChatPointX.Helpers;
using ChatPointX.Models;
using System.Threading.Tasks;
using Plugin.Multilingual;

namespace ChatPointX.ViewModels
{
    public partial class ChatRoomProViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        async Task GetChatGroupSettings()
        {
            // Stays 0 if no ancestor data arrives, in which case settings are requested for group
            // 0.
            var group_id = 0L;
            try
            {
                // For "doc" rooms, _folderID is a folder and the group is found through its
                // ancestors; for any other Type, _folderID is used directly as the group id.
                if (Type == "doc")
                {
                    var ancestor_folders_data_src = await cache_service.GetAllAncestorFoldersByFolderId(_folderID, false);
                    if (ancestor_folders_data_src != null)
                    {
                        group_id = GetGroupID(ancestor_folders_data_src);
                    }
                }
                else
                {
                    group_id = _folderID;
                }
                GroupID = group_id;

                dynamic chatgroup_settings_data_src = await cache_service.GetChatGroupSettings(new List<long>() { group_id }, true, false);
                if (chatgroup_settings_data_src != null)
                {
                    _owner_user_id = GetGroupOwner(chatgroup_settings_data_src);
                    var groupSettings = GetChatGroupSettings(chatgroup_settings_data_src);

                    // A missing key makes the dictionary indexer throw, and the surrounding catch
                    // handles it.
                    HidePastMessages = Convert.ToBoolean(groupSettings["hide_past_messages"]);

                    var isOwner = Convert.ToInt64(Settings.UserID) == _owner_user_id;
                    var isAdmin = Convert.ToBoolean(groupSettings["admin_privs"]);
                    var isReadWriteAllowed = Convert.ToBoolean(groupSettings["write_privs"]);
                    var writePolicyLevel = Convert.ToInt32(groupSettings["write_policy_level"]);
                    // Writing is allowed only when the caller's account level reaches the group's
                    // policy level; for example, level 2 against a write_policy_level of 3 denies
                    // writing.
                    IsWritePermitted = (Common.GetMyAccountLevel(isOwner, isAdmin, isReadWriteAllowed) >= writePolicyLevel);
                    // Unlike writing, searching ignores write_policy_level; any one of the three
                    // roles is enough.
                    IsSearchPermitted = (isOwner || isAdmin || isReadWriteAllowed);
                }
            }
            catch (Exception)
            {}

            // This pass repeats the cache steps against the server, so fresh values replace cached
            // ones, and the cache pass's values remain if this one throws.
            try
            {
                if (Type == "doc")
                {
                    var ancestor_folders_data_src = await api_service.GetAllAncestorFoldersByFolderId(_folderID, false);
                    if (ancestor_folders_data_src != null)
                    {
                        group_id = GetGroupID(ancestor_folders_data_src);
                    }
                    else
                    {
                        // Execution continues after logout; group_id keeps the value found by the
                        // cache pass, or 0, and settings are still requested for it.
                        Common.Logout(_navigationService, "", false);
                    }
                }
                else
                {
                    group_id = _folderID;
                }
                GroupID = group_id;

                dynamic chatgroup_settings_data_src = await api_service.GetChatGroupSettings(new List<long>() { group_id }, true, false);
                if (chatgroup_settings_data_src != null)
                {
                    _owner_user_id = GetGroupOwner(chatgroup_settings_data_src);
                    var groupSettings = GetChatGroupSettings(chatgroup_settings_data_src);

                    HidePastMessages = Convert.ToBoolean(groupSettings["hide_past_messages"]);

                    var isOwner = Convert.ToInt64(Settings.UserID) == _owner_user_id;
                    var isAdmin = Convert.ToBoolean(groupSettings["admin_privs"]);
                    var isReadWriteAllowed = Convert.ToBoolean(groupSettings["write_privs"]);
                    var writePolicyLevel = Convert.ToInt32(groupSettings["write_policy_level"]);
                    IsWritePermitted = (Common.GetMyAccountLevel(isOwner, isAdmin, isReadWriteAllowed) >= writePolicyLevel);
                    IsSearchPermitted = (isOwner || isAdmin || isReadWriteAllowed);
                }
                else
                {
                    // Reached when the server returns no settings data, unlike the cache pass,
                    // which just skips.
                    Common.Logout(_navigationService, "", false);
                }
            }
            catch (Exception ex)
            {
                // Server-pass errors go to the shared handler with the page dialog service, not
                // silently ignored like cache-pass errors.
                Common.HandleCommonException(ex, _pageDialogService);
                return;
            }
        }

        long GetGroupID(string ancestor_folders_data_src)
        {
            var response = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, Object>>>>>(ancestor_folders_data_src);
            // The last row of the ancestor table is taken as the group; an empty table throws,
            // which the caller's catch handles.
            var dict = response["Result"]["Table"][response["Result"]["Table"].Count - 1];

            return Convert.ToInt64(dict["id"]);
        }

        long GetGroupOwner(string chatgroup_settings_data_src)
        {
            var response = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, Object>>>>>(chatgroup_settings_data_src);
            // The owner comes from the first row's user_id, the same row GetChatGroupSettings
            // returns.
            return Convert.ToInt64(response["Result"]["Table"][0]["user_id"]);
        }

        Dictionary<string, object> GetChatGroupSettings(string chatgroup_settings_data_src)
        {
            var response = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, Object>>>>>(chatgroup_settings_data_src);
            return response["Result"]["Table"][0];
        }

        void ReloadContactListInConference(string conference_member_data_src)
        {
            var response = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, Object>>>>>(conference_member_data_src);
            var rows = response["Result"]["Table"];
            var memberList = new List<GroupMember>();
            // The case-insensitive lookup lets each group's owner be added once, just before that
            // group's first member; rows with codes "A", "a", "B" give owner A, member, member,
            // owner B, member.
            var owners_by_group_code = new Dictionary<string, GroupMember>(StringComparer.OrdinalIgnoreCase);
            foreach (var row in rows)
            {
                var key = Convert.ToString(row["system_group_code"]);
                if (!owners_by_group_code.ContainsKey(key))
                {
                    var owner = new GroupMember();
                    // The owner entry is built from the folder_owner_* columns of the group's
                    // first row, not from a row of its own.
                    owner.ID = Convert.ToInt64(row["folder_owner_user_id"]);
                    owner.CompanyID = Convert.ToInt64(row["company_id"]);
                    owner.UserName = Convert.ToString(row["folder_owner_username"]);
                    owner.UserIconImageSource = Common.GetCompanyUserImageSource(Convert.ToString(row["folder_owner_user_id"]), Convert.ToString(row["folder_owner_icon_filename"]), "");
                    owner.UserType = Convert.ToString(row["company_name"]);
                    owner.Email = Convert.ToString(row["folder_owner_email"]);
                    memberList.Add(owner);

                    owners_by_group_code.Add(key, owner);
                }

                var member = new GroupMember(row);
                member.UserType = Convert.ToString(row["company_name"]);
                // Members whose ID is not positive are left out, but the synthesized owner entries
                // are always kept.
                if (member.ID > 0)
                {
                    memberList.Add(member);
                }
            }
            // ContactList is replaced with a new list rather than changed in place.
            ContactList = memberList;
        }

        void ReloadContactList(string group_owner_data_src, string group_member_data_src)
        {
            var ownerResponse = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, Object>>>>>(group_owner_data_src);
            // Only the first row of the owner table is used; it is placed at the head of the list.
            var ownerRow = ownerResponse["Result"]["Table"][0];

            var response = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, Object>>>>>(group_member_data_src);
            var rows = response["Result"]["Table"];
            var memberList = new List<GroupMember>();
            memberList.Add(new GroupMember(ownerRow));
            foreach (var row in rows)
            {
                // Member rows are added without filtering, so an owner also listed among members
                // appears twice.
                memberList.Add(new GroupMember(row));
            }
            ContactList = memberList;
        }
    }
}
