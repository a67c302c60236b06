/*
 * A chat room view model, split across partial class files. The constructor takes the navigation,
 * dialog, event, upload, download and speech services and hooks the download events. It builds a
 * live and a cached API service, an audio recorder and player, and every command, then starts the
 * shared message queue and subscribes to the room events. Message selection flows through the
 * UpdateSelectedItems callback, which keeps SelectedItems and IsSelectionMode in step.
 * ListSelectionModeAction turns the current selection into an action sheet whose entries depend on
 * how many messages are picked, their delete state and the room's permissions.
 */
using Plugin.AudioRecorder;
using Plugin.Multilingual;
using Plugin.PushNotification;
using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.Views;
using ChatPointX.ViewModels;
using FFImageLoading.Forms;
using MonkeyCache.SQLite;
using Prism.Commands;
using Prism.Events;
using Prism;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Essentials;
using ZXing.Net.Mobile.Forms;
using FFImageLoading.Extensions;
using FFImageLoading;
using FFImageLoading.Transformations;
using System.Windows.Input;

namespace ChatPointX.ViewModels
{
    public partial class ChatRoomProViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        /// <summary>
        /// Message groups looked up by a string key, kept beside GroupItems so a group can be found
        /// without scanning the bound collection.
        /// </summary>
        protected Dictionary<string, ChatRoomMessageGroup> chatroom_message_group_dict = new Dictionary<string, ChatRoomMessageGroup>();

        private DeviceIdiom _idiom = DeviceIdiom.Unknown;

        /// <summary>
        /// Default message margin for phones; the constructor raises it to 300 when the device
        /// idiom is Tablet.
        /// </summary>
        private long _message_margin = 50;
        private bool _canNavigate = true;
        private bool _isSearchPermitted = true;
        private bool _isWritePermitted = true;
        private string _file_type = string.Empty;
        private string _physical_filename = string.Empty;

        private ContactTarget _contact_target = new ContactTarget();

        private ObservableCollection<OutgoingMessage> _outgoingMessageList = new ObservableCollection<OutgoingMessage>();
        private OutgoingMessage _currentOutgoingMessage = new OutgoingMessage();
        /// <summary>
        /// Starts at -1 and is paired with CurrentOutgoingMessageCount, which shows this index plus
        /// one over the list size.
        /// </summary>
        private int _currentOutgoingMessageIndex = -1;
        private string _currentOutgoingMessageCount = string.Empty;

        private string _renamingUploadFileName = string.Empty;

        System.Threading.CancellationTokenSource cts = new System.Threading.CancellationTokenSource(); // https://stackoverflow.com/questions/35198056/how-to-cancel-a-task-in-await/35198432

        private List<string[]> _emoji_list = new List<string[]>();

        private List<GroupMember> _contact_list = new List<GroupMember>();

        private string _chat_text_template_selector_highlight_text = string.Empty;

        private ObservableCollection<ChatTextTemplate> _chat_text_template_list = new ObservableCollection<ChatTextTemplate>();

        /// <summary>
        /// Captured once at construction as a "yyyy-MM-dd" string, so it holds the day the view
        /// model was created, not the current day.
        /// </summary>
        private string _scroll_to_date = DateTime.Now.ToString("yyyy-MM-dd");

        public string LastMessageEditorText = string.Empty;

        private string _actionSheetName = string.Empty;
        private ObservableRangeCollection<ForwardMessage> _forwardMessageList = new ObservableRangeCollection<ForwardMessage>();

        /// <summary>
        /// Holds messages that are still being sent, under the localized Sending header.
        /// </summary>
        private ChatRoomMessageGroup uploading_group = new ChatRoomMessageGroup(i18n.AppResources.Sending, false);
        private string first_display_date = "";
        private string last_display_date = "";
        public ScrollToPosition ScrollToPosition = ScrollToPosition.End;
        /// <summary>
        /// Defaults to an empty lambda, so invoking it before a view assigns a real handler does
        /// nothing instead of throwing.
        /// </summary>
        public Action<ChatRoomMessage, ScrollToPosition> ScrollToMessageAction = (ScrollToMessage, ScrollToPosition) => { };
        private string _account_key = string.Empty;
        private long _timer_ticks = DateTime.Now.Ticks;
        private List<string> upload_tmp_folders = new List<string>();
        /// <summary>
        /// Starts at DateTime.MaxValue, so no message time can be later than it until a real read
        /// time is stored.
        /// </summary>
        private DateTime last_read_time = DateTime.MaxValue;
        private ObservableRangeCollection<ChatRoomMessageGroup> _group_items = new ObservableRangeCollection<ChatRoomMessageGroup>();

