/*
 * Lets the user look up another user by UID (typed, pasted from the clipboard or read from a QR
 * code), shows that user's profile, and then sends a direct contact invitation or accepts one
 * already received. On forward navigation, the passed contact list is sorted into three UID lists
 * plus a map from UID to invitation ID. Confirm checks those lists to pick which state flags the
 * page shows. Invite and Accept call the API and, on success, update both the lists and the flags,
 * so a later Confirm for the same UID shows the new state. Command handlers are async void, and
 * exceptions in the API handlers go to the common handler, which shows a dialog.
 */
using Xamarin.Essentials;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;

using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZXing;
using Device = Xamarin.Forms.Device;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// Implements INavigatedAware so that OnNavigatedTo receives the contact list that every later
    /// lookup is checked against.
    /// </summary>
    public class AddContactPageViewModel : BindableBase, INavigatedAware
    {
        #region privates

        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        IEventAggregator _eventAggregator;
        protected ValnoDorAPIService api_service;

        bool _canNavigate = true;

        /// <summary>
        /// The three UID lists are filled only in OnNavigatedTo and then changed by Invite and
        /// Accept; Confirm searches them case-insensitively.
        /// </summary>
        List<string> existing_uid_list = new List<string>();
        List<string> inviting_uid_list = new List<string>();
        List<string> being_invited_uid_list = new List<string>();
        /// <summary>
        /// Uses an OrdinalIgnoreCase comparer, so Accept finds an invitation whatever the case of
        /// the UID entered; Add throws if the same UID is added twice.
        /// </summary>
        Dictionary<string, long> invitation_ids_dictionary = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        #endregion // privates

        #region references (of this ViewModel)

        public event EventHandler IsActiveChanged;

        #endregion // references

        #region commands

        public DelegateCommand ConfirmCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }
        public DelegateCommand InviteCommand { get; set; }
        public DelegateCommand AcceptCommand { get; set; }
        public DelegateCommand PasteCommand { get; set; }
        public DelegateCommand ShowScanQRCommand { get; set; }
        public DelegateCommand HideScanQRCommand { get; set; }
        public DelegateCommand ManipulateScanQRResultCommand { get; set; }

        #endregion // commands

        #region properties

        string _uid;
        public string UID
        {
            set
            {
                SetProperty(ref _uid, value);
            }
            get => _uid;
        }

        string _user_name;
        public string UserName
        {
            set
            {
                SetProperty(ref _user_name, value);
            }
            get => _user_name;
        }

        string _login_name;
        public string LoginName
        {
            set
            {
                SetProperty(ref _login_name, value);
            }
            get => _login_name;
        }

        string _domain;
        public string Domain
        {
            set
            {
                SetProperty(ref _domain, value);
            }
            get => _domain;
        }

        string _company_name;
        public string CompanyName
        {
            set
            {
                SetProperty(ref _company_name, value);
            }
            get => _company_name;
        }

        string _user_icon_image_source;
        public string UserIconImageSource
        {
            set
            {
                SetProperty(ref _user_icon_image_source, value);
            }
            get => _user_icon_image_source;
        }

        /// <summary>
        /// IsUserFound and IsUserNotFound are separate flags, and both are false before any lookup
        /// and after Cancel, so neither result panel shows in that state.
        /// </summary>
        bool _is_user_found;
        public bool IsUserFound
        {
            set
            {
                SetProperty(ref _is_user_found, value);
            }
            get => _is_user_found;
        }

        bool _is_user_not_found;
        public bool IsUserNotFound
        {
            set
            {
                SetProperty(ref _is_user_not_found, value);
            }
            get => _is_user_not_found;
        }

        /// <summary>
        /// True only when the found user is in none of the three lists and is not the signed-in
        /// account.
        /// </summary>
        bool _is_invitation_allowed;
        public bool IsInvitationAllowed
        {
            set
            {
                SetProperty(ref _is_invitation_allowed, value);
            }
            get => _is_invitation_allowed;
        }

        bool _is_existing_contact;
        public bool IsExistingContact
        {
            set
            {
                SetProperty(ref _is_existing_contact, value);
            }
            get => _is_existing_contact;
        }

        bool _is_inviting_contact;
        public bool IsInvitingContact
        {
            set
            {
                SetProperty(ref _is_inviting_contact, value);
            }
            get => _is_inviting_contact;
        }

        bool _is_being_invited_contact;
        public bool IsBeingInvitedContact
        {
            set
            {
                SetProperty(ref _is_being_invited_contact, value);
            }
            get => _is_being_invited_contact;
        }

        /// <summary>
        /// Reset to true on every OnNavigatedTo, including back navigation.
        /// </summary>
        public bool CanNavigate
        {
            set
            {
                SetProperty(ref _canNavigate, value);
            }
            get => _canNavigate;
        }

        bool _is_scan_qr_visible;
        public bool IsScanQRVisible
        {
            set
            {
                SetProperty(ref _is_scan_qr_visible, value);
            }
            get => _is_scan_qr_visible;
        }

        /// <summary>
        /// ShowScanQR sets IsAnalyzingQR and IsScanningQR together, but HideScanQR clears
        /// IsScanningQR only off Android, so the two can differ.
        /// </summary>
        bool _is_analyzing_qr;
        public bool IsAnalyzingQR
        {
            set
            {
                SetProperty(ref _is_analyzing_qr, value);
            }
            get => _is_analyzing_qr;
        }

        bool _is_scanning_qr;
        public bool IsScanningQR
        {
            set
            {
                SetProperty(ref _is_scanning_qr, value);
            }
            get => _is_scanning_qr;
        }

        /// <summary>
        /// ManipulateScanQRResult reads this and does nothing while it is null.
        /// </summary>
        Result _scan_qr_result;
        public Result ScanQRResult
        {
            set
            {
                SetProperty(ref _scan_qr_result, value);
            }
            get => _scan_qr_result;
        }

        #endregion // properties

        #region constructors

        public AddContactPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;

            // Each view model instance creates its own API service and uses it for the lookup,
            // invite and accept calls.
            api_service = new ValnoDorAPIService();

            ConfirmCommand = new DelegateCommand(Confirm);
            CancelCommand = new DelegateCommand(Cancel);
            InviteCommand = new DelegateCommand(Invite);
            PasteCommand = new DelegateCommand(Paste);
            AcceptCommand = new DelegateCommand(Accept);
            ShowScanQRCommand = new DelegateCommand(ShowScanQR);
            HideScanQRCommand = new DelegateCommand(HideScanQR);
            ManipulateScanQRResultCommand = new DelegateCommand(ManipulateScanQRResult);
        }

        #endregion // constructors

        #region commands related logics (when invoked)

        async void Confirm()
        {
            try
            {
                // The response is expected to be shaped as {"Result":{"Table":[{row}]}}; a missing
                // key throws KeyNotFoundException, which the catch below reports.
                var response = await api_service.GetUserForInvitation(UID);

                Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>> result = JsonConvert.DeserializeObject
                        <Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(response);

                Dictionary<string, object> dict;

                if (result["Result"]["Table"].Count > 0)
                {
                    // Only the first row is used, even if the table holds more.
                    dict = result["Result"]["Table"][0];

                    UserName = Convert.ToString(dict["username"]);
                    LoginName = Convert.ToString(dict["login_name"]);
                    Domain = Convert.ToString(dict["domain"]);
                    CompanyName = Convert.ToString(dict["company_name"]);
                    UserIconImageSource = Common.GetCompanyUserImageSource(Convert.ToString(dict["id"]), Convert.ToString(dict["icon_filename"]), Convert.ToString(dict["host"]));

                    IsUserFound = true;
                    // Clears the flags left by any previous lookup before classifying this UID
                    // again.
                    IsUserNotFound = IsExistingContact = IsInvitingContact = IsBeingInvitedContact = false;

                    // The checks run in this order, so at most one flag is set; a UID found in
                    // both the existing and the inviting lists shows as existing.
                    if (existing_uid_list.Contains(UID, StringComparer.OrdinalIgnoreCase))
                        IsExistingContact = true;
                    else if (inviting_uid_list.Contains(UID, StringComparer.OrdinalIgnoreCase))
                        IsInvitingContact = true;
                    else if (being_invited_uid_list.Contains(UID, StringComparer.OrdinalIgnoreCase))
                        IsBeingInvitedContact = true;

                    // Example: a user in none of the lists whose domain and login name match the
                    // signed-in account gets IsInvitationAllowed false, so the page blocks
                    // self-invitation.
                    IsInvitationAllowed = (!IsExistingContact && !IsInvitingContact && !IsBeingInvitedContact && 
                            !Common.IsMyAccount(Convert.ToString(dict["domain"]), Convert.ToString(dict["login_name"])));

                    return;
                }

                // An empty table means no such user; profile fields are cleared, but UID is kept
                // so the user can edit it.
                IsUserNotFound = true;
                IsUserFound = IsExistingContact = IsInvitingContact = IsBeingInvitedContact = IsInvitationAllowed = false;

                UserName = LoginName = Domain = CompanyName = UserIconImageSource = string.Empty;

            }
            catch (Exception exp)
            {
                Common.HandleCommonException(exp, _pageDialogService);
            }
        }

        /// <summary>
        /// Clears UID as well as the result, returning the page to its state before any lookup.
        /// </summary>
        void Cancel()
        {
            IsUserFound = IsUserNotFound = 
                IsExistingContact = IsInvitingContact = IsBeingInvitedContact =
                        IsInvitationAllowed = false;

            UID = UserName = LoginName = Domain = CompanyName = UserIconImageSource = string.Empty;
        }

        async void Invite()
        {
            try
            {
                var contact_target = new ContactTarget();

                contact_target.ContactLoginName = LoginName;
                contact_target.ContactDomain = Domain;

                // Sends the login name and domain shown by the last successful Confirm, so Invite
                // depends on Confirm having run first.
                var response = await api_service.CreateDirectContactInvitation(contact_target.PersistentDynamicObject());
                Dictionary<string, Dictionary<string, object>> result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(response);

                // When success is false, nothing changes and no message is shown; only exceptions
                // reach the dialog handler.
                if (Convert.ToBoolean(result["Result"]["success"]))
                {
                    // Recording the UID means a repeat Confirm shows this user as already invited
                    // instead of offering Invite again.
                    inviting_uid_list.Add(contact_target.ContactUID);

                    IsInvitingContact = true;
                    IsInvitationAllowed = false;
                }

            }
            catch (Exception exp)
            {
                Common.HandleCommonException(exp, _pageDialogService);
            }
        }

        async void Accept()
        {
            try
            {
                // The indexer throws KeyNotFoundException when the UID has no recorded invitation,
                // and the catch reports it. UIDs flagged IsBeingInvitedContact always got an ID in
                // OnNavigatedTo.
                var invitation_id = invitation_ids_dictionary[UID];

                var response = await api_service.AcceptDirectContactInvitation(new List<long> { invitation_id });
                Dictionary<string, Dictionary<string, object>> result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>((string)response);

                if (Convert.ToBoolean(result["Result"]["success"]))
                {
                    // Moves the UID from the being-invited list to the existing list, so a later
                    // Confirm reports an existing contact.
                    existing_uid_list.Add(UID);
                    being_invited_uid_list.Remove(UID);

                    IsExistingContact = true;
                    IsBeingInvitedContact = false;
                }
            }
            catch (Exception exp)
            {
                Common.HandleCommonException(exp, _pageDialogService);
            }
        }

        /// <summary>
        /// Only replaces UID when the clipboard holds text, and does not start a lookup.
        /// </summary>
        async void Paste()
        {
            if (Clipboard.HasText)
                UID = await Clipboard.GetTextAsync();
        }

        /// <summary>
        /// Turns on both scanning flags before showing the scanner.
        /// </summary>
        void ShowScanQR()
        {
            IsAnalyzingQR = true;
            IsScanningQR = true;

            IsScanQRVisible = true;
        }

        public void HideScanQR()
        {
            IsAnalyzingQR = false;

            // On Android IsScanningQR stays true after hiding, so only IsAnalyzingQR and
            // visibility change there.
            if (Device.RuntimePlatform != Device.Android)
                IsScanningQR = false;

            IsScanQRVisible = false;
        }

        /// <summary>
        /// Confirm is async void and is not awaited, so HideScanQR runs as soon as the request
        /// starts, before the lookup result arrives.
        /// </summary>
        void ManipulateScanQRResult()
        {
            if (ScanQRResult != null)
            {
                UID = ScanQRResult.Text;
                Confirm();

                HideScanQR();
            }
        }

        #endregion // command related logics

        #region overriding / implementing methods

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;

            // Returning from another page skips refilling; adding the same contacts again would
            // duplicate list entries and make invitation_ids_dictionary.Add throw.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
                return;

            if (parameters.ContainsKey("ContactList"))
            {
                // Each group is itself enumerable, and each item in it is one contact.
                foreach (var group in parameters.GetValue<ObservableCollection<ChatGroupGroup>>("ContactList"))
                {
                    foreach (var contact in group)
                    {
                        // A positive InvitationID marks a pending invitation, and
                        // IsInvitationSender gives its direction. For example, an invitation this
                        // account sent goes to inviting_uid_list.
                        if (contact.InvitationID > 0)
                        {
                            if (contact.IsInvitationSender)
                                inviting_uid_list.Add(contact.Target.ContactUID);
                            else
                                being_invited_uid_list.Add(contact.Target.ContactUID);

                            invitation_ids_dictionary.Add(contact.Target.ContactUID, contact.InvitationID);
                        }
                        else if (contact.Target.IsDisconnected == false)
                            existing_uid_list.Add(contact.Target.ContactUID);
                    }
                }
            }
        }

        ~AddContactPageViewModel()
        {
        }

        #endregion // overriding / implementing methods
    }
}
