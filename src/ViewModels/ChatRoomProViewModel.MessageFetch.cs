/*
 * Loads chat messages for the room given by Type and ChatID and turns them into date-grouped items
 * for display. Two helpers read a JSON page of messages, one from the cache service and one from
 * the API service, and parse it into nested dictionaries. The jump-to-date routine fetches a page
 * at ScrollToDate and then a page relative to its last message. It merges both into groups keyed
 * by DisplayDate and replaces GroupItems, resets the ID and date bounds, scrolls, and then loads
 * the neighbouring pages.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Prism.Navigation;
using Prism;
using Prism.Mvvm;
using Prism.Commands;
using Prism.Services;
using Xamarin.Essentials;
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.i18n;
using ChatPointX.Views;
using ChatPointX.Services;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
    public partial class ChatRoomProViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        #region Private Function Part

        /// <summary>
        /// Reads a page from the cache service only, passing false as the last argument. It returns
        /// null when the cache has no answer, so callers must check before indexing.
        /// </summary>
        private async Task< Dictionary<string, Dictionary<string, object>> > GetChatMessageListFromCache(int maxRecord, long lower_bound_id, long upper_bound_id, DateTime max_date = new DateTime(), bool cache_enabled = true)
        {
            Dictionary<string, Dictionary<string, object>> message_list = null;
            dynamic json_result = await this.cache_service.GetChatMessageList(
                Type, ChatID, maxRecord, lower_bound_id, upper_bound_id, max_date, cache_enabled, false);

            if (json_result != null)
            {
                message_list = (Dictionary<string, Dictionary<string, object>>)JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(json_result);
            }
            return message_list;
        }

        // The chat reads its messages from the server each time (a fresh read also renews the
        // cache, which stays the answer offline); a cached answer would hide newer messages for hours.
        private async Task<Dictionary<string, Dictionary<string, object>>> GetChatMessageList(int limit, long lower_bound_id = 0, long upper_bound_id = 0, DateTime max_date = new DateTime(), bool cache_enabled = true, bool cache_renew = true)
        {
            dynamic json_result = await this.api_service.GetChatMessageList(
                Type, ChatID, limit, lower_bound_id, upper_bound_id, max_date, cache_enabled, cache_renew);
            return (Dictionary<string, Dictionary<string, object>>)JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(json_result);
        }

        // JUMP TO DATE
        private async void GetChatMessagesListByDate()
        {
            // A bound of zero or less means no messages have been loaded yet, so there is nothing
            // to jump from.
            if (this.upper_bound_id <= 0)
                return;

            // The value 1 marks that the first batch chose no scroll target. If the first batch is
            // empty, MessageID stays 1, so the second fetch uses 1 as its lower bound and its
            // first item becomes the target.
            MessageID = 1;
            try
            {
                // Fetches 30 messages with max_date taken from ScrollToDate, with the cache used
                // but not renewed. The date must match the format exactly, or ParseExact throws
                // and the catch below handles it.
                var result = await this.GetChatMessageList(30, 0, 0, Helpers.Common.ConvertToUniversalDateTime(DateTime.ParseExact(this.ScrollToDate, "MM/dd/yyyy HH:mm:ss", null)), true, false);

                // Round-trips Result.Table through JSON to get a typed list. A missing key throws
                // and lands in the catch.
                var chatroom_message_list = (List<Dictionary<string, object>>)JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(JsonConvert.SerializeObject(result["Result"]["Table"]));

                // Groups are rebuilt from scratch. new_group_item_list keeps them in the order
                // their dates first appear.
                this.chatroom_message_group_dict.Clear();
                ObservableRangeCollection<ChatRoomMessageGroup> new_group_item_list = new ObservableRangeCollection<ChatRoomMessageGroup>();

                foreach (var item in chatroom_message_list)
                {
                    IsScrollToBottom = true;
                    var chatroom_message = this.CreateChatRoomMessage(item);
                    // Only the last message of this batch becomes the scroll target, and its ID
                    // anchors the second fetch.
                    if (chatroom_message_list.IndexOf(item) == (chatroom_message_list.Count - 1))
                    {
                        MessageID = chatroom_message.ID;
                        ScrollToMessage = chatroom_message;
                        ScrollToPosition = ScrollToPosition.MakeVisible;
                    }
                    // Messages on the same DisplayDate share one group and are appended in the
                    // order returned.
                    if (!this.chatroom_message_group_dict.ContainsKey(chatroom_message.DisplayDate))
                    {
                        ChatRoomMessageGroup new_group_item = new ChatRoomMessageGroup(chatroom_message.DisplayDate, true);
                        this.chatroom_message_group_dict.Add(chatroom_message.DisplayDate, new_group_item);
                        new_group_item_list.Add(new_group_item);
                    }
                    this.chatroom_message_group_dict[chatroom_message.DisplayDate].Add(chatroom_message);
                }

                // Fetches 10 messages with the anchor ID as lower bound. They join the same
                // dictionary, so a date shared with the first batch extends its existing group.
                result = await this.GetChatMessageList(10, MessageID, 0);
                chatroom_message_list = (List<Dictionary<string, object>>)JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(JsonConvert.SerializeObject(result["Result"]["Table"]));
                foreach (var item in chatroom_message_list)
                {
                    IsScrollToBottom = true;
                    var chatroom_message = this.CreateChatRoomMessage(item);
                    if (MessageID == 1 && chatroom_message_list.IndexOf(item) == 0)
                    {
                        MessageID = chatroom_message.ID;
                        ScrollToMessage = chatroom_message;
                        ScrollToPosition = ScrollToPosition.MakeVisible;
                    }
                    if (!this.chatroom_message_group_dict.ContainsKey(chatroom_message.DisplayDate))
                    {
                        ChatRoomMessageGroup new_group_item = new ChatRoomMessageGroup(chatroom_message.DisplayDate, true);
                        this.chatroom_message_group_dict.Add(chatroom_message.DisplayDate, new_group_item);
                        new_group_item_list.Add(new_group_item);
                    }
                    this.chatroom_message_group_dict[chatroom_message.DisplayDate].Add(chatroom_message);
                }

                // GroupItems is assigned once, after both batches are grouped.
                GroupItems = new_group_item_list;

                if (GroupItems.Count > 0)
                {
                    // Each group gets a message as soon as it is created, so indexing [0] and
                    // Count - 1 here cannot hit an empty group.
                    this.upper_bound_id = GroupItems[0][0].ID;
                    this.lower_bound_id = GroupItems[GroupItems.Count - 1][GroupItems[GroupItems.Count - 1].Count - 1].ID;
                    this.first_display_date = GroupItems[0][0].DisplayDate;
                    this.last_display_date = GroupItems[GroupItems.Count - 1][GroupItems[GroupItems.Count - 1].Count - 1].DisplayDate;
                }

                CastReleaseMemoryMagic();
                ScrollToMessageAction(ScrollToMessage, ScrollToPosition);
                // chatroom_message_list now holds only the second batch, so history mode depends
                // on that batch alone.
                IsHistoryMode = chatroom_message_list.Count > 0;
                // Runs in sequence after the bounds above are reset, since the neighbouring pages
                // are loaded from the new bounds.
                await this.GetPreviousChatMessagesList(false);
                await this.GetNextChatMessagesList(false);
            }
            catch (Exception exp)
            {
                // The method is async void and nothing awaits it, so this catch is the only place
                // its parse, lookup and service errors are handled.
                Helpers.Common.HandleCommonException(exp, this._pageDialogService);
            }
        }
        #endregion
    }
}
