/*
 * Implements the file actions and navigation lifecycle of the search result page's view model.
 * Most actions share one pattern: check CanNavigate, set it false, build NavigationParameters,
 * then navigate. OnNavigatedTo sets CanNavigate back to true when the page is shown again, and
 * branches that end without navigating restore it themselves. The actions read shared selection
 * state (selected_file_ids, _selected_items, SelectedItems, filtered_file_ids) and the search
 * state (SearchCriteria, GroupContactFilter). When the page is navigated to, it re-runs SearchFile
 * depending on the navigation mode and the parameters it receives.
 */
using Newtonsoft.Json;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using Xamarin.Essentials;

namespace ChatPointX.ViewModels
{
    public partial class SearchDocumentResultPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        #region Command Action
        /// <summary>
        /// Always hides the action list, but clears the selection only when selection mode is
        /// already off. Both selection collections are cleared together so the id set and the item
        /// set stay in step.
        /// </summary>
        public void CancelSelectionModeAction()
        {
            ShowActionList = false;
            if (!IsSelectionMode)
            {
                selected_file_ids.Clear();
                _selected_items.Clear();
            }
        }

        /// <summary>
        /// Opens FileVersionPage for one document and passes along its write permission.
        /// </summary>
        private async void ManageVersionControl(Document s)
        {
            if (CanNavigate)
            {
                // Clearing CanNavigate before the await stops a second tap from starting a
                // parallel navigation; OnNavigatedTo re-enables it.
                CanNavigate = false;
                NavigationParameters link_param = new NavigationParameters();
                link_param.Add("Document", s);
                link_param.Add("IsWritePermitted", s.IsWritePermitted);
                await _navigationService.NavigateAsync(new Uri("FileVersionPage", UriKind.Relative), link_param);
            }
        }

        /// <summary>
        /// Applies SetArchOnFile with true to every id currently in selected_file_ids; the Off
        /// variant below passes false.
        /// </summary>
        private async void SetVersionControlOn()
        {
            await SetArchOnFile(selected_file_ids, true);
        }

        private async void SetVersionControlOff()
        {
            await SetArchOnFile(selected_file_ids, false);
        }

