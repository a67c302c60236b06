/*
 * Holds the bindable state of a chat-room screen's view model: backing fields, property wrappers
 * that raise change notifications through Prism's SetProperty, and the command slots the view
 * binds to. Some setters do more than store a value, because SetProperty runs their callback after
 * a real change and before PropertyChanged is raised. OutgoingMessageList and
 * CurrentOutgoingMessageIndex rebuild the "n/m" counter text. GroupItems refreshes
 * IsMessageNotFound, ScrollToDate starts GetChatMessagesListByDate, and IsActive raises
 * IsActiveChanged. Assigning an equal value runs no callback and sends no notification.
 */
using Prism;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Prism.Events;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Plugin.AudioRecorder;
using ChatPointX.Models;
using ChatPointX.Helpers;
using ChatPointX.Services;
using Xamarin.Essentials;

namespace ChatPointX.ViewModels
{
    public partial class ChatRoomProViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        /// <summary>
        /// Prism navigation, dialog and event-aggregator services; these fields only hold the
        /// references, and nothing here assigns them.
        /// </summary>
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;
        private IEventAggregator _eventAggregator;

        private IUploadService _uploadService;
        private IDownloadService _downloadService;
        private ITextToSpeechLocaleService _textToSpeechLocaleService;

        /// <summary>
        /// Two fields of the same ValnoDorAPIService type, kept under separate names so callers can
        /// use either instance.
        /// </summary>
        protected ValnoDorAPIService api_service;
        protected ValnoDorAPIService cache_service;

        /// <summary>
        /// Recorder and player from Plugin.AudioRecorder; they know nothing of this view model, so
        /// IsVoiceRecording and IsVoicePlaying must be set by the code that drives them.
        /// </summary>
        protected AudioRecorderService recorder_service;
        protected AudioPlayer audio_player_service;

        protected JitsiVideoConferenceService video_conference_service;
        
        /// <summary>
        /// A public delegate field rather than an event: any holder can overwrite it with "=", and
        /// it is null until something assigns it, so callers must check before invoking.
        /// </summary>
        public Action<ChatRoomMessage> UpdateSelectedItems;
        
        /// <summary>
        /// Busy and mode flags behind the properties below; writing a field directly skips
        /// PropertyChanged, so bound controls keep showing the old value.
        /// </summary>
        private bool _is_TimerRunning;

        private bool _isLoading;
        private bool _isNavigatedTo;
        private bool _isScrolledToBottom;
        private bool _isRefreshing;
        private bool _isLoadingNextMessages;
        private bool _isLoadingChatMessages;
        private bool _is_history_mode;
        private bool _isSending;

        /// <summary>
        /// The IActiveAware event; it is raised only from RaiseIsActiveChanged, which IsActive's
        /// setter calls when the value actually changes.
        /// </summary>
        public event EventHandler IsActiveChanged;
        private bool _isActive;

        private string _chatroomName;
        private string _chatroomImageSource;

        private string _type;

        /// <summary>
        /// Identifiers of the room and its related items; each starts at 0 until navigation or
        /// loading code sets it.
        /// </summary>
        private long _chatID;
        private long _folderID;
        private long _documentID;
        private long _groupID;
        private long _messageID;
        private bool _hidePastMessages;

        private bool _isDownloadable;
        private bool _isVideoConferenceCallAllowed;

        /// <summary>
        /// These two ids have no property wrapper, so changes to them never reach the view.
        /// </summary>
        private long _folder_user_id;
        private long _owner_user_id;

        private bool _showOutgoingMessageMultipleSelector;
        private bool _showClearMessageButton;

        private bool _isFileRenaming;
        private bool _focusRenameUploadFileEntry;

        private bool _isMessageSpeaking;
        private bool _isVoiceRecording;
        private bool _isVoicePlaying;

        private bool _show_emoji_selector;

        private bool _show_contact_selector;
        private bool _isContactListLoading;

        /// <summary>
        /// The on/off pair is exposed as properties, while the two window integers are plain
        /// private fields with no notification.
        /// </summary>
        private bool _show_chat_text_template_selector;
        private bool _chat_text_template_selector_on;
        private int _chat_text_template_selector_window_start;
        private int _chat_text_template_selector_window_end;

        private bool _isMessageNotFound;
        private bool _isContactAlreadyOver;
        private bool _isConferenceInProgress;

        /// <summary>
        /// Public fields, so changes raise no notification; other code has to read them directly.
        /// </summary>
        public bool LastMessageEditorTextAdded;
        public bool LastMessageEditorTextRemoved;
        public int LastMessageEditorTextPos;

