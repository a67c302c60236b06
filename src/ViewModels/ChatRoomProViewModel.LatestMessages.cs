/*
 * Loads newer chat messages into date-grouped collections bound to the view, and tracks the
 * current user's read position. GetLatestChatMessageList pulls a page through GetChatMessageList
 * starting from lower_bound_id and files each message under its DisplayDate in
 * chatroom_message_group_dict. It then rebuilds GroupItems with any pending uploading_group kept
 * last, and advances lower_bound_id and last_display_date for the next call.
 * GetChatMessageReadStatus reads read-status JSON from the cache and then from the API, and
 * GetLastReadTime parses each result into last_read_time.
 */
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using Newtonsoft.Json;
using Prism;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
    public partial class ChatRoomProViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        #region Method
        /// <summary>
        /// When force_update_ui is true, the load is user-visible: it sets the loading flag, always
        /// scrolls to the newest message and shows errors. When false, it is a quiet refresh that
        /// scrolls only if the user was already at the bottom.
        /// </summary>
        private async Task GetLatestChatMessageList(bool force_update_ui = true)
        {
            // A call is skipped while a visible load is running. Quiet calls never set the flag,
            // so they do not block each other.
            if (!IsLoadingChatMessages)
            {
                try
                {
                    if (force_update_ui)
                    {
                        IsLoadingChatMessages = true;
                    }

                    var result_dict = await GetChatMessageList(10, lower_bound_id);
                    // The table is serialized and parsed back to turn the untyped Result.Table
                    // value into a list of dictionaries.
                    List<Dictionary<string, object>> source_item_list = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(JsonConvert.SerializeObject(result_dict["Result"]["Table"]));

                    // Captured before GroupItems changes, so it reflects where the user was
                    // scrolled when the new messages arrived.
                    var is_latest_message = IsScrolledToBottom;
                    var is_overwrite = false;
                    ChatRoomMessageGroup overwrite_chatroom_message = null;
                    ObservableRangeCollection<ChatRoomMessageGroup> latest_group_item = new ObservableRangeCollection<ChatRoomMessageGroup>();
                    if (source_item_list.Count > 0)
                    {
                        foreach (var item in source_item_list)
                        {
                            IsScrollToBottom = true;

                            ChatRoomMessage cm = CreateChatRoomMessage(item);

                            // Only the final message of the page can become the scroll target and
                            // be flagged for a UI update.
                            if ((source_item_list.IndexOf(item) == source_item_list.Count - 1) && (force_update_ui || is_latest_message))
                            {
                                cm.UpdateUI = true;
                                ScrollToMessage = cm;
                                ScrollToPosition = ScrollToPosition.Start;
                            }

                            // A date not seen before gets a new group, which is registered in the
                            // dictionary and queued after the existing groups.
                            if (!chatroom_message_group_dict.ContainsKey(cm.DisplayDate))
                            {
                                ChatRoomMessageGroup crmg = new ChatRoomMessageGroup(cm.DisplayDate, true);

                                chatroom_message_group_dict.Add(cm.DisplayDate, crmg);

                                latest_group_item.Add(crmg);
                            }
                            else if ((cm.DisplayDate == last_display_date) && !is_overwrite)
                            {
                                // The group for the last loaded date is already in GroupItems. It
                                // is replaced once per call by a new group holding its messages,
                                // and the old instance is kept in overwrite_chatroom_message so it
                                // can be dropped from the old list.
                                ChatRoomMessageGroup crmg = new ChatRoomMessageGroup(cm.DisplayDate, true);

                                crmg.AddRange(chatroom_message_group_dict[cm.DisplayDate].ToList());

                                overwrite_chatroom_message = chatroom_message_group_dict[cm.DisplayDate];

                                is_overwrite = true;

                                chatroom_message_group_dict[cm.DisplayDate] = crmg;

                                latest_group_item.Add(crmg);
                            }

                            // A message whose ID is already in its group is not added again, so
                            // overlapping pages do not duplicate messages.
                            if (chatroom_message_group_dict[cm.DisplayDate].Where(x => x.ID == cm.ID).Count() <= 0)
                            {
                                chatroom_message_group_dict[cm.DisplayDate].Add(cm);
                            }
                        }

                        // Old groups go first, minus the uploading group and the replaced group.
                        // For example, old [D1, D2, uploading] with new messages on D2 and D3 and
                        // last_display_date D2 gives [D1, D2', D3], followed by the uploading
                        // group if it still holds items.
                        var old_group_list = GroupItems.ToList();

                        if (old_group_list.Contains(uploading_group))
                        {
                            old_group_list.Remove(uploading_group);
                        }

                        if (is_overwrite)
                        {
                            old_group_list.Remove(overwrite_chatroom_message);
                        }

                        latest_group_item.InsertRange(0, old_group_list);

                        if (latest_group_item.Count > 0)
                        {
                            // The cursor comes from the last message of the last dated group. It
                            // is read before the uploading group is appended, so pending uploads
                            // never move it.
                            var lm = latest_group_item[latest_group_item.Count - 1];

                            lower_bound_id = lm[lm.Count - 1].ID;
                            last_display_date = lm[lm.Count - 1].DisplayDate;
                        }
                        
                        if (uploading_group.Count > 0)
                        {
                            latest_group_item.Add(uploading_group);
                        }

                        GroupItems = latest_group_item;

                        if (force_update_ui || is_latest_message)
                        {
                            ScrollToMessageAction(ScrollToMessage, ScrollToPosition);
                        }

                        //已閱狀態
                        if (IsNavigatedTo)
                        {
                            // Read status is sent only while IsNavigatedTo is set.
                            await UpdateChatMessageReadStatus();
                        }
                    }
                    else if (GroupItems.Contains(uploading_group) && uploading_group.Count <= 0)
                    {
                        ////remove the uploading group
                        var remaining_group_list = GroupItems.ToList();
                        // With no new messages, an emptied uploading group is removed from the
                        // list and the view scrolls to the last message still shown.
                        remaining_group_list.Remove(uploading_group);
                        ObservableRangeCollection<ChatRoomMessageGroup> new_group_list = new ObservableRangeCollection<ChatRoomMessageGroup>(remaining_group_list);

                        GroupItems = new_group_list;

                        if (new_group_list.Count > 0)
                        {
                            var lg = new_group_list[new_group_list.Count - 1];
                            ScrollToMessage = lg[lg.Count - 1];
                            ScrollToPosition = ScrollToPosition.Start;

                            ScrollToMessageAction(ScrollToMessage, ScrollToPosition);
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Quiet refreshes swallow errors; only visible loads report them.
                    if (force_update_ui)
                    {
                        Common.HandleCommonException(ex, _pageDialogService);
                    }
                }
                finally
                {
                    // reset
                    if (force_update_ui)
                    {
                        // Reset under the same condition it was set, so a quiet call never clears
                        // a flag that a visible load set.
                        IsLoadingChatMessages = false;
                    }
                }
            }
        }

        //讀取對話閱讀狀態
        public async Task GetChatMessageReadStatus()
        {
            try
            {
                // dynamic lets one variable hold both the cache and the API results and be passed
                // to GetLastReadTime as a string at runtime.
                dynamic result = string.Empty;

                try
                {
                    // The cached status is applied first. Any cache failure is ignored, and the
                    // API result then overrides it.
                    result = await cache_service.GetChatMessageReadStatus(DocumentID);
                    if (result != null)
                    {
                        GetLastReadTime(result);
                    }
                }
                catch (Exception) { }

                result = await api_service.GetChatMessageReadStatus(DocumentID);
                if (result != null)
                {
                    GetLastReadTime(result);
                }
                else
                {
                    // A null API result logs the user out.
                    Common.Logout(_navigationService, "", false);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        private void GetLastReadTime(string read_data_src)
        {
            // Expects JSON shaped as Result.Table holding a list of rows, each row with user_id
            // and comment_last_read_time.
            var result_dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(read_data_src);
            List<Dictionary<string, object>> read_status_list = result_dict["Result"]["Table"];

            foreach (var read_data in read_status_list)
            {
                // Only the first row for the signed-in user counts. If no row matches,
                // last_read_time keeps its previous value.
                if (Convert.ToString(read_data["user_id"]) == Settings.UserID)
                {
                    if (read_data["comment_last_read_time"] != null)
                    {
                        last_read_time = Common.ConvertToLocalDateTime(Convert.ToDateTime(read_data["comment_last_read_time"]));
                    }
                    else
                    {
                        // A null read time is stored as DateTime.MinValue.
                        last_read_time = DateTime.MinValue;
                    }

                    break;
                }
            }
        }

        //已讀訊息
        private async Task UpdateChatMessageReadStatus()
        {
            try
            {
                // Failures are swallowed so a read-status error never interrupts message loading.
                dynamic api_result = await api_service.UpdateChatMessageReadStatus(DocumentID);

                Dictionary<string, Dictionary<string, object>> update_result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(api_result);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// async void cannot be awaited by callers, so it runs fire-and-forget and catches its own
        /// errors.
        /// </summary>
        private async void UpdateRecentMessageCache()
        {
            try
            {
                // Requests 15 messages starting from ID 0 with cache_renew set, and discards the
                // returned data.
                await GetChatMessageList(15, 0, cache_renew: true);
            }
            catch (Exception) { }
        }
        #endregion
    }
}
