/*
 * Server calls and dialog setup for the group main page view model. GetChatGroup loads the group's
 * settings into Group, and GetChatGroupAncestor rebuilds the folder stack used to move back up the
 * hierarchy. DisconnectDirectContact and DeleteDirectContact send contact changes, and DeleteGroup
 * fills in the confirmation dialog text. Each request method logs out on a null response and
 * passes any exception, including a missing "Result" or "Table" key, to the common exception
 * handler.
 */
using System;
using System.Collections.Generic;
using Prism;
using Prism.Mvvm;
using Prism.Navigation;
using ChatPointX.Models;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ChatPointX.ViewModels
{
	public partial class GroupMainPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
	{
		private async Task GetChatGroup()
        {
			try
			{
				dynamic js_res = await api_service.GetChatGroupSettings(new List<long>() { GroupID }, include_groups_without_settings: true);

				if (js_res != null)
				{
					var response = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(js_res);

					// Only the first row is used; if Table is empty, Group keeps its previous
					// value.
					if (response["Result"]["Table"].Count > 0)
					{
						Dictionary<string, object> group = response["Result"]["Table"][0];

						ChatGroup new_group = new ChatGroup();
						new_group.InitFromChatGroupSettings(group);

						Group = new_group;
					}
				}
				else
				{
					Common.Logout(_navigationService);
				}
			}
			catch (Exception ex)
			{
				Common.HandleCommonException(ex, _pageDialogService);
			}
		}

		private async Task GetChatGroupAncestor()
        {
			// The stack is reset before the request, so after a null response or an exception it
			// stays empty.
			parent_folder_stack = new Stack<long>();

			try
			{
				dynamic js_res = await api_service.GetAllAncestorFoldersByFolderId(this.CurrentFolderID);

				if (js_res != null)
				{
					var response = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(js_res);
					int count = response["Result"]["Table"].Count;
					response["Result"]["Table"].Reverse();

					// With zero or one row the stack stays empty and parent_folder_id is
					// unchanged.
					if (count > 1)
					{
						// 0 sits at the bottom as the root entry. Example: reversed rows A, B, C
						// with C as the current folder push 0, A, B, then pop B, leaving 0, A with
						// parent_folder_id = B.
						parent_folder_stack.Push(0);
						foreach (Dictionary<string, object> r in response["Result"]["Table"])
						{
							var id = Convert.ToInt64(r["id"]);
							var folder_name = Convert.ToString(r["folder_name"]);
							if (id == CurrentFolderID)
							{
								// The popped entry is the last id pushed (or the root 0 if the
								// current folder comes first), and that id is still held in
								// parent_folder_id. If the current folder is never found, nothing
								// is popped.
								parent_folder_stack.Pop();
								break;
							}
							parent_folder_stack.Push(id);
							parent_folder_id = id;
							folder_names[id] = folder_name;
						}
					}
				}
				else
				{
					Common.Logout(_navigationService);
				}
			}
			catch (Exception ex)
			{
				Common.HandleCommonException(ex, _pageDialogService);
			}
		}

		private async Task DisconnectDirectContact(List<long> folder_ids)
        {
			try
			{
				dynamic js_res = await api_service.DisconnectDirectContact(folder_ids);

				if (js_res != null)
				{
					var response = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(js_res);

					// On an unsuccessful result IsDisconnected is left unchanged and no message is
					// shown.
					if (Convert.ToBoolean(response["Result"]["success"]))
					{
						Group.Target.IsDisconnected = true;
					}
				}
				else
				{
					Common.Logout(_navigationService);
				}
			}
			catch (Exception ex)
			{
				Common.HandleCommonException(ex, _pageDialogService);
			}
		}

		private async Task DeleteDirectContact(List<long> folder_ids)
		{
			try
			{
				dynamic js_res = await api_service.DeleteDirectContact(folder_ids);

				if (js_res != null)
				{
					var response = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(js_res);

					if (Convert.ToBoolean(response["Result"]["success"]))
					{
					}
				}
				else
				{
					Common.Logout(_navigationService);
				}
			}
			catch (Exception ex)
			{
				Common.HandleCommonException(ex, _pageDialogService);
			}
		}
		/// <summary>
		/// Only sets the dialog's title and message; no request is sent here. The confirm code pads
		/// GroupID to five digits, so 42 becomes "00042", while longer ids stay as they are.
		/// </summary>
		private void DeleteGroup()
		{
			ShowDeleteGroup = true;

			string confirm_msg;
			// A connected contact gets disconnect wording; everything else is worded as a contact
			// or group delete.
			if (Group.Target.IsConnectedContact)
			{
				DeleteGroupTitle = $"{AppResources.Disconnect} - {Group.GroupName}";
				confirm_msg = string.Format(AppResources.ConfirmMsg_TypeConfirmText, Group.GroupID.ToString().PadLeft(5, '0'));
				DeleteGroupMessage = $"{AppResources.ConfirmMsg_DisconnectContact}\n\n{confirm_msg}";
			}
			else
			{
				DeleteGroupTitle = $"{AppResources.Delete} - {Group.GroupName}";
				confirm_msg = string.Format(AppResources.ConfirmMsg_TypeConfirmText, Group.GroupID.ToString().PadLeft(5, '0'));
				if (Group.Target.IsContact)
				{
					DeleteGroupMessage = $"{AppResources.ConfirmMsg_DeleteContact}\n\n{confirm_msg}";
				}
                else
                {
					DeleteGroupMessage = $"{AppResources.ConfirmMsg_DeleteGroup}\n\n{confirm_msg}";
				}
			}
		}
	}
}