        /// <summary>
        /// Loads the ancestor folder chain of the document's parent folder and opens GroupMainPage
        /// for the group it finds, with the document as ViewingDocument.
        /// </summary>
        private async void ViewInFolder(Document s)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                // 讀取目錄樹
                var dataStr = await api_service.GetAllAncestorFoldersByFolderId(s.ParentFolderID);
                if (dataStr != null)
                {
                    Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>> folder_data = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(dataStr);
                    // The group id is the "id" of the last row in Result.Table; with three rows,
                    // for example, row index 2 is read.
                    long group_id = Convert.ToInt64(folder_data["Result"]["Table"][folder_data["Result"]["Table"].Count - 1]["id"]);

                    NavigationParameters navParam = new NavigationParameters();
                    navParam.Add("ViewingDocument", s);
                    await _navigationService.NavigateAsync(new Uri($"GroupMainPage?GroupID={group_id}", UriKind.Relative), navParam);
                }
                else
                {
                    // No navigation happened, so OnNavigatedTo will not run to re-enable actions;
                    // this line does it instead.
                    CanNavigate = true;
                }

            }
        }
        /// <summary>
        /// A doc link whose target is disconnected is shared straight from its local file path. Any
        /// other document starts a download whose state object is tagged "Share", provided no
        /// download is already showing progress.
        /// </summary>
        private async void ShareFile(Document s)
        {
            try
            {
                if (s.IsTargetDocLink && s.Target.IsDisconnected)
                {
                    string filepath = _downloadService.GetLocalFilePath(s.MasterHost, s.MasterID, s.Name);
                    await Xamarin.Essentials.Share.RequestAsync(new ShareFileRequest
                    {
                        Title = AppResources.ShareFromChatPoint,
                        File = new ShareFile(filepath),
                    });
                }
                else if (!s.ShowProgressBar)
                {
                    // Setting ShowProgressBar before starting the download makes a repeated tap
                    // fall through both branches and do nothing.
                    s.ShowProgressBar = true;
                    var param = "Share";

                    // A positive MasterID selects the overload that takes MasterHost and the token
                    // and downloads by MasterID; otherwise the document's own ID is used.
                    if (s.MasterID > 0)
                    {
                        _downloadService.DownloadFile(s.MasterHost, Settings.Token, s.MasterID, s.Name, Convert.ToInt64(s.FileSize), new { type = param, document = s }, true);
                    }
                    else
                    {
                        _downloadService.DownloadFile(s.ID, s.Name, Convert.ToInt64(s.FileSize), new { type = param, document = s }, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }
        /// <summary>
        /// Forwards within the current account by delegating with is_forwarding_to_other_accounts
        /// set to false.
        /// </summary>
        private void ForwardFile(List<Selectable<Document>> slist)
        {
            ForwardFile(slist, false);
        }

        /// <summary>
        /// Appends one ForwardMessage per selected document to the shared
        /// Common.ForwardMessageList, adding to whatever the list already holds. It then navigates
        /// either to the account directory or to the AllGroups tab.
        /// </summary>
        private async void ForwardFile(List<Selectable<Document>> slist, bool is_forwarding_to_other_accounts)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                // Add select items to forward message list.
                foreach (var s in slist)
                {
                    var document = s.Data;
                    ForwardMessage fw_message = new ForwardMessage(document, document.ParentFolderID);
                    Helpers.Common.ForwardMessageList.Add(fw_message);
                }
                if (is_forwarding_to_other_accounts)
                {
                    await _navigationService.NavigateAsync(new Uri($"AccountDirectoryPage", UriKind.Relative));
                }
                else
                {
                    await _navigationService.NavigateAsync(new Uri($"CustomTabbedPage?selectedTab=AllGroups", UriKind.Relative));
                }
            }
        }

        /// <summary>
        /// Contact targets (contact_in, contact_out) and conference doc links are sent to
        /// ViewInFolder, which applies its own CanNavigate guard. Every other document opens
        /// ChatRoomPro as a "doc" chat whose ChatID is the document ID.
        /// </summary>
        private async void GoChat(Selectable<Document> ss)
        {
            var s = ss.Data;
            if (s.Target.TargetType == "contact_in" || s.Target.TargetType == "contact_out" || (s.Target.TargetType == "conference" && s.IsTargetDocLink))
            {
                ViewInFolder(s);
            }
            else
            {
                if (CanNavigate)
                {
                    CanNavigate = false;
                    var navParam = new NavigationParameters();
                    // An ExpandoObject carries the chat room fields as dynamic members under the
                    // single ChatRoomInfo parameter.
                    dynamic chatroom_info = new ExpandoObject();
                    chatroom_info.ChatRoomName = s.Name;
                    chatroom_info.Type = "doc";
                    chatroom_info.ChatID = s.ID;
                    chatroom_info.FolderID = s.ParentFolderID;
                    chatroom_info.IsDownloadable = true;
                    chatroom_info.FileType = s.FileType;
                    chatroom_info.FolderUserID = s.FolderUserID;
                    chatroom_info.PhysicalFileName = s.PhysicalFileName;
                    chatroom_info.ContactTarget = s.Target;
                    navParam.Add("ChatRoomInfo", chatroom_info);
                    await _navigationService.NavigateAsync(new Uri("ChatRoomPro", UriKind.Relative), navParam);

                }
            }
        }

        /// <summary>
        /// With an item, only that document's ID is passed. Without one, all selected_file_ids are
        /// passed.
        /// </summary>
        private async void GoToFileKey(Selectable<Document> ss = null)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                var group = new ChatGroup();
                NavigationParameters link_param = new NavigationParameters();
                if (ss != null)
                {
                    var s = ss.Data;
                    group.GroupID = s.GroupID;
                    group.GroupName = s.GroupName;
                    group.IsSearchPermitted = true;
                    group.IsWritePermitted = s.IsWritePermitted;
                    link_param.Add("IDs", new List<long>() { s.ID });
                    link_param.Add("Group", group);
                    link_param.Add("IsWritePermitted", s.IsWritePermitted);
                }
                else if (SelectedItems.Count > 0 && selected_file_ids.Count > 0)
                {
                    var s = SelectedItems[0].Data;
                    group.GroupID = s.GroupID;
                    group.GroupName = s.GroupName;
                    group.IsSearchPermitted = true;
                    group.IsWritePermitted = s.IsWritePermitted;
                    var IsWritePermitted = s.IsWritePermitted;
                    link_param.Add("IDs", selected_file_ids.ToList());
                    link_param.Add("Group", group);
                    link_param.Add("IsWritePermitted", IsWritePermitted);
                }
                else
                {
                    // Neither an item nor a selection is available, so the guard is released and
                    // no navigation takes place.
                    CanNavigate = true;
                    return;
                }

                await _navigationService.NavigateAsync(new Uri($"FileKeyPage", UriKind.Relative), link_param);
            }
        }

        /// <summary>
        /// Opens PhotoAnalysisPage with the document itself as Photo, together with its write
        /// permission.
        /// </summary>
        private async void GoToPhotoAnalysis(Selectable<Document> ss = null)
        {
            var s = ss.Data;
            if (CanNavigate)
            {
                CanNavigate = false;
                NavigationParameters link_param = new NavigationParameters();
                link_param.Add("Photo", s);
                link_param.Add("IsWritePermitted", s.IsWritePermitted);
                await _navigationService.NavigateAsync(new Uri($"PhotoAnalysisPage", UriKind.Relative), link_param);
            }
        }

        /// <summary>
        /// Opens FileDetailPage for the tapped document.
        /// </summary>
        private async void GoToFileDetail(Selectable<Document> ss)
        {
            var s = ss.Data;
            if (CanNavigate)
            {
                CanNavigate = false;
                NavigationParameters link_param = new NavigationParameters();
                link_param.Add("Document", s);
                await _navigationService.NavigateAsync(new Uri($"FileDetailPage", UriKind.Relative), link_param);
            }
        }

        /// <summary>
        /// Uses the selection when at least one file is selected and otherwise every filtered
        /// result. For example, with 0 selected ids, filtered_file_ids is used.
        /// </summary>
        private void GoToKeywordsMatrix()
        {
            GoToKeywordsMatrix(selected_file_ids.Count > 0);
        }

        private async void GoToKeywordsMatrix(bool from_selection = false)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                NavigationParameters link_param = new NavigationParameters();
                if (from_selection)
                {
                    // ToList passes a new list, so later changes to the selection do not alter
                    // what the target page received.
                    link_param.Add("DocumentIDs", selected_file_ids.ToList());
                }
                else
                {
                    link_param.Add("DocumentIDs", filtered_file_ids.ToList());
                }
                await _navigationService.NavigateAsync(new Uri($"KeywordsMatrixPage", UriKind.Relative), link_param);
            }
        }

        #endregion

        #region Interface Implementation
        /// <summary>
        /// Clears IsNavigatedTo when another page takes over.
        /// </summary>
        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            IsNavigatedTo = false;
        }

        /// <summary>
        /// Always re-enables guarded actions first. On back navigation it re-searches unless the
        /// return came from the group contact filter, in which case it searches only when a
        /// confirmed filter changed the groups. On forward navigation it takes the new criteria and
        /// filter from the parameters.
        /// </summary>
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                CanNavigate = true;
                IsNavigatedTo = true;

                if (parameters.GetNavigationMode() == NavigationMode.Back)
                {
                    if (parameters.ContainsKey("BackFromGroupContactFilter"))
                    {
                        if (parameters.GetValue<bool>("BackFromGroupContactFilter") && GroupContactFilter.IsConfirmed)
                        {
                            // The groups count as changed when the counts differ or when the
                            // current ids contain one the filter lacks. For example, [1,2] against
                            // [2,1] matches and skips the search, while [1,2] against [1,3] has 2
                            // left over by Except and triggers it.
                            if (SearchCriteria.group_ids.Count != GroupContactFilter.GroupIDs.Count || SearchCriteria.group_ids.Except(GroupContactFilter.GroupIDs).ToList().Count > 0)
                            {
                                SearchCriteria.group_ids = GroupContactFilter.GroupIDs.ToList();

                                // Here SearchFile gets false, while other back navigations pass
                                // true.
                                await SearchFile(false);
                            }
                        }
                    }
                    else
                    {
                        await SearchFile(true);
                    }
                }
                else
                {
                    if (parameters.ContainsKey("SearchCriteria"))
                    {
                        SearchCriteria = parameters.GetValue<SearchCriteria>("SearchCriteria");

                        // The search runs before GroupContactFilter is read from the parameters,
                        // so it uses whatever filter the view model already held.
                        await SearchFile(false);
                    }
                    if (parameters.ContainsKey("GroupContactFilter"))
                    {
                        GroupContactFilter = parameters.GetValue<GroupContactFilter>("GroupContactFilter");
                    }

                    // The group contact filter is shown only when the criteria name no folder ids.
                    IsGroupContactFilterVisible = SearchCriteria.folder_ids.Count == 0;
                }

            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        #endregion
    }
}
