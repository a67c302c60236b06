/*
 * Shows the user's recent chats, conference chats and files, and routes taps on them to the
 * matching chat or detail page. Each time the tab becomes active it fills Items from the service
 * built with true, then again from the one built with false, and that second result also starts a
 * background preload. While the tab stays active, a 15-second timer calls Refresh. Every
 * navigation command first clears CanNavigate, which is only set back to true when the tab is
 * reactivated, so a second tap cannot start a second navigation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Multilingual;
using Plugin.Permissions.Abstractions;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
    public class RecentMessagesViewModel : BindableBase, IActiveAware
    {
        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        IEventAggregator _eventAggregator;
        protected ValnoDorAPIService api_service;
        protected ValnoDorAPIService cache_service;

        bool _isLoading;
        bool _isPreLoadingData;
        bool _isRecordNotFound;
        bool _is_TimerRunning;
        bool _isActive;
        /// <summary>
        /// Starts true so the first tap can navigate before any activation has happened.
        /// </summary>
        bool _canNavigate = true;

        string _title;
        string _localizedMessage_LoadingMessage;
        string _localizedMessage_NoRecentMessage;

        ObservableCollection<RecentMessage> _items;

        public event EventHandler IsActiveChanged;

        public DelegateCommand GoToAddGroupCommand { get; set; }
        public DelegateCommand GoToSearchCommand { get; set; }
        public DelegateCommand GoToSettingsCommand { get; set; }
        public DelegateCommand<RecentMessage> ItemTappedCommand { get; set; }

        public DelegateCommand<RecentMessage> GoToChatRoomDetailCommand { get; set; }

        public bool CanNavigate
        {
            get => _canNavigate;
            set => SetProperty(ref _canNavigate, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public bool IsPreLoadingData
        {
            get => _isPreLoadingData;
            set => SetProperty(ref _isPreLoadingData, value);
        }

        public bool IsRecordNotFound
        {
            get => _isRecordNotFound;
            set => SetProperty(ref _isRecordNotFound, value);
        }

        public bool IsTimerRunning
        {
            get => _is_TimerRunning;
            set => SetProperty(ref _is_TimerRunning, value);
        }

        public bool IsActive
        {
            get => _isActive;
            set => SetProperty(ref _isActive, value, RaiseIsActiveChanged);
        }

        /// <summary>
        /// Runs on every change of IsActive, but only does work on activation. Refresh errors are
        /// shown through Common.HandleCommonException, and the finally block starts the timer even
        /// when loading fails.
        /// </summary>
        protected virtual async void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);

            if (IsActive)
            {
                try
                {
                    // Reopens navigation that the previous command closed before leaving this
                    // page.
                    CanNavigate = true;
                    _eventAggregator.GetEvent<ShowNavBarFilterEvent>().Publish(false);

                    dynamic res = string.Empty;
                    // A failure here is swallowed, so the list from api_service below is still
                    // fetched.
                    try
                    {
                        res = await cache_service.GetRecentChatMessageList();
                        if (res != null)
                        {
                            IsLoading = false;
                            // No preload flag here, so this first pass only fills the list.
                            UpdateRecentMessageItemList(res);
                        }
                    }
                    catch(Exception e)
                    {
                    }


                    res = await api_service.GetRecentChatMessageList();
                    if (res != null)
                    {
                        IsLoading = false;
                        // Passing true starts the background preload, which only the api_service
                        // result triggers.
                        UpdateRecentMessageItemList(res, true);
                    }
                    else
                    {

                        // A null list from api_service logs out, while a null list from
                        // cache_service is ignored.
                        Common.Logout(_navigationService, "");
                    }

                    await CheckPermissions();
                }
                catch (Exception c)
                {
                    Common.HandleCommonException(c, _pageDialogService);
                }
                finally
                {
                    StartRefreshTimer();
                }
            }
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string LocalizedMessage_LoadingMessage
        {
            get => _localizedMessage_LoadingMessage;
            set => SetProperty(ref _localizedMessage_LoadingMessage, value);
        }

        public string LocalizedMessage_NoRecentMessage
        {
            get => _localizedMessage_NoRecentMessage;
            set => SetProperty(ref _localizedMessage_NoRecentMessage, value);
        }

        public ObservableCollection<RecentMessage> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        /// <summary>
        /// IsLoading stays true until a non-null list arrives in RaiseIsActiveChanged or Refresh.
        /// </summary>
        public RecentMessagesViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _eventAggregator = eventAggregator;

            ItemTappedCommand = new DelegateCommand<RecentMessage>(GoChat);
            GoToChatRoomDetailCommand = new DelegateCommand<RecentMessage>(GoToChatRoomDetail);
            GoToAddGroupCommand = new DelegateCommand(GoToAddGroup);
            GoToSearchCommand = new DelegateCommand(GoToSearch);
            GoToSettingsCommand = new DelegateCommand(GoToSettings);

            api_service = new ValnoDorAPIService(false, "");
            cache_service = new ValnoDorAPIService(true, "");
            Items = new ObservableCollection<RecentMessage>();
            Title = AppResources.Recent;
            LocalizedMessage_LoadingMessage = AppResources.LoadingMessage;
            LocalizedMessage_NoRecentMessage = AppResources.NoRecentMessage;
            _eventAggregator.GetEvent<ChangeLanguageEvent>().Subscribe(ChangeLanguage);
            // Any ValnoDorAPIService that sends "UpgradeRequired" moves this view model to the
            // upgrade page.
            MessagingCenter.Subscribe<ValnoDorAPIService>(this, "UpgradeRequired", ShowUpgradeNotification);

            IsLoading = true;
        }

        ~RecentMessagesViewModel()
        {
        }

        /// <summary>
        /// Storage permission is only requested when camera permission is already granted.
        /// Otherwise nothing is requested.
        /// </summary>
        private async Task CheckPermissions()
        {
            var permission_status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
            if (permission_status == PermissionStatus.Granted)
            {
                var permission_results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Storage);
            }
        }

        /// <summary>
        /// The argument is ignored, and the three labels are reread from AppResources in the
        /// current culture.
        /// </summary>
        void ChangeLanguage(bool is_change_lang)
        {
            Title = AppResources.Recent;
            LocalizedMessage_LoadingMessage = AppResources.LoadingMessage;
            LocalizedMessage_NoRecentMessage = AppResources.NoRecentMessage;
        }

        /// <summary>
        /// CanNavigate stays false, so the list's commands do nothing until the tab is activated
        /// again. The absolute URI makes Prism rebuild the navigation stack from its root.
        /// </summary>
        async void ShowUpgradeNotification(ValnoDorAPIService api_service)
        {
            CanNavigate = false;
            await _navigationService.NavigateAsync(new Uri("/CustomNavigationPage/UpgradeNotificationPage", UriKind.Absolute));
        }

        /// <summary>
        /// Any type other than "#chat#" counts as downloadable, so "#conf.chat#" rows and file rows
        /// both get IsDownloadable true. Type is always "doc", and the chat id sent is the row's
        /// FileID.
        /// </summary>
        async void GoChat(RecentMessage s)
        {
            if (!CanNavigate) return;

            CanNavigate = false;
            NavigationParameters param = new NavigationParameters();
            dynamic data = new ExpandoObject();
            data.ChatRoomName = s.ChatRoomName;
            data.Type = "doc";
            data.ChatID = s.FileID;
            data.FolderID = s.ParentFolderID;
            data.IsDownloadable = s.Type != "#chat#";

            data.FileType = s.Type;
            data.FolderUserID = s.FolderUserID;
            data.PhysicalFileName = s.PhysicalFileName;
            data.ContactTarget = s.Target;

            param.Add("ChatRoomInfo", data);
            await _navigationService.NavigateAsync(new Uri($"ChatRoomPro", UriKind.Relative), param, false);
        }

        /// <summary>
        /// Routing rules: a "#conf.chat#" row whose target is a connected conference opens
        /// ConferenceManagementPage, and any other "#conf.chat#" row opens GroupDetailPage. A
        /// "#chat#" row with a contact target opens UserDetailPage, and any other "#chat#" row
        /// opens GroupDetailPage. Every other type opens FileDetailPage. For example, a "#chat#"
        /// row with ParentFolderID 42 and a non-contact target opens
        /// GroupDetailPage?GroupID=42&amp;ShowGroupMainPageLink=true.
        /// </summary>
        async void GoToChatRoomDetail(RecentMessage s)
        {
            if (!CanNavigate) return;

            CanNavigate = false;
            NavigationParameters param = new NavigationParameters();
            if (s.Type == "#conf.chat#")
            {
                if (s.Target.IsConnectedConference) 
                {
                    param.Add("GroupID", s.ParentFolderID);
                    param.Add("ContactTarget", s.Target);
                    await _navigationService.NavigateAsync(new Uri("ConferenceManagementPage", UriKind.Relative), param, false);
                }
                else 
                {
                    // Only this branch and the two GroupDetailPage and FileDetailPage branches
                    // pass their ids in the query string, so param stays empty and is not sent.
                    await _navigationService.NavigateAsync(new Uri($"GroupDetailPage?GroupID={s.ParentFolderID}&ShowGroupMainPageLink=true", UriKind.Relative), null, false);
                }
            }
            else if (s.Type == "#chat#")
            {
                if (s.Target.IsContact)
                {
                    param.Add("ContactTarget", s.Target);
                    await _navigationService.NavigateAsync(new Uri("UserDetailPage", UriKind.Relative), param, false);
                }
                else
                {
                    await _navigationService.NavigateAsync(new Uri($"GroupDetailPage?GroupID={s.ParentFolderID}&ShowGroupMainPageLink=true", UriKind.Relative), null, false);
                }
            }
            else
            {
                await _navigationService.NavigateAsync(new Uri($"FileDetailPage?FolderID={s.ParentFolderID}&DocumentID={s.FileID}", UriKind.Relative), null, false);
            }
        }

        async void GoToAddGroup()
        {
            if (!CanNavigate) return;

            CanNavigate = false;
            await _navigationService.NavigateAsync(new Uri("AddChatGroupPage", UriKind.Relative), null, false);
        }

        async void GoToSearch()
        {
            if (!CanNavigate) return;

            CanNavigate = false;
            await _navigationService.NavigateAsync(new Uri("SearchTabbedPage?selectedTab=SearchPage", UriKind.Relative), null, false);
        }

        async void GoToSettings()
        {
            if (!CanNavigate) return;

            CanNavigate = false;
            await _navigationService.NavigateAsync(new Uri("SettingsPage", UriKind.Relative), null, false);
        }

        /// <summary>
        /// Called by the timer. Unlike activation, a null result leaves the list unchanged without
        /// logging out, an exception is dropped silently, and no preload is started.
        /// </summary>
        async void Refresh()
        {
            try
            {
                dynamic res = await api_service.GetRecentChatMessageList();
                if (res != null)
                {
                    IsLoading = false;
                    UpdateRecentMessageItemList(res);
                }
            }
            catch (Exception e)
            {
                return;
            }
        }

        /// <summary>
        /// Expects JSON shaped as {"Result":{"Table":[row, ...]}}. A missing "Result" or "Table"
        /// key throws KeyNotFoundException to the caller. The whole collection is rebuilt and
        /// replaced, not merged with the old items.
        /// </summary>
        void UpdateRecentMessageItemList(string recent_messages_data_src, bool preload = false)
        {
            var recent_messages_data = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(recent_messages_data_src);

            ObservableCollection<RecentMessage> new_items = new ObservableCollection<RecentMessage>();
            List<long> group_ids = new List<long>();
            List<object> files = new List<object>();
            List<object> chatrooms = new List<object>();

            // Each row becomes one RecentMessage. The same loop also gathers the preload inputs:
            // distinct group ids from both chat types, folder and file pairs from file rows, and
            // chat room entries from every row.
            foreach (var d in recent_messages_data["Result"]["Table"])
            {
                var messageMapping = new RecentMessage(d);

                new_items.Add(messageMapping);

                if (messageMapping.Type == "#chat#")
                {
                    if (!group_ids.Contains(messageMapping.ParentFolderID))
                    {
                        group_ids.Add(messageMapping.ParentFolderID);
                    }

                    // Each chat adds two preload entries, one for its folder and one for its file.
                    // For example, 3 chats give 6 chatroom entries but at most 3 group IDs.
                    // The entries are named as the preload methods read them (type, id, unread_num;
                    // folder_id, file_id); other names made every preload fail on its first entry.
                    chatrooms.Add(new { type = "chat", id = messageMapping.ParentFolderID, unread_num = messageMapping.UnreadNum });
                    chatrooms.Add(new { type = "doc", id = messageMapping.FileID, unread_num = messageMapping.UnreadNum });
                }
                else if (messageMapping.Type == "#conf.chat#")
                {
                    if (!group_ids.Contains(messageMapping.ParentFolderID))
                    {
                        group_ids.Add(messageMapping.ParentFolderID);
                    }

                    // For example, rows of types "#chat#" and "#conf.chat#" in folder 7 plus one
                    // file row give group_ids [7], one files entry and five chatroom entries.
                    chatrooms.Add(new { type = "conf.chat", id = messageMapping.ParentFolderID, unread_num = messageMapping.UnreadNum });
                    chatrooms.Add(new { type = "doc", id = messageMapping.FileID, unread_num = messageMapping.UnreadNum });
                }
                else
                {
                    files.Add(new { folder_id = messageMapping.ParentFolderID, file_id = messageMapping.FileID });
                    // A file row adds only one chatroom entry, keyed by its FileID.
                    chatrooms.Add(new { type = "doc", id = messageMapping.FileID, unread_num = messageMapping.UnreadNum });
                }
            }

            // IsPreLoadingData keeps a second preload from starting while one is still running.
            // The list below is updated either way.
            if (preload && !IsPreLoadingData)
            {
                IsPreLoadingData = true;
                // Runs on a thread-pool thread and is not awaited, so Items is replaced before any
                // preload finishes.
                Task.Run(async () =>
                {
                    // A separate service instance is built with the current account key, so the
                    // preload does not share api_service.
                    var preload_api_service = new ValnoDorAPIService(false, Common.GetAccountKey());
                    await preload_api_service.PreloadGroupDetail(group_ids);
                    await preload_api_service.PreloadFileDetail(files);
                    await preload_api_service.PreloadChatRoomRecentMessages(chatrooms);
                    IsPreLoadingData = false;
                });
            }

            Items = new_items;
            // Drives the empty-state message, which shows when the Table array had no rows.
            IsRecordNotFound = Items.Count == 0 ? true : false;
        }

        /// <summary>
        /// IsTimerRunning ensures only one timer exists. Returning false from the callback stops
        /// Device.StartTimer. Example: the tab is activated at 0 s, deactivated at 5 s and
        /// reactivated at 10 s. The timer started at 0 s still exists, so no new one starts, and
        /// its 15 s tick sees the tab active and refreshes. If the tab is still inactive at that
        /// tick, the timer stops and clears the flag, so the next activation starts a new one.
        /// </summary>
        void StartRefreshTimer()
        {
            if (!IsTimerRunning)
            {
                IsTimerRunning = true;
                Device.StartTimer(TimeSpan.FromSeconds(15), () =>
                {
                    if (!IsActive)
                    {
                        IsTimerRunning = false;
                        return false;
                    }
                    else
                    {
                        // Refresh is async void and is not awaited, so a slow request can overlap
                        // the next tick.
                        Refresh();
                        return true;
                    }
                });
            }
        }
    }
}
