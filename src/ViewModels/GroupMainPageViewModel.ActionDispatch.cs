/*
 * Runs the document-menu action whose Value equals one of the localized AppResources strings, so
 * the match depends on the current language's resource text. Most branches act on SelectedDocument
 * or SelectedItems directly; Move, Copy, Rename and the share link instead fill a message or name
 * property and set a Show flag that opens a panel. Each matched branch calls
 * CancelSelectionModeAction, and a value matching no branch does nothing.
 */
using ChatPointX.i18n;
using Prism.Mvvm;
using Prism.Navigation;
using Prism;

namespace ChatPointX.ViewModels
{
    public partial class GroupMainPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        /// <summary>
        /// Runs the action chosen from the document action menu
        /// </summary>
        /// <param name="s">menu item with a Key</param>
        private async void GoAction(object s)
        {
            // The menu item arrives as object, so Value is resolved at run time; the action list's
            // items (ListFileFolderMoreAction, ListSelectionModeAction) carry Name, Value and Icon.
            dynamic item = s;

            // Branches are tested in order, so if two resource strings share the same text in some
            // language, the earlier branch wins.
            if (item.Value == AppResources.VersionControl)
            {
                ManageVersionControl(SelectedDocument);
                CancelSelectionModeAction();
            }
            else if (item.Value == AppResources.VersionControlOn)
            {
                SetVersionControlOn();
                CancelSelectionModeAction();
            }
            else if (item.Value == AppResources.VersionControlOff)
            {
                SetVersionControlOff();
                CancelSelectionModeAction();
            }
            else if (item.Value == AppResources.KeywordsMatrix)
            {
                GoToKeywordsMatrix(true);
                CancelSelectionModeAction();
            }
            else if (item.Value == AppResources.SearchKey)
            {
                GoFileKey(null);
                CancelSelectionModeAction();
            }
            else if (item.Value == AppResources.PhotoAnalysis)
            {
                AnalyzePhoto(SelectedDocument);
                CancelSelectionModeAction();
            }
            else if (item.Value == AppResources.Move)
            {
                // The label defaults to the formatted selection count (three items give
                // ItemsSelected formatted with 3) and is replaced by the document's own name when
                // a single SelectedDocument is set.
                string name = string.Format(AppResources.ItemsSelected, SelectedItems.Count);
                if (SelectedDocument != null)
                {
                    name = SelectedDocument.Name;
                }
                MovingDocumentMessage = string.Format(AppResources.MovingDocumentMessage, name);
                ShowMove = true;
                IsSelectionMode = false;
                CancelSelectionModeAction();
            }
            else if (item.Value == AppResources.Copy)
            {
                string name = string.Format(AppResources.ItemsSelected, SelectedItems.Count);
                if (SelectedDocument != null)
                {
                    name = SelectedDocument.Name;
                }
                CopyingDocumentMessage = string.Format(AppResources.CopyingDocumentMessage, name);
                ShowCopy = true;
                IsSelectionMode = false;
                CancelSelectionModeAction();
            }
            else if (item.Value == AppResources.Rename)
            {
                // SelectedDocument is dereferenced without a null check here, so Rename relies on
                // a single document being selected.
                if (SelectedDocument.Type == "folder")
                {
                    RenameFolderFileName = SelectedDocument.Name;
                }
                else
                {
                    // Only the last extension is cut for files: "report.v2.pdf" becomes
                    // "report.v2", a name with no dot stays whole, and ".env" gives index 0 and so
                    // an empty name.
                    int extensionIndex = SelectedDocument.Name.LastIndexOf(".");
                    if (extensionIndex >= 0)
                    {
                        RenameFolderFileName = SelectedDocument.Name.Substring(0, extensionIndex);
                    }
                    else
                    {
                        RenameFolderFileName = SelectedDocument.Name;
                    }
                }
                ShowRename = true;
                CancelSelectionModeAction();
            }
            else if (item.Value == AppResources.Remove)
            {
                // Selection mode ends before the dialog is awaited, and Remove runs only when
                // DisplayAlertAsync returns true for the OK button.
                CancelSelectionModeAction();
                string title = AppResources.Remove;
                string message = AppResources.ConfirmMsg_RemoveItems;
                if (await _pageDialogService.DisplayAlertAsync(title, message, AppResources.OK, AppResources.Cancel))
                {
                    IsSelectionMode = false;
                    Remove();
                }
            }
            else if (item.Value == AppResources.CopyToMyStorage)
            {
                // The label is built before the folder change below, so it reflects the selection
                // made in the current view.
                string name = string.Format(AppResources.ItemsSelected, SelectedItems.Count);
                if (SelectedDocument != null)
                {
                    name = SelectedDocument.Name;
                }
                // Moves the view up one level: the parent id becomes the current folder and the
                // next parent is popped; Pop throws InvalidOperationException if
                // parent_folder_stack is empty.
                CurrentFolderID = parent_folder_id;
                parent_folder_id = parent_folder_stack.Pop();
                IsTargetDocLinkFolder = false;
                // The folder list is reloaded and awaited before the copy panel is shown, so the
                // panel opens over the parent folder's listing.
                await GetFolderAndFileList(CurrentFolderID, parent_folder_id, true, false);
                CopyingDocumentMessage = string.Format(AppResources.CopyingDocumentMessage, name);
                ShowCopy = true;
                IsSelectionMode = false;
                CancelSelectionModeAction();
            }
            else if (item.Value == AppResources.Share)
            {
                CancelSelectionModeAction();
                ShareFile(SelectedDocument);
            }
            else if (item.Value == AppResources.PublicShareLink)
            {
                CancelSelectionModeAction();
                // ShowShareLink is set only after GetShareLink has completed.
                await GetShareLink(SelectedDocument);
                ShowShareLink = true;
            }
            else if (item.Value == AppResources.SendToQuickChat)
            {
                // Quick chat and private chat both pass false; only the conference branch passes
                // true.
                SendFileToGroupChat(false);
                CancelSelectionModeAction();
            }
            else if (item.Value == AppResources.SendToPrivateChat)
            {
                SendFileToGroupChat(false);
                CancelSelectionModeAction();
            }
            else if (item.Value == AppResources.SendToConference)
            {
                SendFileToGroupChat(true);
                CancelSelectionModeAction();
            }
            else if (item.Value == AppResources.RelatedMessages)
            {
                SearchRelatedMessages(SelectedDocument);
                CancelSelectionModeAction();
            }
            else if (item.Value == AppResources.Forward)
            {
                ForwardFile(false);
                CancelSelectionModeAction();
            }
            else if (item.Value == AppResources.ForwardSignedInAccounts)
            {
                // The true argument selects forwarding to the signed-in accounts; the plain
                // Forward branch passes false.
                ForwardFile(true);
                CancelSelectionModeAction();
            }
            else if (item.Value == AppResources.Cancel)
            {
                CancelSelectionModeAction();
            }
        }
    }
}