        public string SECRET_PASTE_SYSTEM_MESSAGE = ".^%..PASTE..#!.\n\n\n\n\n\n";
        /// <summary>
        /// The services passed in are stored before anything else, because the later commands,
        /// event handlers and the message queue call into them.
        /// </summary>
        public ChatRoomProViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator, IUploadService uploadService, IDownloadService downloadService, ITextToSpeechLocaleService textToSpeechLocaleService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _eventAggregator = eventAggregator;
            _uploadService = uploadService;
            _downloadService = downloadService;
            // Download completion and progress are handled by this view model for as long as it
            // stays subscribed to the download service.
            _downloadService.OnFileDownloaded += OnFileDownloaded;
            _downloadService.OnFileDownloadProgressChanged += OnFileDownloadProgressChanged;
            _textToSpeechLocaleService = textToSpeechLocaleService;

            // Two instances of the same API service class; the constructor flag is false for
            // api_service and true for cache_service.
            api_service = new ValnoDorAPIService(false);
            cache_service = new ValnoDorAPIService(true);

            // The recorder stops on its own after 3 seconds of silence, or after 180 seconds in
            // total, whichever comes first.
            recorder_service = new AudioRecorderService
            {
                StopRecordingOnSilence = true,
                AudioSilenceTimeout = TimeSpan.FromSeconds(3),
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = TimeSpan.FromSeconds(180)
            };

            audio_player_service = new AudioPlayer();
            // Playback end is reported through Audio_player_service_FinishedPlaying, so the view
            // can update when a voice clip stops.
            audio_player_service.FinishedPlaying += Audio_player_service_FinishedPlaying;

            DownloadMessageFileCommand = new DelegateCommand<ChatRoomMessage>(DownloadMessageFile);
            ScrollToReplyMessageCommand = new DelegateCommand<ChatRoomMessage>(ScrollToReplyMessage);
            ContactListItemTappedCommand = new DelegateCommand<GroupMember>(MentionContact);
            ChatTextTemplateItemTappedCommand = new DelegateCommand<ChatTextTemplate>(ApplyTextTemplate);
            SendCommand = new DelegateCommand(async () => await SendCurrentMessage());
            SendAllCommand = new DelegateCommand(async () => await SendAllMessages());
            ClearTextCommand = new DelegateCommand(ClearText);
            CancelMessageSpeechCommand = new DelegateCommand(CancelMessageSpeech);
            RemoveReplyCommand = new DelegateCommand(RemoveReplyMessage);
            RemoveUploadCommand = new DelegateCommand(RemoveUploadFile);
            ViewUploadFileCommand = new DelegateCommand(ViewUploadFile);
            RenameUploadFileCommand = new DelegateCommand<object>(RenameUploadFile);
            CompleteRenameUploadFileCommand = new DelegateCommand(CompleteRenameUploadFile);
            PullToRefreshCommand = new DelegateCommand(PullToRefresh);
            RemoveTemplateSelectorCommand = new DelegateCommand(RemoveTextTemplateSelector);
            CropImageCommand = new DelegateCommand(CropImage);
            UploadCommand = new DelegateCommand(ListUploadOption);
            CameraCommand = new DelegateCommand(ListCameraOption);
            VoiceCommand = new DelegateCommand(RecordAudio);
            EmojiCommand = new DelegateCommand(ToggleEmojiSelectorView);
            ContactCommand = new DelegateCommand(ToggleContactSelectorView);
            TextTemplateCommand = new DelegateCommand<object>(OpenTextTemplateSelector);
            PlaybackVoiceCommand = new DelegateCommand(PlaybackVoice);
            MessageEditorFocusCommand = new DelegateCommand<object>(OnMessageEditorFocus);
            ParseMessageEditorTextCommand = new DelegateCommand(ParseMessageEditorText);
            ParseMessageEditorTextAfterTextChangedCommand = new DelegateCommand(ParseMessageEditorTextAfterTextChanged);
            ViewPreviousOutgoingMessageCommand = new DelegateCommand(ViewPreviousOutgoingMessage);
            ViewNextOutgoingMessageCommand = new DelegateCommand(ViewNextOutgoingMessage);
            ViewAllOutgoingMessageCommand = new DelegateCommand(ViewAllOutgoingMessage);
            GoToTextTemplateListCommand = new DelegateCommand(GoToTextTemplateList);
            StartVideoConferenceCallCommand = new DelegateCommand(StartVideoConferenceCall);
            SearchCommand = new DelegateCommand(SearchMessage);
            ScrollToBottomCommand = new DelegateCommand(ScrollToBottom);
            GoToChatRoomInfoCommand = new DelegateCommand(GoToChatRoomInfo);
            ReloadIconCommand = new DelegateCommand(async () => await ReloadChatRoomIcon());
            ActivateSelectionModeCommand = new DelegateCommand<ChatRoomMessage>(ActivateSelectionMode);
            CancelSelectionModeCommand = new DelegateCommand(CancelSelectionMode);
            SelectCommand = new DelegateCommand<ChatRoomMessage>(Select);
            SelectionModeActionCommand = new DelegateCommand(ListSelectionModeAction);
            CancelSelectionModeActionCommand = new DelegateCommand(CancelSelectionModeAction);
            ListActionItemTappedCommand = new DelegateCommand<object>(GoSelectionModeAction);
            // A tap selects or toggles the message when selection mode is on; otherwise it turns
            // selection mode on with this message.
            ItemTappedCommand = new DelegateCommand<ChatRoomMessage>(s => { if (IsSelectionMode) Select(s); else ActivateSelectionMode(s); });
            ReplyCommand = new DelegateCommand<ChatRoomMessage>(ReplyMessage);
            // The single-message commands wrap their message in a one-item list, so single taps
            // and multi-selection use the same Remove, Recover, Copy, Speak and Forward methods.
            RemoveMessageCommand = new DelegateCommand<ChatRoomMessage>(s => RemoveMessage(new List<ChatRoomMessage> { s }));
            RecoverMessageCommand = new DelegateCommand<ChatRoomMessage>(s => RecoverMessage(new List<ChatRoomMessage> { s }));
            CopyMessageCommand = new DelegateCommand<ChatRoomMessage>(s => CopyMessage(new List<ChatRoomMessage> { s }));
            ShareMessageCommand = new DelegateCommand<ChatRoomMessage>(ShareMessage);
            SpeakMessageCommand = new DelegateCommand<ChatRoomMessage>(s => SpeakMessage(new List<ChatRoomMessage> { s }));
            ForwardMessageCommand = new DelegateCommand<ChatRoomMessage>(s => ForwardMessage(new List<ChatRoomMessage> { s }));
            DocumentChatCommand = new DelegateCommand<ChatRoomMessage>(GoToDocumentChat);
            // Builds a ChatRoomMessage from the room's DocumentID, ChatRoomName and _file_type, so
            // downloading the room's document goes through the same path as message attachments.
            DownloadCommand = new DelegateCommand(() => DownloadMessageFile(new ChatRoomMessage { CommentFileID = DocumentID, CommentFileName = ChatRoomName, CommentFileType = _file_type }));

