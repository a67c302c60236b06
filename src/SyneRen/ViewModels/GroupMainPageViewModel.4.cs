using SyneRen.Events;
using SyneRen.Helpers;
using SyneRen.i18n;
using SyneRen.Models;
using SyneRen.Services;
using SyneRen.Views;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Multilingual;
using Prism.Navigation;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SyneRen.ViewModels {
    public partial class GroupMainPageViewModel : Prism.Mvvm.BindableBase, INavigatedAware, Prism.IActiveAware, Prism.Navigation.IDestructible {
        private async void OnDownloadComplete(DownloadEventArgs e) {
            // Completions that arrive while the app is in the background are dropped and never
            // replayed here.
            if (App.is_background) { return; }
            try {
                System.Diagnostics.Debug.WriteLine("GroupMainPageViewModel OnDownloadComplete");
                Document update_document = (from s in documents where s.Tag == e.Tag select s).FirstOrDefault();
                // A null Message is treated as success, with the path taken from the event args
                // rather than from a server response.
                if (e.Message == null) {
                    if (update_document != null) {
                        update_document.IsDownloading = false;
                        update_document.ImageName = "download.png";
                        update_document.file_path = e.FilePath;
                    }
                    return;
                }
                Newtonsoft.Json.Linq.JObject dict = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(e.Message);
                // "status" must be present and convertible to an integer; otherwise the exception
                // ends up in the empty catch.
                if (Convert.ToInt32(dict["status"]) == 1) {
                    if (update_document != null) {
                        update_document.IsDownloading = false;
                        update_document.ImageName = "download.png";
                        if (dict.ContainsKey("file_path")) { update_document.file_path = dict["file_path"].ToString(); }
                        if (dict.ContainsKey("file_url")) { update_document.Link = dict["file_url"].ToString(); }
                    }
                } else if (Convert.ToInt32(dict["status"]) == -402) {
                    // update_document may be null here if no document has the tag; the resulting
                    // exception is swallowed by the catch.
                    Helpers.Common.HandleNotEnoughSpaceError(update_document.Name);
                } else if (Convert.ToInt32(dict["status"]) == -405) {
                    Helpers.Common.HandleMaxUploadLimitError(update_document.Name, Convert.ToInt32(dict["max_file_size_mb"]));
                } else if (Convert.ToInt32(dict["status"]) == -3) {
                    await App.Current.MainPage.DisplayAlert(Labels.DownloadErrorText, Labels.FileNotFoundInServerText, Labels.OKText);
                } else if (Convert.ToInt32(dict["status"]) == -404) {
                    await App.Current.MainPage.DisplayAlert(Labels.DownloadErrorText, Labels.FileNoPermissionText, Labels.OKText);
                } else {
                    // Any status not handled above is reported to App Center with the raw
                    // response, post data and file names.
                    Crashes.TrackError(new Exception("queue_download 특성 상 표시되지 않는 경우"), new Dictionary<string, string>() {
                            { "e.FileUploadResponse", e.Message },
                            { "post_data", e.Task.PostData },
                            { "files", JsonConvert.SerializeObject(e.Task.files.ToDictionary(a => a.Key,a => a.Value.file_name)) },
                        });
                }
            } catch { }
        }
        private void OnUploadComplete(UploadEventArgs e) {
            if (App.is_background == false) {
                InvokeTask(e);

                async void InvokeTask(UploadEventArgs e) {
                    try {
                        int start_uuid_index = e.FileUploadResponse.Tag.IndexOf("#");
                        int last_uuid_index = e.FileUploadResponse.Tag.LastIndexOf("#");
                        long cb = Convert.ToInt64(e.FileUploadResponse.Tag.Substring(0, start_uuid_index));
                        string filename = e.FileUploadResponse.Tag.Substring(start_uuid_index + 1, last_uuid_index - (start_uuid_index + 1));
                        // The tag is parsed as "<cb>#<filename>#<ticks>"; for example
                        // "12#report.pdf#6377" gives cb 12, filename "report.pdf" and ticks 6377.
                        // A tag without '#' makes Substring throw, which the empty catch swallows.
                        if ((long)Convert.ToInt64(e.FileUploadResponse.Tag.Substring(last_uuid_index + 1)) == this._timer_ticks) {
                            Dictionary<string,object> dict = JsonConvert.DeserializeObject<Dictionary<string,object>>((string)e.FileUploadResponse.Message);
                            if(Convert.ToInt32(dict["status"]) == -402) {
                                Helpers.Common.HandleNotEnoughSpaceError(filename);
                            } else if(Convert.ToInt32(dict["status"]) == -405) {
                                Helpers.Common.HandleMaxUploadLimitError(filename, Convert.ToInt32(dict["max_file_size_mb"]));
                            }
                            if (uploading_documents.ContainsKey(cb)) {
                                List<Document> delete_documenets = new List<Document>();
                                // Iterates over a copy and removes in a second pass, because
                                // removing from the list while enumerating it would throw.
                                foreach (var document in uploading_documents[cb].ToList()) {
                                    // Matching is by substring, so every uploading document whose
                                    // name contains the filename is removed, not only an exact
                                    // match.
                                    if (document.Name.Contains(filename)) {
                                        delete_documenets.Add(document);
                                    }
                                }
                                foreach (var document in delete_documenets) {
                                    uploading_documents[cb].Remove(document);
                                }
                            }
                            // Published even when no entry for cb exists, so subscribers are
                            // notified for every handled completion.
                            _eventAggregator.GetEvent<GroupMainUploadCompleteEvent>().Publish(cb);
                        }
                    } catch (Exception ) { }
                }
            }
        }
    }
}
