/*
 * Loads chat history into date-grouped message collections for the chat room view model: either a
 * window around a searched message, or the most recent messages. Both paths read the server's
 * file_id into DocumentID before calling GetUploadingDocumentsState, which uses it as a key into
 * the account's shared uploading groups. The search path fills chatroom_message_group_dict and
 * GroupItems, records the edge IDs and dates, scrolls to the target, and then pages further in
 * both directions.
 */
using System;
using System.Collections.Generic;
using ChatPointX.Helpers;
using ChatPointX.Models;
using Newtonsoft.Json;
using Prism;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
    public partial class ChatRoomProViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        /// <summary>
        /// Builds the history view around MessageID from two requests: up to 10 messages bounded
        /// above by MessageID + 1, then up to 10 starting from MessageID, merged into one set of
        /// date groups.
        /// </summary>
        private async System.Threading.Tasks.Task GetChatMessagesListByMessageID()
        {
            try
            {
                Dictionary<string, Dictionary<string, object>> result = await GetChatMessageList(limit: 10, lower_bound_id: 0, upper_bound_id: MessageID + 1);
                // Serializing and deserializing again turns the untyped Table value into a list of
                // field dictionaries that CreateChatRoomMessage can read.
                List<Dictionary<string, object>> message_list = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(JsonConvert.SerializeObject(result["Result"]["Table"]));
                // DocumentID has to be set here, before GetUploadingDocumentsState, which looks up
                // groups by it.
                DocumentID = Convert.ToInt64(Convert.ToString(result["Result"]["file_id"]));

                GetUploadingDocumentsState();
                // Clearing the dictionary stops groups from an earlier load from taking in the new
                // messages.
                chatroom_message_group_dict.Clear();
                ObservableRangeCollection<ChatRoomMessageGroup> new_group_item_list = new ObservableRangeCollection<ChatRoomMessageGroup>();

                foreach (Dictionary<string, object> item in message_list)
                {
                    IsScrollToBottom = true;
                    ChatRoomMessage new_item = CreateChatRoomMessage(item);

                    // The searched message is flagged for highlighting and becomes the scroll
                    // target, centred in the view.
                    if (new_item.ID == MessageID)
                    {
                        new_item.UpdateUI = true;
                        new_item.IsSearchingMessage = true;
                        ScrollToMessage = new_item;
                        ScrollToPosition = ScrollToPosition.Center;
                    }

                    // A date's group is created when its first message arrives, so groups follow
                    // the order the server returns them, and no group is ever left empty.
                    if (!chatroom_message_group_dict.ContainsKey(new_item.DisplayDate))
                    {
                        ChatRoomMessageGroup new_group = new ChatRoomMessageGroup(new_item.DisplayDate, true);
                        chatroom_message_group_dict.Add(new_item.DisplayDate, new_group);
                        new_group_item_list.Add(new_group);
                    }
                    chatroom_message_group_dict[new_item.DisplayDate].Add(new_item);
                }

                // Messages from this second batch join an existing group when their DisplayDate is
                // already present.
                result = await GetChatMessageList(limit: 10, lower_bound_id: MessageID);
                message_list = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(JsonConvert.SerializeObject(result["Result"]["Table"]));
                foreach (Dictionary<string, object> item in message_list)
                {
                    IsScrollToBottom = true;
                    ChatRoomMessage new_item = CreateChatRoomMessage(item);
                    if (!chatroom_message_group_dict.ContainsKey(new_item.DisplayDate))
                    {
                        ChatRoomMessageGroup new_group = new ChatRoomMessageGroup(new_item.DisplayDate, true);
                        chatroom_message_group_dict.Add(new_item.DisplayDate, new_group);
                        new_group_item_list.Add(new_group);
                    }
                    chatroom_message_group_dict[new_item.DisplayDate].Add(new_item);
                }

                GroupItems = new_group_item_list;

                if (GroupItems.Count > 0)
                {
                    // Because every group holds at least one item, indexing [0] and the last
                    // element is always valid here; these values mark the oldest and newest loaded
                    // edges.
                    upper_bound_id = GroupItems[0][0].ID;
                    lower_bound_id = GroupItems[GroupItems.Count - 1][GroupItems[GroupItems.Count - 1].Count - 1].ID;
                    first_display_date = GroupItems[0][0].DisplayDate;
                    last_display_date = GroupItems[GroupItems.Count - 1][GroupItems[GroupItems.Count - 1].Count - 1].DisplayDate;
                }

                CastReleaseMemoryMagic();

                // The scroll runs only after GroupItems is assigned, so the target message is
                // already in the bound list.
                ScrollToMessageAction(ScrollToMessage, ScrollToPosition);
                IsLoading = false;
                IsHistoryMode = true;

                await GetPreviousChatMessagesList(false);
                await GetNextChatMessagesList(false);
            }
            catch (Exception ex)
            {
                // Any failure, including a missing Result key, goes to the shared handler, and
                // IsLoading and IsHistoryMode stay as they were.
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// Shares uploading state per account and document: an existing group is reused, otherwise
        /// the current uploading_group is registered under both keys, with the account's dictionary
        /// created on first use.
        /// </summary>
        private void GetUploadingDocumentsState()
        {
            _account_key = Common.GetAccountKey();

            if (Common.ChatRoom_Uploading_Groups.ContainsKey(_account_key) && Common.ChatRoom_Uploading_Groups[_account_key].ContainsKey(DocumentID))
            {
                uploading_group = Common.ChatRoom_Uploading_Groups[_account_key][DocumentID];
            }
            else
            {
                if (!Common.ChatRoom_Uploading_Groups.ContainsKey(_account_key))
                {
                    Common.ChatRoom_Uploading_Groups[_account_key] = new Dictionary<long, ChatRoomMessageGroup>();
                }
                Common.ChatRoom_Uploading_Groups[_account_key][DocumentID] = uploading_group;
            }
        }

        /// <summary>
        /// Loads the 15 newest messages, fetches read status only on the first load, populates the
        /// list, updates read status, and then pages older messages.
        /// </summary>
        private async System.Threading.Tasks.Task GetRecentChatMessagesList(bool first_load = false)
        {
            try
            {
                var message_list = await GetChatMessageList(15);
                DocumentID = Convert.ToInt64(Convert.ToString(message_list["Result"]["file_id"]));
                
                if (first_load)
                {
                    await GetChatMessageReadStatus();
                }
                
                PopulateRecentChatMessagesList(message_list);
                
                await UpdateChatMessageReadStatus();
                await GetPreviousChatMessagesList(false);
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }
    }
}