            // The send queue starts with the chat: it restores what was still waiting to be sent
            // (and clears the copies of files it no longer needs) before a file is picked here.
            MessageQueueService.Instance().Init(eventAggregator, uploadService, downloadService);
            // Instance() is used for both calls, so the queue is set up with this chat's services
            // before it starts running.
            MessageQueueService.Instance().Run();

            // These events can be raised from other pages; the handlers rename the group, change
            // its icon, finish uploads and refresh the contact list here.
            eventAggregator.GetEvent<RenameChatGroupEvent>().Subscribe(RenameChatGroup);
            eventAggregator.GetEvent<ChangeChatGroupIconEvent>().Subscribe(ChangeChatGroupIcon);
            eventAggregator.GetEvent<ChatRoomUploadCompleteEvent>().Subscribe(UploadComplete);
            eventAggregator.GetEvent<ChatRoomUpdateContactListEvent>().Subscribe(UpdateContactList);

            Idiom = DeviceInfo.Idiom;

            if (Idiom == DeviceIdiom.Tablet)
            {
                MessageMargin = 300;
            }

            PrepareEmojiList();

            GroupItems = new ObservableRangeCollection<ChatRoomMessageGroup>();
            SelectedItems = new ObservableCollection<ChatRoomMessage>();

            // The first outgoing message is added before the CollectionChanged handler is
            // attached, so this Add does not refresh the counter text or the multiple selector.
            OutgoingMessageList.Add(CurrentOutgoingMessage);
            OutgoingMessageList.CollectionChanged += OutgoingMessageList_CollectionChanged;

            IsLoading = true;
            IsMessageNotFound = false;

