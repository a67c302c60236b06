/*
 * Drives a tab that lists sections of groups or contacts, with pending invitations on top, and
 * leaves to subclasses what is read and how rows become sections, through ReadLists, KeepRows and
 * BuildGroupItems. When IsActive turns true, RaiseIsActiveChanged shows the navigation bar's
 * filter. It then renders the cached answer if both lists came back, and reads the server and
 * renders again. UpdateItemList keeps the rows before building sections, and ApplyFilter rebuilds
 * from those kept rows without another read. Accepting or rejecting an invitation posts the answer
 * and, on success, closes the popup and reloads through InvitationAnswered.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Prism;
using Prism.Navigation;
using Prism.Services;
using Prism.Commands;
using Prism.Events;
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Events;
using ChatPointX.Services;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// What the other-groups and contacts tabs share: a list in sections read from the cache, then
    /// the server, each time the tab becomes active; above it the invitations, one received opening
    /// in a popup to accept or reject; the navigation bar's filter; search and settings.
    /// </summary>
    public abstract class InvitationTabViewModel : Prism.Mvvm.BindableBase, IActiveAware
    {
        #region -----Private Variables-----
        protected INavigationService _navigationService;
        protected IPageDialogService _pageDialogService;
        protected IEventAggregator _eventAggregator;

        /// <summary>
        /// LoadItemList reads api_service with cache_renew true. cache_service, built with true, is
        /// read with cache_renew false on each activation, so the tab can show something before the
        /// server answers.
        /// </summary>
        protected ValnoDorAPIService api_service, cache_service;

        /// <summary>
        /// Guards against double navigation: ItemTapped and GoTo clear it before navigating, and
        /// this class sets it back to true only when the tab becomes active again.
        /// </summary>
        private bool _canNavigate = true;
        private bool _isLoading, _isRecordNotFound, _isRecordNotFoundByFilter, _isInvitationModalOpened;
        private bool _isActive;

        private string _title;
        private string _localizedMessage_LoadingMessage;

        private ObservableCollection<ChatGroupGroup> _groupItems;
        private ChatGroup _selectedInvitation;

        /// <summary>The invitation rows of the last load.</summary>
        protected List<Dictionary<string, object>> invitation_list = new List<Dictionary<string, object>>();
        #endregion


        #region -----Public Properties-----
        public DelegateCommand GoToSearchCommand { get; set; }
        public DelegateCommand GoToSettingsCommand { get; set; }
        public DelegateCommand<ChatGroup> ItemTappedCommand { get; set; }
        public DelegateCommand<ChatGroup> AcceptInvitationCommand { get; set; }
        public DelegateCommand<ChatGroup> RejectInvitationCommand { get; set; }
        public DelegateCommand CloseInvitationCommand { get; set; }

        public bool CanNavigate {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        public bool IsLoading {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        public bool IsRecordNotFound {
            get { return _isRecordNotFound; }
            set { SetProperty(ref _isRecordNotFound, value); }
        }

        public bool IsRecordNotFoundByFilter {
            get { return _isRecordNotFoundByFilter; }
            set { SetProperty(ref _isRecordNotFoundByFilter, value); }
        }

        public bool IsInvitationModalOpened {
            get { return _isInvitationModalOpened; }
            set { SetProperty(ref _isInvitationModalOpened, value); }
        }

        public ChatGroup SelectedInvitation {
            get { return _selectedInvitation; }
            set { SetProperty(ref _selectedInvitation, value); }
        }

        public bool IsActive {
            get { return _isActive; }
            // SetProperty calls RaiseIsActiveChanged only when the value actually changes, so
            // setting true twice in a row does not load twice.
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }

        public string Title {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public string LocalizedMessage_LoadingMessage {
            get { return _localizedMessage_LoadingMessage; }
            set { SetProperty(ref _localizedMessage_LoadingMessage, value); }
        }

        public ObservableCollection<ChatGroupGroup> GroupItems {
            get { return _groupItems; }
            set { SetProperty(ref _groupItems, value); }
        }

        public event EventHandler IsActiveChanged;
        #endregion


        #region -----Public Constructors-----
        protected InvitationTabViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator) {
            _navigationService      = navigationService;
            _pageDialogService      = pageDialogService;
            _eventAggregator        = eventAggregator;

            ItemTappedCommand       = new DelegateCommand<ChatGroup>(ItemTapped);
            // The request task is started here and handed over, so its result and any fault it
            // carries are dealt with inside AnswerInvitation's try.
            AcceptInvitationCommand = new DelegateCommand<ChatGroup>(async s => await AnswerInvitation(AcceptRequest(s.InvitationID)));
            RejectInvitationCommand = new DelegateCommand<ChatGroup>(async s => await AnswerInvitation(RejectRequest(s.InvitationID)));
            CloseInvitationCommand  = new DelegateCommand(CloseInvitation);

            // Both go through GoTo, so they share the CanNavigate guard with the item taps.
            GoToSearchCommand       = new DelegateCommand(() => GoTo("SearchTabbedPage?selectedTab=SearchPage"));
            GoToSettingsCommand     = new DelegateCommand(() => GoTo("SettingsPage"));

            api_service             = new ValnoDorAPIService();
            cache_service           = new ValnoDorAPIService(true);

            GroupItems              = new ObservableCollection<ChatGroupGroup>();

            // Because this runs in the base constructor, the subclass override runs before the
            // subclass constructor body has run.
            ChangeLanguage(true);
            eventAggregator.GetEvent<ChangeLanguageEvent>().Subscribe(ChangeLanguage);
            // Every tab built on this class subscribes to the same event, which is why ApplyFilter
            // does nothing unless this tab is active.
            eventAggregator.GetEvent<ApplyFilterEvent>().Subscribe(ApplyFilter);

            // Stays true until a read, cached or live, reaches UpdateItemList; if every read fails
            // or comes back null, it remains set.
            IsLoading               = true;
        }
        #endregion


        #region -----Public Methods-----
        public void CloseInvitation() {
            IsInvitationModalOpened = false;
        }
        #endregion


        #region -----Protected Methods-----
        /// <summary>The tab's list and its invitations, from the service given (the cache or the server).</summary>
        protected abstract Task<(string items, string invitations)> ReadLists(ValnoDorAPIService service, bool cache_renew);

        /// <summary>Keeps the rows of both answers, each {"Result":{"Table":[rows]}}, in their order.</summary>
        protected abstract void KeepRows(string item_data_src, string invitation_data_src);

        /// <summary>The invitations first, then the tab's sections; the term filters both, ignoring case.</summary>
        protected abstract ObservableCollection<ChatGroupGroup> BuildGroupItems(string filter_term);

        protected abstract Task<object> AcceptRequest(long invitation_id);

        protected abstract Task<object> RejectRequest(long invitation_id);

        protected abstract void ChangeLanguage(bool is_change_lang);

        /// <summary>
        /// Each activation shows the cached lists first, then the server's.
        /// </summary>
        protected virtual async void RaiseIsActiveChanged() {
            // Listeners hear every change, to false as well as to true; only a change to true
            // loads anything.
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
            if(IsActive == true) {
                CanNavigate = true;
                _eventAggregator.GetEvent<ShowNavBarFilterEvent>().Publish(true);
                try {
                    var cache = await ReadLists(cache_service, false);
                    // Both lists must be present to render. A cache miss, or a cache read that
                    // throws, leaves the current list in place and falls through to the server
                    // read.
                    if(cache.items != null && cache.invitations != null) {
                        UpdateItemList(cache.items, cache.invitations);
                    }
                }
                catch(Exception ex) {}
                // Runs whether or not the cache rendered, and when it succeeds its lists replace
                // the cached ones.
                await LoadItemList();
            }
        }

        /// <summary>
        /// Reads both lists from the server (renewing their cache); a null answer is a lost session.
        /// </summary>
        protected async Task LoadItemList() {
            try {
                // Both lists must be non-null; if only one is missing, neither is shown and
                // Common.Logout is called.
                var live = await ReadLists(api_service, true);
                if(live.items != null && live.invitations != null) {
                    UpdateItemList(live.items, live.invitations);
                }
                else {
                    Common.Logout(_navigationService, "", false);
                }
            }
            catch(Exception ex) {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// An invitation opens its popup; anything else opens its files and chat.
        /// </summary>
        protected virtual async void ItemTapped(ChatGroup s) {
            // Rows with a positive InvitationID are invitations. They open the popup, which reads
            // SelectedInvitation, even while CanNavigate is false, and never navigate.
            if(s.InvitationID > 0) {
                SelectedInvitation      = s;
                IsInvitationModalOpened = true;
                return;
            }
            if(CanNavigate == true) {
                CanNavigate = false;
                // GroupMainPage receives the tapped ChatGroup under the key "ChatGroup".
                var nav_param = new NavigationParameters(){
                    {"ChatGroup", s}
                };
                await _navigationService.NavigateAsync(new Uri("GroupMainPage", UriKind.Relative), nav_param);
            }
        }

        /// <summary>
        /// On success the popup closes and both lists are read again.
        /// </summary>
        protected async Task AnswerInvitation(Task<object> request) {
            try {
                var res = await request;
                if(res != null) {
                    // Expects {"Result":{"success":...}}; a missing key throws and goes to the
                    // common handler below.
                    var result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>((string)res);
                    // When the answer says success false, the popup stays open and nothing is
                    // reloaded.
                    if(Convert.ToBoolean(result["Result"]["success"]) == true) {
                        CloseInvitation();
                        await InvitationAnswered();
                    }
                }
                else {
                    // A null response is treated the same way as a null list in LoadItemList.
                    Common.Logout(_navigationService, "", false);
                }
            }
            catch(Exception ex) {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// Subclasses can override this to do more after an answer; by default it reads both lists
        /// again from the server.
        /// </summary>
        protected virtual async Task InvitationAnswered() {
            await LoadItemList();
        }

        /// <summary>
        /// A second call while a navigation is pending does nothing, because CanNavigate is already
        /// false.
        /// </summary>
        protected async void GoTo(string uri, NavigationParameters nav_param = null) {
            if(CanNavigate == true) {
                CanNavigate = false;
                await _navigationService.NavigateAsync(new Uri(uri, UriKind.Relative), nav_param);
            }
        }
        #endregion


        #region -----Private Methods-----
        private void UpdateItemList(string item_data_src, string invitation_data_src) {
            // Cleared here, so a cache hit ends the loading state before the server answers.
            IsLoading                   = false;
            // KeepRows must run first, because BuildGroupItems builds from the rows it kept.
            KeepRows(item_data_src, invitation_data_src);
            // Each load shows the full, unfiltered list, whatever filter term was applied before.
            GroupItems                  = BuildGroupItems(string.Empty);
            // IsRecordNotFound always describes the unfiltered list, and ApplyFilter relies on
            // that.
            IsRecordNotFound            = GroupItems.Count == 0;
            IsRecordNotFoundByFilter    = false;
        }

        private void ApplyFilter(string filter_term) {
            if(IsActive == true) {
                GroupItems                  = BuildGroupItems(filter_term);
                // The filter message appears only when rows exist but none match. With 5 rows and
                // no match, IsRecordNotFound is false and the count is 0, so this becomes true;
                // with 0 rows, IsRecordNotFound is true and this stays false.
                IsRecordNotFoundByFilter    = !IsRecordNotFound && GroupItems.Count == 0;
            }
        }
        #endregion
    }
}
