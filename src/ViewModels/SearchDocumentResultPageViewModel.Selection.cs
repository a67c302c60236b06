/*
 * Provides the search-result page's item actions: sorting, opening notes, downloading, sharing,
 * and multi-select with a context action sheet. Taps go through Select, which either toggles an
 * item's selection or opens it with GoChat. DownloadFile starts a download on _downloadService and
 * marks the document as busy. The two download handlers then update that same Document's progress
 * and clear it when the download finishes. ListFileAction and ListSelectionModeAction share the
 * selected_file_ids and _selected_items state, and build ActionList from it, gated by plan, domain
 * level, external-user and doc-link rules.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using ChatPointX;
using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
    public partial class SearchDocumentResultPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {


        async void ShowGroupContactFilter()
        {
            // Passes the current GroupContactFilter to a modal selection page so that page can
            // start from the existing filter.
            var p = new NavigationParameters { { "GroupContactFilter", GroupContactFilter } };
            await _navigationService.NavigateAsync(new Uri("CustomNavigationPage/GroupContactSelectionPage", UriKind.Relative), p, useModalNavigation:true, animated:true);
        }


        async void ListSortOption()
        {
            string[] sortOptions = new string[] {
                                                    AppResources.SortBy_Name_Asc, AppResources.SortBy_Name_Desc,
                                                    AppResources.SortBy_Size_Asc, AppResources.SortBy_Size_Desc,
                                                    AppResources.SortBy_Date_Asc, AppResources.SortBy_Date_Desc};
            // Any answer that matches none of the six labels, such as Cancel or a dismissed sheet,
            // falls through to the final else and returns without changing the sort.
            string chosen = string.Empty;
            chosen = await _pageDialogService.DisplayActionSheetAsync(AppResources.Sort, AppResources.Cancel, null, sortOptions);

            if (chosen == AppResources.SortBy_Name_Asc)
            {
                // Name options map to SortBy 2, size options to 0 and date options to 4, each
                // paired with a direction flag. For example, picking the date-descending label
                // gives SortBy 4 and SortAsc false.
                SortBy = 2;
                SortAsc = true;
            } 
            else if (chosen == AppResources.SortBy_Name_Desc)
            {
                SortBy = 2;
                SortAsc = false;
            } 
            else if (chosen == AppResources.SortBy_Size_Asc)
            {
                SortBy = 0;
                SortAsc = true;
            } 
            else if (chosen == AppResources.SortBy_Size_Desc)
            {
                SortBy = 0;
                SortAsc = false;
            } 
            else if (chosen == AppResources.SortBy_Date_Asc)
            {
                SortBy = 4;
                SortAsc = true;
            } 
            else if (chosen == AppResources.SortBy_Date_Desc)
            {
                SortBy = 4;
                SortAsc = false;
            }
            else
            {
                return;
            }

            // Once the loaded list has reached SEARCH_RESULT_LIMIT, the code clears the items and
            // the filter term and runs SearchFile(true) again instead of sorting in memory. Below
            // the limit, ApplyFilter re-sorts what is already loaded.
            if (file_list.Count >= SEARCH_RESULT_LIMIT) 
            {
                // return to search page again
                IsLoading = true;
                Items.Clear();
                FilterTerm = string.Empty;
                await SearchFile(true);
            } 
            else 
            {
                ApplyFilter();
            }
        }


        async void OpenNoteViewer(Selectable<Document> ss)
        {
            // Open Note viewer
            try
            {
                Document item = ss.Data;
                // The note page is editable only when the document grants write permission, and
                // search is always allowed from this entry point.
                var p = new NavigationParameters
                {
                    { "ID", item.ID },
                    { "IsEditable", item.IsWritePermitted },
                    { "IsSearchPermitted", true }
                };

                await _navigationService.NavigateAsync(new Uri("CustomNavigationPage/NotePage", UriKind.Relative), p, useModalNavigation:true, animated:true);
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        void DownloadFile(Selectable<Document> ss)
        {
            Document item = ss.Data;

            try
            {
                // A doc link whose target is disconnected is not downloaded again; the file is
                // opened by its master host and master ID instead.
                if (item.IsTargetDocLink && item.Target.IsDisconnected)
                {
                    _downloadService.OpenDownloadedFile(item.MasterHost, item.MasterID, item.Name);
                }
                else if (!item.ShowProgressBar)
                {
                    item.ShowProgressBar = true;
                    // Documents with a positive MasterID download from their master host with the
                    // session token. All others download by their own ID. In both cases the item
                    // itself is passed along, so the handlers below can read it back from
                    // e.ModelObject.
                    if (item.MasterID > 0)
                        _downloadService.DownloadFile(item.MasterHost, Settings.Token, item.MasterID, item.Name, Convert.ToInt64(item.FileSize), item, /*queue*/ true, /*directory*/ "");
                    else
                        _downloadService.DownloadFile(item.ID, item.Name, Convert.ToInt64(item.FileSize), item, /*queue*/ true, /*directory*/ "", "");
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        void OnFileDownloadProgressChanged(object sender, DownloadEventArgs e)
        {
            // don't do anything until page is navigated to
            if (!IsNavigatedTo)
                return;

            try
            {
                // Only the progress value is copied onto the document; any exception here is
                // swallowed so a progress event can never break the page.
                Document item = e.ModelObject;
                if (item != null)
                {
                    item.Progress = e.Progress;
                }
            }
            catch (Exception)
            {
            }

        }

        async void OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            // don't do anything until page is navigated to
            if (!IsNavigatedTo)
                return;

            // Declared outside the try so the finally block can reset whichever document was
            // found, even after an early return or an exception.
            Document item = null;

            try
            {
                // attachment
                if (e.ModelObject is Document)
                {
                    item = e.ModelObject;
                    if (e.FileSaved)
                    {
                        if (item != null)
                        {
                            item.ShowProgressBar = false;
                            item.Progress = 0.0;
                        }
                        // If no app can open the saved file, the handler returns early; the
                        // finally block still clears the progress state.
                        if (!_downloadService.LaunchApp(e.FilePath))
                            return;
                    }
                }
                else if (e.ModelObject.type == "Share")
                {
                    item = e.ModelObject.document;
                    if (e.FileSaved)
                    {
                        if (item != null)
                        {
                            item.ShowProgressBar = false;
                            item.Progress = 0.0;
                        }
                        // Launch share
                        var ShareRequest = new ShareFileRequest
                        {
                            Title = AppResources.ShareFromChatPoint,
                            File = new ShareFile(e.FilePath),
                        };
                        // Opens the platform share sheet for the saved file through
                        // Xamarin.Essentials.
                        await Share.RequestAsync(ShareRequest);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Resets the progress bar and value on every path, including failures and unsaved
                // downloads, so the item never stays stuck showing progress.
                if (item != null)
                {
                    item.ShowProgressBar = false;
                    item.Progress = 0.0;
                }
            }

        }

        void ActivateSelectionMode(Selectable<Document> ss)
        {
            // Only files can start selection mode, and the item that started it becomes the first
            // selected one.
            if (ss.Data.Type == "file")
            {
                ss.Selected = true;
                IsSelectionMode = true;
            }
        }

        public void CancelSelectionMode()
        {
            IsSelectionMode = false;
            ClearSelectedItems();
        }

        void Select(Selectable<Document> ss)
        {
            if (IsSelectionMode)
            {
                // In selection mode, folders and files toggle their Selected flag and other types
                // are ignored. Outside selection mode, a tap opens the item through GoChat
                // instead.
                if (ss.Data.Type == "folder" || ss.Data.Type == "file")
                {
                    ss.Selected = !ss.Selected;
                }
            }
            else
            {
                GoChat(ss);
            }
        }

        void ClearSelectedItems()
        {
            // The loop only ends once setting Selected to false removes the item from
            // _selected_items; nothing in this loop removes it directly.
            while (_selected_items.Count > 0 )
            {
                _selected_items[0].Selected = false;
            }
            selected_file_ids.Clear();
        }

        void ListFileAction(Selectable<Document> ss)
        {
            // Clears any previous multi-selection first, so the action sheet applies to exactly
            // this one item.
            CancelSelectionMode();

            // Both the ID list and the item list are filled here, because ListSelectionModeAction
            // checks selected_file_ids.Count but reads details from _selected_items[0].
            selected_file_ids.Add(ss.Data.ID);

            _selected_items.Add(ss);

            ListSelectionModeAction();
        }

        void ListSelectionModeAction()
        {
            // This title is overwritten with the file name when a single item is selected.
            ActionSheetName = string.Format(AppResources.ItemsSelected, SelectedItems.Count);

            ObservableCollection<object> actions = new ObservableCollection<object>();

            // Each entry is an anonymous object with Key, Value, Icon, ItemType and IsHead, so the
            // page can bind to them by property name.
            var versionControl = new { Key = AppResources.VersionControl, Value = AppResources.VersionControl, Icon = "cp_version_w.png", ItemType = "Item", IsHead = false };
            var versionControlOn = new { Key = AppResources.VersionControlOn, Value = AppResources.VersionControlOn, Icon = "cp_version_w.png", ItemType = "Item", IsHead = false };
            var versionControlOff = new { Key = AppResources.VersionControlOff, Value = AppResources.VersionControlOff, Icon = "cp_version_w.png", ItemType = "Item", IsHead = false };
            var keywordsMatrix = new { Key = AppResources.KeywordsMatrix, Value = AppResources.KeywordsMatrix, Icon = "cp_keywords_matrix_w.png", ItemType = "Item", IsHead = true };
            var search = new { Key = AppResources.SearchKey, Value = AppResources.SearchKey, Icon = "cp_key_w.png", ItemType = "Item", IsHead = false };
            var photoAnalysis = new { Key = AppResources.PhotoAnalysis, Value = AppResources.PhotoAnalysis, Icon = "cp_photo_analysis_w.png", ItemType = "Item", IsHead = false };
            var info = new { Key = AppResources.Info, Value = AppResources.Info, Icon = "cp_info_w.png", ItemType = "Item", IsHead = true };
            var view_in_folder = new { Key = AppResources.ViewInFolder, Value = AppResources.ViewInFolder, Icon = "cp_folder_w.png", ItemType = "Item", IsHead = false };
            var share = new { Key = AppResources.Share, Value = AppResources.Share, Icon = "cp_share_w.png", ItemType = "Item", IsHead = true };
            var forward = new { Key = AppResources.Forward, Value = AppResources.Forward, Icon = "cp_forward_w.png", ItemType = "Item", IsHead = false };
            var forward_accounts = new { Key = AppResources.ForwardSignedInAccounts, Value = AppResources.ForwardSignedInAccounts, Icon = "cp_forwardacc_w.png", ItemType = "Item", IsHead = false };
            var cancel_actionsheet = new { Key = AppResources.Cancel, Value = AppResources.Cancel, Icon = "cp_cancel_w.png", ItemType = "Cancel", IsHead = true };
            var separator = new { Key = string.Empty, Value = string.Empty, Icon = string.Empty, ItemType = "Separator", IsHead = false };

            // Show "VersionControl" if
            // - not target doc link
            // - plan type is not 'Free'
            // - file is downloadable
            // 05112020 Disallow target doc link both for on and off
            if (selected_file_ids.Count == 1)
            {
                // Single selection: Version Control, Keywords Matrix and Search appear only for
                // items that are not doc links, each with its own plan, domain-level or
                // external-user check.
                ActionSheetName = _selected_items[0].Data.Name;
                if (!_selected_items[0].Data.IsTargetDocLink)
                {
                    if (Settings.PlanCode != Common.PlanCode_Free && _selected_items[0].Data.IsDownloadableFile)
                    {
                        actions.Add(versionControl);
                    }
                    // keywords matrix
                    if (Common.GetDomainLevel() >= Common.RequiredDomainLevel_KeywordsMatrix && !Settings.IsExternal)
                    {
                        actions.Add(keywordsMatrix);
                    }
                    // Show "Search"
                    if (!Settings.IsExternal)
                    {
                        actions.Add(search);
                    }
                }

                // Photo analysis depends only on the domain level and an image file type, so it
                // appears for doc links too.
                if (Common.GetDomainLevel() >= Common.RequiredDomainLevel_PhotoAnalysis && Common.IsImageFile(_selected_items[0].Data.FileType))
                {
                    actions.Add(photoAnalysis);
                }

                actions.Add(info);

                actions.Add(view_in_folder);
                // Show "share" if
                // - not target doc link or
                // - if target doc link, target has to be disconnected
                if (!(_selected_items[0].Data.IsTargetDocLink && _selected_items[0].Data.Target.IsDisconnected))
                {
                    if (_selected_items[0].Data.IsDownloadableFile)
                    {
                        actions.Add(share);
                    }
                    actions.Add(forward);
                    if (!Settings.IsExternal && Settings.AccountDirectory.Count > 1)
                    {
                        actions.Add(forward_accounts);
                    }
                }

            }
            else
            {

                // Collects each selected item's group ID so the code can check whether they all
                // come from one group.
                List<long> group_ids = new List<long>();
                SelectedItems.ToList().ForEach(x => group_ids.Add(Convert.ToInt64(x.Data.GroupID)));

                // Show "VersionControlOn/Off" if
                // - not external
                // - plan type is not 'Free'
                // - all files are writable
                // - all files are owned by user
                // - all files are downloadable
                // - no file is target doc link
                // 05112020 Disallow target doc link both for on and off
                bool same_write = SelectedItems.All(x => x.Data.IsWritePermitted == true);
                bool same_owner = SelectedItems.All(x => x.Data.HasOwnerRight == true);
                bool any_target = SelectedItems.Any(x => x.Data.IsTargetDocLink == true);
                bool disconnected_target = SelectedItems.Any(x => x.Data.IsTargetDocLink == true && x.Data.Target.IsDisconnected);
                bool all_downloadable = SelectedItems.All(x => x.Data.IsDownloadableFile == true);

                // External users and selections that contain any doc link get none of the version,
                // keyword or search actions.
                if (!Settings.IsExternal && !any_target)
                {
                    if (Settings.PlanCode != Common.PlanCode_Free && same_owner && same_write && all_downloadable)
                    {
                        actions.Add(versionControlOn);
                    }
                    if (Settings.PlanCode != Common.PlanCode_Free && same_owner && same_write && all_downloadable)
                    {
                        actions.Add(versionControlOff);
                    }
                    //keyword matrix
                    if (Common.GetDomainLevel() >= Common.RequiredDomainLevel_KeywordsMatrix)
                    {
                        actions.Add(keywordsMatrix);
                    }
                    // Show "Search" 
                    if (group_ids.Distinct().Count() == 1)
                    {
                        actions.Add(search);
                    }
                }

                // show if
                // - all items target is not disconnected
                // - download count <= 10

                if (!disconnected_target && SelectedItems.Count <= 10)
                {
                    actions.Add(forward);
                    if (!Settings.IsExternal && Settings.AccountDirectory.Count > 1)
                    {
                        actions.Add(forward_accounts);
                    }
                }
            }
            ActionList = actions;
            // When no rule added any action, the sheet stays hidden and an alert is shown instead.
            // That alert is not awaited.
            ShowActionList = actions.Count() > 0 ? true : false;

            if (!ShowActionList)
            {
                _pageDialogService.DisplayAlertAsync(AppResources.Info, AppResources.NoActionAvailableForSelectedItems, AppResources.OK);
            }

        }
    }
}