            // Each message reports its selection change through this callback: a selected message
            // is added to SelectedItems and turns selection mode on, and deselecting the last one
            // turns it off.
            UpdateSelectedItems = (ChatRoomMessage cm) =>
            {
                if (cm.IsSelected)
                {
                    SelectedItems.Add(cm);

                    if (SelectedItems.Count > 0)
                    {
                        IsSelectionMode = true;
                    }
                }
                else
                {
                    SelectedItems.Remove(cm);

                    if (SelectedItems.Count <= 0)
                    {
                        IsSelectionMode = false;
                    }
                }
            };
        }

        /// <summary>
        /// Called on every change to the outgoing list. For example, with index 0 and three
        /// messages it shows "1/3" and shows the multiple selector, because the count is above 1;
        /// with one message the selector is hidden.
        /// </summary>
        private void OutgoingMessageList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CurrentOutgoingMessageCount = (CurrentOutgoingMessageIndex + 1).ToString() + "/" + OutgoingMessageList.Count.ToString();
            ShowOutgoingMessageMultipleSelector = OutgoingMessageList.Count > 1;
        }

        /// <summary>
        /// Dummy messages and messages with a negative ID are ignored, so neither can start a
        /// selection.
        /// </summary>
        private void ActivateSelectionMode(ChatRoomMessage s)
        {
            if (s is ChatRoomDummyMessage)
            {
                return;
            }
            else if (s.ID < 0)
            {
                return;
            }

            // Setting IsSelected drives UpdateSelectedItems, which adds the message to
            // SelectedItems; IsSelectionMode is also set here directly.
            s.IsSelected = true;
            IsSelectionMode = true;
        }

        public void CancelSelectionMode()
        {
            IsSelectionMode = false;
            ClearSelectedItems();
        }

        /// <summary>
        /// Toggles only while selection mode is on; outside it a tap changes nothing, and
        /// ItemTappedCommand calls ActivateSelectionMode instead.
        /// </summary>
        private void Select(ChatRoomMessage s) // when tapping on cell
        {
            if (s is ChatRoomDummyMessage)
            {
                return;
            }
            else if (s.ID < 0)
            {
                return;
            }

            if (IsSelectionMode)
            {
                s.IsSelected = !s.IsSelected;
            }
        }

        /// <summary>
        /// The loop always reads index 0 and only ends because clearing IsSelected removes that
        /// message from SelectedItems through UpdateSelectedItems.
        /// </summary>
        private void ClearSelectedItems()
        {
            while (SelectedItems.Count > 0)
            {
                SelectedItems[0].IsSelected = false;
            }
        }

        /// <summary>
        /// The header first shows the localized count of selected items; when exactly one message
        /// is selected it is replaced by that message's text.
        /// </summary>
        private void ListSelectionModeAction()
        {
            ActionSheetName = string.Format(i18n.AppResources.ItemsSelected, SelectedItems.Count);

            ObservableCollection<object> tmp = new ObservableCollection<object>();

            (string, string, string, string, bool) reply = (i18n.AppResources.Reply, i18n.AppResources.Reply, "cp_reply_w.png", "Item", false);
            (string, string, string, string, bool) remove = (i18n.AppResources.Remove, i18n.AppResources.Remove, "cp_remove_w.png", "Item", false);
            (string, string, string, string, bool) permanent_remove = (i18n.AppResources.PermanentRemove, i18n.AppResources.PermanentRemove, "cp_remove_w.png", "Item", false);
            (string, string, string, string, bool) recover = (i18n.AppResources.Recover, i18n.AppResources.Recover, "cp_recycle_w.png", "Item", false);
            (string, string, string, string, bool) copy = (i18n.AppResources.Copy, i18n.AppResources.Copy, "cp_copy_w.png", "Item", true);
            (string, string, string, string, bool) speak = (i18n.AppResources.Speak, i18n.AppResources.Speak, "cp_speaker_w.png", "Item", false);
            (string, string, string, string, bool) share_message = (i18n.AppResources.ShareMessage, i18n.AppResources.ShareMessage, "cp_share_w.png", "Item", false);
            (string, string, string, string, bool) share_file = (i18n.AppResources.ShareFile, i18n.AppResources.ShareFile, "cp_share_w.png", "Item", true);
            (string, string, string, string, bool) download = (i18n.AppResources.Download, i18n.AppResources.Download, "cp_download_w.png", "Item", false);
            (string, string, string, string, bool) doc_chat = (i18n.AppResources.DocumentChat, i18n.AppResources.DocumentChat, "cp_recent_w.png", "Item", false);
            (string, string, string, string, bool) forward = (i18n.AppResources.Forward, i18n.AppResources.Forward, "cp_forward_w.png", "Item", true);
            (string, string, string, string, bool) forward_signedin_accounts = (i18n.AppResources.ForwardSignedInAccounts, i18n.AppResources.ForwardSignedInAccounts, "cp_forwardacc_w.png", "Item", false);
            (string, string, string, string, bool) info = (i18n.AppResources.Info, i18n.AppResources.Info, "cp_info_w.png", "Item", true);

            // One selected message gets actions picked from its own state; two or more get only
            // actions that fit the whole group.
            if (SelectedItems.Count == 1)
            {
                ChatRoomMessage cm = SelectedItems[0];

                string message = cm.Message;

                // Long text is cut for the header: a 150-character message becomes its first 100
                // characters plus " ...", while one of exactly 100 is kept as it is.
                if (message.Length > 100)
                {
                    message = cm.Message.Substring(0, 100) + " ...";
                }
                else if (string.IsNullOrWhiteSpace(message) && cm.CommentFileID > 0)
                {
                    message = Common.GetDecoratedReplytoMessageWithCommentFile(cm.CommentFileType, cm.CommentFileName, cm.Message);
                }

                ActionSheetName = message;

                // A message that is not marked deleted gets the normal actions; a marked one can
                // only be permanently removed or recovered, and only with write permission and
                // AllowDelete.
                if (!cm.MarkDeleted)
                {
                    if (IsWritePermitted)
                    {
                        tmp.Add(reply);

                        if (cm.AllowDelete)
                        {
                            tmp.Add(remove);
                        }
                    }

                    // Copy, speak and share need text; a message that is only whitespace gets none
                    // of them.
                    if (cm.Message.Trim() != string.Empty)
                    {
                        tmp.Add(copy);
                        tmp.Add(speak);
                        tmp.Add(share_message);
                    }

                    // File actions need a file that has not been permanently removed; share and
                    // download also need CommentFileDownloadable, and document chat is offered
                    // only when _contact_target has no TargetType.
                    if (cm.CommentFileID > 0 && !cm.CommentFilePermanentlyRemoved)
                    {
                        if (cm.CommentFileDownloadable)
                        {
                            tmp.Add(share_file);
                        }
                        if (cm.CommentFileDownloadable)
                        {
                            tmp.Add(download);
                        }
                        if (string.IsNullOrEmpty(_contact_target.TargetType))
                        {
                            tmp.Add(doc_chat);
                        }
                    }

                    // Forwarding is allowed if there is text or a file still present; forwarding
                    // to other signed-in accounts also needs a non-external session with more than
                    // one account in the directory.
                    if (cm.Message.Trim() != string.Empty || (cm.CommentFileID > 0 && !cm.CommentFilePermanentlyRemoved))
                    {
                        tmp.Add(forward);

                        if (!Settings.IsExternal && Settings.AccountDirectory.Count > 1)
                        {
                            tmp.Add(forward_signedin_accounts);
                        }
                    }

                    if (cm.AllowDelete)
                    {
                        tmp.Add(info);
                    }
                }
                else
                {
                    if (IsWritePermitted)
                    {
                        if (cm.AllowDelete)
                        {
                            tmp.Add(permanent_remove);
                            tmp.Add(recover);
                        }
                    }
                }
            }
            else
            {
                // is_all_deleted is true when every selected message is unmarked and deletable;
                // is_all_marked_deleted is true when every one is marked and deletable. With an
                // empty selection both are true, since All returns true on an empty list.
                bool is_all_deleted = SelectedItems.All(x => x.MarkDeleted == false && x.AllowDelete == true);

                bool is_all_marked_deleted = SelectedItems.All(x => x.MarkDeleted == true && x.AllowDelete == true);

                if (is_all_deleted)
                {
                    tmp.Add(remove);
                }

                if (is_all_marked_deleted)
                {
                    tmp.Add(permanent_remove);
                    tmp.Add(recover);
                }

                // Copy and speak are offered for any multi-selection, whatever the delete state of
                // the messages.
                tmp.Add(copy);
                tmp.Add(speak);

                // Forwarding several messages needs none of them marked deleted and at most 10
                // selected; an eleventh selected message removes the forward entries.
                if (SelectedItems.All(x => x.MarkDeleted == false) && SelectedItems.Count <= 10)
                {
                    tmp.Add(forward);

                    if (!Settings.IsExternal && Settings.AccountDirectory.Count > 1)
                    {
                        tmp.Add(forward_signedin_accounts);
                    }
                }
            }

            // The list is filled before it is shown, each entry as the row the action sheet binds
            // (Key, Value, Icon, IsHead).
            ActionList = new ObservableCollection<object>(tmp.Cast<(string, string, string, string, bool)>().Select(t => new ActionSheetItem(t.Item1, t.Item2, t.Item3, t.Item4) { IsHead = t.Item5 }));
            // The sheet is shown only after ActionList is replaced, so it opens with the entries
            // built above.
            ShowActionList = true;
        }
    }
}
