/*
 * Keeps the chat's outgoing drafts in OutgoingMessageList, with CurrentOutgoingMessage and
 * CurrentOutgoingMessageIndex marking the one on screen. Sending moves a draft into
 * uploading_group and hands it to MessageQueueService. Remove, recover, copy, speak, share,
 * forward and reply act on messages picked in selection mode, and the server-side changes reload
 * the latest messages afterwards. Paging pulls older or newer rows around upper_bound_id and
 * lower_bound_id. SetMessages rebuilds GroupItems from a flat list, recomputes those bounds and
 * decides where the Sending group sits, so each loader depends on it.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using Newtonsoft.Json;
using Prism;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
    // The chat's commands that point at methods no other piece holds: sending through
    // MessageQueueService, attaching, voice, the message actions, and paging through the messages.
    public partial class ChatRoomProViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        #region Sending

        /// <summary>Hands the draft on screen to the send queue and shows the next draft, or a new one.</summary>
        private async Task SendCurrentMessage()
        {
            // The draft is captured first because the list and CurrentOutgoingMessage are changed
            // below.
            var message = CurrentOutgoingMessage;
            // A draft with neither text nor file stays on screen and nothing is queued.
            if (string.IsNullOrWhiteSpace(message.OutGoingText) && string.IsNullOrWhiteSpace(message.OutgoingUploadFileName))
            {
                return;
            }

            // QueueMessage runs while the draft is still in the list; it links the draft to the
            // row it adds to the Sending group.
            QueueMessage(message);

            // After the removal the list can be empty, so a blank draft is added and
            // CurrentOutgoingMessage always has a draft to point at.
            OutgoingMessageList.Remove(message);
            if (OutgoingMessageList.Count == 0)
            {
                OutgoingMessageList.Add(new OutgoingMessage());
            }
            // The index is clamped to the shrunk list. With three drafts and index 2 sent, two
            // remain and Min(2, 1) gives 1, the previous draft. With one draft at index 0, the
            // blank one replaces it and Min(0, 0) gives 0. Max(…, 0) lifts a negative index to 0.
            CurrentOutgoingMessageIndex = Math.Min(Math.Max(CurrentOutgoingMessageIndex, 0), OutgoingMessageList.Count - 1);
            CurrentOutgoingMessage = OutgoingMessageList[CurrentOutgoingMessageIndex];
            // Any rename in progress belonged to the draft just sent, so it is dropped.
            RenamingUploadFileName = string.Empty;
            IsFileRenaming = false;
            await Task.CompletedTask;
        }

        /// <summary>Hands every draft that has a text or a file to the send queue, in order, and starts a new draft.</summary>
        private async Task SendAllMessages()
        {
            // The loop walks a copy, so the list can change while it runs without breaking the
            // enumeration.
            foreach (var message in OutgoingMessageList.ToList())
            {
                // Empty drafts are skipped here and then thrown away by the Clear below, along
                // with the queued ones.
                if (!string.IsNullOrWhiteSpace(message.OutGoingText) || !string.IsNullOrWhiteSpace(message.OutgoingUploadFileName))
                {
                    QueueMessage(message);
                }
            }

            // All drafts are replaced by a single blank one at index 0.
            OutgoingMessageList.Clear();
            OutgoingMessageList.Add(new OutgoingMessage());
            CurrentOutgoingMessageIndex = 0;
            CurrentOutgoingMessage = OutgoingMessageList[0];
            RenamingUploadFileName = string.Empty;
            IsFileRenaming = false;
            await Task.CompletedTask;
        }

        /// <summary>
        /// Shows the message in the "Sending" group and queues it; the queue posts it (uploading
        /// its file first, into the chat's folder) and tells the chat when it is done.
        /// </summary>
        private void QueueMessage(OutgoingMessage message)
        {
            // The folder is stamped at queue time, so the draft goes to the folder this chat has
            // when Send is pressed.
            message.OutGoingFolderID = FolderID;
            var sending_message = new ChatRoomOutgoingMessage(message);
            // The draft keeps a reference to the row shown for it in the Sending group.
            message.SendingChatRoomMessage = sending_message;

            GetUploadingDocumentsState();
            uploading_group.Add(sending_message);
            // The Sending group is put on screen only when it isn't in GroupItems yet, so it is
            // never shown twice.
            if (!GroupItems.Contains(uploading_group))
            {
                ShowUploadGroup();
            }
            // The new row is scrolled to the start so the user sees it appear.
            ScrollToMessage = sending_message;
            ScrollToPosition = ScrollToPosition.Start;
            ScrollToMessageAction(ScrollToMessage, ScrollToPosition);

            var queue = MessageQueueService.Instance();
            // The draft is keyed by account and DocumentID; Run is called after every add.
            queue.AddMessage(Common.GetAccountKey(), DocumentID, message);
            queue.Run();
        }

        private void ClearText()
        {
            CurrentOutgoingMessage.OutGoingText = string.Empty;
            // The editor text is parsed again after it is emptied.
            ParseMessageEditorText();
        }

        #endregion

        #region Attachments and voice

        private async void ListUploadOption()
        {
            var choice = await _pageDialogService.DisplayActionSheetAsync(AppResources.Upload, AppResources.Cancel, null,
                AppResources.Document, AppResources.Photo, AppResources.Video);
            // Cancel, or any answer other than the three choices, does nothing.
            if (choice == AppResources.Document) PickFile();
            else if (choice == AppResources.Photo) PickImage();
            else if (choice == AppResources.Video) PickVideo();
        }

        private async void ListCameraOption()
        {
            var choice = await _pageDialogService.DisplayActionSheetAsync(AppResources.TakePhoto, AppResources.Cancel, null,
                AppResources.Photo, AppResources.Video);
            // The capture result can be null when the user backs out; TakeMedia returns early on
            // null.
            if (choice == AppResources.Photo) TakeMedia(await MediaPicker.CapturePhotoAsync(), true);
            else if (choice == AppResources.Video) TakeMedia(await MediaPicker.CaptureVideoAsync(), false);
        }

        private async void TakeMedia(FileResult file, bool is_photo)
        {
            try
            {
                if (file == null) return;
                // The display name is the picked file's name, while the path is a temp copy made
                // by Common.GetTempFilePathFromEssentialFileResult.
                CurrentOutgoingMessage.OutgoingUploadFileName = file.FileName;
                CurrentOutgoingMessage.OutgoingUploadFilePath = await Common.GetTempFilePathFromEssentialFileResult(file);
                // A captured file replaces any voice recording, so the audio playback control is
                // hidden. Only photos get the cropper.
                CurrentOutgoingMessage.ShowPlaybackAudio = false;
                CurrentOutgoingMessage.ShowImageCropper = is_photo;
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>Starts a voice message, or stops the one being recorded; the recording becomes the draft's file.</summary>
        private async void RecordAudio()
        {
            try
            {
                // A second tap while recording only stops the recorder. The first call, still
                // waiting on the recording task, then continues below and clears IsVoiceRecording.
                if (IsVoiceRecording)
                {
                    await recorder_service.StopRecording();
                    return;
                }

                IsVoiceRecording = true;
                // StartRecording returns a task whose result is another task. The first await
                // starts recording; the second waits until recording ends and yields the file
                // path.
                var recording = await recorder_service.StartRecording();
                var audio_file_path = await recording;
                IsVoiceRecording = false;

                // An empty path means nothing was recorded, and the draft is left as it was.
                if (!string.IsNullOrEmpty(audio_file_path))
                {
                    // The name is "Voice_" plus the local time as yyyyMMdd_HHmmss, plus the
                    // extension of the recorded file.
                    CurrentOutgoingMessage.OutgoingUploadFileName = "Voice_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + System.IO.Path.GetExtension(audio_file_path);
                    CurrentOutgoingMessage.OutgoingUploadFilePath = audio_file_path;
                    CurrentOutgoingMessage.ShowPlaybackAudio = true;
                }
            }
            catch (Exception ex)
            {
                // The flag is reset on failure so the next tap starts a recording instead of
                // trying to stop one.
                IsVoiceRecording = false;
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        private void PlaybackVoice()
        {
            // A tap toggles playback: it pauses when playing, otherwise it plays the draft's file,
            // if there is one.
            if (IsVoicePlaying)
            {
                audio_player_service.Pause();
                IsVoicePlaying = false;
            }
            else if (!string.IsNullOrEmpty(CurrentOutgoingMessage.OutgoingUploadFilePath))
            {
                IsVoicePlaying = true;
                audio_player_service.Play(CurrentOutgoingMessage.OutgoingUploadFilePath);
            }
        }

        #endregion

        #region Message actions

        public void CancelSelectionModeAction()
        {
            // This only hides the action list.
            ShowActionList = false;
        }

        private void ReplyMessage(ChatRoomMessage message)
        {
            CurrentOutgoingMessage.OutgoingReplyToID = message.ID;
            // A message that is just a file, with no text, gets a reply preview built from the
            // file's type and name; otherwise the preview is the message text.
            CurrentOutgoingMessage.OutgoingReplyToMessage = string.IsNullOrWhiteSpace(message.Message) && message.CommentFileID > 0
                ? Common.GetDecoratedReplytoMessageWithCommentFile(message.CommentFileType, message.CommentFileName, message.Message)
                : message.Message;
            CurrentOutgoingMessage.OutgoingReplyToUserName = message.UserName;
            CurrentOutgoingMessage.OutgoingReplyToImageSource = message.ImageSource;
            CurrentOutgoingMessage.OutgoingReplyToIconSource = message.IconSource;
            // The image wins over the icon, and the icon shows only when there is no image.
            CurrentOutgoingMessage.OutgoingReplyToShowImageSource = !string.IsNullOrWhiteSpace(message.ImageSource);
            CurrentOutgoingMessage.OutgoingReplyToShowIconSource = string.IsNullOrWhiteSpace(message.ImageSource) && !string.IsNullOrWhiteSpace(message.IconSource);
            CurrentOutgoingMessage.OutgoingReplyToLinkImageIsLogo = message.LinkImageIsLogo;
            CancelSelectionMode();
        }

        private async void RemoveMessage(List<ChatRoomMessage> messages)
        {
            // Remove, permanent remove and recover differ only in the API call handed to
            // ChangeMessages.
            await ChangeMessages(messages, ids => api_service.RemoveChatMessages(DocumentID, ids));
        }

        private async void PermanentRemoveMessage(List<ChatRoomMessage> messages)
        {
            await ChangeMessages(messages, ids => api_service.PermanentRemoveChatMessages(DocumentID, ids));
        }

        private async void RecoverMessage(List<ChatRoomMessage> messages)
        {
            await ChangeMessages(messages, ids => api_service.RecoverChatMessages(DocumentID, ids));
        }

        /// <summary>Runs a remove, permanent remove or recover of the messages on the server, then reads the chat again.</summary>
        private async Task ChangeMessages(List<ChatRoomMessage> messages, Func<List<long>, Task<object>> change)
        {
            try
            {
                // Selection mode is left before the server call, so the choice is cleared even if
                // the call fails.
                CancelSelectionMode();
                dynamic json_result = await change(messages.Select(m => m.ID).ToList());
                // The reply must have the shape {"Result":{"success":…, "error":…}}. A missing key
                // throws and ends in HandleCommonException.
                var result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(json_result);
                // A failure shows the server's error but still falls through to reload the list.
                if (!Convert.ToBoolean(result["Result"]["success"]))
                {
                    await _pageDialogService.DisplayAlertAsync(AppResources.Error, Convert.ToString(result["Result"]["error"]), AppResources.OK);
                }
                // The list is reloaded from the latest messages, and history mode and MessageID
                // are cleared, so the user lands back at the newest messages.
                await GetRecentChatMessagesList(false);
                IsHistoryMode = false;
                MessageID = 0;
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        private async void CopyMessage(List<ChatRoomMessage> messages)
        {
            // Lines are ordered by ID, not by the order of selection. Picking IDs 12 then 9 copies
            // message 9's text, a newline, then message 12's.
            await Clipboard.SetTextAsync(string.Join("\n", messages.OrderBy(m => m.ID).Select(m => m.Message)));
            CancelSelectionMode();
        }

        /// <summary>Speaks the messages one after another in the app language's voice, until done or stopped.</summary>
        private async void SpeakMessage(List<ChatRoomMessage> messages)
        {
            CancelSelectionMode();
            try
            {
                IsMessageSpeaking = true;
                var language = _textToSpeechLocaleService.GetTextToSpeechLocaleByLang();
                // FirstOrDefault gives null when no installed voice matches the app language.
                var locale = (await TextToSpeech.GetLocalesAsync()).FirstOrDefault(l => l.Language == language);
                foreach (var message in messages.OrderBy(m => m.ID))
                {
                    // Cancellation is checked between messages. A cancel in the middle of a
                    // message comes through the token as OperationCanceledException, which the
                    // empty catch swallows.
                    if (cts.IsCancellationRequested) break;
                    await TextToSpeech.SpeakAsync(message.Message, new SpeechOptions { Locale = locale }, cts.Token);
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // The flag is cleared on every path: finished, cancelled or failed.
                IsMessageSpeaking = false;
            }
        }

        private void CancelMessageSpeech()
        {
            if (IsMessageSpeaking)
            {
                // A cancelled source stays cancelled, so a fresh one is made. Without it, every
                // later SpeakMessage would stop at its first check.
                cts.Cancel();
                cts = new System.Threading.CancellationTokenSource();
            }
            // The flag is cleared even when nothing was speaking.
            IsMessageSpeaking = false;
        }

        private async void ShareMessage(ChatRoomMessage message)
        {
            await Share.RequestAsync(new ShareTextRequest { Text = message.Message, Title = AppResources.ShareFromChatPoint });
            CancelSelectionMode();
        }

        /// <summary>Downloads the message's file and hands it to the share sheet (OnFileDownloaded, "Share").</summary>
        private void ShareMessageFile(ChatRoomMessage message)
        {
            CancelSelectionMode();
            try
            {
                // The ExpandoObject travels with the download, telling the finished-download
                // handler what to do ("Share") and which message it is for.
                dynamic share = new ExpandoObject();
                share.type = "Share";
                share.cm = message;
                message.ShowProgressBar = true;
                // A file with a CommentFileMasterID is fetched from its CommentFileHost with the
                // session token; otherwise it is fetched by CommentFileID.
                if (message.CommentFileMasterID > 0)
                {
                    _downloadService.DownloadFile(message.CommentFileHost, Settings.Token, message.CommentFileMasterID, message.CommentFileName, Convert.ToInt64(message.CommentFileSize), share, true, "");
                }
                else
                {
                    _downloadService.DownloadFile(message.CommentFileID, message.CommentFileName, Convert.ToInt64(message.CommentFileSize), share, true, "", "");
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>Opens the chat of the message's file.</summary>
        private async void GoToDocumentChat(ChatRoomMessage message)
        {
            CancelSelectionMode();
            // The target chat is the file's own chat: ChatID is the file ID, and the file name
            // serves as both room name and physical name.
            dynamic data = new ExpandoObject();
            data.ChatRoomName = message.CommentFileName;
            data.Type = "doc";
            data.ChatID = message.CommentFileID;
            data.FolderID = message.CommentFileFolderID;
            data.IsDownloadable = true;
            data.FileType = message.CommentFileType;
            data.FolderUserID = _folder_user_id;
            data.PhysicalFileName = message.CommentFileName;
            var np = new NavigationParameters();
            np.Add("ChatRoomInfo", data);
            await _navigationService.NavigateAsync(new Uri("ChatRoomPro", UriKind.Relative), np, false);
        }

        /// <summary>
        /// Keeps the messages to forward (Common.ForwardMessageList) and opens where the target is
        /// picked: the groups, or the other signed-in accounts. The target's chat takes them as drafts.
        /// </summary>
        private async void ForwardMessage(List<ChatRoomMessage> messages, bool is_forwarding_to_other_accounts = false)
        {
            CancelSelectionMode();
            // The shared list is cleared first, so it holds only this forward, ordered by ID.
            Common.ForwardMessageList.Clear();
            foreach (var message in messages.OrderBy(m => m.ID))
            {
                Common.ForwardMessageList.Add(new ForwardMessage(message));
            }

            if (is_forwarding_to_other_accounts)
            {
                await _navigationService.NavigateAsync(new Uri(nameof(Views.AccountDirectoryPage), UriKind.Relative));
            }
            else
            {
                // Without other accounts, the tabbed page opens on its AllGroups tab.
                await _navigationService.NavigateAsync(new Uri("CustomTabbedPage?selectedTab=AllGroups", UriKind.Relative));
            }
        }

        /// <summary>Opens who has read the message.</summary>
        private async void GoToMessageDetail(ChatRoomMessage message)
        {
            CancelSelectionMode();
            // Members are fetched only when none are cached, then passed on as GroupMemberList.
            if (ContactList.Count <= 0)
            {
                await GetContactList(false);
            }
            var np = new NavigationParameters();
            np.Add("Message", message);
            np.Add("GroupID", GroupID);
            np.Add("FileType", _file_type);
            np.Add("HidePastMessages", HidePastMessages);
            np.Add("GroupMemberList", ContactList);
            np.Add("MessageMargin", MessageMargin);
            np.Add("ContactTarget", ContactTarget);
            await _navigationService.NavigateAsync(new Uri("ChatRoomProMessageDetailPage", UriKind.Relative), np, false);
        }

        /// <summary>Shows the message replied to: in the list when it is there, else the chat around it.</summary>
        private async void ScrollToReplyMessage(ChatRoomMessage message)
        {
            // The search covers every group on screen, the Sending group included.
            var replied = GroupItems.SelectMany(g => g).FirstOrDefault(m => m.ID == message.ReplyToID);
            if (replied != null)
            {
                ScrollToMessage = replied;
                ScrollToPosition = ScrollToPosition.Center;
                ScrollToMessageAction(ScrollToMessage, ScrollToPosition);
            }
            else if (message.ReplyToID > 0)
            {
                // MessageID is set before the load, so GetChatMessagesListByMessageID fetches
                // around the replied message.
                MessageID = message.ReplyToID;
                await GetChatMessagesListByMessageID();
            }
        }

        #endregion

        #region Paging through the messages

        /// <summary>The latest messages, as GetChatMessageList gave them, in place of what the list held.</summary>
        private void PopulateRecentChatMessagesList(Dictionary<string, Dictionary<string, object>> result)
        {
            GetUploadingDocumentsState();
            // The whole list is rebuilt from these rows, and the view then jumps to the last
            // message.
            var messages = Rows(result).Select(CreateChatRoomMessage).ToList();
            SetMessages(messages);

            if (messages.Count > 0)
            {
                ScrollToMessage = messages[messages.Count - 1];
                ScrollToPosition = ScrollToPosition.End;
                ScrollToMessageAction(ScrollToMessage, ScrollToPosition);
            }
            IsLoading = false;
        }

        /// <summary>The messages before the first one in the list.</summary>
        private async Task GetPreviousChatMessagesList(bool force_update_ui)
        {
            try
            {
                // A bound of 0 or less means no message has been listed yet, so there is nothing
                // to page back from.
                if (upper_bound_id <= 0) return;
                // Ten rows are asked for, relative to upper_bound_id, the ID of the first listed
                // message.
                var older = Rows(await GetChatMessageList(10, 0, upper_bound_id)).Select(CreateChatRoomMessage).ToList();
                if (older.Count == 0) return;

                // The current top message is remembered so the view can stay anchored at it after
                // older rows are prepended.
                var first = ListedMessages().FirstOrDefault();
                // Duplicates from an overlapping page are harmless because SetMessages keeps one
                // row per ID and sorts by ID.
                SetMessages(older.Concat(ListedMessages()).ToList());
                if (force_update_ui && first != null)
                {
                    ScrollToMessage = first;
                    ScrollToPosition = ScrollToPosition.Start;
                    ScrollToMessageAction(ScrollToMessage, ScrollToPosition);
                }
            }
            catch (Exception ex)
            {
                // Errors are shown only for loads with force_update_ui; other loads fail silently.
                if (force_update_ui) Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>The messages after the last one in the list (in history mode); history mode ends at the latest.</summary>
        private async Task GetNextChatMessagesList(bool force_update_ui)
        {
            try
            {
                if (lower_bound_id <= 0) return;
                // Ten rows after lower_bound_id, the ID of the last listed message.
                var newer = Rows(await GetChatMessageList(10, lower_bound_id)).Select(CreateChatRoomMessage).ToList();
                if (newer.Count > 0)
                {
                    SetMessages(ListedMessages().Concat(newer).ToList());
                }
                // A short page means the newest message has been reached. For example, 7 rows
                // instead of 10 ends history mode and clears MessageID.
                if (newer.Count < 10)
                {
                    IsHistoryMode = false;
                    MessageID = 0;
                }
            }
            catch (Exception ex)
            {
                if (force_update_ui) Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        public async Task PopulatePreviousChatMessagesList()
        {
            await GetPreviousChatMessagesList(true);
            // The loading flag is cleared whether or not the load added anything or failed.
            IsLoading = false;
        }

        public async Task PopulateNextChatMessagesList()
        {
            await GetNextChatMessagesList(true);
            IsLoadingNextMessages = false;
        }

        /// <summary>
        /// The Table value comes out of the first deserialize as an untyped object; serializing it
        /// and reading it again turns it into typed rows.
        /// </summary>
        private static IEnumerable<Dictionary<string, object>> Rows(Dictionary<string, Dictionary<string, object>> result) =>
            JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(JsonConvert.SerializeObject(result["Result"]["Table"]));

        /// <summary>The messages in the list, in order, without the rows that only help the scrolling and those being sent.</summary>
        private List<ChatRoomMessage> ListedMessages() =>
            GroupItems.Where(g => g != uploading_group).SelectMany(g => g).Where(m => !(m is ChatRoomDummyMessage)).ToList();

        /// <summary>Groups the messages by day (and the ones being sent after them) as the list's content.</summary>
        private void SetMessages(List<ChatRoomMessage> messages)
        {
            // The date-to-group map is rebuilt along with the groups; it is a field kept in step
            // with GroupItems.
            chatroom_message_group_dict.Clear();
            var groups = new ObservableRangeCollection<ChatRoomMessageGroup>();
            // One row is kept per ID, the first in input order, then sorted by ID. With 5 and 6
            // listed and older rows 3, 4 and 5 prepended, the result is 3, 4, 5 and 6, with the
            // newly fetched 5 kept.
            foreach (var message in messages.GroupBy(m => m.ID).Select(g => g.First()).OrderBy(m => m.ID))
            {
                IsScrollToBottom = true;
                // Groups are keyed by DisplayDate and created in the order their first message
                // appears. A date met again later joins its earlier group.
                if (!chatroom_message_group_dict.ContainsKey(message.DisplayDate))
                {
                    var group = new ChatRoomMessageGroup(message.DisplayDate, true);
                    chatroom_message_group_dict.Add(message.DisplayDate, group);
                    groups.Add(group);
                }
                chatroom_message_group_dict[message.DisplayDate].Add(message);
            }
            if (groups.Count > 0)
            {
                // The bounds come from the first message of the first group and the last message
                // of the last group. With no messages they keep their old values.
                upper_bound_id = groups[0][0].ID;
                lower_bound_id = groups[groups.Count - 1][groups[groups.Count - 1].Count - 1].ID;
                first_display_date = groups[0][0].DisplayDate;
                last_display_date = groups[groups.Count - 1][groups[groups.Count - 1].Count - 1].DisplayDate;
            }
            // The Sending group goes last, and only when it has rows.
            if (uploading_group.Count > 0)
            {
                groups.Add(uploading_group);
            }
            // GroupItems is replaced as a whole, not edited in place.
            GroupItems = groups;
        }

        #endregion
    }
}
