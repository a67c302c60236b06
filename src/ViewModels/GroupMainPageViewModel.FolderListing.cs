/*
 * Prepares the group page whenever it is navigated to and loads the folder listing it shows.
 * Returning by back navigation only refreshes the current folder. A fresh arrival resolves the
 * group from the parameters, sets name, icon and role flags by target type, then opens either a
 * viewed document's parent folder or the group root. GetFolderAndFileList may show a cached
 * listing before the API one, and both go through UpdateItemList, which ignores a listing for any
 * folder other than CurrentFolderID. Pending forwarded file messages then switch the page into
 * receiving mode.
 */
using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.Views;
using Newtonsoft.Json;
using Plugin.Multilingual;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
    public partial class GroupMainPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;
            IsNavigatedTo = true;
            // A back navigation keeps the folder already open and passes is_back_navigation so the
            // visible items are not cleared before the refresh.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                if (Group != null && !Group.IsSearchPermitted)
                {
                    _eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(true);
                }
                await GetFolderAndFileList(CurrentFolderID, parent_folder_id, false, true);
                return;
            }
            // A full ChatGroup parameter is used as is, while a bare GroupID needs GetChatGroup to
            // fetch the group first.
            if (parameters.ContainsKey("ChatGroup"))
            {
                Group = parameters.GetValue<ChatGroup>("ChatGroup");
                GroupID = Group.GroupID;
                GroupUnreadNum = Group.UnreadNum;
            }
            else if (parameters.ContainsKey("GroupID"))
            {
                GroupID = parameters.GetValue<long>("GroupID");
                await GetChatGroup();
            }
            if (Group != null && !Group.IsSearchPermitted)
            {
                _eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(true);
            }



            await Task.Delay(10);
            // Contacts take name and icon from the contact user and count only the owner as
            // owner-or-admin; connected conferences and plain groups also count admins.
            if (Group.Target.IsContact)
            {
                GroupName = Group.Target.ContactUserName;
                IsOwner = Group.IsOwner;
                IsOwnerOrAdmin = Group.IsOwner;
                GroupIconImageSource = Common.GetCompanyUserImageSource(Group.Target.ContactUserID.ToString(), Group.Target.ContactIconFilename);
            }
            else if (Group.Target.IsConnectedConference)
            {
                GroupName = Group.Target.ConferenceName;
                IsOwner = Group.IsOwner;
                IsOwnerOrAdmin = Group.IsOwner || Group.IsAdmin;
                GroupIconImageSource = Common.GetChatGroupImageSource(Group.Target.ConferenceUserID.ToString(), Group.Target.ConferenceIconFilename);
            }
            else
            {
                GroupName = Group.GroupName;
                IsOwner = Group.IsOwner;
                IsOwnerOrAdmin = Group.IsOwner || Group.IsAdmin;
                GroupIconImageSource = Common.GetChatGroupImageSource(Group.OwnerUserID.ToString(), Group.IconFileName);
            }

            if (Group.Target.IsConference)
            {
                await GetConferenceDomainAllList(Group.Target.ConferenceID);
            }

            // Opening from a document starts in that document's parent folder and records its name
            // in folder_names, keyed by folder ID, for later display.
            if (parameters.ContainsKey("ViewingDocument"))
            {
                viewing_document = parameters.GetValue<Document>("ViewingDocument");
                IsTargetDocLinkFolder = viewing_document.IsTargetDocLink;
                CurrentFolderID = viewing_document.ParentFolderID;
                folder_names[viewing_document.ParentFolderID] = viewing_document.FolderName;
                await GetChatGroupAncestor();
                await GetFolderAndFileList(CurrentFolderID, parent_folder_id, false);
            }
            else
            {
                // The root view starts with an empty folder stack, uses the group ID as the root
                // folder ID, passes 0 as its parent and asks for cached data first.
                parent_folder_stack = new Stack<long>();
                CurrentFolderID = GroupID;
                folder_names[GroupID] = GroupName;
                await GetFolderAndFileList(GroupID, 0, true);
            }


            // Only forwarded messages with a positive FileID count; with three of them the text
            // names "3" items through ItemsSelected, and with one it names that file.
            var fms = Common.ForwardMessageList.Where(x => x.FileID > 0);
            if (fms.Count() > 0)
            {
                IsReceivingForward = true;
                if (fms.Count() > 1)
                {
                    ReceivingForwardDocumentMessage = string.Format(AppResources.ForwardingDocumentMessage, string.Format(AppResources.ItemsSelected, fms.Count()));
                }
                else
                {
                    ReceivingForwardDocumentMessage = string.Format(AppResources.ForwardingDocumentMessage, fms.First().FileName);
                }

            }
        }

        /// <summary>
        /// When load_cache_first is set, a cached listing is drawn first and is_back_navigation is
        /// then forced true, so the API listing that follows replaces the data without clearing
        /// Items. A failing cache read is swallowed and the API is still called. A null API folder
        /// or file list logs the user out, other exceptions go to the shared handler, and IsLoading
        /// is reset in every case.
        /// </summary>
        private async Task GetFolderAndFileList(long id, long parent_folder_id = 0, bool load_cache_first = false, bool is_back_navigation = false)
        {
            try
            {
                dynamic folder_list_data_src, file_list_data_src;
                if (load_cache_first)
                {
                    try
                    {
                        // Both the cache and the API calls fetch page 1 with up to 1000 entries in
                        // the current sort order.
                        folder_list_data_src = await cache_service.GetFolderList(id, this.SortBy, this.SortAsc, 1, 1000);
                        file_list_data_src = await cache_service.GetFileList(id, this.SortBy, this.SortAsc, 1, 1000);
                        if (folder_list_data_src != null && file_list_data_src != null)
                        {
                            UpdateItemList(id, folder_list_data_src, file_list_data_src, is_back_navigation);
                            is_back_navigation = true;
                        }
                    }
                    catch (Exception ex)
                    { }
                }
                folder_list_data_src = await api_service.GetFolderList(id, this.SortBy, this.SortAsc, 1, 1000);
                file_list_data_src = await api_service.GetFileList(id, this.SortBy, this.SortAsc, 1, 1000);
                if (folder_list_data_src != null && file_list_data_src != null)
                {
                    UpdateItemList(id, folder_list_data_src, file_list_data_src, is_back_navigation);
                    return;
                }
                Common.Logout(_navigationService, "");
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void UpdateItemList(long id, string folder_list_data_src, string file_list_data_src, bool is_back_navigation = false)
        {
            IsLoading = false;
            // Each response is expected to hold its rows under Result then Table, as a list of
            // column-to-value dictionaries.
            var folder_data = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(folder_list_data_src);
            var file_data = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(file_list_data_src);
            // A response for a folder the user has already left must not replace the lists or
            // redraw the visible items.
            if (id != CurrentFolderID)
            {
                return;
            }
            folder_list = folder_data["Result"]["Table"];
            file_list = file_data["Result"]["Table"];

            // Without a back-navigation refresh the old items are removed, so ApplyFilter rebuilds
            // the view from the new lists alone.
            if (!is_back_navigation)
            {
                Items.Clear();
            }
            ApplyFilter();
            CanNavigate = true;
            return;
        }

    }
}
