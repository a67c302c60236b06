/*
 * Runs the group deletion dialog and several page helpers. The delete button appears only after
 * the typed text matches the zero-padded group ID, and confirming picks one of three removal paths
 * by the target's contact state. Confirming and cancelling both reset the same three dialog
 * fields. Teardown detaches event handlers at once, but upload handlers stay attached until a
 * background poll finds no pending uploads. Selection changes keep a list of selected items plus
 * separate file and folder ID sets in step.
 */
using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
    public partial class GroupMainPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        //==============================================================================================================
        //
        // 删除群确认对话框事件
        //
        //==============================================================================================================
        private void CheckDeleteGroupConfirmText()
        {
            // Empty or whitespace input always hides the confirm button.
            if (!string.IsNullOrWhiteSpace(DeleteGroupConfirmText))
            {
                // The group ID is padded to five digits, so GroupID 42 needs the input "00042". A
                // longer ID is used as is.
                if (DeleteGroupConfirmText == Group.GroupID.ToString().PadLeft(5, '0'))
                {
                    ShowDeleteGroupConfirmButton = true;
                    return;
                }
            }
            ShowDeleteGroupConfirmButton = false;
        }

        private async void ConfirmDeleteGroup()
        {
            try
            {
                // A connected contact is only disconnected, and the page does not navigate away.
                // Otherwise a disconnected contact is deleted and the app returns to the Contacts
                // tab.
                if (Group.Target.IsConnectedContact)
                {
                    await DisconnectDirectContact(new List<long> { GroupID });
                    return;
                }
                if (Group.Target.IsDisconnectedContact)
                {
                    await DeleteDirectContact(new List<long> { GroupID });
                    await _navigationService.NavigateAsync("/CustomMasterDetailPage/CustomNavigationPage/CustomTabbedPage?selectedTab=Contacts");
                    return;
                }
                // Any target that is not a contact is removed permanently as a folder, and the app
                // returns to My groups.
                await PermanentRemoveFolder(new List<long> { GroupID });
                // My groups reads its list from the cache first, so the cached list is renewed
                // without the deleted group before going back to it.
                await api_service.GetMyChatGroupList(false, true);
                await _navigationService.NavigateAsync("/CustomMasterDetailPage/CustomNavigationPage/CustomTabbedPage?selectedTab=MyGroups");
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
            finally
            {
                // Runs on success, on failure and on early return, so the dialog always closes
                // with the same state CancelDeleteGroup leaves.
                ShowDeleteGroup = false;
                ShowDeleteGroupConfirmButton = false;
                DeleteGroupConfirmText = string.Empty;
            }
        }

        public void CancelDeleteGroup()
        {
            ShowDeleteGroup = false;
            ShowDeleteGroupConfirmButton = false;
            DeleteGroupConfirmText = string.Empty;
        }

        /// <summary>
        /// Returns "[]" at the root, when parent_folder_id is not positive.
        /// </summary>
        private string GetCurrentFolderPath()
        {
            var path = string.Empty;
            if (parent_folder_id > 0)
            {
                var folder_path = new List<string>();
                // Each positive ID is put at the front, which reverses the enumeration order. Zero
                // IDs are skipped.
                foreach (var id in parent_folder_stack)
                {
                    if (id > 0)
                        folder_path.Insert(0, folder_names[id]);
                }
                folder_path.Add(folder_names[parent_folder_id]);
                // Example: if the stack enumerates 7, 3, 0, the parent is 9 and the current folder
                // is 12, the result is "[n3/n7/n9/n12]", where each nN is that folder's name.
                path = folder_names[CurrentFolderID];
                if (folder_path.Count > 0)
                    path = string.Join("/", folder_path) + "/" + path;
            }
            return "[" + path + "]";
        }

        private void CastReleaseMemoryMagic()
        {
            // Adds a placeholder document with ID -1 and the name ".." at the top of Items.
            var dummy_item = new Selectable<Document>(
                new Document(-1, -1, "dummy", "", "..", "", "0"));
            Items.Insert(0, dummy_item);
        }

        public void Destroy()
        {
            try
            {
                _eventAggregator.GetEvent<RenameChatGroupEvent>().Unsubscribe(RenameChatGroup);
                _eventAggregator.GetEvent<ChangeChatGroupIconEvent>().Unsubscribe(ChangeChatGroupIcon);
                _eventAggregator.GetEvent<GroupMainUploadCompleteEvent>().Unsubscribe(UploadComplete);
                _downloadService.OnFileDownloaded -= OnFileDownloaded;
                _downloadService.OnFileDownloadProgressChanged -= OnFileDownloadProgressChanged;
                // Upload handlers are not detached here, so uploads still running keep reporting
                // completion and progress. This task polls every five seconds until every
                // uploading_documents entry is empty, then detaches the handlers and ends.
                _ = Task.Run(async () =>
                  {
                      while (true)
                      {
                          var not_done = false;
                          foreach (var docs in uploading_documents)
                          {
                              if (docs.Value.Count > 0)
                              {
                                  not_done = true;
                                  break;
                              }
                          }
                          if (!not_done)
                          {
                              _uploadService.OnFileUploaded -= OnFileUploaded;
                              _uploadService.OnFileUploadProgressChanged -= OnFileUploadProgressChanged;
                              break;
                          }
                          await Task.Delay(5000);
                      }
                      return;
                  });
            }
            catch (Exception ex)
            {
            }
        }

        async void StartQuickChat()
        {
            await GoQuickChat();
        }

        async void StartConferenceChat()
        {
            await GoConferenceChat();
        }

        void OnItemSelectionChanged(Selectable<Document> selectable)
        {
            // Selecting an item also clears its highlight. The item's ID goes into the file set
            // only when Type is exactly "file", and any other type counts as a folder.
            if (selectable.Selected)
            {
                selectable.Data.IsHighlighted = false;
                _selected_items.Add(selectable);
                if (selectable.Data.Type == "file")
                    selected_file_ids.Add(selectable.Data.ID);
                else
                    selected_folder_ids.Add(selectable.Data.ID);
            }
            else
            {
                _selected_items.Remove(selectable);
                // Deselecting the last selected item leaves selection mode.
                if (_selected_items.Count <= 0)
                    IsSelectionMode = false;
                if (selectable.Data.Type == "file")
                    selected_file_ids.Remove(selectable.Data.ID);
                else
                    selected_folder_ids.Remove(selectable.Data.ID);
            }
        }

        ~GroupMainPageViewModel()
        {
        }

    }
}
