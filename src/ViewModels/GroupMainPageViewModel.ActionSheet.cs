/*
 * Builds the context action sheet for the current document selection in a group's list: a title
 * plus the actions offered for it. Every possible entry is first created as an anonymous object.
 * The method then adds a subset to a fresh list in a fixed display order. The subset depends on
 * whether one or several items are selected, whether they are folders, plain files or target
 * document links, and on account, group, plan and domain-level checks. The result is published
 * through ActionList, IsLongActionList and ShowActionList. An alert is raised when nothing
 * applies.
 */
using Prism;
using Prism.Services;
using System.Collections.ObjectModel;
using ChatPointX.Models;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using System.Linq;
using System.Collections.Generic;

namespace ChatPointX.ViewModels
{
    public partial class GroupMainPageViewModel : Prism.Mvvm.BindableBase, Prism.Navigation.INavigatedAware, Prism.IActiveAware, Prism.Navigation.IDestructible
    {
        /// <summary>
        /// Runs on each call with the current selection state and rebuilds the whole list, so no
        /// entry carries over from a previous call; the order of the Add calls below is the order
        /// the user sees.
        /// </summary>
        void ListSelectionModeAction()
        {
            // Default title for a multi-selection, for example "3" filled into the ItemsSelected
            // format when three items are selected; it is overwritten with the document name
            // further down when a single document is resolved.
            ActionSheetName = string.Format(AppResources.ItemsSelected, SelectedItems.Count);
            // Entries are anonymous types, so the list is typed as dynamic; consumers read Name,
            // Value, Icon, Action and ShowTopLineSeparator by name at run time.
            var list = new ObservableCollection<dynamic>();
            // Every entry uses Action "Item", and Name and Value hold the same localized text, so
            // a handler matching on Value receives the display string.
            var actionVersionControlForExcel = new { Name = AppResources.VersionControl, Value = AppResources.VersionControl, Icon = "cp_version_w.png", Action = "Item", ShowTopLineSeparator = false };
            var actionVersionControlOnForExcel = new { Name = AppResources.VersionControlOn, Value = AppResources.VersionControlOn, Icon = "cp_version_w.png", Action = "Item", ShowTopLineSeparator = false };
            var actionVersionControlOffForExcel = new { Name = AppResources.VersionControlOff, Value = AppResources.VersionControlOff, Icon = "cp_version_w.png", Action = "Item", ShowTopLineSeparator = false };
            // ShowTopLineSeparator true draws a line above the entry to start a new visual group;
            // whether the line appears depends on which entries actually get added before it.
            var actionKeywordsMatrixForExcel = new { Name = AppResources.KeywordsMatrix, Value = AppResources.KeywordsMatrix, Icon = "cp_keywords_matrix_w.png", Action = "Item", ShowTopLineSeparator = true };
            var actionSearchKeyForExcel = new { Name = AppResources.SearchKey, Value = AppResources.SearchKey, Icon = "cp_key_w.png", Action = "Item", ShowTopLineSeparator = false };
            var actionPhotoAnalysisForExcel = new { Name = AppResources.PhotoAnalysis, Value = AppResources.PhotoAnalysis, Icon = "cp_photo_analysis_w.png", Action = "Item", ShowTopLineSeparator = false };
            var actionCopyForExcel = new { Name = AppResources.Copy, Value = AppResources.Copy, Icon = "cp_copy_w.png", Action = "Item", ShowTopLineSeparator = true };
            var actionMoveForExcel = new { Name = AppResources.Move, Value = AppResources.Move, Icon = "cp_move_w.png", Action = "Item", ShowTopLineSeparator = false };
            var actionRenameForExcel = new { Name = AppResources.Rename, Value = AppResources.Rename, Icon = "cp_edit_w.png", Action = "Item", ShowTopLineSeparator = false };
            var actionRemoveForExcel = new { Name = AppResources.Remove, Value = AppResources.Remove, Icon = "cp_remove_w.png", Action = "Item", ShowTopLineSeparator = false };
            var actionCopyToMyStorageForExcel = new { Name = AppResources.CopyToMyStorage, Value = AppResources.CopyToMyStorage, Icon = "cp_copy_w.png", Action = "Item", ShowTopLineSeparator = true };
            var actionPublicShareLinkFolder = new { Name = AppResources.PublicShareLink, Value = AppResources.PublicShareLink, Icon = "cp_link_w.png", Action = "Item", ShowTopLineSeparator = true };
            // Same text and icon as the folder link entry, but without the top separator, because
            // in the file branch it follows Share, which already opens its group.
            var actionPublicShareLinkFolderForOffline = new { Name = AppResources.PublicShareLink, Value = AppResources.PublicShareLink, Icon = "cp_link_w.png", Action = "Item", ShowTopLineSeparator = false };
            var actionShareForExcel = new { Name = AppResources.Share, Value = AppResources.Share, Icon = "cp_share_w.png", Action = "Item", ShowTopLineSeparator = true };
            var actionRelatedMessagesForExcel = new { Name = AppResources.RelatedMessages, Value = AppResources.RelatedMessages, Icon = "cp_recent_w.png", Action = "Item", ShowTopLineSeparator = true };
            var actionSendMessageForExcel = new { Name = AppResources.SendToQuickChat, Value = AppResources.SendToQuickChat, Icon = "cp_sendqchat_w.png", Action = "Item", ShowTopLineSeparator = false };
            var actionSendToPrivateChatForExcel = new { Name = AppResources.SendToPrivateChat, Value = AppResources.SendToPrivateChat, Icon = "cp_sendqchat_w.png", Action = "Item", ShowTopLineSeparator = false };
            var actionSendToConferenceForExcel = new { Name = AppResources.SendToConference, Value = AppResources.SendToConference, Icon = "cp_sendqchat_w.png", Action = "Item", ShowTopLineSeparator = false };
            var actionForwardForExcel = new { Name = AppResources.Forward, Value = AppResources.Forward, Icon = "cp_forward_w.png", Action = "Item", ShowTopLineSeparator = true };
            var actionForwardUsingOtherAccounts = new { Name = AppResources.ForwardSignedInAccounts, Value = AppResources.ForwardSignedInAccounts, Icon = "cp_forwardacc_w.png", Action = "Item", ShowTopLineSeparator = false };

            // With an empty selection this block is skipped, so SelectedDocument keeps whatever
            // value it had before and may still drive the single-document branch below.
            if (_selected_items.Count != 0)
            {
                if (_selected_items.Count == 1)
                {
                    SelectedDocument = _selected_items[0].Data;
                }
                else if (_selected_items.Count > 1)
                {
                    // Clearing the document forces the multi-selection branch even if a document
                    // was previously selected.
                    SelectedDocument = null;
                }
            }
            
            // A non-null document means one item is handled; otherwise the selection is treated as
            // several items, using the counts and flags of SelectedItems.
            if (SelectedDocument != null)
            {
                ActionSheetName = SelectedDocument.Name;

                // Folders offer only organizing and link actions; no share, send or forward
                // actions are added for a single folder.
                if (SelectedDocument.Type == "folder")
                {
                    // External accounts and groups without write permission get no move, rename,
                    // remove or public link for folders.
                    if (!Settings.IsExternal && Group.IsWritePermitted)
                    {
                        if (SelectedDocument.HasOwnerRight)
                        {
                            list.Add(actionMoveForExcel);
                            list.Add(actionRenameForExcel);
                            list.Add(actionRemoveForExcel);
                        }

                        // A public link needs an account-level or group-level owner, admin or
                        // supervisor role, and also a sufficient domain level.
                        if (Settings.IsOwner || Settings.IsAdmin || Group.IsOwner || Group.IsAdmin || Group.IsSupervisor)
                        {
                            if (Common.GetDomainLevel() >= Common.RequiredDomainLevel_SharePublicLinks_Folder)
                            {
                                list.Add(actionPublicShareLinkFolder);
                            }
                        }
                    }

                    // Keywords matrix for a folder is independent of write permission, only of
                    // domain level and the account not being external.
                    if (Common.GetDomainLevel() >= Common.RequiredDomainLevel_KeywordsMatrix && !Settings.IsExternal)
                    {
                        list.Add(actionKeywordsMatrixForExcel);
                    }
                }
                else if (!SelectedDocument.IsTargetDocLink)
                {
                    // check if IsDownloadableFile as there are other non-downloadable files (e.g. file previewed using WebView ie. *.msg file)
                    if ((Settings.PlanCode != Common.PlanCode_Free) && SelectedDocument.IsDownloadableFile)
                    {
                        list.Add(actionVersionControlForExcel);
                    }

                    if (Common.GetDomainLevel() >= Common.RequiredDomainLevel_KeywordsMatrix && !Settings.IsExternal)
                    {
                        list.Add(actionKeywordsMatrixForExcel);
                    }
                    if (!Settings.IsExternal)
                    {
                        list.Add(actionSearchKeyForExcel);
                    }
                    // Photo analysis is not limited for external accounts; it needs only the
                    // domain level and an image file type.
                    if ((Common.GetDomainLevel() >= Common.RequiredDomainLevel_PhotoAnalysis) && Common.IsImageFile(SelectedDocument.FileType))
                    {
                        list.Add(actionPhotoAnalysisForExcel);
                    }

                    // Copy needs only write permission on the group, while move, rename and remove
                    // also require owner rights on the document.
                    if (Group.IsWritePermitted)
                    {
                        list.Add(actionCopyForExcel);
                        if (SelectedDocument.HasOwnerRight)
                        {
                            list.Add(actionMoveForExcel);
                            list.Add(actionRenameForExcel);
                            list.Add(actionRemoveForExcel);
                        }
                    }

                    // Share is limited to downloadable files, because other file kinds cannot be
                    // handed out as a file.
                    if (SelectedDocument.IsDownloadableFile)
                    {
                        list.Add(actionShareForExcel);
                    }

                    // The file public link follows the same role rule as the folder one, but uses
                    // the file domain level and requires a downloadable file.
                    if (!Settings.IsExternal && Group.IsWritePermitted)
                    {
                        if ((Settings.IsOwner || Settings.IsAdmin || Group.IsOwner || Group.IsAdmin || Group.IsSupervisor) && (Common.GetDomainLevel() >= Common.RequiredDomainLevel_SharePublicLinks_File) && SelectedDocument.IsDownloadableFile)
                        {
                            list.Add(actionPublicShareLinkFolderForOffline);
                        }
                    }
                    if (Group.IsSearchPermitted)
                    {
                        list.Add(actionRelatedMessagesForExcel);
                    }
                    // Conference targets split sending into private chat and, when connected,
                    // conference; other targets get a single quick chat entry.
                    if (Group.IsWritePermitted)
                    {
                        if (Group.Target.TargetType == "conference")
                        {
                            list.Add(actionSendToPrivateChatForExcel);
                            if (Group.Target.IsConnectedConference)
                            {
                                list.Add(actionSendToConferenceForExcel);
                            }
                        }
                        else
                        {
                            list.Add(actionSendMessageForExcel);
                        }
                    }
                    // Forward is offered for every plain file regardless of permissions.
                    list.Add(actionForwardForExcel);
                    // Forwarding with other accounts makes sense only when more than one signed-in
                    // account exists; with exactly one account the entry is omitted.
                    if (!Settings.IsExternal && Settings.AccountDirectory.Count > 1)
                    {
                        list.Add(actionForwardUsingOtherAccounts);
                    }
                }
                else // IsTargetDocLink
                {
                    if ((Common.GetDomainLevel() >= Common.RequiredDomainLevel_PhotoAnalysis) && Common.IsImageFile(SelectedDocument.FileType))
                    {
                        list.Add(actionPhotoAnalysisForExcel);
                    }

                    // Each action that needs the file content requires either a connected target
                    // or an existing local copy; a disconnected target with no local file drops
                    // copy, share and forward.
                    if (!Group.Target.IsDisconnected || SelectedDocument.IsLocalFileExist) // download as a new file
                    {
                        if (Group.IsSearchPermitted)
                        {
                            list.Add(actionCopyToMyStorageForExcel);
                        }

                        // check if IsDownloadableFile as there are other non-downloadable files (e.g. file previewed using WebView ie. *.msg file)
                        if (SelectedDocument.IsDownloadableFile)
                        {
                            list.Add(actionShareForExcel);
                        }
                    }

                    if (Group.IsSearchPermitted)
                    {
                        list.Add(actionRelatedMessagesForExcel);
                    }
                    // Sending to a chat requires a connected target, even if a local copy exists.
                    if (!Group.Target.IsDisconnected && Group.IsWritePermitted)
                    {
                        if (Group.Target.TargetType == "conference")
                        {
                            list.Add(actionSendToPrivateChatForExcel);
                            if (Group.Target.IsConnectedConference)
                            {
                                list.Add(actionSendToConferenceForExcel);
                            }
                        }
                        else
                        {
                            list.Add(actionSendMessageForExcel);
                        }
                    }
                    
                    if (!Group.Target.IsDisconnected || SelectedDocument.IsLocalFileExist)
                    {
                        list.Add(actionForwardForExcel);
                        if (!Settings.IsExternal && Settings.AccountDirectory.Count > 1)
                        {
                            list.Add(actionForwardUsingOtherAccounts);
                        }
                    }
                }
            }
            else
            {
                // No selected folder ids means the multi-selection consists only of files.
                if (selected_folder_ids.Count <= 0) // all selected item is file
                {
                    // All returns true for an empty sequence, so both flags are true when
                    // SelectedItems is empty.
                    bool all_selected_items_has_owner_right = SelectedItems.All(x => x.Data.HasOwnerRight);
                    bool all_selected_items_is_downloadable_file = SelectedItems.All(x => x.Data.IsDownloadableFile);

                    // Plain files take this path; the else path handles items inside a target
                    // document link folder.
                    if (!IsTargetDocLinkFolder)
                    {
                        if (!Settings.IsExternal)
                        {
                            // Version control on and off come as a pair and require a paid plan,
                            // write permission, owner rights on every item and every item being
                            // downloadable; one failing item removes both entries.
                            if ((Settings.PlanCode != Common.PlanCode_Free && Group.IsWritePermitted) && all_selected_items_has_owner_right && all_selected_items_is_downloadable_file)
                            {
                                list.Add(actionVersionControlOnForExcel);
                                list.Add(actionVersionControlOffForExcel);
                            }
                            if (Common.GetDomainLevel() >= Common.RequiredDomainLevel_KeywordsMatrix)
                            {
                                list.Add(actionKeywordsMatrixForExcel);
                            }
                            // Search key is offered to non-external accounts with no further
                            // condition.
                            list.Add(actionSearchKeyForExcel);
                        }

                        if (Group.IsWritePermitted)
                        {
                            list.Add(actionCopyForExcel);
                            // Rename is never offered for several items; move and remove need
                            // owner rights on all of them.
                            if (all_selected_items_has_owner_right)
                            {
                                list.Add(actionMoveForExcel);
                                list.Add(actionRemoveForExcel);
                            }
                        }

                        // Sending and forwarding are capped at ten items; with eleven selected
                        // files none of these entries appear.
                        if (SelectedItems.Count <= 10)
                        {
                            if (Group.IsWritePermitted)
                            {
                                if (Group.Target.TargetType == "conference")
                                {
                                    list.Add(actionSendToPrivateChatForExcel);
                                    if (Group.Target.IsConnectedConference)
                                    {
                                        list.Add(actionSendToConferenceForExcel);
                                    }
                                }
                                else
                                {
                                    list.Add(actionSendMessageForExcel);
                                }
                            }
                            list.Add(actionForwardForExcel);
                            if (!Settings.IsExternal && Settings.AccountDirectory.Count > 1)
                            {
                                list.Add(actionForwardUsingOtherAccounts);
                            }
                        }
                    }
                    else // IsTargetDocLinkFolder
                    {
                        // With a connected target, copy to own storage and the send and forward
                        // actions are offered as for single links.
                        if (!Group.Target.IsDisconnected)
                        {
                            if (Group.IsSearchPermitted)
                            {
                                list.Add(actionCopyToMyStorageForExcel);
                            }

                            if (SelectedItems.Count <= 10)
                            {
                                if (Group.IsWritePermitted)
                                {
                                    if (Group.Target.TargetType == "conference")
                                    {
                                        list.Add(actionSendToPrivateChatForExcel);
                                        if (Group.Target.IsConnectedConference)
                                        {
                                            list.Add(actionSendToConferenceForExcel);
                                        }
                                    }
                                    else
                                    {
                                        list.Add(actionSendMessageForExcel);
                                    }
                                }
                                list.Add(actionForwardForExcel);
                                if (!Settings.IsExternal && Settings.AccountDirectory.Count > 1)
                                {
                                    list.Add(actionForwardUsingOtherAccounts);
                                }
                            }
                        }
                        else // local
                        {
                            // With a disconnected target every selected item must already have a
                            // local file; a single missing one leaves the list without copy and
                            // forward.
                            bool all_selected_items_is_local_file_exist = SelectedItems.All(x => x.Data.IsLocalFileExist);
                            if (all_selected_items_is_local_file_exist)
                            {
                                if (Group.IsSearchPermitted)
                                {
                                    list.Add(actionCopyToMyStorageForExcel);
                                }

                                if (SelectedItems.Count <= 10)
                                {
                                    // Sending to a chat is never offered here because the target
                                    // is disconnected; only forwarding of the local copies
                                    // remains.
                                    list.Add(actionForwardForExcel);
                                    if (!Settings.IsExternal && Settings.AccountDirectory.Count > 1)
                                    {
                                        list.Add(actionForwardUsingOtherAccounts);
                                    }
                                }
                            }
                        }

                        
                    }
                }
                else
                {
                    // A selection that includes folders offers nothing to external accounts, so
                    // the alert at the end is shown.
                    if (!Settings.IsExternal)
                    {
                        bool all_selected_items_has_owner_right = SelectedItems.All(x => x.Data.HasOwnerRight);
                        if (all_selected_items_has_owner_right && Group.IsWritePermitted)
                        {
                            list.Add(actionMoveForExcel);
                            list.Add(actionRemoveForExcel);
                        }

                        // Keywords matrix is added only when no file ids are selected, that is for
                        // selections made solely of folders.
                        if (selected_file_ids.Count <= 0 && Common.GetDomainLevel() >= Common.RequiredDomainLevel_KeywordsMatrix)
                        {
                            list.Add(actionKeywordsMatrixForExcel);
                        }
                    }
                }
            }
            
            // Assigning a new collection replaces the previous one as a whole instead of changing
            // it in place.
            ActionList = list;
            // Entries are counted unless their Action is "Separator"; all entries built here use
            // "Item", so this equals the list size, and seven entries make IsLongActionList true
            // while six do not.
            IsLongActionList = ActionList.Where(a => ((dynamic)a).Action != "Separator").Count() > 6;
            ShowActionList = list.Count() > 0;
            if (!ShowActionList)
            {
                // The alert call is not awaited, so the method returns before the user dismisses
                // it.
                _pageDialogService.DisplayAlertAsync(AppResources.Info, AppResources.NoActionAvailableForSelectedItems, AppResources.OK);
            }
        }
    }
}