        private bool _isSelectionMode;
        private ObservableCollection<object> _action_list;
        private bool _showActionList;

        /// <summary>
        /// Private longs that start at 0 and have no wrapper or notification.
        /// </summary>
        private long upper_bound_id;
        private long lower_bound_id;

        /// <summary>
        /// Public fields, not properties: setting them raises no PropertyChanged, so any reader has
        /// to check them itself.
        /// </summary>
        public bool IsScrollRequired;
        public bool IsScrollWaitRequired;

        public ChatRoomMessage ScrollToMessage;

        private XEditor editor;

        /// <summary>
        /// Backs SelectedItems; the property's setter notifies only when the whole collection is
        /// replaced, while Add and Remove notify through the collection itself.
        /// </summary>
        private ObservableCollection<ChatRoomMessage> _selected_items;

        private long _chatroomIconImageSource_retry;


        /// <summary>
        /// Command slots with public setters and no notification; each is null until assigned, and
        /// replacing one after the view has bound it leaves the view holding the old command.
        /// </summary>
        public DelegateCommand<ChatRoomMessage> ItemTappedCommand { get; set; }
        public DelegateCommand<ChatRoomMessage> ReplyCommand { get; set; }
        public DelegateCommand<ChatRoomMessage> RemoveMessageCommand { get; set; }
        public DelegateCommand<ChatRoomMessage> RecoverMessageCommand { get; set; }
        public DelegateCommand<ChatRoomMessage> CopyMessageCommand { get; set; }
        public DelegateCommand<ChatRoomMessage> ShareMessageCommand { get; set; }
        public DelegateCommand<ChatRoomMessage> SpeakMessageCommand { get; set; }
        public DelegateCommand<ChatRoomMessage> ForwardMessageCommand { get; set; }
        public DelegateCommand<ChatRoomMessage> DownloadMessageFileCommand { get; set; }
        public DelegateCommand<ChatRoomMessage> ScrollToReplyMessageCommand { get; set; }
        public DelegateCommand<ChatRoomMessage> DocumentChatCommand { get; set; }
        public DelegateCommand<GroupMember> ContactListItemTappedCommand { get; set; }
        public DelegateCommand<ChatTextTemplate> ChatTextTemplateItemTappedCommand { get; set; }
        public DelegateCommand SendCommand { get; set; }
        public DelegateCommand SendAllCommand { get; set; }
        public DelegateCommand ClearTextCommand { get; set; }
        public DelegateCommand CancelMessageSpeechCommand { get; set; }
        public DelegateCommand RemoveReplyCommand { get; set; }
        public DelegateCommand RemoveUploadCommand { get; set; }
        public DelegateCommand ViewUploadFileCommand { get; set; }
        public DelegateCommand<object> RenameUploadFileCommand { get; set; }
        public DelegateCommand CompleteRenameUploadFileCommand { get; set; }
        public DelegateCommand PullToRefreshCommand { get; set; }
        public DelegateCommand RemoveTemplateSelectorCommand { get; set; }
        public DelegateCommand CropImageCommand { get; set; }
        public DelegateCommand UploadCommand { get; set; }
        public DelegateCommand CameraCommand { get; set; }
        public DelegateCommand VoiceCommand { get; set; }
        public DelegateCommand EmojiCommand { get; set; }
        public DelegateCommand ContactCommand { get; set; }
        public DelegateCommand<object> TextTemplateCommand { get; set; }
        public DelegateCommand PlaybackVoiceCommand { get; set; }
        public DelegateCommand<object> MessageEditorFocusCommand { get; set; }
        public DelegateCommand ParseMessageEditorTextCommand { get; set; }
        public DelegateCommand ParseMessageEditorTextAfterTextChangedCommand { get; set; }
        public DelegateCommand ViewPreviousOutgoingMessageCommand { get; set; }
        public DelegateCommand ViewNextOutgoingMessageCommand { get; set; }
        public DelegateCommand ViewAllOutgoingMessageCommand { get; set; }
        public DelegateCommand GoToChatRoomInfoCommand { get; set; }
        public DelegateCommand GoToTextTemplateListCommand { get; set; }
        public DelegateCommand StartVideoConferenceCallCommand { get; set; }
        public DelegateCommand SearchCommand { get; set; }
        public DelegateCommand DownloadCommand { get; set; }
        public DelegateCommand ScrollToBottomCommand { get; set; }
        public DelegateCommand ReloadIconCommand { get; set; }

