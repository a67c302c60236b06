/*
 * Reacts to a finished file download for the group page, choosing what to do by the kind of object
 * the event carries. A plain document is opened in another app, a "Share" request opens the system
 * share sheet, and a saved "CrossForward" file is uploaded to the target folder. Any exception is
 * swallowed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.Views;
using FFImageLoading.Forms;
using Xamarin.Essentials;

namespace ChatPointX.ViewModels
{
    public partial class GroupMainPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {

		async void OnDocumentSaved(FileSavedEvent e)
		{
			// Events that arrive while this page is not the navigated-to page are ignored
			// entirely.
			if (this.IsNavigatedTo == false)
				return;
			Document document = null;
			try
			{
				if (e.ModelObject is Document) {
					document = e.ModelObject;
					if (e.FileSaved == true) {
						if (document != null) {
							document.ShowProgressBar = false;
							document.Progress = 0;
						}
						if (!_downloadService.LaunchApp(e.FilePath)) {
							
						}
					}
				}
				else if (e.ModelObject.type == "Share") {
					document = e.ModelObject.document;
					if (e.FileSaved == true) {
						if (document != null) {
							document.ShowProgressBar = false;
							document.Progress = 0;
						}
						var s = new ShareFileRequest();
						s.Title = AppResources.ShareFromBrineTo;
						s.File = new ShareFile(e.FilePath);
						await Share.RequestAsync(s);
					}
				}
				else if (e.ModelObject.type == "CrossForward" && e.FileSaved == true) {
					document = e.ModelObject.document;
					if (document.Name.StartsWith(AppResources.Forward)) {
						// The upload id joins folder, file name and timer ticks with '#', e.g.
						// folder 7, "a.pdf", ticks 1200 gives "7#a.pdf#1200".
						string upload_id = string.Concat(e.ModelObject.folder_id.ToString(), "#", e.ModelObject.file_name, "#", _timer_ticks.ToString());
						bool uploaded = await _uploadService.UploadFile(e.ModelObject.folder_id, e.ModelObject.file_name, e.FilePath, upload_id, e.ModelObject.account_key);
						// On a failed upload the document is dropped from that folder's pending
						// list, and completion is still published for the folder.
						if (!uploaded) {
							if (uploading_documents.ContainsKey(e.ModelObject.folder_id))
								uploading_documents[e.ModelObject.folder_id].Remove(document);
							_eventAggregator.GetEvent<GroupMainUploadCompleteEvent>().Publish(e.ModelObject.folder_id);
						}
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				// CrossForward documents are left out here, so their progress state is not reset
				// by this handler.
				if (document != null && (e.ModelObject is Document || e.ModelObject.type != "CrossForward")) {
					document.ShowProgressBar = false;
					document.Progress = 0;
				}
			}
		}
	}
}
