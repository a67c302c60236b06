/*
 * Drives the chat room's message editor helpers and file transfers. As the user types, a template
 * window in the outgoing text is tracked so the template list is filtered, and a chosen template
 * is spliced in with the cursor repositioned. Other methods step through the outgoing message
 * list, navigate to the outgoing-list and note pages, and reload the chat room icon. Download
 * events from `_downloadService` update each message's progress, then open or share the saved
 * file. When an upload for the current `DocumentID` completes, the message list is reloaded and
 * the uploading group is appended and scrolled to.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Prism;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.i18n;

namespace ChatPointX.ViewModels
{
    public partial class ChatRoomProViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        /// <summary>
        /// Called after each editor change, with `LastMessageEditorTextPos` and the added/removed
        /// flags already set. The window runs from `_chat_text_template_selector_window_start` (the
        /// character before the filter) to `_chat_text_template_selector_window_end` inclusive.
        /// Edits inside the window grow or shrink it by one; an edit outside closes the selector.
        /// </summary>
        private void UpdateTextTemplateSelector(string c_text)
        {
            if (ChatTextTemplateSelectorOn)
            {
                if (LastMessageEditorTextAdded)
                {
                    // An insertion counts as inside when it lands after the start character and no
                    // further than one past the end. For start=2 and end=4, positions 3 to 5
                    // extend the window.
                    if (LastMessageEditorTextPos <= _chat_text_template_selector_window_end + 1 && LastMessageEditorTextPos > _chat_text_template_selector_window_start)
                    {
                        _chat_text_template_selector_window_end++;
                    }
                    else
                    {
                        ChatTextTemplateSelectorOn = false;
                        ShowChatTextTemplateSelector = false;
                        return;
                    }
                }
                else if (LastMessageEditorTextRemoved)
                {
                    // A removal counts as inside only within start..end inclusive.
                    if (LastMessageEditorTextPos <= _chat_text_template_selector_window_end && LastMessageEditorTextPos >= _chat_text_template_selector_window_start)
                    {
                        _chat_text_template_selector_window_end--;
                    }
                    else
                    {
                        ChatTextTemplateSelectorOn = false;
                        ShowChatTextTemplateSelector = false;
                        return;
                    }
                }

                // An empty window (end not past start) shows the full template list with no
                // highlight.
                if (_chat_text_template_selector_window_start >= _chat_text_template_selector_window_end)
                {
                    ChatTextTemplateSelectorHighlightText = String.Empty;
                    ChatTextTemplateList = new ObservableCollection<ChatTextTemplate>(Common.Chat_Text_Template_List.ToList());
                }
                else
                {
                    // For text "ab/hi" with start=2 and end=4, this takes Substring(3, 2) = "hi",
                    // and the list keeps the templates whose `TextKey` starts with "hi".
                    var filter_text = c_text.Substring(_chat_text_template_selector_window_start + 1, _chat_text_template_selector_window_end - _chat_text_template_selector_window_start);
                    ChatTextTemplateSelectorHighlightText = filter_text;
                    ChatTextTemplateList = new ObservableCollection<ChatTextTemplate>(Common.Chat_Text_Template_List.ToList().FindAll(i => i.TextKey.StartsWith(filter_text)));
                }
            }
            // Runs even when the selector is off, so it leaves the popup hidden. An empty filtered
            // list also hides it.
            ShowChatTextTemplateSelector = ChatTextTemplateSelectorOn && ChatTextTemplateList.Count > 0;
        }

        private void RemoveTextTemplateSelector()
        {
            ChatTextTemplateSelectorOn = false;
            ShowChatTextTemplateSelector = false;
        }

        /// <summary>
        /// Replaces the window (start through end inclusive) with the template's text and moves the
        /// cursor to just after the inserted text.
        /// </summary>
        private void ApplyTextTemplate(ChatTextTemplate template)
        {
            ChatTextTemplateSelectorOn = false;

            int new_cursor_pos = 0;

            if (editor != null)
            {
                // Assumes the cursor sits at the end of the window, so it backs up by the window
                // length to reach `start`. For cursor=5, start=2 and end=4: 5-2-1 = 2.
                int p0 = editor.CursorPosition - (_chat_text_template_selector_window_end - _chat_text_template_selector_window_start) - 1;
                // The UTF-16 byte count halved is the number of UTF-16 code units, for example
                // 10/2 = 5 for "Hello". That gives p0+p1 = 7.
                int p1 = System.Text.Encoding.Unicode.GetByteCount(template.TextValue) / 2;
                new_cursor_pos = p0 + p1;
            }

            // The text is not trimmed before splicing, so the window indices refer to the same
            // text they were computed on.
            var t = CurrentOutgoingMessage.OutGoingText;
            // For "ab/hi cd" with start=2 and end=4, this yields "ab" + template + " cd".
            CurrentOutgoingMessage.OutGoingText = t.Substring(0, _chat_text_template_selector_window_start)
                                    + template.TextValue
                                    + t.Substring(_chat_text_template_selector_window_end + 1);

            if (editor != null)
            {
                editor.CursorPosition = new_cursor_pos;
            }

            if (Device.RuntimePlatform == "iOS")
            {
                try
                {
                    // The callback returns false, so it runs once. It sets the text to another
                    // value and back, then reapplies the cursor position. Only after that is the
                    // popup hidden on iOS.
                    Device.StartTimer(new TimeSpan(500L), () =>
                    {
                        var current_text = CurrentOutgoingMessage.OutGoingText;
                        CurrentOutgoingMessage.OutGoingText = SECRET_PASTE_SYSTEM_MESSAGE;
                        CurrentOutgoingMessage.OutGoingText = current_text;
                        if (editor != null)
                        {
                            editor.CursorPosition = new_cursor_pos;
                        }
                        ShowChatTextTemplateSelector = false;
                        return false;
                    });
                }
                catch
                {

                }
            }
            else
            {
                ShowChatTextTemplateSelector = false;
            }
        }

        /// <summary>
        /// Moves to the previous entry of `OutgoingMessageList`. Nothing changes when the index is
        /// already 0.
        /// </summary>
        private void ViewPreviousOutgoingMessage()
        {
            if (CurrentOutgoingMessageIndex > 0)
            {
                CurrentOutgoingMessageIndex--;
                CurrentOutgoingMessage = OutgoingMessageList[CurrentOutgoingMessageIndex];
            }
        }

        /// <summary>
        /// Moves to the next entry. Nothing changes at the last index, and this includes an empty
        /// list, where Count-1 is -1.
        /// </summary>
        private void ViewNextOutgoingMessage()
        {
            if (CurrentOutgoingMessageIndex < OutgoingMessageList.Count - 1)
            {
                CurrentOutgoingMessageIndex++;
                CurrentOutgoingMessage = OutgoingMessageList[CurrentOutgoingMessageIndex];
            }
        }

        /// <summary>
        /// Clearing `CanNavigate` before awaiting keeps repeated taps from pushing the page twice.
        /// This method never sets it back.
        /// </summary>
        async private void ViewAllOutgoingMessage()
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                var np = new NavigationParameters();
                np.Add("OutgoingMessageList", _outgoingMessageList);
                await _navigationService.NavigateAsync(new Uri("ChatRoomProOutgoingMessageList", UriKind.Relative), np, false, true);
            }
        }

        /// <summary>
        /// `_chatroomIconImageSource_retry` counts attempts across calls, so after five reloads
        /// further calls do nothing. Setting the source to empty and then back gives the binding a
        /// changed value to reload.
        /// </summary>
        async private Task ReloadChatRoomIcon()
        {
            if (_chatroomIconImageSource_retry < 5)
            {
                await Task.Delay(800);
                var original_icon_name = ChatRoomImageSource;
                ChatRoomImageSource = String.Empty;
                ChatRoomImageSource = original_icon_name;
                _chatroomIconImageSource_retry++;
            }
        }

        /// <summary>
        /// `IsRefreshing` is cleared only after the older messages have loaded, so the refresh
        /// indicator stays up during the load.
        /// </summary>
        async private void PullToRefresh()
        {
            await GetPreviousChatMessagesList(false);
            IsRefreshing = false;
        }

        /// <summary>
        /// Loads the newest messages and leaves history mode, resetting `MessageID` to 0.
        /// </summary>
        async private void ScrollToBottom()
        {
            await GetRecentChatMessagesList(false);
            IsHistoryMode = false;
            MessageID = 0;
        }

        private void Audio_player_service_FinishedPlaying(object sender, EventArgs e)
        {
            IsVoicePlaying = false;
        }

        async private void OpenNoteViewer(ChatRoomMessage s)
        {
            try
            {
                var np = new NavigationParameters();
                np.Add("ID", s.CommentFileID);
                np.Add("IsEditable", IsWritePermitted);
                np.Add("IsSearchPermitted", IsSearchPermitted);
                await _navigationService.NavigateAsync(new Uri("CustomNavigationPage/NotePage", UriKind.Relative), np, true, true);
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// Notes open in the viewer. A file with a master ID while the contact is disconnected
        /// opens from the local download. Otherwise a download starts unless the file was
        /// permanently removed or one is already in progress. Setting `ShowProgressBar` first
        /// blocks duplicate downloads.
        /// </summary>
        private void DownloadMessageFile(ChatRoomMessage s)
        {
            try
            {
                if (Common.IsNote(s.CommentFileType))
                {
                    OpenNoteViewer(s);
                }
                else if (s.CommentFileMasterID > 0 && ContactTarget.IsDisconnected)
                {
                    _downloadService.OpenDownloadedFile(s.CommentFileHost, s.CommentFileMasterID, s.CommentFileName);
                }
                else if (!s.CommentFilePermanentlyRemoved && !s.ShowProgressBar)
                {
                    s.ShowProgressBar = true;
                    // A positive `CommentFileMasterID` uses the host/token overload; otherwise the
                    // file is fetched by `CommentFileID`. Both pass the message as the model
                    // object and an empty tag.
                    if (s.CommentFileMasterID > 0)
                    {
                        _downloadService.DownloadFile(s.CommentFileHost, Settings.Token, s.CommentFileMasterID, s.CommentFileName, Convert.ToInt64(s.CommentFileSize), s, true, "");
                    }
                    else
                    {
                        _downloadService.DownloadFile(s.CommentFileID, s.CommentFileName, Convert.ToInt64(s.CommentFileSize), s, true, "", "");
                    }
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// Handles only events whose tag is empty or equals `_timer_ticks`. The model object is
        /// either the message itself or a "Share" wrapper carrying it in `cm`. Exceptions are
        /// swallowed so a bad event cannot break the download loop.
        /// </summary>
        private void OnFileDownloadProgressChanged(object sender, Events.DownloadEventArgs e)
        {
            try
            {
                if (String.IsNullOrEmpty(e.Tag) || e.Tag == _timer_ticks.ToString())
                {
                    if (e.ModelObject is ChatRoomMessage)
                    {
                        ChatRoomMessage cm = e.ModelObject;
                        if (cm != null)
                        {
                            cm.Progress = e.Progress;
                        }
                    }
                    else if (e.ModelObject.type == "Share")
                    {
                        e.ModelObject.cm.Progress = e.Progress;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// `cm` is set whenever a message is found, so the finally block resets its progress bar on
        /// every exit: success, early return or exception.
        /// </summary>
        async private void OnFileDownloaded(object sender, Events.DownloadEventArgs e)
        {
            ChatRoomMessage cm = null;
            try
            {
                if (String.IsNullOrEmpty(e.Tag) || e.Tag == _timer_ticks.ToString())
                {
                    if (e.ModelObject is ChatRoomMessage)
                    {
                        cm = e.ModelObject;

                        if (e.FileSaved)
                        {
                            if (cm != null)
                            {
                                cm.ShowProgressBar = false;
                                cm.Progress = 0;
                            }
                            // If the saved file cannot be launched, the handler returns quietly;
                            // the finally block still clears the progress bar.
                            if (!_downloadService.LaunchApp(e.FilePath))
                            {
                                return;
                            }
                        }
                    }
                    else if (e.ModelObject.type == "Share" && e.FileSaved)
                    {
                        cm = e.ModelObject.cm;
                        if (cm != null)
                        {
                            cm.ShowProgressBar = false;
                            cm.Progress = 0;
                        }
                        Xamarin.Essentials.ShareFileRequest sr = new Xamarin.Essentials.ShareFileRequest();
                        sr.Title = AppResources.ShareFromChatPoint;
                        sr.File = new Xamarin.Essentials.ShareFile(e.FilePath);
                        await Xamarin.Essentials.Share.RequestAsync(sr);
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                if (cm != null)
                {
                    cm.ShowProgressBar = false;
                    cm.Progress = 0;
                }
            }
        }

        /// <summary>
        /// Builds a new collection with the uploading group at the end and assigns it to
        /// `GroupItems`, instead of adding to the existing instance.
        /// </summary>
        private void ShowUploadGroup()
        {
            var newGroupItems = new ObservableRangeCollection<ChatRoomMessageGroup>(GroupItems.ToList());
            newGroupItems.Add(uploading_group);
            GroupItems = newGroupItems;
        }

        /// <summary>
        /// Ignores uploads for other documents. In history mode it jumps back to the recent
        /// messages; otherwise it fetches the latest ones.
        /// </summary>
        async void UploadComplete(long document_id)
        {
            try
            {
                if (document_id == DocumentID)
                {
                    if (IsHistoryMode)
                    {
                        await GetRecentChatMessagesList(false);
                        IsHistoryMode = false;
                        MessageID = 0;
                    }
                    else
                    {
                        await GetLatestChatMessageList(true);
                    }

                    // The uploading group is appended only when it has items and is not already
                    // shown. The list then scrolls to that group's last item, aligned to the
                    // start.
                    if (uploading_group.Count > 0 && !GroupItems.Contains(uploading_group))
                    {
                        ShowUploadGroup();
                        ScrollToMessage = uploading_group[uploading_group.Count - 1];
                        ScrollToPosition = ScrollToPosition.Start;
                        ScrollToMessageAction(ScrollToMessage, ScrollToPosition);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }
    }
}
