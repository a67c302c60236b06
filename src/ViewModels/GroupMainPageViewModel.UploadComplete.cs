using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.Views;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Multilingual;
using Prism;
using Prism.Navigation;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.ViewModels {
    public partial class GroupMainPageViewModel : Prism.Mvvm.BindableBase, INavigatedAware, Prism.IActiveAware, Prism.Navigation.IDestructible {
        // The download completion of this piece (another app's download queue: Labels, per-row tags,
        // DownloadEventArgs.Task) is left out; downloads complete through OnFileDownloaded.
        private void OnUploadComplete(UploadEventArgs e) {
            // The app has no background flag to test here; every completion is handled.
            {
                InvokeTask(e);

                async void InvokeTask(UploadEventArgs e) {
                    try {
                        int first_hash_index = e.FileUploadResponse.Tag.IndexOf("#");
                        int last_hash_index = e.FileUploadResponse.Tag.LastIndexOf("#");
                        long folder_id = Convert.ToInt64(e.FileUploadResponse.Tag.Substring(0, first_hash_index));
                        string filename = e.FileUploadResponse.Tag.Substring(first_hash_index + 1, last_hash_index - (first_hash_index + 1));
                        // The tag is parsed as "<folder_id>#<filename>#<ticks>"; for example
                        // "12#report.pdf#6377" gives folder_id 12, filename "report.pdf" and ticks 6377.
                        // A tag without '#' makes Substring throw, which the empty catch swallows.
                        if (Convert.ToInt64(e.FileUploadResponse.Tag.Substring(last_hash_index + 1)) == this._timer_ticks) {
                            Dictionary<string,object> dict = JsonConvert.DeserializeObject<Dictionary<string,object>>((string)e.FileUploadResponse.Message);
                            if(Convert.ToInt32(dict["status"]) == -402) {
                                Helpers.Common.HandleNotEnoughSpaceError(filename);
                            } else if(Convert.ToInt32(dict["status"]) == -405) {
                                Helpers.Common.HandleMaxUploadLimitError(filename, Convert.ToInt32(dict["max_file_size_mb"]));
                            }
                            if (uploading_documents.ContainsKey(folder_id)) {
                                List<Document> delete_documenets = new List<Document>();
                                // Iterates over a copy and removes in a second pass, because
                                // removing from the list while enumerating it would throw.
                                foreach (var document in uploading_documents[folder_id].ToList()) {
                                    // Matching is by substring, so every uploading document whose
                                    // name contains the filename is removed, not only an exact
                                    // match.
                                    if (document.Name.Contains(filename)) {
                                        delete_documenets.Add(document);
                                    }
                                }
                                foreach (var document in delete_documenets) {
                                    uploading_documents[folder_id].Remove(document);
                                }
                            }
                            // Published even when no entry for folder_id exists, so subscribers are
                            // notified for every handled completion.
                            _eventAggregator.GetEvent<GroupMainUploadCompleteEvent>().Publish(folder_id);
                        }
                    } catch (Exception ) { }
                }
            }
        }
    }
}
