/*
 * Implements the document-panel actions of the group page: move, copy, rename, remove, share,
 * forward and receive-forward, plus navigation to the version and photo-analysis pages. Most
 * actions act either on the single SelectedDocument or, when it is null, on every entry in
 * SelectedItems, and clear the selection afterwards. Single-item actions snapshot the document's
 * fields before nulling SelectedDocument, so the panel can close before the server calls run.
 * Forwarding fills the shared Common.ForwardMessageList, and ReceiveForward later reads it in the
 * target folder to upload, download, copy or recreate each file there.
 */
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Newtonsoft.Json;
using HtmlAgilityPack;
using System.IO;
using Xamarin.Essentials;
using FFImageLoading.Work;
using ChatPointX.Views;
using Prism.Services;

namespace ChatPointX.ViewModels
{
    public partial class GroupMainPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        #region Methods

        /// <summary>
        /// Only hides the action list; the selected items themselves are left as they are.
        /// </summary>
        public void CancelSelectionModeAction()
        {
            ShowActionList = false;
        }

        /// <summary>
        /// Opens the file version page for the given document and the current group.
        /// </summary>
        async void ManageVersionControl(Document s)
        {
            if (CanNavigate)
            {
                // Cleared before navigating so a repeated tap does nothing while the flag is
                // false; this method never sets it back to true.
                CanNavigate = false;
                var parameters = new NavigationParameters();
                parameters.Add("Document", s);
                parameters.Add("Group", Group);
                await _navigationService.NavigateAsync(new Uri("FileVersionPage", UriKind.Relative), parameters);
            }            
        }

        /// <summary>
        /// Applies the archive flag (true) to every id currently in selected_file_ids.
        /// </summary>
        async void SetVersionControlOn()
        {            
            await SetArchOnFile(selected_file_ids, true);
        }

        /// <summary>
        /// Same call as SetVersionControlOn but with the flag false.
        /// </summary>
        async void SetVersionControlOff()
        {           
            await SetArchOnFile(selected_file_ids, false);
        }

