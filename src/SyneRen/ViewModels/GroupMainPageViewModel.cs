using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using SyneRen.Models;
using SyneRen.Services.Settings;
using SyneRen.Services;
using System.Runtime.Serialization.Json;
using SyneRen.Models.WebsocketMsg;
using SyneRen.Services.WebSockets;
using Prism.Navigation.Xaml;
using System.Net.NetworkInformation;
using Prism.Services;
using static SyneRen.Common.ProcessMsgText;
using SyneRen.Resources;
using SyneRen.Models.WebsocketMsg.ContactActionMsg;
using SyneRen.Behaviors;
using SyneRen.Services.Camera;
using SyneRen.Common;
using SyneRen.ViewModels.Menus;
using ParseText;
using Plugin.AudioRecorder;
using SyneRen.Services.Upgrade;
using SyneRen.Services.Audio;
using Plugin.LocalNotifications;
using SyneRen.Plugin.Messages;
using SyneRen.Plugin.Messages.Core;
using Forms9Patch;
using SyneRen.Helpers;
using Microsoft.AppCenter.Analytics;
using AutoMapper;
using SyneRen.Microphone;
using SyneRen.Models.auth;
using SyneRen.Services.Emails;
using SyneRen.ViewModels.ImageDownloadViewModels;
using SyneRen.ViewModels.MyViewsModels;
using http_client = SyneRen.Services.RestServices.HttpServices.http_client;
using SyneRen.Services.RestServices.ResponseMsg;
using SyneRen.Models.MyServers;
using SyneRen.Models.Notepads;

namespace SyneRen.ViewModels
{
    public partial class GroupMainPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        /// <summary>
        /// Applies a rename notice only to the open group (GroupID match); notices for other groups
        /// or with any other EventTrigger are ignored. group is dynamic, so member names resolve at
        /// run time and a missing member throws.
        /// </summary>
        void RenameChatGroup(dynamic group)
        {
            // From group details, a plain group gets its shown and stored name changed, while a
            // conference-linked group only gets its quick-chat name.
            if (group.EventTrigger == "group_detail")
            {
                if (group.GroupID == GroupID && !Group.Target.IsConnectedConference)
                {
                    GroupName = group.GroupName;
                    Group.GroupName = group.GroupName;
                    return;
                }
                if (group.GroupID == GroupID && Group.Target.IsConnectedConference)
                {
                    // GroupName (the title) stays unchanged here.
                    Group.QuickChatGroupName = group.GroupName;
                    return;
                }
            }
            else if (group.EventTrigger == "conference_management")
            {
                // From conference management, only a conference-linked group is renamed, updating
                // both the title and Group.GroupName.
                if (group.GroupID == GroupID && Group.Target.IsConnectedConference)
                {
                    GroupName = group.GroupName;
                    Group.GroupName = group.GroupName;
                }
            }
        }
    }
}
