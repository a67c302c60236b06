/*
 * Tracks file transfers for the group folder view. Upload progress events fill the progress bars
 * of documents held in uploading_documents, which is keyed by folder id, and completion events
 * remove those documents. Once the current folder has no pending uploads left, its folder and file
 * list is reloaded. Downloads start from a selected document, and ShowProgressBar also acts as a
 * flag that a transfer is already running.
 */
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.Helpers;
using Prism;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;


using ChatPointX.Events;

namespace ChatPointX.ViewModels
{
    partial class GroupMainPageViewModel
    {
        private void OnFileUploadProgressChanged(object sender, UploadEventArgs e)
        {
            try
            {
                // The tag has the form folder#name#ticks, so "12#a#b.pdf#345" gives folder 12,
                // name "a#b.pdf" and ticks 345. The name lies between the first and the last '#',
                // so it may contain '#' itself. A tag that is malformed or not numeric throws, and
                // the empty catch ignores it.
                dynamic info = e.FileUploadProgress.Tag;
                int first_hash_index = info.IndexOf("#");
                int last_hash_index = info.LastIndexOf("#");
                long folder_id = System.Convert.ToInt64(info.Substring(0, first_hash_index));
                string name = info.Substring(first_hash_index + 1, last_hash_index - (first_hash_index + 1));

                // Only events whose ticks match the current _timer_ticks are applied.
                if (System.Convert.ToInt64(info.Substring(last_hash_index + 1)) == _timer_ticks && uploading_documents.ContainsKey(folder_id))
                {
                    foreach (var doc in uploading_documents[folder_id].ToList())
                    {
                        if (doc.Name.Contains(name))
                        {
                            doc.ShowProgressBar = true;

                            // A CrossForward document maps its upload percentage into the upper
                            // half of the bar, from 0.5 to 1.
                            double _Percentage = doc.Comments == "CrossForward" ? 0.5 + e.FileUploadProgress.Percentage / 100 / 2d : e.FileUploadProgress.Percentage / 100;
                            // Math.Max keeps the bar from moving backwards when events arrive out
                            // of order.
                            doc.Progress = System.Math.Max(doc.Progress, _Percentage);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        private async void OnFileUploaded(object sender, UploadEventArgs e)
        {
            try
            {
                Document doc = e.Attachment as Document;
                // The upload service's completion events carry no Attachment; their tag names the
                // folder, which OnUploadComplete reads.
                if (doc == null)
                {
                    OnUploadComplete(e);
                    return;
                }
                // Completion events carry no FileUploadProgress; FileSaved says whether the server kept the file.
                if (e.FileSaved == true)
                {
                    // doc.ID is used as the folder key here. If the key is missing, the indexer
                    // throws and the catch swallows it.
                    if (uploading_documents[doc.ID].Contains(doc))
                    {
                        uploading_documents[doc.ID].Remove(doc);
                    }

                    UploadComplete(doc.ID);
                }
                else {
                    // A failed save drops every pending upload in that folder, not just this
                    // document.
                    foreach (var d in uploading_documents[doc.ID].ToList())
                    {
                        uploading_documents[doc.ID].Remove(d);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        private async void UploadComplete(long folder_id)
        {
            // The list reloads once, after the last pending upload in the folder that is currently
            // shown.
            if (folder_id == CurrentFolderID && uploading_documents[folder_id].Count == 0)
            {
                await GetFolderAndFileList(CurrentFolderID, parent_folder_id, false, false);
            }
        }
        
        private void DownloadFile(Selectable<Document> ss)
        {
            try
            {
                Document doc = ss.Data;
                // A link whose target is disconnected opens the copy that was already downloaded
                // instead of fetching it again.
                if (doc.IsTargetDocLink == true && doc.Target.IsDisconnected == true)
                {
                    _downloadService.OpenDownloadedFile(doc.MasterHost, doc.MasterID, doc.Name);
                }
                else if (doc.ShowProgressBar == false)
                {
                    // This is set before the download starts, so a second tap while it runs is
                    // ignored.
                    doc.ShowProgressBar = true;

                    // A document with a MasterID is fetched from its master host with the user's
                    // token. Otherwise it is fetched by its own ID.
                    if (doc.MasterID > 0)
                    {
                        _downloadService.DownloadFile(doc.MasterHost, Settings.Token, doc.MasterID, doc.Name, System.Convert.ToInt64(doc.FileSize), doc, true, "");
                    }
                    else
                    {
                        _downloadService.DownloadFile(doc.ID, doc.Name, System.Convert.ToInt64(doc.FileSize), doc, true, "", "");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }
    }
}
