/*
 * Applies a rename event to the open group, choosing which name fields change from the event's
 * trigger and whether the group's target is a connected conference.
 */
using Prism;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using ChatPointX.Models;
using ChatPointX.Services;
using System.Runtime.Serialization.Json;
using System.Net.NetworkInformation;
using Prism.Services;
using ChatPointX.Helpers;
using Microsoft.AppCenter.Analytics;

namespace ChatPointX.ViewModels
{
    public partial class GroupMainPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        /// <summary>
        /// Members of the dynamic argument are bound at runtime, so a missing member throws instead
        /// of failing to compile.
        /// </summary>
        void RenameChatGroup(dynamic group)
        {
            if (group.EventTrigger == "group_detail")
            {
                if (group.GroupID == GroupID && !Group.Target.IsConnectedConference)
                {
                    GroupName = group.GroupName;
                    Group.GroupName = group.GroupName;
                    return;
                }
                // A group_detail rename of a connected conference only sets QuickChatGroupName,
                // leaving GroupName as shown.
                if (group.GroupID == GroupID && Group.Target.IsConnectedConference)
                {
                    Group.QuickChatGroupName = group.GroupName;
                    return;
                }
            }
            else if (group.EventTrigger == "conference_management")
            {
                // Other triggers and other group IDs are ignored.
                if (group.GroupID == GroupID && Group.Target.IsConnectedConference)
                {
                    GroupName = group.GroupName;
                    Group.GroupName = group.GroupName;
                }
            }
        }
    }
}
