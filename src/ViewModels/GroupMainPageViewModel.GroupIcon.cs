/*
 * Applies an icon-change event for the current group, picking which icon to replace from the
 * event's trigger and whether the group's target is a connected conference.
 */
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.Views;
using Prism;
using Prism.Navigation;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using System.Text.RegularExpressions;

namespace ChatPointX.ViewModels
{
    using FFImageLoading.Forms;
    using FFImageLoading.Transformations;
    using FFImageLoading.Helpers;
    using Prism.Unity;
    using Xamarin.Essentials;
    using FFImageLoading.Views;
    using ChatPointX.i18n;
    using static Helpers.Common;
    using FFImageLoading;

    public partial class GroupMainPageViewModel : Prism.Mvvm.BindableBase, INavigatedAware, Prism.IActiveAware, IDestructible
    {
        /// <summary>
        /// Because group is dynamic, EventTrigger, GroupID and IconFileName are bound at runtime,
        /// so a payload lacking them fails only when that member is read.
        /// </summary>
        private void ChangeChatGroupIcon(dynamic group)
        {
            if (group.EventTrigger == "group_detail")
            {
                // A group_detail event replaces the main icon for an ordinary group, but only the
                // quick-chat icon for a conference-connected one.
                if (GroupID == group.GroupID && !Group.Target.IsConnectedConference)
                {
                    Group.IconFileName = group.IconFileName;
                    // The image source is rebuilt from the owner ID and the new file name.
                    GroupIconImageSource = GetChatGroupImageSource(Group.OwnerUserID.ToString(), Group.IconFileName);
                }
                else if (GroupID == group.GroupID && Group.Target.IsConnectedConference)
                {
                    Group.QuickChatIconFileName = group.IconFileName;
                    Group.QuickChatImageSource = GetChatGroupImageSource(Group.OwnerUserID.ToString(), Group.QuickChatIconFileName);
                }
            }
            else if (group.EventTrigger == "conference_management")
            {
                // A conference_management event touches only conference-connected groups; other
                // triggers and other group IDs are ignored.
                if (GroupID == group.GroupID && Group.Target.IsConnectedConference)
                {
                    Group.IconFileName = group.IconFileName;
                    GroupIconImageSource = GetChatGroupImageSource(Group.OwnerUserID.ToString(), Group.IconFileName);
                }
            }
        }
    }
}
