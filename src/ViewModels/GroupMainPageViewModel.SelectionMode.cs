/*
 * Handles per-document actions on the group page: download progress, opening a note, toggling the
 * shown folder path, and multi-select of files and folders. Selection state lives in
 * IsSelectionMode, in each wrapper's Selected flag, in _selected_items and in the selected file
 * and folder id sets. ClearSelectedItems resets all of these together.
 */
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Events;
using System;
using System.Net.Sockets;
using ChatPointX.Helpers;
using Xamarin.Essentials;
using ChatPointX.Views;
using System.Net.NetworkInformation;
using Xamarin.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;

namespace ChatPointX.ViewModels
{
    public partial class GroupMainPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        private void OnFileDownloadProgressChanged(object sender, DownloadEventArgs e)
        {
            // Progress events are dropped while the page is not the one navigated to.
            if (!IsNavigatedTo) 
                return;

            try
            {
                if (e.ModelObject is Document)
                {
                    var doc = (Document)e.ModelObject;
                    if (doc != null)
                    {
                        doc.Progress = e.Progress;
                    }
                }
                else if (e.ModelObject.type == "Share")
                {
                    e.ModelObject.document.Progress = e.Progress;
                }
                else if (e.ModelObject.type == "CrossForward")
                {
                    // Cross-forward progress is halved, so a reported 0.8 shows as 0.4 on the
                    // document.
                    e.ModelObject.document.Progress = e.Progress / 2d;
                }
            }
            catch (Exception)
            {

            }
        }

        private async void OpenNoteViewer(Selectable<Document> ss)
        {
            try
            {
                Document doc = ss.Data;
                var parameters = new NavigationParameters();
                parameters.Add("ID", doc.ID);
                parameters.Add("IsEditable", Group.IsWritePermitted);
                parameters.Add("IsSearchPermitted", Group.IsSearchPermitted);
                // The note page opens modally inside a navigation page and gets the document ID
                // plus the group's write and search permissions.
                await this._navigationService.NavigateAsync(new Uri("CustomNavigationPage/NotePage", UriKind.Relative), parameters, useModalNavigation: true, animated: true);
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }

        }

        private void ToggleFullFolderPath(Selectable<Document> ss)
        {
            Document doc = ss.Data;
            var full_path = GetCurrentFolderPath();
            // Each call flips the message between the full folder path and a short label naming
            // the current folder, taken from folder_names by CurrentFolderID.
            if (doc.LastUserMessage != full_path)
            {
                doc.LastUserMessage = full_path;
            }
            else
            {
                doc.LastUserMessage = $@"[{AppResources.CurrentFolder}: {folder_names[CurrentFolderID]}]";
            }
        }
        private void ActivateSelectionMode(Selectable<Document> ss)
        {
            // Selection can't start while a move or copy is in progress.
            if (!ShowMove && !ShowCopy)
            {
                // The toolbar's Select starts the mode with nothing marked yet; an item given is marked.
                if (ss == null)
                {
                    this.IsSelectionMode = true;
                }
                else if ((ss.Data.Type == "folder" && !ss.Data.IsTargetDocLinkFolder) || ss.Data.Type == "file")
                {
                    ss.Selected = true;
                    this.IsSelectionMode = true;
                }
            }
        }

        public void CancelSelectionMode()
        {
            this.IsSelectionMode = false;
            ClearSelectedItems();
        }

        private void Select(Selectable<Document> ss)
        {
            if (this.IsSelectionMode)
            {
                if ((ss.Data.Type == "folder" && !ss.Data.IsTargetDocLinkFolder) || ss.Data.Type == "file")
                {
                    // In selection mode a tap toggles the mark, using the same rule for which
                    // items can be marked.
                    ss.Selected = !ss.Selected;
                }
            }
            else
            {
                // Outside selection mode a tap opens the item through GoChat.
                GoChat(ss);
            }
        }

        private void ClearSelectedItems()
        {
            // The loop ends only if clearing Selected removes the item from _selected_items;
            // otherwise index 0 never changes.
            while (_selected_items.Count > 0)
            {
                _selected_items[0].Selected = false;
            }
            selected_file_ids.Clear();
            selected_folder_ids.Clear();
        }

        private void ListFileFolderMoreAction(Selectable<Document> ss)
        {
            // Selection mode is left first, so the action that follows works on this one document
            // alone.
            CancelSelectionMode();
            SelectedDocument = ss.Data;
            ListSelectionModeAction();
        }
    }
}
