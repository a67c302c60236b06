/*
 * Shows an upload in progress and starts it. A placeholder document goes at the top of the
 * folder's listing and into a per-folder pending list before the upload service is awaited. If the
 * upload fails, the placeholder is taken out of both. If it succeeds, this method leaves the
 * placeholder in place.
 */
using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.Views;
using Microsoft.AppCenter.Analytics;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Map = System.ValueTuple<ChatPointX.Models.Document, int>;
using Plugin.Multilingual;
namespace ChatPointX.ViewModels
{
    public partial class GroupMainPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        private async void UploadFile(long folder_id, string file_name, string file_path, byte[] file_data = null)
        {
            // If the name or path is empty, nothing is shown or uploaded.
            if (file_name!="" && file_path!="")
            {
                //show progress in cell
                Document document = new Document(0, 0, "upload", "", i18n.AppResources.Uploading + " " + file_name, "", "0");
                document.ImageSource = Common.GetLocalFileImageSource(file_path, file_name, file_data);
                ObservableCollection<Selectable<Document>> new_items = new ObservableCollection<Selectable<Document>>();
                Selectable<Document> selectable_document = new Selectable<Document>(document);
                if (folder_id == CurrentFolderID)
                {//current folder still alive
                    // The listing is replaced by a new collection with the placeholder at index 0,
                    // rather than edited in place.
                    foreach (var d in Items)//clone
                    {
                        new_items.Add(d);
                    }
                    new_items.Insert(0, selectable_document);
                    Items = new_items;
                };
                // Newest pending upload goes first, matching its position in the listing.
                if (uploading_documents.ContainsKey(folder_id))
                {
                    uploading_documents[folder_id].Insert(0,document);
                }
                else
                {
                    uploading_documents.Add(folder_id, new List<Document>() { document});
                }
                // For example, folder 7, file "a.pdf" and tick count 42 give "7#a.pdf#42".
                string message_tag = folder_id + "#" + file_name + "#" + _timer_ticks;
                var uploaded = await _uploadService.UploadFile(folder_id,file_name, file_path,file_data,message_tag, "");
                if (!uploaded)
                {
                    uploading_documents[folder_id].Remove(document);
                    // new_items has entries only if the placeholder was inserted above. The list
                    // is rebuilt from the current Items because Items may have been replaced
                    // during the await.
                    if(folder_id == CurrentFolderID && new_items.Count()>0)//current folder still alive
                    {
                        new_items = new ObservableCollection<Selectable<Document>>(Items.ToList());
                        new_items.Remove(selectable_document);
                        Items = new_items;
                    }
                }
            }
        }

        
    }
}