        /// <summary>
        /// Selection-mode commands; the generic ones receive the ChatRoomMessage as the command
        /// parameter.
        /// </summary>
        public DelegateCommand<ChatRoomMessage> ActivateSelectionModeCommand { get; set; }
        public DelegateCommand<ChatRoomMessage> SelectCommand { get; set; }
        public DelegateCommand CancelSelectionModeCommand { get; set; }
        public DelegateCommand SelectionModeActionCommand { get; set; }
        public DelegateCommand CancelSelectionModeActionCommand { get; set; }

        /// <summary>
        /// Takes an untyped parameter, so its handler must cast it to whatever the action list
        /// holds.
        /// </summary>
        public DelegateCommand<object> ListActionItemTappedCommand { get; set; }

        /// <summary>
        /// Xamarin.Essentials device idiom, exposed so the view can switch layout.
        /// </summary>
        public DeviceIdiom Idiom
        {
            get { return _idiom; }
            set { SetProperty(ref _idiom, value); }
        }

        /// <summary>
        /// Stored as a long; any binding to a layout value must convert it.
        /// </summary>
        public long MessageMargin
        {
            get { return _message_margin; }
            set { SetProperty(ref _message_margin, value); }
        }


        /// <summary>
        /// The wrappers below all follow one pattern: SetProperty compares with the stored value
        /// and raises PropertyChanged only if it differs.
        /// </summary>
        public bool IsTimerRunning
        {
            get { return _is_TimerRunning; }
            set { SetProperty(ref _is_TimerRunning, value); }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        public bool IsNavigatedTo
        {
            get { return _isNavigatedTo; }
            set { SetProperty(ref _isNavigatedTo, value); }
        }

        public bool IsScrolledToBottom
        {
            get { return _isScrolledToBottom; }
            set { SetProperty(ref _isScrolledToBottom, value); }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }

        public bool IsLoadingNextMessages
        {
            get { return _isLoadingNextMessages; }
            set { SetProperty(ref _isLoadingNextMessages, value); }
        }

        public bool IsLoadingChatMessages
        {
            get { return _isLoadingChatMessages; }
            set { SetProperty(ref _isLoadingChatMessages, value); }
        }

        public bool IsHistoryMode
        {
            get { return _is_history_mode; }
            set { SetProperty(ref _is_history_mode, value); }
        }

        public bool IsSending
        {
            get { return _isSending; }
            set { SetProperty(ref _isSending, value); }
        }

        /// <summary>
        /// Passes RaiseIsActiveChanged as the SetProperty callback, so setting true twice in a row
        /// fires IsActiveChanged once, and the event fires before PropertyChanged for IsActive.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }

        /// <summary>
        /// Virtual so a subclass can add work on activation changes; the null-conditional call
        /// makes it a no-op when nothing is subscribed.
        /// </summary>
        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        public string ChatRoomName
        {
            get { return _chatroomName; }
            set { SetProperty(ref _chatroomName, value); }
        }

        public string ChatRoomImageSource
        {
            get { return _chatroomImageSource; }
            set { SetProperty(ref _chatroomImageSource, value); }
        }


        public string Type
        {
            get { return _type; }
            set { SetProperty(ref _type, value); }
        }

        public long ChatID
        {
            get { return _chatID; }
            set { SetProperty(ref _chatID, value); }
        }
        public long FolderID
        {
            get { return _folderID; }
            set { SetProperty(ref _folderID, value); }
        }
        public long DocumentID
        {
            get { return _documentID; }
            set { SetProperty(ref _documentID, value); }
        }
        public long GroupID
        {
            get { return _groupID; }
            set { SetProperty(ref _groupID, value); }
        }
        public long MessageID
        {
            get { return _messageID; }
            set { SetProperty(ref _messageID, value); }
        }

        public bool HidePastMessages
        {
            get { return _hidePastMessages; }
            set { SetProperty(ref _hidePastMessages, value); }
        }

        /// <summary>
        /// Permission flags that the view can bind to in order to enable or hide search and
        /// writing.
        /// </summary>
        public bool IsSearchPermitted
        {
            get { return _isSearchPermitted; }
            set { SetProperty(ref _isSearchPermitted, value); }
        }

        public bool IsWritePermitted
        {
            get { return _isWritePermitted; }
            set { SetProperty(ref _isWritePermitted, value); }
        }

        public bool IsDownloadable
        {
            get { return _isDownloadable; }
            set { SetProperty(ref _isDownloadable, value); }
        }

        public bool IsVideoConferenceCallAllowed
        {
            get { return _isVideoConferenceCallAllowed; }
            set { SetProperty(ref _isVideoConferenceCallAllowed, value); }
        }

        public ContactTarget ContactTarget
        {
            get { return _contact_target; }
            set { SetProperty(ref _contact_target, value); }
        }

        /// <summary>
        /// Reassigning the list rebuilds the counter and the multi-selector flag, but Add or Remove
        /// on the current collection does not, and reassigning the same instance counts as no
        /// change; the list must not be null because the callback reads its Count.
        /// </summary>
        public ObservableCollection<OutgoingMessage> OutgoingMessageList
        {
            get { return _outgoingMessageList; }
            set { SetProperty(ref _outgoingMessageList, value, RaiseOutgoingMessageListChanged); }
        }

        /// <summary>
        /// Uses the current index as it stands. With index 0 and 3 items this gives "1/3" and shows
        /// the selector; with 1 item it gives "1/1" and hides it.
        /// </summary>
        protected virtual void RaiseOutgoingMessageListChanged()
        {
            CurrentOutgoingMessageCount = (CurrentOutgoingMessageIndex + 1).ToString() + "/" + OutgoingMessageList.Count.ToString();
            ShowOutgoingMessageMultipleSelector = OutgoingMessageList.Count > 1;
        }

        /// <summary>
        /// Stored independently of CurrentOutgoingMessageIndex; changing one does not update the
        /// other.
        /// </summary>
        public OutgoingMessage CurrentOutgoingMessage
        {
            get { return _currentOutgoingMessage; }
            set { SetProperty(ref _currentOutgoingMessage, value); }
        }
        /// <summary>
        /// The index is zero-based but shown one-based, and it is not checked against the list, so
        /// an index of -1 displays "0/n".
        /// </summary>
        public int CurrentOutgoingMessageIndex
        {
            get { return _currentOutgoingMessageIndex; }
            set { SetProperty(ref _currentOutgoingMessageIndex, value, RaiseCurrentOutgoingMessageIndexChanged); }
        }

        /// <summary>
        /// Example: index 2 in a list of 5 sets the text to "3/5"; OutgoingMessageList must already
        /// be assigned, since its Count is read here.
        /// </summary>
        protected virtual void RaiseCurrentOutgoingMessageIndexChanged()
        {
            CurrentOutgoingMessageCount = (CurrentOutgoingMessageIndex + 1).ToString() + "/" + OutgoingMessageList.Count.ToString();
        }

        /// <summary>
        /// Written by the two callbacks above; a direct assignment stays only until the list or
        /// index next changes.
        /// </summary>
        public string CurrentOutgoingMessageCount
        {
            get { return _currentOutgoingMessageCount; }
            set { SetProperty(ref _currentOutgoingMessageCount, value); }
        }

        /// <summary>
        /// Driven by RaiseOutgoingMessageListChanged, which sets it true only when there are at
        /// least two outgoing messages.
        /// </summary>
        public bool ShowOutgoingMessageMultipleSelector
        {
            get { return _showOutgoingMessageMultipleSelector; }
            set { SetProperty(ref _showOutgoingMessageMultipleSelector, value); }
        }

        public bool ShowClearMessageButton
        {
            get { return _showClearMessageButton; }
            set { SetProperty(ref _showClearMessageButton, value); }
        }
        
        public string RenamingUploadFileName
        {
            get { return _renamingUploadFileName; }
            set { SetProperty(ref _renamingUploadFileName, value); }
        }

        public bool IsFileRenaming
        {
            get { return _isFileRenaming; }
            set { SetProperty(ref _isFileRenaming, value); }
        }

        public bool IsMessageSpeaking
        {
            get { return _isMessageSpeaking; }
            set { SetProperty(ref _isMessageSpeaking, value); }
        }

        public bool IsVoiceRecording
        {
            get { return _isVoiceRecording; }
            set { SetProperty(ref _isVoiceRecording, value); }
        }

        public bool IsVoicePlaying
        {
            get { return _isVoicePlaying; }
            set { SetProperty(ref _isVoicePlaying, value); }
        }

        public bool ShowEmojiSelector
        {
            get { return _show_emoji_selector; }
            set { SetProperty(ref _show_emoji_selector, value); }
        }

        /// <summary>
        /// A plain List, so adding emojis to the existing list does not refresh the view; assign a
        /// new list instead.
        /// </summary>
        public List<string[]> EmojiList
        {
            get { return _emoji_list; }
            set { SetProperty(ref _emoji_list, value); }
        }

        public bool ShowContactSelector
        {
            get { return _show_contact_selector; }
            set { SetProperty(ref _show_contact_selector, value); }
        }

        public bool IsContactListLoading
        {
            get { return _isContactListLoading; }
            set { SetProperty(ref _isContactListLoading, value); }
        }
        
        /// <summary>
        /// Also a plain List: only replacing the whole list notifies bound controls.
        /// </summary>
        public List<GroupMember> ContactList
        {
            get { return _contact_list; }
            set { SetProperty(ref _contact_list, value); }
        }

        public bool ShowChatTextTemplateSelector
        {
            get { return _show_chat_text_template_selector; }
            set { SetProperty(ref _show_chat_text_template_selector, value); }
        }

        public bool ChatTextTemplateSelectorOn
        {
            get { return _chat_text_template_selector_on; }
            set { SetProperty(ref _chat_text_template_selector_on, value); }
        }

        public string ChatTextTemplateSelectorHighlightText
        {
            get { return _chat_text_template_selector_highlight_text; }
            set { SetProperty(ref _chat_text_template_selector_highlight_text, value); }
        }

        /// <summary>
        /// An ObservableCollection, so the view also sees items added to or removed from the
        /// existing list.
        /// </summary>
        public ObservableCollection<ChatTextTemplate> ChatTextTemplateList
        {
            get { return _chat_text_template_list; }
            set { SetProperty(ref _chat_text_template_list, value); }
        }


        /// <summary>
        /// Each real change runs GetChatMessagesListByDate before PropertyChanged; it is passed as
        /// a parameterless Action, so it gets nothing from the setter, and setting the same date
        /// again does not reload.
        /// </summary>
        public string ScrollToDate
        {
            get { return _scroll_to_date; }
            set { SetProperty(ref _scroll_to_date, value, GetChatMessagesListByDate); }
        }

        /// <summary>
        /// Kept in step with GroupItems by RaiseGroupItemsChanged, though a direct write is also
        /// possible.
        /// </summary>
        public bool IsMessageNotFound
        {
            get { return _isMessageNotFound; }
            set { SetProperty(ref _isMessageNotFound, value); }
        }

        public bool IsContactAlreadyOver
        {
            get { return _isContactAlreadyOver; }
            set { SetProperty(ref _isContactAlreadyOver, value); }
        }

        public bool IsConferenceInProgress
        {
            get { return _isConferenceInProgress; }
            set { SetProperty(ref _isConferenceInProgress, value); }
        }

        /// <summary>
        /// Toggled together with the selection-mode commands above; this setter does not clear
        /// SelectedItems.
        /// </summary>
        public bool IsSelectionMode
        {
            get { return _isSelectionMode; }
            set { SetProperty(ref _isSelectionMode, value); }
        }

        public string ActionSheetName
        {
            get { return _actionSheetName; }
            set { SetProperty(ref _actionSheetName, value); }
        }

        /// <summary>
        /// Holds items of any type, which is why ListActionItemTappedCommand takes an object
        /// parameter.
        /// </summary>
        public ObservableCollection<object> ActionList
        {
            get { return _action_list; }
            set { SetProperty(ref _action_list, value); }
        }

        public bool ShowActionList
        {
            get { return _showActionList; }
            set { SetProperty(ref _showActionList, value); }
        }

        /// <summary>
        /// An auto-property with no notification, unlike IsScrolledToBottom, so bound controls
        /// never see it change.
        /// </summary>
        public bool IsScrollToBottom { get; set; }

        /// <summary>
        /// Replacing the grouped list runs RaiseGroupItemsChanged; range updates on the existing
        /// collection do not.
        /// </summary>
        public ObservableRangeCollection<ChatRoomMessageGroup> GroupItems
        {
            get { return _group_items; }
            set { SetProperty(ref _group_items, value, RaiseGroupItemsChanged); }
        }

        /// <summary>
        /// Reads Count, so GroupItems must be non-null when assigned. Assigning an empty collection
        /// sets IsMessageNotFound to true, and a non-empty one sets it to false; later Clear or
        /// AddRange calls on the same instance leave the flag unchanged.
        /// </summary>
        protected virtual void RaiseGroupItemsChanged()
        {
            if (GroupItems.Count == 0)
            {
                IsMessageNotFound = true;
                return;
            }

            IsMessageNotFound = false;
        }


        /// <summary>
        /// Replacing the collection notifies the view, and the ObservableCollection itself reports
        /// items added or removed.
        /// </summary>
        public ObservableCollection<ChatRoomMessage> SelectedItems
        {
            get { return _selected_items; }
            set { SetProperty(ref _selected_items, value); }
        }
    }
}
