/*
 * Drives a conference management page: it loads the participating work domains, their members,
 * pending invitations and the user's direct contacts, then builds the grouped lists the page binds
 * to. GetDetail fetches the three JSON sources, first from the cache-mode service instance and
 * then from the live one, and passes them to UpdateGroupItemList. UpdateGroupItemList rebuilds the
 * domain list and conference_domain_dict and then calls ApplyFilter, which fills each domain's
 * members and the invitable contacts and narrows both by FilterTerm. Destructive actions go
 * through a shared confirm popup that unlocks its confirm button only after the exact confirmation
 * text is typed. Changes to the icon, name, domains and membership are sent to the API, and other
 * view models are told of them through Prism events tagged with "conference_management".
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ChatPointX.Services;
using Xamarin.Essentials;
using ChatPointX.Events;
using ChatPointX.Models;
using Xamarin.Forms;
using ChatPointX.Helpers;
using Prism;
using Stormlion.ImageCropper;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Newtonsoft.Json;
namespace ChatPointX.ViewModels
{
    /// <summary>
    /// Prism navigation calls OnNavigatedTo and OnNavigatedFrom, and IActiveAware lets Prism report
    /// through IsActive whether this page is the current one.
    /// </summary>
    public class ConferenceManagementPageViewModel : BindableBase, INavigatedAware, IActiveAware
    {
        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        IUploadService _uploadService;
        IEventAggregator _eventAggregator;
        /// <summary>
        /// Built with apply_cache_mode false, this instance does the live calls and every write:
        /// invitations, dismissals, renames, icon removal, quitting and disbanding.
        /// </summary>
        protected ValnoDorAPIService api_service;
        /// <summary>
        /// Built with apply_cache_mode true, this instance is read only in GetDetail, to show a
        /// first result before the live data arrives.
        /// </summary>
        protected ValnoDorAPIService cache_service;
        // *********************************************** 定義辨識 ***********************************************
        #region + 定義辨識 +++++
        public event EventHandler IsActiveChanged;
        public DelegateCommand<object> ShowFilterCommand { get; set; } //顯示搜尋欄位
        public DelegateCommand<object> HideFilterCommand { get; set; } //隱藏搜尋欄位
        public DelegateCommand ApplyFilterCommand { get; set; } //執行提尋
        public DelegateCommand<ChatGroup> ItemTappedCommand { get; set; } //操作通訊錄
        public DelegateCommand<GroupMember> ConferenceParticipantsItemTappedCommand { get; set; } //操作參與人員
        public DelegateCommand<ChatGroup> AddDomainCommand { get; set; } //新增通訊錄
        public DelegateCommand<ConferenceDomain> DismissDomainCommand { get; set; } //解除通訊錄
        public DelegateCommand ShowContactListCommand { get; set; } //顯示通訊錄
        public DelegateCommand HideContactListCommand { get; set; } //隱藏通訊錄
        public DelegateCommand QuitConferenceCommand { get; set; } //退出會議
        public DelegateCommand DisbandConferenceCommand { get; set; } //解散會議
        public DelegateCommand GoToGroupDetailCommand { get; set; } //觀看議題群組
        public DelegateCommand SetIconCommand { get; set; } //設置會議圖示
        public DelegateCommand UnsetIconCommand { get; set; } //隱藏會議圖示
        public DelegateCommand ReloadIconCommand { get; set; } //重整會議圖示
        public DelegateCommand ShowIconViewCommand { get; set; } //顯示會議圖示
        public DelegateCommand HideIconViewCommand { get; set; } //隱藏會議圖示
        public DelegateCommand RenameCommand { get; set; } //更改名稱
        public DelegateCommand GoUpdateConferenceDescriptionCommand { get; set; } //更改描述
        public DelegateCommand UpdateConferenceDescriptionCommand { get; set; } //更改視窗描述
        public DelegateCommand CancelUpdateConferenceDescriptionCommand { get; set; } //取消更改描述
        public DelegateCommand CheckConfirmPopupConfirmTextCommand { get; set; } //檢查確認彈窗確認文字
        public DelegateCommand CancelConfirmPopupCommand { get; set; } //取消確認彈窗
        public DelegateCommand ConfirmDismissDomainCommand { get; set; } //確認取消權限
        public DelegateCommand ConfirmQuitConferenceCommand { get; set; } //確認退出會議
        public DelegateCommand ConfirmDisbandConferenceCommand { get; set; } //確認解散會議
        public DelegateCommand<ConferenceDomain> CancelInvitationCommand { get; set; } //取消邀請連結
        #endregion
        // *********************************************** 驗証屬性 ***********************************************
        #region + 驗証屬性 +++++
        // 自定義屬性 ++++++
        protected List<Dictionary<string, Object>> conference_member_list
            = new List<Dictionary<string, Object>>();

        /// <summary>
        /// Raw rows from the direct-contact source. ApplyFilter reads the "contact_user_name" key
        /// for filtering and turns each row into a ChatGroup.
        /// </summary>
        protected List<Dictionary<string, Object>> direct_contact_list
            = new List<Dictionary<string, Object>>();

        /// <summary>
        /// Raw invitation rows. UpdateGroupItemList turns a row into a ConferenceDomain only when
        /// its invitee_domain is not already a participant domain.
        /// </summary>
        protected List<Dictionary<string, Object>> conference_invitation_list
            = new List<Dictionary<string, Object>>();

        /// <summary>
        /// Maps a contact's domain to its group in DirectContactItems, so all contacts of one
        /// domain land under one header. ApplyFilter clears and refills it. Keys ignore case, so
        /// "Abc" and "abc" share a group.
        /// </summary>
        protected Dictionary<string, ChatGroupGroup> contact_group_dict
           = new Dictionary<string, ChatGroupGroup>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Maps a system group code, or an invitee domain, to its ConferenceDomain.
        /// UpdateGroupItemList fills it and ApplyFilter reads it to attach members and to exclude
        /// domains that already take part. Keys ignore case.
        /// </summary>
        protected Dictionary<string, ConferenceDomain> conference_domain_dict
           = new Dictionary<string, ConferenceDomain>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Cleared by the GoTo methods before they navigate, and set back to true only in
        /// OnNavigatedTo, so a second tap during navigation does nothing.
        /// </summary>
        private bool _canNavigate = true;
        private bool _isLoading;
        private bool _isNavigatedTo; //判定是否NavigateTo
        private bool _isActive; //判定是否為目前所在頁面
        private bool _showFilter; //用來顯示或隱藏Filter bar
        private string _filter_term = string.Empty; //尋找資料使用
        private bool _isRecordNotFound;
        private string _conference_name = string.Empty;
        private string _conference_description;
        private bool _isShowContactList;
        private bool _showConferenceDescription;
        private string _conferenceIconImageSource = string.Empty;
        private bool _isIconViewVisible;
        private string _conference_domain_count_description = string.Empty;
        private string _conference_participant_count_description = string.Empty;
        private bool _showConfirmPopup;
        private string _confirmPopupTitle = string.Empty;
        private string _confirmPopupMessage = string.Empty;
        private string _confirmPopupConfirmText = string.Empty;
        private string _confirmPopupConfirmButtonText = string.Empty;
        private bool showConfirmDismissDomainButton;
        private bool showConfirmQuitConferenceButton;
        private bool showConfirmDisbandConferenceButton;
        private ChatGroup _group;
        private ConferenceDomain _my_conference_domain;
        private ConferenceDomain _dismissing_conference_domain;
        private ObservableCollection<ConferenceDomain> _conference_domain_items;
        private ObservableCollection<ChatGroupGroup> __direct_contact_items;
        /// <summary>
        /// Counts reloads of the current icon in ReloadConferenceIcon, which stops at 5. Only
        /// SetConferenceIcon resets it, so each new upload gets its own five tries.
        /// </summary>
        private long _conferenceIconImageSource_retry = 0L;
        public bool CanNavigate //避免按到兩次
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }
        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }
        public bool IsNavigatedTo //判定是否NavigateTo
        {
            get { return _isNavigatedTo; }
            set { SetProperty(ref _isNavigatedTo, value); }
        }
        /// <summary>
        /// Passing RaiseIsActiveChanged to SetProperty means IsActiveChanged fires only when the
        /// value really changes, not on every assignment.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                SetProperty(ref _isActive, value, RaiseIsActiveChanged);
            }
        }
        /// <summary>
        /// Raises IsActiveChanged with empty arguments; nothing happens when no handler is
        /// attached.
        /// </summary>
        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }
        public bool ShowFilter //用來顯示或隱藏Filter bar
        {
            get { return _showFilter; }
            set { SetProperty(ref _showFilter, value); }
        }
        public string FilterTerm //尋找資料使用
        {
            get { return _filter_term; }
            set { SetProperty(ref _filter_term, value); }
        }
        public bool IsRecordNotFound
        {
            get { return _isRecordNotFound; }
            set { SetProperty(ref _isRecordNotFound, value); }
        }
        public bool IsShowContactList
        {
            get { return _isShowContactList; }
            set { SetProperty(ref _isShowContactList, value); }
        }
        public string ConferenceName
        {
            get { return _conference_name; }
            set { SetProperty(ref _conference_name, value); }
        }
        public string ConferenceDescription
        {
            get { return _conference_description; }
            set { SetProperty(ref _conference_description, value); }
        }
        public bool ShowConferenceDescription
        {
            get { return _showConferenceDescription; }
            set { SetProperty(ref _showConferenceDescription, value); }
        }
        public string ConferenceIconImageSource
        {
            get { return _conferenceIconImageSource; }
            set { SetProperty(ref _conferenceIconImageSource, value); }
        }
        public bool IsIconViewVisible
        {
            get { return _isIconViewVisible; }
            set { SetProperty(ref _isIconViewVisible, value); }
        }
        public string ConferenceDomainCountDescription
        {
            get { return _conference_domain_count_description; }
            set { SetProperty(ref _conference_domain_count_description, value); }
        }
        public string ConferenceParticipantCountDescription
        {
            get { return _conference_participant_count_description; }
            set { SetProperty(ref _conference_participant_count_description, value); }
        }
        public bool ShowConfirmPopup
        {
            get { return _showConfirmPopup; }
            set { SetProperty(ref _showConfirmPopup, value); }
        }
        public string ConfirmPopupTitle
        {
            get { return _confirmPopupTitle; }
            set { SetProperty(ref _confirmPopupTitle, value); }
        }
        public string ConfirmPopupMessage
        {
            get { return _confirmPopupMessage; }
            set { SetProperty(ref _confirmPopupMessage, value); }
        }
        public string ConfirmPopupConfirmText
        {
            get { return _confirmPopupConfirmText; }
            set { SetProperty(ref _confirmPopupConfirmText, value); }
        }
        public string ConfirmPopupConfirmButtonText
        {
            get { return _confirmPopupConfirmButtonText; }
            set { SetProperty(ref _confirmPopupConfirmButtonText, value); }
        }
        public bool ShowConfirmDismissDomainButton
        {
            get { return showConfirmDismissDomainButton; }
            set { SetProperty(ref showConfirmDismissDomainButton, value); }
        }
        public bool ShowConfirmQuitConferenceButton
        {
            get { return showConfirmQuitConferenceButton; }
            set { SetProperty(ref showConfirmQuitConferenceButton, value); }
        }
        public bool ShowConfirmDisbandConferenceButton
        {
            get { return showConfirmDisbandConferenceButton; }
            set { SetProperty(ref showConfirmDisbandConferenceButton, value); }
        }
        public ChatGroup Group
        {
            get { return _group; }
            set { SetProperty(ref _group, value); }
        }
        public ConferenceDomain MyConferenceDomain
        {
            get { return _my_conference_domain; }
            set { SetProperty(ref _my_conference_domain, value); }
        }
        public ConferenceDomain DismissingConferenceDomain
        {
            get { return _dismissing_conference_domain; }
            set { SetProperty(ref _dismissing_conference_domain, value); }
        }
        public ObservableCollection<ConferenceDomain> ConferenceDomainItems
        {
            get { return _conference_domain_items; }
            set { SetProperty(ref _conference_domain_items, value); }
        }
        public ObservableCollection<ChatGroupGroup> DirectContactItems
        {
            get { return __direct_contact_items; }
            set { SetProperty(ref __direct_contact_items, value); }
        }
        #endregion

        // ******************************************************************************
        // *** 建構子
        // ******************************************************************************
        #region +++++ 建構子 +++++
        public ConferenceManagementPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IUploadService uploadService, IEventAggregator eventAggregator)
        {
            // INavigationService允許控制應用程序內的導航。
            // IPageDialogService允許顯示對話框。
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _uploadService = uploadService;
            _eventAggregator = eventAggregator;

            // The two instances differ only in apply_cache_mode. GetDetail reads the cached one
            // first, so the page can show a result before the live one answers.
            api_service = new ValnoDorAPIService(apply_cache_mode: false);
            cache_service = new ValnoDorAPIService(apply_cache_mode: true);

            // 事件監聽 方法
            ShowFilterCommand = new DelegateCommand<object>(ShowFilterBar);
            HideFilterCommand = new DelegateCommand<object>(HideFilterBar);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);
            AddDomainCommand = new DelegateCommand<ChatGroup>(OnAddDomain);
            DismissDomainCommand = new DelegateCommand<ConferenceDomain>(OnDismissDomain);
            GoToGroupDetailCommand = new DelegateCommand(GoToGroupDetail);
            ShowContactListCommand = new DelegateCommand(ShowContactList);
            HideContactListCommand = new DelegateCommand(HideContactList);
            QuitConferenceCommand = new DelegateCommand(OnQuitConference);
            DisbandConferenceCommand = new DelegateCommand(OnDisbandConference);
            ItemTappedCommand = new DelegateCommand<ChatGroup>(GoToUserDetail);
            ConferenceParticipantsItemTappedCommand = new DelegateCommand<GroupMember>(GoToUserDetail);
            SetIconCommand = new DelegateCommand(ListSetIconOptions);
            UnsetIconCommand = new DelegateCommand(UnsetConferenceIcon);
            ReloadIconCommand = new DelegateCommand(async () => { await ReloadConferenceIcon(); });
            ShowIconViewCommand = new DelegateCommand(ShowIconView);
            HideIconViewCommand = new DelegateCommand(HideIconView);
            RenameCommand = new DelegateCommand(RenameConference);
            GoUpdateConferenceDescriptionCommand = new DelegateCommand(GoUpdateConferenceDescription);
            UpdateConferenceDescriptionCommand = new DelegateCommand(UpdateConferenceDescription);
            CancelUpdateConferenceDescriptionCommand = new DelegateCommand(CancelUpdateConferenceDescription);
            CheckConfirmPopupConfirmTextCommand = new DelegateCommand(CheckConfirmPopupConfirmText);
            CancelConfirmPopupCommand = new DelegateCommand(CancelConfirmPopup);
            ConfirmDismissDomainCommand = new DelegateCommand(DismissDomain);
            ConfirmQuitConferenceCommand = new DelegateCommand(QuitConference);
            ConfirmDisbandConferenceCommand = new DelegateCommand(DisbandConference);
            CancelInvitationCommand = new DelegateCommand<ConferenceDomain>(CancelInvitation);

            // 綁定屬性初始化
            ConferenceDomainItems = new ObservableCollection<ConferenceDomain>();
            // The constructor leaves both bound collections empty rather than null, so
            // ApplyFilter, ShowContactList and the page can read them before any data has loaded.
            DirectContactItems = new ObservableCollection<ChatGroupGroup>();
                        
        }

        #endregion
        // ******************************************************************************
        // *** 自訂方法
        // ******************************************************************************
        #region +++++ 自訂方法 +++++
        // *********************************************** 基本功能 ***********************************************
        private void ShowFilterBar(object obj)
        {
            // The command parameter must be an Entry, because the next line casts it to one to
            // move the keyboard focus into the filter field.
            ShowFilter = true;
            ((Entry)obj).Focus();
        }
        private void HideFilterBar(object obj)
        {
            // Clearing the term and running ApplyFilter again brings back the unfiltered contact
            // and member lists when the bar is hidden.
            ShowFilter = false;
            FilterTerm = string.Empty;
            ApplyFilter();
        }
        /// <summary>
        /// Rebuilds DirectContactItems from direct_contact_list and refills the members of every
        /// ConferenceDomain from conference_member_list. It depends on UpdateGroupItemList having
        /// filled conference_domain_dict first, both to skip domains already in the conference and
        /// to look up a member's domain.
        /// </summary>
        private void ApplyFilter() //照著FilterTerm開始搜尋
        {
            var contactList = new ObservableCollection<ChatGroupGroup>();

            // With a blank FilterTerm these refer to the full lists. A filter below replaces them
            // with new lists, so the stored lists themselves are never narrowed.
            var filteredDirectContactList = direct_contact_list;
            var filteredConferenceMemberList = conference_member_list;

            // Matching is a case-insensitive substring test against the trimmed term. For example,
            // the term " ann " matches "Joanne" because "ann" appears in "joanne".
            if (!string.IsNullOrWhiteSpace(FilterTerm))
            {
                // Direct contacts are matched on the contact_user_name column.
                filteredDirectContactList = direct_contact_list.FindAll(d =>
                    Convert.ToString(d["contact_user_name"]).ToLower().Contains(FilterTerm.Trim().ToLower())
                );

                // Conference members are matched on the username column. Domain representatives
                // are matched separately further down, on RepUserName.
                filteredConferenceMemberList = conference_member_list.FindAll(d =>
                    Convert.ToString(d["username"]).ToLower().Contains(FilterTerm.Trim().ToLower())
                );
            }

            // The dictionary is cleared so that a domain left out by the current filter does not
            // keep its group from an earlier run.
            contact_group_dict.Clear();

            // Only contacts that can still be invited are listed: not in the user's own domain,
            // not disconnected, not external, and not from a domain already in
            // conference_domain_dict, whether as a participant or with a pending invitation.
            foreach (var item in filteredDirectContactList)
            {
                var cg = new ChatGroup(item);
                if (!cg.Target.IsSameDomainContact && !cg.Target.IsDisconnected && !cg.Target.ContactIsExternalUser && !conference_domain_dict.ContainsKey(cg.Target.ContactDomain))
                {
                    // The first contact of a domain creates its group, headed "domain - company
                    // name", and adds it to the list. Later contacts of that domain are added to
                    // the same group through the dictionary.
                    if (!contact_group_dict.ContainsKey(cg.Target.ContactDomain))
                    {
                        var cgGroup = new ChatGroupGroup(
                            $"{cg.Target.ContactDomain} - {cg.Target.ContactCompanyName}",
                            string.Empty
                        );
                        contact_group_dict.Add(cg.Target.ContactDomain, cgGroup);
                        contactList.Add(cgGroup);
                        cgGroup.Add(cg);
                    }
                    else
                    {
                        contact_group_dict[cg.Target.ContactDomain].Add(cg);
                    }
                }
            }

            // The same collection is taken out, swapped for an empty one and assigned back at the
            // end. Assigning back the same instance alone would raise no change in SetProperty, so
            // the swap makes the binding see two changes and redraw.
            var newConferenceDomainItems = ConferenceDomainItems;
            ConferenceDomainItems = new ObservableCollection<ConferenceDomain>();

            // Each ConferenceDomain holds its own members. Clearing them first keeps repeated
            // calls from adding the same people twice.
            foreach (var conferenceDomain in newConferenceDomainItems)
            {
                conferenceDomain.Clear();
                // Invitation entries get no members. A participant domain gets its representative
                // as the first member when the filter is blank or matches RepUserName.
                if (!conferenceDomain.IsInvitation)
                {
                    if (string.IsNullOrWhiteSpace(FilterTerm) || conferenceDomain.RepUserName.ToLower().Contains(FilterTerm.Trim().ToLower()))
                    {
                        // 新增議題群組代表頭像
                        var groupMember = new GroupMember();
                        // 若為 會議室 議題群組
                        groupMember.ID = conferenceDomain.RepUserID;
                        groupMember.UserName = conferenceDomain.RepUserName;
                        groupMember.UserIconImageSource = conferenceDomain.RepImageSource;
                        groupMember.UserType = conferenceDomain.CompanyName;
                        groupMember.Email = conferenceDomain.RepUserEmail;

                        conferenceDomain.Add(groupMember);
                    }
                }
            }

            // Members are attached by system_group_code, a key that UpdateGroupItemList added from
            // the same member list.
            foreach (var item in filteredConferenceMemberList)
            {
                var user_id = Convert.ToInt64(item["user_id"]);
                var system_group_code = Convert.ToString(item["system_group_code"]);
                var userType = Convert.ToString(item["company_name"]);

                // Rows with user_id 0 or less add no member here. In UpdateGroupItemList such a
                // first row counts 1 for its domain instead of 2.
                if (user_id > 0)
                {
                    var groupMember = new GroupMember(item);
                    groupMember.UserType = userType;
                    // A member's UserType holds the company name, the same value the
                    // representative gets from CompanyName above.
                    conference_domain_dict[system_group_code].Add(groupMember);
                }
            }

            // Both collections are assigned only after they are fully built, so the page never
            // binds to a half-built list.
            DirectContactItems = contactList;
            ConferenceDomainItems = newConferenceDomainItems;

            // The empty-state flag is set only when no filter is active and no contacts can be
            // invited. A filter with no matches leaves it false.
            IsRecordNotFound = string.IsNullOrWhiteSpace(FilterTerm) && DirectContactItems.Count == 0;
        }
        /// <summary>
        /// Three entries in ConferenceDomainItems, pending invitations included, is the limit. At
        /// three or more an alert is shown and the contact list stays hidden.
        /// </summary>
        private void ShowContactList()
        {
            if (ConferenceDomainItems.Count >= 3)
            {
                _pageDialogService.DisplayAlertAsync(i18n.AppResources.Info, i18n.AppResources.ConferenceDomainMaxNumNotification, i18n.AppResources.OK);
            }
            else
            {
                IsShowContactList = true;
            }
        }
        private void HideContactList()
        {
            IsShowContactList = false;
        }

        // *********************************************** 核心功能 ***********************************************
        private async void OnAddDomain(ChatGroup s)
        {
            // The invitation is sent only after the user confirms. Cancelling the alert leaves the
            // server untouched.
            var alert_title = i18n.AppResources.AddWorkDomainRepresentatives;
            var alert_message = i18n.AppResources.ConfirmMsg_AddConferenceWorkDomain;
            var result = await _pageDialogService.DisplayAlertAsync(alert_title, alert_message, i18n.AppResources.OK, i18n.AppResources.Cancel);
            if (result)
            {
                AddDomain(s);
            }
        }
        /// <summary>
        /// Opens the typed-confirmation popup for dismissing a domain. The domain is stored in
        /// DismissingConferenceDomain, which tells CheckConfirmPopupConfirmText to expect the
        /// domain name and tells DismissDomain whose representative to remove.
        /// </summary>
        private async void OnDismissDomain(ConferenceDomain s)
        {
            DismissingConferenceDomain = s;
            // The user has to type s.Domain itself, not the company name shown in the popup title.
            var textToType = string.Format(i18n.AppResources.ConfirmMsg_TypeConfirmText, s.Domain);
            ConfirmPopupTitle = i18n.AppResources.Dismiss + " " + s.CompanyName;
            ConfirmPopupMessage = i18n.AppResources.ConfirmMsg_DismissConferenceWorkDomain + "\n\n" + textToType;
            ConfirmPopupConfirmButtonText = i18n.AppResources.Dismiss;
            ShowConfirmPopup = true;
        }
        /// <summary>
        /// Quitting and disbanding use the same popup but do not set DismissingConferenceDomain.
        /// They rely on it being null, which CancelConfirmPopup restores, so that the text to type
        /// is Settings.CompanyCode.
        /// </summary>
        private async void OnQuitConference()
        {
            var textToType = string.Format(i18n.AppResources.ConfirmMsg_TypeConfirmText, Settings.CompanyCode);
            ConfirmPopupTitle = i18n.AppResources.QuitConference;
            ConfirmPopupMessage = i18n.AppResources.ConfirmMsg_QuitConference + "\n\n" + textToType;
            ConfirmPopupConfirmButtonText = i18n.AppResources.QuitConference;
            ShowConfirmPopup = true;
        }
        /// <summary>
        /// Same as OnQuitConference, but with the disband texts. ConfirmPopupConfirmButtonText is
        /// what CheckConfirmPopupConfirmText reads to pick the disband button.
        /// </summary>
        private async void OnDisbandConference()
        {
            var textToType = string.Format(i18n.AppResources.ConfirmMsg_TypeConfirmText, Settings.CompanyCode);
            ConfirmPopupTitle = i18n.AppResources.DisbandConference;
            ConfirmPopupMessage = i18n.AppResources.ConfirmMsg_DisbandConference + "\n\n" + textToType;
            ConfirmPopupConfirmButtonText = i18n.AppResources.DisbandConference;
            ShowConfirmPopup = true;
        }
        /// <summary>
        /// Runs when the typed text is checked, and shows the one confirm button that matches the
        /// open popup only while the text matches exactly.
        /// </summary>
        private void CheckConfirmPopupConfirmText()
        {
            // A pending dismissal expects the domain name. Otherwise the user's company code is
            // expected.
            var targetText = (DismissingConferenceDomain == null) ? Settings.CompanyCode : DismissingConferenceDomain.Domain;
            // The comparison is exact and case-sensitive, with no trimming. If the expected text
            // is "abc", then "ABC" or "abc " keeps the buttons hidden.
            if (!string.IsNullOrWhiteSpace(ConfirmPopupConfirmText) && ConfirmPopupConfirmText == targetText)
            {
                // The button to show is chosen by comparing the popup's button label with the
                // localized strings set by the On methods, so the label and the action must stay
                // in step.
                if (ConfirmPopupConfirmButtonText == i18n.AppResources.Dismiss)
                {
                    ShowConfirmDismissDomainButton = true;
                }
                else if (ConfirmPopupConfirmButtonText == i18n.AppResources.QuitConference)
                {
                    ShowConfirmQuitConferenceButton = true;
                }
                else if (ConfirmPopupConfirmButtonText == i18n.AppResources.DisbandConference)
                {
                    ShowConfirmDisbandConferenceButton = true;
                }
            }
            else
            {
                // Any mismatch hides all three buttons, so a confirm button showing earlier
                // disappears again once the text is edited.
                ShowConfirmDismissDomainButton = false;
                ShowConfirmQuitConferenceButton = false;
                ShowConfirmDisbandConferenceButton = false;
            }
        }
        /// <summary>
        /// Closes the popup and resets everything the confirmation flow uses: all three buttons,
        /// the typed text and the pending domain. DismissDomain, QuitConference and
        /// DisbandConference call it on success.
        /// </summary>
        public void CancelConfirmPopup()
        {
            ShowConfirmPopup = false;
            ShowConfirmDismissDomainButton = false;
            ShowConfirmQuitConferenceButton = false;
            ShowConfirmDisbandConferenceButton = false;
            ConfirmPopupConfirmText = string.Empty;
            DismissingConferenceDomain = null;
        }
        /// <summary>
        /// Offers to pick a photo, take one, remove the icon or view it. A picked or captured file
        /// is opened in the image cropper, and the cropped result is uploaded through
        /// PrepareImageCropper's Success callback.
        /// </summary>
        private async void ListSetIconOptions()
        {
            try
            {
                var file_path = string.Empty;

                // set variables
                var iosSheet_Photo = i18n.AppResources.Photo;
                var iosSheet_TakePhoto = i18n.AppResources.TakePhoto;
                var iosSheet_Remove = i18n.AppResources.Remove;
                var iosSheet_View = i18n.AppResources.View;
                var doCancel = i18n.AppResources.Cancel;

                // open iosSheet
                string action = await _pageDialogService.DisplayActionSheetAsync(i18n.AppResources.Upload, doCancel, null, iosSheet_Photo, iosSheet_TakePhoto, iosSheet_Remove, iosSheet_View);

                // The chosen label is compared with the localized strings passed to the sheet.
                // Cancel and dismissal match none of them, so file_path stays empty and nothing
                // happens.
                if (action == iosSheet_Photo)
                {
                    // A picked photo comes as a FileResult, which
                    // Common.GetTempFilePathFromEssentialFileResult turns into a file path the
                    // cropper can open.
                    file_path = await Common.GetTempFilePathFromEssentialFileResult(await PickImage());
                }
                else if (action == iosSheet_TakePhoto)
                {
                    // The camera branch uses the CrossMedia plugin instead of MediaPicker and
                    // reads the path straight from the MediaFile.
                    var mediaFile = await TakePhotoAsMediaFile();
                    file_path = mediaFile.Path;
                }
                else if (action == iosSheet_Remove)
                {
                    UnsetConferenceIcon();
                }
                else if (action == iosSheet_View)
                {
                    ShowIconView();
                }

                // Only the Photo and TakePhoto branches fill file_path, so Remove and View never
                // reach the cropper.
                if (!string.IsNullOrWhiteSpace(file_path))
                {
                    var image_cropper = PrepareImageCropper();
                    // On Android there is a one-second pause before the cropper opens.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await Task.Delay(1000);
                    }
                    // The cropper is shown through the IImageCropperWrapper dependency service
                    // with the prepared settings. Its Success callback does the upload.
                    DependencyService.Get<IImageCropperWrapper>().ShowFromFile(image_cropper, file_path);
                }

            }
            catch (Exception e)
            {
                // Do nothing
            }
        }
        /// <summary>
        /// Builds a rectangular cropper whose Success callback runs on the main thread. It takes
        /// the file name from the cropped path and passes both to SetConferenceIcon.
        /// </summary>
        private ImageCropper PrepareImageCropper()
        {
            ImageSource image_source = null;

            var ic = new ImageCropper()
            {
                CropShape = ImageCropper.CropShapeType.Rectangle,
                Success = (imageFile) => {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            image_source = ImageSource.FromFile(imageFile);
                            // The file name is the text after the last '/'. For example,
                            // "/data/tmp/crop_1.jpg" gives "crop_1.jpg". A path with no '/' gives
                            // index -1 + 1 = 0, so the whole string is used.
                            var file_name = imageFile.Substring(imageFile.LastIndexOf("/") + 1);
                            var file_path = imageFile;

                            // Errors from the upload are handled inside SetConferenceIcon. The
                            // empty catch here only covers building the name and the image source.
                            SetConferenceIcon(file_name, file_path);
                        }
                        catch (Exception e)
                        {
                            // Do nothing
                        }
                    });
                }
            };

            return ic;
        }
        /// <summary>
        /// Returns null if picking throws after Common.HandleCommonException has handled the error.
        /// The result goes to Common.GetTempFilePathFromEssentialFileResult.
        /// </summary>
        async Task<FileResult> PickImage()
        {
            FileResult photo = null;

            try
            {
                photo = await MediaPicker.PickPhotoAsync();
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
            return photo;
        }
        /// <summary>
        /// Camera capture through MediaPicker. It returns null on error, like PickImage.
        /// </summary>
        async Task<FileResult> TakePhoto()
        {
            FileResult photo = null;

            try
            {
                photo = await MediaPicker.CapturePhotoAsync();
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
            return photo;
        }

        /// <summary>
        /// Takes a photo through the CrossMedia plugin: medium size, JPEG quality 92, rotation
        /// applied, no plugin cropping and not saved to the album, since cropping happens
        /// afterwards in the image cropper. Returns null after handling an exception.
        /// </summary>
        async Task<MediaFile> TakePhotoAsMediaFile()
        {
            MediaFile photo = null;

            try
            {
                photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
                {
                    CompressionQuality = 92,
                    AllowCropping = false,
                    SaveToAlbum = false,
                    RotateImage = true,
                    PhotoSize = PhotoSize.Medium,
                });

            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
            return photo;
        }


        /// <summary>
        /// Uploads the cropped image as the conference icon, points the bound image source at the
        /// returned file name, and publishes ChangeChatGroupIconEvent so other pages can show the
        /// new icon.
        /// </summary>
        private async void SetConferenceIcon(string file_name, string file_path)
        {
            try
            {
            // Empty strings skip the upload. A null name or path would still pass this test.
            if (file_name != "" && file_path != "")
            {
                // Resetting the counter gives ReloadConferenceIcon five fresh tries for the new
                // image.
                _conferenceIconImageSource_retry = 0;
                // The file name returned by the upload service is stored on the target and used
                // below to build the image source, so the icon shown is the one the server stored.
                Group.Target.ConferenceIconFilename = await _uploadService.UploadConferenceIcon(Group.Target.ConferenceID, file_name, file_path);
                ConferenceIconImageSource = Common.GetChatGroupImageSource(Group.Target.ConferenceUserID.ToString(), Group.Target.ConferenceIconFilename);

                dynamic d = new System.Dynamic.ExpandoObject();
                d.GroupID = Group.GroupID;
                d.IconFileName = Group.Target.ConferenceIconFilename;
                d.EventTrigger = "conference_management";
                // The event sends the group ID, the new file name and the "conference_management"
                // tag, so subscribers can update that group and tell where the change came from.
                _eventAggregator.GetEvent<ChangeChatGroupIconEvent>().Publish(d);
            }
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }
        /// <summary>
        /// Removes the icon on the server. On success it clears the stored file name and rebuilds
        /// the image source from an empty name.
        /// </summary>
        private async void UnsetConferenceIcon()
        {
            try
            {
                // A null response is taken to mean the session is no longer valid, and the user is
                // logged out. A reply that arrives but reports failure is handled below.
                var response = (string)await api_service.UnsetConferenceIcon(Group.Target.ConferenceID);
                if (response != null)
                {
                    // The reply is JSON of the form {"Result": {"success": ...}}. Only "success"
                    // is read.
                    dynamic d = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Object>>>(response)["Result"];
                    if (Convert.ToBoolean(d["success"]))
                    {
                        Group.Target.ConferenceIconFilename = string.Empty;
                        ConferenceIconImageSource = Common.GetChatGroupImageSource(Group.Target.ConferenceUserID.ToString(), Group.Target.ConferenceIconFilename);
                    }

                    // ChangeChatGroupIconEvent is published whenever a reply arrives, even when
                    // "success" is false. In that case it carries the unchanged file name.
                    dynamic dResult = new System.Dynamic.ExpandoObject();
                    dResult.GroupID = Group.GroupID;
                    dResult.IconFileName = Group.Target.ConferenceIconFilename;
                    dResult.EventTrigger = "conference_management";
                    _eventAggregator.GetEvent<ChangeChatGroupIconEvent>().Publish(dResult);
                }
                else
                {
                    Common.Logout(_navigationService, "");
                }
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }
        /// <summary>
        /// Bound to the image's reload request: it forces the image to load again, with an 800 ms
        /// wait each time, at most five times per icon.
        /// </summary>
        private async Task ReloadConferenceIcon()
        {
            if (_conferenceIconImageSource_retry < 5)
            {
                await Task.Delay(800);

                // Clearing the source and restoring it raises two property changes, which makes
                // the bound image load the same URL again. Assigning the same string once would
                // raise nothing.
                var old_source = ConferenceIconImageSource;
                ConferenceIconImageSource = string.Empty;
                ConferenceIconImageSource = old_source;

                _conferenceIconImageSource_retry++;
            }
        }
        private void ShowIconView()
        {
            IsIconViewVisible = true;
        }
        public void HideIconView()
        {
            IsIconViewVisible = false;
        }
        private void GoUpdateConferenceDescription()
        {
            ShowConferenceDescription = true;
        }
        /// <summary>
        /// UpdateConferenceDesc is async void and is not awaited, so the editor closes at once,
        /// before the server answers. On failure the field keeps the edited text while Group.Target
        /// keeps the old one.
        /// </summary>
        private async void UpdateConferenceDescription()
        {
            UpdateConferenceDesc();
            ShowConferenceDescription = false;
        }
        public void CancelUpdateConferenceDescription()
        {
            ShowConferenceDescription = false;
        }
        /// <summary>
        /// Opens UserDetailPage for a tapped contact and passes its ContactTarget.
        /// </summary>
        private async void GoToUserDetail(ChatGroup s)
        {
            // CanNavigate stays false until OnNavigatedTo runs again, so further taps are ignored
            // while the page is pushed.
            if (CanNavigate)
            {
                CanNavigate = false;

                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("ContactTarget", s.Target);
                await _navigationService.NavigateAsync(new Uri("UserDetailPage", UriKind.Relative), parameters, useModalNavigation: false, animated: true);
            }
        }
        /// <summary>
        /// Overload for a tapped conference participant. It passes the GroupMember itself under the
        /// "GroupMember" key.
        /// </summary>
        private async void GoToUserDetail(GroupMember s)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("GroupMember", s);
                await _navigationService.NavigateAsync(new Uri("UserDetailPage", UriKind.Relative), parameters, useModalNavigation: false, animated: true);
            }
        }
        /// <summary>
        /// Opens GroupDetailPage with ShowGroupMainPageLink set. Same CanNavigate guard as
        /// GoToUserDetail.
        /// </summary>
        private async void GoToGroupDetail()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("ShowGroupMainPageLink", true);
                // A group that has a name is passed whole. Otherwise only its ID is passed, and
                // the detail page has to load the group itself.
                if (!string.IsNullOrWhiteSpace(Group.GroupName))
                {
                    parameters.Add("ChatGroup", Group);
                }
                else
                {
                    parameters.Add("GroupID", Group.GroupID);
                }

                await _navigationService.NavigateAsync(new Uri("GroupDetailPage", UriKind.Relative), parameters, useModalNavigation: false, animated: true);
            }
        }
        // *********************************************** 加入Prism Interface ***********************************************
        #region ++++++
        async void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            // Leaving the page publishes false on UpdateNavBarEvent. _isNavigatedTo is written
            // straight to the field, so no PropertyChanged is raised for IsNavigatedTo.
            _eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(false);
            _isNavigatedTo = false;
        }
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            // Navigation back to this page unlocks the tap guard set by the GoTo methods.
            CanNavigate = true;
            _isNavigatedTo = true;

            // Back navigation only reloads the already-known Group. Any other arrival reads the
            // group from the parameters first.
            var navigationMode = parameters.GetNavigationMode();

            if (navigationMode == NavigationMode.Back) // (除了新增群組時) 使用者是按返回鍵回到此頁，所以都會是focus事件觸發
            {
                // 確認是否需要更改工具列
                if (Group != null && !Group.IsSearchPermitted)
                {
                    _eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(true);
                }

                // 更新資料
                await GetDetail(true);

                // 確認是否需要更改工具列
                if (Group != null && !Group.IsSearchPermitted)
                {
                    _eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(true);
                }
            }
            else
            {
                // 確認是否有父頁面傳來的值，若有就代表是從父頁面傳來，否則是自行開啟群組
                if (parameters.ContainsKey("ChatGroup"))
                {
                    // A parent page passed a full ChatGroup, so name, description and icon are
                    // shown right away, before GetDetail loads the lists.
                    Group = parameters.GetValue<ChatGroup>("ChatGroup");
                    ConferenceName = Group.Target.ConferenceName;
                    ConferenceDescription = Group.Target.ConferenceDescription;

                    ConferenceIconImageSource = Common.GetChatGroupImageSource(Group.Target.ConferenceUserID.ToString(), Group.Target.ConferenceIconFilename);

                    // 確認是否需要更改工具列
                    if (Group != null && !Group.IsSearchPermitted)
                    {
                        _eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(true);
                    }
                }
                else if (parameters.ContainsKey("GroupID"))
                {
                    // Only an ID was passed, so a new ChatGroup is built. Its Target, and with it
                    // name, description and icon, comes from a ContactTarget parameter when one is
                    // present.
                    Group = new ChatGroup();
                    Group.GroupID = parameters.GetValue<long>("GroupID");
                    Group.IsSearchPermitted = true; // 來自推播的GroupID皆為具備權限，若無權限於GetConferenceMemberList時會顯示需要邀請才能加入

                    // GetDetail reads Group.Target.ConferenceID, so the list loads depend on a
                    // ContactTarget having been passed here.
                    if (parameters.ContainsKey("ContactTarget"))
                    {
                        Group.Target = parameters.GetValue<ContactTarget>("ContactTarget");
                        ConferenceName = Group.Target.ConferenceName;
                        ConferenceDescription = Group.Target.ConferenceDescription;
                        ConferenceIconImageSource = Common.GetChatGroupImageSource(Group.Target.ConferenceUserID.ToString(), Group.Target.ConferenceIconFilename);
                    }
                }
                // 撈資料
                await GetDetail(is_back_navigation: false);

                // 確認是否需要更改工具列
                if (Group != null && !Group.IsSearchPermitted)
                {
                    // The nav bar update runs after GetDetail because UpdateGroupItemList
                    // recomputes IsSearchPermitted.
                    _eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(true);
                }
            }
        }

        #endregion
        /// <summary>
        /// Loads direct contacts, conference members and invitations, and rebuilds the page through
        /// UpdateGroupItemList. Except on back navigation, it does this twice: first from the
        /// cache-mode service, then from the live API. Any error in the live step goes to
        /// Common.HandleCommonException.
        /// </summary>
        private async Task GetDetail(bool is_back_navigation = false)
        {
            try
            {
                // *** 先顯示cacheService的內容
                if (!is_back_navigation)
                {
                    // Errors while reading the cache are ignored, so a missing or broken cache
                    // only skips the first pass. The live API step below still runs.
                    try
                    {
                        // 從cache service先顯示 ChatGroupMemberList、DirectContactList 確保可以穚速 回應
                        var direct_contact_src = (string)await cache_service.GetDirectContactList();
                        var conference_members_src = (string)await cache_service.GetConferenceMemberList(Group.Target.ConferenceID);
                        var conference_invitation_src = (string)await cache_service.GetConferenceInvitationList(Group.Target.ConferenceID);

                        // The cached result is applied only when all three sources are present. A
                        // partial cache is skipped, not half applied.
                        if (direct_contact_src != null && conference_members_src != null && conference_invitation_src != null)
                        {
                            UpdateGroupItemList(direct_contact_src, conference_members_src, conference_invitation_src);
                        }
                    }
                    catch (Exception e)
                    {
                        // Do nothing
                    }
                }

                // *** 更新真實API DataSource
                var real_direct_contact_src = (string)await api_service.GetDirectContactList();
                // The live member and invitation lists are requested with cache_renew set to true,
                // a flag the direct contact call does not get.
                var real_conference_members_src = (string)await api_service.GetConferenceMemberList(Group.Target.ConferenceID, cache_renew: true);
                var real_conference_invitation_src = (string)await api_service.GetConferenceInvitationList(Group.Target.ConferenceID, cache_renew: true);

                // One null from the live API logs the user out, and the page is not updated.
                if (real_direct_contact_src != null && real_conference_members_src != null && real_conference_invitation_src != null)
                {
                    UpdateGroupItemList(real_direct_contact_src, real_conference_members_src, real_conference_invitation_src);
                }
                else
                {
                    // Common.Logout is given the navigation service and an empty string.
                    Common.Logout(_navigationService, "");
                }

            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }
        /// <summary>
        /// Turns the three JSON replies into the bound domain list, the participant and domain
        /// counts, and the search permission, then calls ApplyFilter to fill the members and the
        /// invitable contacts. Each reply must have the shape {"Result": {"Table": [rows]}}.
        /// </summary>
        private void UpdateGroupItemList(string direct_contact_src, string conference_members_src, string conference_invitation_src)
        {
            // A reply without the "Result" or "Table" key throws here. GetDetail's catch reports
            // it, and the previous lists stay.
            var direct_contact_srcs = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, Object>>>>>(direct_contact_src);
            direct_contact_list = direct_contact_srcs["Result"]["Table"];

            var conference_member_srcs = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, Object>>>>>(conference_members_src);
            conference_member_list = conference_member_srcs["Result"]["Table"];

            var conference_invitation_srcs = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, Object>>>>>(conference_invitation_src);
            conference_invitation_list = conference_invitation_srcs["Result"]["Table"];

            var newConferenceDomainItems = new ObservableCollection<ConferenceDomain>();
            // The conference owner may always edit and search. The loop below also grants this to
            // any domain representative or listed member who is the signed-in user.
            var show_edit_btn_or_search_bar = Group.Target.ConferenceUserID == Convert.ToInt64(Settings.UserID);
            // The dictionary is cleared before rebuilding. ApplyFilter reads it, and the
            // invitation step relies on it only holding the current member domains.
            conference_domain_dict.Clear();

            // 這裡先從member list 整理出會加人有誰
            var conferenceParticipantCount = 0;
            // Domains are counted after the member loop, from the dictionary size. Invitation
            // entries added later are left out of the count.
            var conferenceDomainCount = 0;
            // Several rows may share a system_group_code. The first creates the domain and each
            // later row adds one to its counts.
            foreach (var item in conference_member_list)
            {
                var system_group_code = Convert.ToString(item["system_group_code"]);
                var user_id = Convert.ToInt64(item["user_id"]);

                // A new domain starts at MemberCount 2 when its first row has a user_id above 0,
                // otherwise at 1. Example: domain A with one row whose user_id is 0 gives 1.
                // Domain B with user_ids 3 and 4 gives 2, then 3. The participant total is 1 + 3 =
                // 4.
                if (!conference_domain_dict.ContainsKey(system_group_code))
                {
                    // 新增會議議題群組
                    var conferenceDomain = new ConferenceDomain(item);
                    conferenceDomain.MemberCount = user_id > 0 ? 2 : 1;
                    conference_domain_dict.Add(system_group_code, conferenceDomain);

                    // 會議主機 永遠置頂
                    if (system_group_code.Trim().ToUpper() == Settings.CompanyCode.Trim().ToUpper())
                    {
                        // The domain whose code equals Settings.CompanyCode, after trimming and
                        // ignoring case, goes to index 0. All others keep the order of the rows.
                        newConferenceDomainItems.Insert(0, conferenceDomain); // 插入到第一筆
                    }
                    else
                    {
                        newConferenceDomainItems.Add(conferenceDomain);
                    }

                    // 判定自己是否為會議Host
                    if (conferenceDomain.IsMyDomain)
                    {
                        MyConferenceDomain = conferenceDomain;
                    }

                    // The participant total grows by the new domain's starting count. It grows by
                    // one for each further row in the else branch.
                    conferenceParticipantCount = conferenceParticipantCount + conferenceDomain.MemberCount;

                    // 判定自己登入者 是否為會議Host或是會議Domain Rep
                    if (conferenceDomain.RepUserID == Convert.ToInt64(Settings.UserID))
                    {
                        show_edit_btn_or_search_bar = true;
                    }
                }
                else
                {
                    // A repeated row adds one member to its domain, whatever its user_id.
                    conference_domain_dict[system_group_code].MemberCount = conference_domain_dict[system_group_code].MemberCount + 1;
                    conferenceParticipantCount = conferenceParticipantCount + 1;
                }

                // 判定自己登入者 是否為會議Host或是會議Domain Rep (確保自己有看到所有的Domain之後，才能判定)
                if (user_id == Convert.ToInt64(Settings.UserID))
                {
                    show_edit_btn_or_search_bar = true;
                }
            }


            // 再把invitation list中 invitee_domain還未加入議題群組的domain 補到list裡
            conferenceDomainCount = conference_domain_dict.Count;
            // The permission is set before the invitation loop and is not changed by it, so a
            // pending invitation alone does not grant editing or searching.
            Group.IsSearchPermitted = show_edit_btn_or_search_bar;
            // An invitation is listed only when its invitee_domain is not yet a participant. Of
            // several rows for the same domain, only the first is kept, because its key is already
            // in the dictionary.
            foreach (var item in conference_invitation_list)
            {
                var invitee_domain = Convert.ToString(item["invitee_domain"]);
                var invitee_user_id = Convert.ToInt64(item["invitee_user_id"]);
                // Invitation entries have no members (MemberCount 0), are marked IsInvitation,
                // cannot be dismissed, and count toward the three-domain limit in ShowContactList.
                if (!conference_domain_dict.ContainsKey(invitee_domain))
                {
                    ConferenceDomain conferenceDomain = new ConferenceDomain();
                    conferenceDomain.ConferenceID = Convert.ToInt64(item["conference_id"]);
                    conferenceDomain.ConferenceHostUserID = Convert.ToInt64(item["inviter_user_id"]);
                    conferenceDomain.CompanyName = Convert.ToString(item["invitee_company_name"]);
                    conferenceDomain.Domain = Convert.ToString(item["invitee_domain"]);
                    conferenceDomain.DomainGroupIconFileName = string.Empty;
                    conferenceDomain.RepUserID = Convert.ToInt64(item["invitee_user_id"]);
                    conferenceDomain.RepUserName = Convert.ToString(item["invitee_user_name"]);
                    conferenceDomain.RepUserEmail = Convert.ToString(item["invitee_email"]);
                    conferenceDomain.RepIconFilename = Convert.ToString(item["invitee_icon_filename"]);
                    conferenceDomain.RepImageSource = Common.GetCompanyUserImageSource(conferenceDomain.RepUserID.ToString(), conferenceDomain.RepIconFilename, string.Empty);
                    conferenceDomain.DomainGroupImageSource = Common.GetChatGroupImageSource(conferenceDomain.ConferenceHostUserID.ToString(), conferenceDomain.DomainGroupIconFileName);
                    conferenceDomain.IsConferenceHost = false;
                    conferenceDomain.IsConferenceHostRep = true;
                    conferenceDomain.IsConferenceParticipantRep = true;
                    conferenceDomain.IsMyDomain = false;
                    conferenceDomain.Dismissable = false;
                    conferenceDomain.IsInvitation = true;
                    conferenceDomain.InvitationID = Convert.ToInt64(item["id"]);
                    // Only the exact status "Rejected" gives the rejected message. Any other
                    // status shows the invitation as sent.
                    conferenceDomain.InvitationStatusDescription = Convert.ToString(item["status"]) == "Rejected" ? i18n.AppResources.InvitationRejectedStatusMessage : i18n.AppResources.InvitationSentStatusMessage;
                    conferenceDomain.MemberCount = 0;
                    conference_domain_dict.Add(invitee_domain, conferenceDomain);

                    newConferenceDomainItems.Add(conferenceDomain);
                }
            }

            // The new collection is assigned before ApplyFilter, which reads ConferenceDomainItems
            // to attach the representatives and members.
            ConferenceDomainItems = newConferenceDomainItems;
            // The localized format strings receive the counts found above. The domain count leaves
            // out pending invitations.
            ConferenceDomainCountDescription = string.Format(i18n.AppResources.ConferenceNumOfDomains, conferenceDomainCount);
            ConferenceParticipantCountDescription = string.Format(i18n.AppResources.ConferenceNumOfParticipants, conferenceParticipantCount);

            // ApplyFilter fills members and contacts with the current FilterTerm, so a filter
            // stays in effect across a reload.
            ApplyFilter();

            // 初始化
            IsLoading = false;
        }
        /// <summary>
        /// Invites a contact's domain by creating an invitation for that contact's user ID on this
        /// conference, then reloads the page so the invitation shows up.
        /// </summary>
        private async void AddDomain(ChatGroup cg)
        {
            try
            {
                // The request body is a ContactTarget holding only the contact's user ID and the
                // conference ID, serialized through PersistentDynamicObject.
                var contact_target = new ContactTarget();
                contact_target.ContactUserID = cg.Target.ContactUserID;
                contact_target.ConferenceID = Group.Target.ConferenceID;

                var response = (string)await api_service.CreateConferenceInvitation(contact_target.PersistentDynamicObject());

                if (response != null)
                {
                    dynamic d = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Object>>>(response)["Result"];
                    // On success the invitation list is renewed on the live service, then
                    // GetDetail runs as a fresh load: first the cached lists, then the live ones.
                    if (Convert.ToBoolean(d["success"]))
                    {
                        // 更新conference workspace的聯絡人列表
                        await api_service.GetConferenceInvitationList(Group.Target.ConferenceID, cache_renew: true);

                        // 更新當下資料
                        await GetDetail(is_back_navigation: false);
                    }
                }
                else
                {
                    Common.Logout(_navigationService, "");
                }
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }
        /// <summary>
        /// Runs from the popup's confirm button. It removes the representative of
        /// DismissingConferenceDomain from the conference, reloads the page and publishes
        /// ChatRoomUpdateContactListEvent.
        /// </summary>
        private async void DismissDomain()
        {
            try
            {
                // The domain is read before any await, because CancelConfirmPopup later sets the
                // property to null.
                var conferenceDomain = DismissingConferenceDomain;
                // The dismissal is sent as the conference ID and the domain representative's user
                // ID.
                var response = (string)await api_service.DismissConference(Group.Target.ConferenceID, conferenceDomain.RepUserID);
                if (response != null)
                {
                    dynamic d = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Object>>>(response)["Result"];
                    if (Convert.ToBoolean(d["success"]))
                    {
                        // The member list is renewed before GetDetail, so the removed domain is
                        // gone from what is shown.
                        await api_service.GetConferenceMemberList(Group.Target.ConferenceID, cache_renew: true);
                        await GetDetail(is_back_navigation: false);

                        // The popup closes only after the reload. If "success" is false, it stays
                        // open with its state unchanged.
                        CancelConfirmPopup();

                        dynamic dResult = new System.Dynamic.ExpandoObject();
                        dResult.GroupID = Group.GroupID;
                        dResult.EventTrigger = "conference_management";
                        // The event carries the group ID and the "conference_management" tag, so
                        // contact lists elsewhere can be refreshed for this group.
                        _eventAggregator.GetEvent<ChatRoomUpdateContactListEvent>().Publish(dResult);
                    }
                }
                else
                {
                    Common.Logout(_navigationService, "");
                }
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }
        /// <summary>
        /// Runs from the popup's confirm button after the company code has been typed. On success
        /// it leaves the conference and returns to the MyGroups tab.
        /// </summary>
        private async void QuitConference()
        {
            try
            {
                // Only the conference ID is sent, so the server decides who is leaving from the
                // current session.
                var response = (string)await api_service.QuitConference(Group.Target.ConferenceID);
                if (response != null)
                {
                    dynamic d = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Object>>>(response)["Result"];
                    if (Convert.ToBoolean(d["success"]))
                    {
                        // The popup is closed and cleared before navigating away.
                        CancelConfirmPopup();
                        // The target is marked disconnected before leaving. ApplyFilter treats
                        // disconnected targets as not invitable.
                        Group.Target.IsDisconnected = true;

                        // My groups reads its list from the cache first, so the cached list is renewed
                        // without the conference before going to it.
                        await api_service.GetMyChatGroupList(false, true);
                        // The absolute URI rebuilds the navigation stack from the master-detail
                        // root and selects the MyGroups tab, so this page cannot be reached with
                        // Back afterwards.
                        await _navigationService.NavigateAsync("/CustomMasterDetailPage/CustomNavigationPage/CustomTabbedPage?selectedTab=MyGroups");
                    }
                }
                else
                {
                    Common.Logout(_navigationService, "");
                }
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }
        /// <summary>
        /// Runs from the disband button after the company code has been typed, and follows the same
        /// path as QuitConference on success.
        /// </summary>
        private async void DisbandConference()
        {
            try
            {
                var response = (string)await api_service.DisbandConference(Group.Target.ConferenceID);
                if (response != null)
                {
                    dynamic d = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Object>>>(response)["Result"];
                    if (Convert.ToBoolean(d["success"]))
                    {
                        CancelConfirmPopup();
                        // The target is marked disconnected before leaving, as in
                        // QuitConference.
                        Group.Target.IsDisconnected = true;

                        // My groups reads its list from the cache first, so the cached list is renewed
                        // without the conference before going to it.
                        await api_service.GetMyChatGroupList(false, true);
                        // Same absolute reset to the MyGroups tab as after quitting.
                        await _navigationService.NavigateAsync("/CustomMasterDetailPage/CustomNavigationPage/CustomTabbedPage?selectedTab=MyGroups");
                    }
                }
                else
                {
                    Common.Logout(_navigationService, "");
                }
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }
        /// <summary>
        /// Sends the bound ConferenceDescription to the server. It is started by
        /// UpdateConferenceDescription without being awaited.
        /// </summary>
        private async void UpdateConferenceDesc()
        {
            try
            {
                // The text is sent as it is, without trimming, and may be empty or null.
                var response = (string)await api_service.UpdateConferenceDesc(Group.Target.ConferenceID, ConferenceDescription);
                if (response != null)
                {
                    dynamic d = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Object>>>(response)["Result"];
                    if (Convert.ToBoolean(d["success"]))
                    {
                        // Group.Target is updated only on success, so the stored description
                        // always matches what the server accepted.
                        Group.Target.ConferenceDescription = ConferenceDescription;
                    }
                }
                else
                {
                    Common.Logout(_navigationService, "");
                }
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }
        /// <summary>
        /// Saves the bound ConferenceName. On success it updates Group.Target and publishes
        /// RenameChatGroupEvent with the new name.
        /// </summary>
        private async void RenameConference()
        {
            try
            {
                // The name is sent exactly as typed. Empty names are not rejected here.
                var response = (string)await api_service.RenameConference(Group.Target.ConferenceID, ConferenceName);
                if (response != null)
                {
                    dynamic d = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Object>>>(response)["Result"];
                    if (Convert.ToBoolean(d["success"]))
                    {
                        // Group.Target is updated only after the server accepts, in the same way
                        // as UpdateConferenceDesc.
                        Group.Target.ConferenceName = ConferenceName;

                        dynamic dResult = new System.Dynamic.ExpandoObject();
                        dResult.GroupID = Group.GroupID;
                        dResult.GroupName = ConferenceName;
                        dResult.EventTrigger = "conference_management";
                        // The event carries the group ID, the new name and the
                        // "conference_management" tag, so other views can show the new name.
                        _eventAggregator.GetEvent<RenameChatGroupEvent>().Publish(dResult);
                    }
                }
                else
                {
                    Common.Logout(_navigationService, "");
                }
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }
        /// <summary>
        /// Cancels a pending invitation after the user confirms, then reloads the page.
        /// </summary>
        private async void CancelInvitation(ConferenceDomain s)
        {
            var alert_title = i18n.AppResources.Cancel;
            var alert_message = i18n.AppResources.ConfirmMsg_CancelInvitation;
            // The alert's title is the localized Cancel text, while its buttons are OK to go ahead
            // and Cancel to keep the invitation.
            var result = await _pageDialogService.DisplayAlertAsync(alert_title, alert_message, i18n.AppResources.OK, i18n.AppResources.Cancel);
            if (result)
            {
                try
                {
                    // The delete call takes a list of invitation IDs. Here the list holds only
                    // this entry's InvitationID.
                    var invitation_id = s.InvitationID;
                    var parm = new List<long>();
                    parm.Add(invitation_id);

                    // Unlike the other calls in this class, the reply is parsed without checking
                    // it for null first.
                    var response = (string)await api_service.DeleteConferenceInvitation(parm);
                    dynamic d = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Object>>>(response)["Result"];
                    if (Convert.ToBoolean(d["success"]))
                    {
                        // The invitation list is renewed before GetDetail, so the cancelled domain
                        // is left out of the invitation entries and appears again among the
                        // invitable contacts.
                        await api_service.GetConferenceInvitationList(Group.Target.ConferenceID, cache_renew: true);
                        await GetDetail(is_back_navigation: false);
                    }
                }
                catch (Exception e)
                {
                    Common.HandleCommonException(e, _pageDialogService);
                }
            }
        }
        #endregion
        // ******************************************************************************
        // *** 解構子
        // ******************************************************************************
        #region +++++ 解構子 +++++
        ~ConferenceManagementPageViewModel()
        {


        }
        #endregion
    }
}