        /// <summary>
        /// Opens the photo analysis page, passing the document under the "Photo" key rather than
        /// "Document".
        /// </summary>
        async void AnalyzePhoto(Document s)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                var parameters = new NavigationParameters();
                parameters.Add("Photo", s);
                parameters.Add("Group", Group);
                await _navigationService.NavigateAsync(new Uri("PhotoAnalysisPage", UriKind.Relative), parameters);
            }           
        }

        /// <summary>
        /// Single-item moves take the id and type from SelectedDocument before it is nulled;
        /// otherwise the ids come from SelectedItems.
        /// </summary>
        async void Move()
        {
            if (SelectedDocument != null)
            {
                long target_id = SelectedDocument.ID;
                string doc_type = SelectedDocument.Type;
                ShowMove = false;
                SelectedDocument = null;
                List<long> file_ids_list = new List<long>();
                List<long> folder_ids_list = new List<long>();
                // Anything whose type is not exactly "file" is treated as a folder, so exactly one
                // of the two lists gets the id.
                if (doc_type == "file")
                {
                    file_ids_list.Add(target_id);
                    await MoveFolderAndFile(file_ids_list, folder_ids_list);
                }
                else
                {
                    folder_ids_list.Add(target_id);
                    await MoveFolderAndFile(file_ids_list, folder_ids_list);
                }
            }
            else
            {
                ShowMove = false;
                // The id sets are emptied first; the move itself uses only the freshly built lists
                // below.
                selected_folder_ids.Clear();
                selected_file_ids.Clear();
                List<long> file_ids_list = new List<long>();
                List<long> folder_ids_list = new List<long>();                
                foreach (var item in SelectedItems)
                {
                    if(item.Data.Type == "file")
                    {
                        file_ids_list.Add(item.Data.ID);
                    }
                    else
                    {
                        folder_ids_list.Add(item.Data.ID);
                    }
                }
                await MoveFolderAndFile(file_ids_list, folder_ids_list);
            }
            // Runs after either branch, so the selection is dropped once the move call has
            // returned.
            ClearSelectedItems();
        }

        public void CancelMove()
        {
            ShowMove = false;
            SelectedDocument = null;
            ClearSelectedItems();
        }

        /// <summary>
        /// Only files are copied; a single selected folder just closes the copy panel, and folders
        /// in a multi-selection are skipped.
        /// </summary>
        async void Copy()
        {
            if (SelectedDocument != null)
            {
                Document document = SelectedDocument;
                ShowCopy = false;
                SelectedDocument = null;
                if (document.Type == "file")
                {
                    // A link to a target's document copies the master file; when the target is
                    // disconnected it uploads the locally cached copy instead, if one exists.
                    if (document.IsTargetDocLink)
                    {
                        if (Group.Target.IsDisconnected)
                        {         
                            if (_downloadService.IsLocalFileExists(document.MasterHost, document.MasterID, document.Name))
                            {
                                string local_file_path = _downloadService.GetLocalFilePath(document.MasterHost, document.MasterID, document.Name);
                                UploadFile(CurrentFolderID, document.Name, local_file_path);
                            }
                        }
                        else
                        {
                            await CopyFile(document.MasterID, document.Name);
                        }
                        // Reached in both the connected and disconnected branches, including when
                        // no cached local file was found.
                        await MarkCopiedToMyStorage(document.ID);                        
                    }
                    else
                    {
                        await CopyFile(document.ID, document.Name);
                    }
                }
            }
            else
            {
                ShowCopy = false;
                selected_folder_ids.Clear();
                selected_file_ids.Clear();
                foreach (var item in SelectedItems)
                {
                    if (item.Data.Type == "file")
                    {                        
                        // For links the master id is copied, while the link's own id is the one
                        // marked as copied below.
                        long file_id = item.Data.IsTargetDocLink ? item.Data.MasterID : item.Data.ID;
                        await CopyFile(file_id, item.Data.Name);
                        if (item.Data.IsTargetDocLink)
                        {
                            await MarkCopiedToMyStorage(item.Data.ID);
                        }
                    }
                }
            }
            ClearSelectedItems();
        }

        public void CancelCopy()
        {
            ShowCopy = false;
            SelectedDocument = null;
            ClearSelectedItems();
        }

        /// <summary>
        /// Reads id, type and name before SelectedDocument is nulled and the rename field is reset.
        /// </summary>
        async void Rename()
        {
            long id = SelectedDocument.ID;
            string type = SelectedDocument.Type;
            string name = SelectedDocument.Name;
            string new_name = RenameFolderFileName;
            ShowRename = false;
            SelectedDocument = null;
            RenameFolderFileName = string.Empty;
            if (type == "file")
            {
                // The old extension is kept: renaming "report.pdf" to "summary" sends
                // "summary.pdf", and a name with no dot gets nothing appended.
                int i = name.LastIndexOf(".");
                if (i >= 0)
                {
                    new_name += name.Substring(i);
                }
                await RenameFile(id, new_name);
            }
            else
            {
                await RenameFolder(id, new_name);
            }
        }

        public void CancelRename()
        {
            ShowRename = false;
            SelectedDocument = null;
            RenameFolderFileName = string.Empty;
        }

        /// <summary>
        /// Takes SelectedDocument and nulls it before any server call, so the single-item path is
        /// chosen from the local copy.
        /// </summary>
        async void Remove()
        {
            Document document = SelectedDocument;
            SelectedDocument = null;
            if (document != null)
            {
                if (document.Type == "file")
                {
                    await RemoveFile(new List<long>() { document.ID });
                }
                else
                {
                    await RemoveFolder(new List<long>() { document.ID });
                }
            }
            else
            {
                List<long> file_ids = new List<long>();
                List<long> folder_ids = new List<long>();
                foreach (var item in SelectedItems)
                {
                    if(item.Data.Type == "file")
                    {
                        file_ids.Add(item.Data.ID);                        
                    }
                    else
                    {
                        folder_ids.Add(item.Data.ID);
                    }
                }
                // Files are removed before folders, and both calls run even when a list is empty.
                await RemoveFile(file_ids);
                await RemoveFolder(folder_ids);
            }
            ClearSelectedItems();
        }

        /// <summary>
        /// Takes a snapshot of the pending forwards that carry a file id, then processes them on a
        /// background task without waiting for it.
        /// </summary>
        async void ReceiveForward()
        {
            List<ForwardMessage> _forwardFileList;
            long current_folder_id;
            string account_key;

            try
            {   
                // ToList makes a separate list, so clearing ForwardMessageList below does not
                // affect the loop already running.
                _forwardFileList = Common.ForwardMessageList.Where(x => x.FileID > 0).ToList();
                // The folder is captured now; the user may navigate away while the background loop
                // is still working.
                current_folder_id = this.CurrentFolderID;
                account_key = Common.GetAccountKey();
                _ = Task.Run(async () => 
                {
                    foreach (var forward_message in _forwardFileList)
                    {
                        // Locally cached files are uploaded from disk, with a one-second pause
                        // between items.
                        if (forward_message.FromLocal)
                        {
                            this.UploadFile(current_folder_id, forward_message.FileName, forward_message.FileLocalPath);
                            Thread.Sleep(1000);
                        }
                        else if (forward_message.FromHost != Settings.CompanyHost)
                        {
                            if (Common.IsNote(forward_message.FileType))
                            {
                                await CrossForwardNote(account_key, current_folder_id, forward_message);
                                // The list is refreshed only if the user is still viewing the
                                // folder the forward was started in.
                                if(current_folder_id == CurrentFolderID)
                                {
                                    await GetFolderAndFileList(current_folder_id, parent_folder_id, false, false);
                                }
                            }
                            else
                            {
                                // The download is started on the main thread because it inserts a
                                // placeholder into the bound Items collection.
                                Device.BeginInvokeOnMainThread(() => DownloadFileForCrossForward(account_key, current_folder_id, forward_message.FileID, forward_message.FileName, forward_message));
                                Thread.Sleep(1000);
                            }
                        }
                        else if (forward_message.FromFolderID != CurrentFolderID)
                        {
                            // The sender's token is sent only when the forward came from a
                            // different account; same-account copies pass an empty token.
                            string token = forward_message.FromAccount != account_key ? forward_message.FromToken : string.Empty;
                            try
                            {
                                var result = await this.api_service.CopyFile(forward_message.FileID, forward_message.FileName, current_folder_id, token);
                                // The reply is expected to hold a "Result" object with a "success"
                                // flag; a missing key throws, and that forward is skipped so the
                                // remaining ones still run.
                                Dictionary<string, Dictionary<string, object>> json = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(result);
                                if (Convert.ToBoolean(json["Result"]["success"]))
                                {
                                    if (current_folder_id == CurrentFolderID)
                                    {
                                        await GetFolderAndFileList(current_folder_id, parent_folder_id, false, false);
                                    }                                
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                });
                // Runs as soon as the task is started, not after it finishes, so the UI leaves
                // receiving mode immediately.
                IsReceivingForward = false;
                Common.ForwardMessageList.Clear();
            }        
            catch (Exception)
            {
            }
        } 

        /// <summary>
        /// Adds a placeholder "upload" row with a progress bar and starts a download from the
        /// source host, passing the forward details and placeholder as state.
        /// </summary>
        void DownloadFileForCrossForward(string account_key, long folder_id, long file_id, string file_name, ForwardMessage fm)
        {
            try
            {
                string source_page = "CrossForward";
                Document item = new Document(0, 0, "upload", "", $"{AppResources.Forward} " + file_name, "", "0");
                item.ImageSource = fm.FileImageSource;
                item.ShowProgressBar = true;
                item.Comments = source_page;
                Selectable<Document> sa = new Selectable<Document>(item);
                // A new collection is assigned instead of inserting into Items in place, so the
                // property setter runs with the placeholder first.
                if (folder_id == CurrentFolderID)
                {
                    ObservableCollection<Selectable<Document>> sas = new ObservableCollection<Selectable<Document>>(this.Items);
                    sas.Insert(0, sa);
                    this.Items = sas;
                }
                // The placeholder is also kept per folder at index 0, so it can be shown again
                // when that folder is listed.
                if (uploading_documents.ContainsKey(folder_id))
                {
                    uploading_documents[folder_id].Insert(0, item);
                }
                else
                {
                    uploading_documents.Add(folder_id, new List<Document>() { item });
                }
                // The tag joins folder, file name and timer ticks with '#', e.g. "42#a.pdf#1200",
                // so repeated downloads of the same name can be told apart.
                string tag = folder_id.ToString() + '#' + file_name + '#' + _timer_ticks.ToString();
                _downloadService.DownloadFile(fm.FromHost, fm.FromToken, file_id, file_name, Convert.ToInt64(fm.FileSize),
                    new { type = source_page, account_key, folder_id, file_id, file_name, fm, document = item }, true, tag);
            }
            catch (Exception ex)
            {                
            }
        }

        /// <summary>
        /// Returns what CreateNote returns for the new note in the target folder, or 0 if any step
        /// throws.
        /// </summary>
        async Task<long> CrossForwardNote(string account_key, long folder_id, ForwardMessage forward_message)
        {
            try
            {
                // The note content is fetched from the source host first, and the value it returns
                // is passed on to CreateNote as the note's content.
                string note_content= await api_service.GetRemoteNoteContent(forward_message.FromAccount,
                    forward_message.FromHost, forward_message.FromToken, forward_message.FileID,
                    forward_message.FileName, forward_message.FileSize);
                // The new note is created as a draft under the receiving account_key and folder.
                return await api_service.CreateNote(forward_message.FileName, "", "Draft", "", "", account_key, folder_id, note_content);
            }
            catch (Exception ex)
            {
            }
            return 0;
        }

        /// <summary>
        /// Drops every pending forward without processing it.
        /// </summary>
        public void CancelReceiveForward()
        {
            IsReceivingForward = false;
            Common.ForwardMessageList.Clear();
        }

        /// <summary>
        /// A link whose target is disconnected is shared from its cached local file; any other file
        /// is first downloaded with the "Share" type.
        /// </summary>
        async void ShareFile(Document s)
        {
            try
            {
                if (s.IsTargetDocLink && s.Target.IsDisconnected)
                {
                    string local_file_path = _downloadService.GetLocalFilePath(s.MasterHost, s.MasterID, s.Name);

                    ShareFileRequest request = new ShareFileRequest {
                        Title = AppResources.ShareFromChatPoint,
                        File = new ShareFile(local_file_path)
                    };
                    await Share.RequestAsync(request);
                    return;
                }

                // ShowProgressBar doubles as an in-progress flag, so a second tap during the
                // download starts nothing.
                if (!s.ShowProgressBar)
                {
                    s.ShowProgressBar = true;                    
                    string source_page = "Share";
                    Document doc = s;
                    // A positive MasterID means the file lives on the master host and is fetched
                    // there with the user's own token; otherwise it is fetched by its own id.
                    if (s.MasterID > 0)
                    {
                        _downloadService.DownloadFile(s.MasterHost, Settings.Token, s.MasterID, s.Name, Convert.ToInt64(s.FileSize), new { type = source_page, document = doc }, true);
                    }
                    else
                    {
                        _downloadService.DownloadFile(s.ID, s.Name, Convert.ToInt64(s.FileSize), new { type = source_page, document = doc }, true);
                    }                 
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// Sends the public-link setting for the selected folder or file, then syncs the toggle and
        /// the link-action panel with the outcome.
        /// </summary>
        async void ShareLink()
        {
            long id = SelectedDocument.ID;
            // The password is cleared when the link is disabled and trimmed otherwise.
            ShareLinkPassword = ShareLinkEnabled == false ? string.Empty : ShareLinkPassword.Trim();
            bool result;
            if (SelectedDocument.Type == "folder")
            {
                result = await ShareFolderToPublic(id, ShareLinkEnabled, ShareLinkPassword);
            }
            else
            {
                result = await ShareFileToPublic(id, ShareLinkEnabled, ShareLinkPassword);
            }
            // On failure the toggle reverts to ShowShareLinkActions, which still holds the last
            // successful state: enabling that fails turns the toggle back off.
            if (result == false)
            {
                ShareLinkEnabled = ShowShareLinkActions;
            }
            // The link actions are shown exactly when sharing ended up enabled.
            if (ShareLinkEnabled == true)
            {
                ShowShareLinkActions = true;
            }
            else
            {
                ShowShareLinkActions = false;
            }
        }

        public void CancelShareLink()
        {
            SelectedDocument = null;
            ShowShareLink = false;
        }

        async void OpenShareLink()
        {
            await Browser.OpenAsync(ShareLinkUri, BrowserLaunchMode.SystemPreferred);
        }

        async void CopyShareLink()
        {
            await Clipboard.SetTextAsync(ShareLinkUri);
        }

        /// <summary>
        /// The share sheet title comes from SelectedDocument, so it must still be set when this
        /// runs.
        /// </summary>
        async void ShareShareLink()
        {
            ShareTextRequest request = new ShareTextRequest {
                Uri = ShareLinkUri
            };
            request.Title = SelectedDocument.Name;
            await Share.RequestAsync(request);
        }

        void ForwardFile()
        {
            this.ForwardFile(false);
        }

        /// <summary>
        /// Queues the selected document, or every selected item, as forward messages and navigates
        /// to the account directory or the groups tab to pick a destination.
        /// </summary>
        async void ForwardFile(bool is_forwarding_to_other_accounts)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                if (SelectedDocument != null)
                {
                    Document document = SelectedDocument;
                    ForwardMessage fm = new ForwardMessage(document, CurrentFolderID);
                    // Links to a disconnected target are marked local with their cache path, so
                    // the receiver uploads the file from disk.
                    fm.FromLocal = document.IsTargetDocLink && document.Target.IsDisconnected;
                    fm.FileLocalPath = fm.FromLocal ? _downloadService.GetLocalFilePath(document.MasterHost, document.MasterID, document.Name) : string.Empty;
                    Common.ForwardMessageList.Add(fm);
                }
                else
                {
                    foreach (var item in SelectedItems)
                    {
                        Document document = item.Data;
                        ForwardMessage fm = new ForwardMessage(document, CurrentFolderID);
                        fm.FromLocal = document.IsTargetDocLink && document.Target.IsDisconnected;
                        fm.FileLocalPath = fm.FromLocal ? _downloadService.GetLocalFilePath(document.MasterHost, document.MasterID, document.Name) : string.Empty;
                        Common.ForwardMessageList.Add(fm);
                    }
                }
                if (is_forwarding_to_other_accounts)
                {
                    // Forwarding to other accounts goes to the account directory; otherwise the
                    // groups tab is opened, with no parameters either way since the list is
                    // shared.
                    await _navigationService.NavigateAsync(new Uri(nameof(AccountDirectoryPage), UriKind.Relative));
                }
                else
                {
                    await _navigationService.NavigateAsync(new Uri("CustomTabbedPage?selectedTab=AllGroups", UriKind.Relative));
                }
            }
        }

        #endregion
    }
}
