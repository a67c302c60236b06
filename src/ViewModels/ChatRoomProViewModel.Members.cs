/*
 * Fills ContactList with the members of the current chat target, picking a source by the kind of
 * target. A "contact_in" target yields a one-member list built from the target itself. A connected
 * conference whose file type is "#conf.chat#" loads from cache and then from the API. A group with
 * a positive GroupID does the same unless from_cache_only is set. A null API result on either
 * remote path logs the user out.
 */
using System;
using System.Collections.Generic;
using Prism.Commands;
using Prism;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using ChatPointX.Services;
using ChatPointX.Models;
using System.Threading.Tasks;
using ChatPointX.Helpers;
using Stormlion.ImageCropper;
using FFImageLoading;
using FFImageLoading.Transformations;
using NeoSmart.Unicode;
using Plugin.Settings;

namespace ChatPointX.ViewModels
{
    public partial class ChatRoomProViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        public async Task GetContactList(bool from_cache_only = false)
        {
            try
            {
                // data starts as an empty string and is then replaced by whatever the service
                // calls return, so its shape depends on those calls.
                dynamic data = string.Empty;
                
                if (_contact_target.TargetType == "contact_in")
                {
                    var contact_list = new List<GroupMember>();
                    contact_list.Add(new GroupMember(_contact_target));
                    ContactList = contact_list;
                    return;
                }

                if (_contact_target.IsConnectedConference && _file_type == "#conf.chat#")
                {
                    // Cache errors are swallowed so that a failed cache read still falls through
                    // to the API fetch below.
                    try
                    {
                        data = await cache_service.GetConferenceMemberList(ContactTarget.ConferenceID);
                        if (data != null)
                        {
                            ReloadContactListInConference(data);
                        }
                    }
                    catch { }

                    // A non-null API result replaces the list shown from cache; a null result is
                    // treated as a lost session and leads to Common.Logout.
                    data = await api_service.GetConferenceMemberList(ContactTarget.ConferenceID);
                    if (data != null)
                    {
                        ReloadContactListInConference(data);
                        return;
                    }
                    else
                    {
                        Common.Logout(_navigationService);
                        return;
                    }
                }

                if (GroupID > 0)
                {
                    var group_owner_data_src = await cache_service.GetCompanyUser(_owner_user_id);
                    data =  await cache_service.GetChatGroupMemberList(GroupID);
                    // Both the owner record and the member list must be present before the list is
                    // rebuilt.
                    if (group_owner_data_src != null && data != null)
                    {
                        ReloadContactList(group_owner_data_src, data);
                    }
                }

                // When from_cache_only is set, only the cached group list is shown; the contact
                // and conference paths have already returned by this point.
                if (from_cache_only) return;

                if (GroupID > 0)
                {
                    var group_owner_data_src = await api_service.GetCompanyUser(_owner_user_id);
                    data = await api_service.GetChatGroupMemberList(GroupID);
                    if (group_owner_data_src != null && data != null)
                    {
                        ReloadContactList(group_owner_data_src, data);
                    }
                    else
                    {
                        Common.Logout(_navigationService);
                    }

                }
            }
            catch (Exception ex)
            {
                // Exceptions from any step outside the inner cache block end up here and are
                // reported through the page dialog service.
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }
    }
}
