/*
 * Handles the navigation and menu actions of a group's document browser: it opens folders and
 * files, goes to the detail, statistics, keyword and recycle-bin pages, runs the note and
 * subfolder dialogs, and picks files to upload. Most navigation methods share the CanNavigate
 * flag. Each one checks the flag and clears it before awaiting NavigateAsync, so a second tap
 * during navigation does nothing. This code sets the flag back to true only on paths that end
 * without navigating. Folder browsing keeps a stack of parent folder ids: entering a folder
 * pushes, and a back entry pops. Action sheets map the chosen localized label back to a method by
 * comparing strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using i18n = ChatPointX.i18n;
using Common = ChatPointX.Helpers.Common;
using Constants = ChatPointX.Helpers.Constants;
using Settings = ChatPointX.Helpers.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;
using ChatPointX.Models;
using ChatPointX.Services;
using FFImageLoading;

namespace ChatPointX.ViewModels
{
	public partial class GroupMainPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
	{
		/// <summary>
		/// Opens a list entry. Folders and back entries reload the listing in place. A file tap
		/// either selects the file or opens it in ChatRoomPro.
		/// </summary>
		private async void GoChat(Selectable<Document> ss)
		{
			Document data = ss.Data;
			if (CanNavigate)
			{
				CanNavigate = false;

				// Folder and back entries share this path; the check on ParentFolderID of 0 below
				// tells them apart.
				if (data.Type == "folder" || data.Type == "back")
				{
					if (ShowCopy || ShowMove)
					{
						// While a copy or move is pending, a folder marked as a target doc link is
						// not entered. The flag is restored so the next tap still works.
						if (data.IsTargetDocLinkFolder)
						{
							CanNavigate = true;
							return;
						}
					}
					if (!IsSelectionMode)
					{
						// ParentFolderID 0 marks the back entry. It pops the parent saved on entry
						// and writes it into the entry. For example, entering folder A from parent
						// X pushes X, and going back pops X. Every back needs an earlier push,
						// because Stack.Pop throws on an empty stack.
						if (data.ParentFolderID == 0)
						{
							data.ParentFolderID = parent_folder_stack.Pop();
							parent_folder_id = data.ParentFolderID;
						}
						else
						{
							parent_folder_stack.Push(parent_folder_id);
							parent_folder_id = data.ParentFolderID;
							// Caches the entered folder's name under its id.
							folder_names[data.ID] = data.Name;
						}

						CurrentFolderID = data.ID;
						IsTargetDocLinkFolder = data.IsTargetDocLinkFolder;

						await GetFolderAndFileList(data.ID, data.ParentFolderID);
					}
					else
					{
						// In selection mode, folder taps don't navigate.
						CanNavigate = true;
					}
				}
				else if (data.Type == "file")
				{
					// For contacts, and for conference entries that are doc links, a file tap
					// selects the file and opens the selection action list instead of a chat room.
					// During move or copy it only restores the flag.
					if (
						Group.Target.TargetType == "contact_in" || Group.Target.TargetType == "contact_out"
						|| (Group.Target.TargetType == "conference" && data.IsTargetDocLink))
					{
						if (!ShowMove && !ShowCopy)
						{
							CancelSelectionMode();
							SelectedDocument = data;
							ListSelectionModeAction();
						}

						CanNavigate = true;
					}
					else if (!IsSelectionMode && !ShowCopy && !ShowMove)
					{
						NavigationParameters parameters = new NavigationParameters();

						// The ExpandoObject member names become the keys carried under
						// "ChatRoomInfo", so renaming a member changes what the page receives.
						dynamic d = new System.Dynamic.ExpandoObject();
						d.ChatRoomName = data.Name;
						d.Type = "doc";
						d.ChatID = data.ID;
						d.FolderID = data.ParentFolderID;
						d.IsDownloadable = true;
						d.FileType = data.FileType;
						d.FolderUserID = data.FolderUserID;
						d.PhysicalFileName = data.PhysicalFileName;
						d.ContactTarget = Group.Target;

						parameters.Add("ChatRoomInfo", d);

						await _navigationService.NavigateAsync("ChatRoomPro", parameters);
					}
					else
					{
						CanNavigate = true;
					}
				}
				else
				{
					CanNavigate = true;
				}
			}
		}

		/// <summary>
		/// Picks the IDs in priority order: the tapped entry, then the single SelectedDocument,
		/// then selected_file_ids. The last one passes the list reference itself, not a copy.
		/// </summary>
		private async void GoFileKey(Selectable<Document> ss = null)
		{
			if (CanNavigate)
			{
				CanNavigate = false;

				NavigationParameters navparam = new NavigationParameters();

				if (ss != null)
				{
					Document data = ss.Data;
					navparam.Add("IDs", new List<long> { data.ID });
				}
				else if (SelectedDocument != null)
				{
					navparam.Add("IDs", new List<long> { SelectedDocument.ID });
				}
				else
				{
					navparam.Add("IDs", selected_file_ids);
				}

				navparam.Add("Group", Group);

				await _navigationService.NavigateAsync("FileKeyPage", navparam);
			}
		}

		private async void GoToSearch()
		{
			if (CanNavigate)
			{
				CanNavigate = false;

				// Group id and name travel in the URI query string, which Prism turns into
				// navigation parameters.
				await _navigationService.NavigateAsync($"SearchTabbedPage?selectedTab=SearchPage&GroupID={GroupID}&GroupName={GroupName}", null);
			}
		}

		private async void GoToGroupDetails()
		{
			if (CanNavigate)
			{
				CanNavigate = false;

				NavigationParameters parameters = new NavigationParameters();

				// IsContact is tested first, so a target that is both a contact and a connected
				// conference goes to UserDetailPage.
				if (Group.Target.IsContact)
				{
					parameters.Add("ContactTarget", Group.Target);

					await _navigationService.NavigateAsync("UserDetailPage", parameters);
				}
				else if (Group.Target.IsConnectedConference)
				{
					parameters.Add("ChatGroup", Group);

					await _navigationService.NavigateAsync("ConferenceManagementPage", parameters);
				}
				else
				{
					parameters.Add("ChatGroup", Group);

					await _navigationService.NavigateAsync("GroupDetailPage", parameters);
				}
			}
		}

		private async void GoToConferenceManagement()
		{
			if (CanNavigate)
			{
				CanNavigate = false;

				NavigationParameters parameters = new NavigationParameters();
				parameters.Add("ChatGroup", Group);

				await _navigationService.NavigateAsync("ConferenceManagementPage", parameters);
			}
		}

		private async void GoToGroupInformation()
		{
			if (CanNavigate)
			{
				CanNavigate = false;

				NavigationParameters parameters = new NavigationParameters();
				parameters.Add("ChatGroup", Group);

				await _navigationService.NavigateAsync("GroupDetailPage", parameters);
			}
		}

		private async void GoToUserDetails()
		{
			if (CanNavigate)
			{
				CanNavigate = false;

				NavigationParameters parameters = new NavigationParameters();
				parameters.Add("ContactTarget", Group.Target);

				await _navigationService.NavigateAsync("UserDetailPage", parameters);
			}
		}

		private async void GoToGroupRecycleBin()
		{
			if (CanNavigate)
			{
				CanNavigate = false;

				NavigationParameters parameters = new NavigationParameters();
				parameters.Add("ChatGroup", Group);

				await _navigationService.NavigateAsync("GroupRecycleBinPage", parameters);
			}
		}

		/// <summary>
		/// Only a selected file opens detail. With no selection, or with a folder selected, nothing
		/// happens and the flag is untouched.
		/// </summary>
		private async void GoToFileDetail()
		{
			if (
				SelectedDocument != null
				&& SelectedDocument.IsFile
				&& CanNavigate
			)
			{
				CanNavigate = false;

				NavigationParameters navparam = new NavigationParameters();
				navparam.Add("Document", SelectedDocument);

				await _navigationService.NavigateAsync("FileDetailPage", navparam);
			}
		}

		/// <summary>
		/// With from_selection false, as the action sheet calls it, only Group is sent. With true,
		/// SelectedDocument wins, then folder ids, then file ids. When folder ids exist, file ids
		/// are not sent at all.
		/// </summary>
		private async void GoToKeywordsMatrix(bool from_selection = false)
		{
			if (CanNavigate)
			{
				CanNavigate = false;

				NavigationParameters navparam = new NavigationParameters();

				if (from_selection)
				{
					if (SelectedDocument != null)
					{
						if (SelectedDocument.Type == "folder")
						{
							navparam.Add("FolderIDs", new List<long> { SelectedDocument.ID });
						}
						else
						{
							navparam.Add("DocumentIDs", new List<long> { SelectedDocument.ID });
						}
					}
					else if (selected_folder_ids.Count > 0)
					{
						navparam.Add("FolderIDs", selected_folder_ids);
					}
					else if (selected_file_ids.Count > 0)
					{
						navparam.Add("DocumentIDs", selected_file_ids);
					}
				}

				navparam.Add("Group", Group);

				await _navigationService.NavigateAsync("KeywordsMatrixPage", navparam);
			}
		}

		private async void GoToStatistics()
		{
			if (CanNavigate)
			{
				CanNavigate = false;

				NavigationParameters navparam = new NavigationParameters();
				navparam.Add("Group", Group);

				await _navigationService.NavigateAsync("StatisticsPage", navparam);
			}
		}

		private void GoCreateNote()
		{
			ShowCreateNote = true;
		}

		/// <summary>
		/// A blank or whitespace name is ignored and the dialog stays open.
		/// </summary>
		private async void ConfirmCreateNote()
		{
			if (!string.IsNullOrWhiteSpace(NoteName))
			{
				await CreateNote();
				CancelCreateNote();
			}
		}

		/// <summary>
		/// Keeps the dialog open and clears the name, so several notes can be created in a row.
		/// </summary>
		private async void ConfirmCreateNoteAndNext()
		{
			if (!string.IsNullOrWhiteSpace(NoteName))
			{
				await CreateNote();

				NoteName = string.Empty;
			}
		}

		/// <summary>
		/// Resets the name as well as hiding the dialog, so the next open starts empty.
		/// </summary>
		public void CancelCreateNote()
		{
			NoteName = string.Empty;
			ShowCreateNote = false;
		}

		private void GoCreateSubFolder()
		{
			ShowCreateSubFolder = true;
		}

		private async void ConfirmCreateSubFolder()
		{
			if (!string.IsNullOrWhiteSpace(SubFolderName))
			{
				await CreateSubFolder();
				CancelCreateSubFolder();
			}
		}

		public void CancelCreateSubFolder()
		{
			SubFolderName = string.Empty;
			ShowCreateSubFolder = false;
		}

		/// <summary>
		/// Builds the menu from the target kind, the domain level and the user's role, then
		/// dispatches on the returned label. Cancel returns a label that matches no branch, so
		/// nothing happens.
		/// </summary>
		private async void ListGroupActionAsync()
		{
			string action = string.Empty;

			List<string> displayActions = new List<string>();

			if (Group.Target.IsConnectedConference)
			{
				displayActions.Add(i18n.AppResources.ConferenceInfo);
			}

			if (!Group.Target.IsContact)
			{
				displayActions.Add(i18n.AppResources.GroupInformation);
			}

			if (Group.Target.IsContact)
			{
				displayActions.Add(i18n.AppResources.UserDetail);
			}

			// The keyword matrix needs a high enough domain level and is hidden for external
			// users.
			if (Common.GetDomainLevel() >= Common.RequiredDomainLevel_KeywordsMatrix && !Settings.IsExternal)
			{
				displayActions.Add(i18n.AppResources.KeywordsMatrix);
			}

			// Statistics show for owners and admins, or for anyone when search is not permitted,
			// and in both cases only at a high enough domain level. The label follows the target
			// kind.
			if (IsOwnerOrAdmin || !Group.IsSearchPermitted)
			{
				if (Common.GetDomainLevel() >= Common.RequiredDomainLevel_Statistics)
				{
					if (Group.Target.IsConnectedConference)
					{
						displayActions.Add(i18n.AppResources.ConferenceStatistics);
					}
					else if (!Group.Target.IsContact)
					{
						displayActions.Add(i18n.AppResources.GroupStatistics);
					}
					else if (Group.Target.IsContact)
					{
						displayActions.Add(i18n.AppResources.ContactStatistics);
					}
				}
			}

			// Only owners see the recycle bin and the destructive actions.
			if (IsOwner)
			{
				displayActions.Add(i18n.AppResources.RecycleBin);

				if (!Group.Target.IsContact && !Group.Target.IsConnectedConference)
				{
					displayActions.Add(i18n.AppResources.DeleteGroup);
				}

				// Disconnect is offered only for a connected contact from another domain.
				if (Group.Target.IsConnectedContact && !Group.Target.IsSameDomainContact)
				{
					displayActions.Add(i18n.AppResources.DisconnectContact);
				}

				if (Group.Target.IsDisconnectedContact)
				{
					displayActions.Add(i18n.AppResources.DeleteContact);
				}
			}


			action = await _pageDialogService.DisplayActionSheetAsync(GroupName, i18n.AppResources.Cancel, null
				, displayActions.ToArray());

			if (action == i18n.AppResources.ConferenceInfo)
			{
				GoToConferenceManagement();
			}
			else if (action == i18n.AppResources.GroupInformation)
			{
				GoToGroupInformation();
			}
			else if (action == i18n.AppResources.UserDetail)
			{
				GoToUserDetails();
			}
			else if (action == i18n.AppResources.KeywordsMatrix)
			{
				GoToKeywordsMatrix(false);
			}
			else if (action == i18n.AppResources.RecycleBin)
			{
				GoToGroupRecycleBin();
			}
			else if (
				action == i18n.AppResources.DeleteGroup
				|| action == i18n.AppResources.DeleteContact
				|| action == i18n.AppResources.DisconnectContact
			)
			{
				// Delete group, delete contact and disconnect contact all go through DeleteGroup.
				DeleteGroup();
			}
			else if (
				action == i18n.AppResources.GroupStatistics
				|| action == i18n.AppResources.ConferenceStatistics
				|| action == i18n.AppResources.ContactStatistics
			)
			{
				GoToStatistics();
			}
		}

		/// <summary>
		/// Lets the user choose document, photo or video. Each choice starts a picker that uploads
		/// into the current folder.
		/// </summary>
		private async void ListUploadOption()
		{
			string action = string.Empty;
			action = await _pageDialogService.DisplayActionSheetAsync(i18n.AppResources.Upload, i18n.AppResources.Cancel, null
				, i18n.AppResources.Document, i18n.AppResources.Photo, i18n.AppResources.Video);

			if (action == i18n.AppResources.Document)
			{
				PickFile();
			}
			else if (action == i18n.AppResources.Photo)
			{
				PickImage();
			}
			else if (action == i18n.AppResources.Video)
			{
				PickVideo();
			}
		}

		private async void PickFile()
		{
			try
			{
				FileData fileData = await CrossFilePicker.Current.PickFile();

				if (fileData == null)
					return; // user canceled file picking
				
				// Undoes percent-escapes, so "my%20file.pdf" becomes "my file.pdf".
				string decoded_name = Uri.UnescapeDataString(fileData.FileName);
				string decoded_path = Uri.UnescapeDataString(fileData.FilePath);

				if (decoded_path.StartsWith("file://"))
				{
					decoded_path = decoded_path.Substring(7);
				}
				long folder_id = CurrentFolderID;

				// Document picks pass the file bytes. Photo and video uploads pass null and rely
				// on the path alone.
				UploadFile(folder_id, decoded_name, decoded_path, fileData.DataArray);
			}
			catch (Exception e)
			{
				Common.HandleCommonException(e, _pageDialogService);
			}
		}

		private async void PickImage()
		{
			try
			{
				// A null list means the picker was dismissed.
				IList<MultiMediaFile> file_list = await _multiMediaPickerService.PickPhotosAsync();

				if (file_list == null)
				{
					return; // user canceled file picking
				}

				// The folder is captured before the background loop, so browsing to another folder
				// won't redirect the queued uploads.
				long folder_id = CurrentFolderID;

				// upload every picked image to the current folder
				_ = Task.Run(() => {
					foreach (MultiMediaFile pickedFile in file_list)
					{
						// The name is the text after the last "/": "/storage/DCIM/img1.jpg" gives
						// "img1.jpg". With no slash, LastIndexOf returns -1 and the whole path is
						// kept.
						string file_name = pickedFile.Path.Substring(pickedFile.Path.LastIndexOf("/") + 1);
						string path = pickedFile.Path;

						UploadFile(folder_id, file_name, path, null);
						// Waits one second after each UploadFile call, so n photos take at least n
						// seconds to dispatch.
						Thread.Sleep(1000);
					}
				});
			}
			catch (Exception e)
			{
				Common.HandleCommonException(e, _pageDialogService);
			}
		}

		private async void PickVideo()
		{
			try
			{
				// Same flow as PickImage, but for videos.
				IList<MultiMediaFile> file_list = await _multiMediaPickerService.PickVideosAsync();

				if (file_list == null)
				{
					return; // user canceled file picking
				}

				long folder_id = CurrentFolderID;

				// upload every picked video to the current folder
				_ = Task.Run(() => {
					foreach (MultiMediaFile pickedFile in file_list)
					{
						string file_name = pickedFile.Path.Substring(pickedFile.Path.LastIndexOf("/") + 1);
						string path = pickedFile.Path;

						UploadFile(folder_id, file_name, path, null);
						Thread.Sleep(1000);
					}
				});
			}
			catch (Exception e)
			{
				Common.HandleCommonException(e, _pageDialogService);
			}
		}
	}
}
