/*
 * Drives an admin page that creates a new company user or edits an existing one, then pushes the
 * result to the server through ValnoDorAPIService. OnNavigatedTo picks the mode: a "User"
 * navigation parameter means edit mode, and its flags decide which sections and actions are shown;
 * without it, a blank User is made and IsAddMode is set. Commands bound in the constructor cover
 * saving, changing and sending the password, switching two-factor login, uploading or removing the
 * user's icon, and opening the statistics and user-group pages. Each server call returns a JSON
 * string shaped like {"Result": {"success": ...}}, read through nested dictionaries; a null result
 * makes the page call Common.Logout. CanNavigate is closed before each forward navigation and
 * reopened in OnNavigatedTo.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.Views;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Stormlion.ImageCropper;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// Holds the user being edited in User, plus bindable flags for the page's overlays (password,
    /// two-factor, icon view, login-name help) and for sections shown by the current account's
    /// rights.
    /// </summary>
    public class AdminUserDetailPageViewModel : BindableBase, INavigatedAware, IActiveAware
    {
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;
        private IUploadService _uploadService;
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// Every server request on this page goes through this instance, made in the constructor;
        /// each caller treats a null reply as a lost session and logs out.
        /// </summary>
        protected ValnoDorAPIService api_service;
        #region -----View Properties-----
        private bool _isNavigatedTo = default;
        /// <summary>
        /// Starts open; each navigation command sets it to false before navigating, so a second tap
        /// cannot push another page, and OnNavigatedTo sets it back to true.
        /// </summary>
        private bool _canNavigate = true;
        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }
        /// <summary>
        /// OnNavigatedTo and OnNavigatedFrom write the backing field directly, so changes made
        /// there raise no property-changed notification.
        /// </summary>
        public bool IsNavigatedTo
        {
            get { return _isNavigatedTo; }
            set { SetProperty(ref _isNavigatedTo, value); }
        }

        private bool _isActive = default;
        /// <summary>
        /// Part of IActiveAware; SetProperty calls RaiseIsActiveChanged only when the value really
        /// changes, which then raises IsActiveChanged.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }
        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }
        public event EventHandler IsActiveChanged;

        private bool _isSaving = default;
        /// <summary>
        /// SaveUser returns at once while this is true and clears it in its finally block, so only
        /// one save runs at a time.
        /// </summary>
        public bool IsSaving
        {
            get { return _isSaving; }
            set { SetProperty(ref _isSaving, value); }
        }

        private bool _isAddMode = default;
        /// <summary>
        /// True only for a page opened without a "User" parameter; SaveUser sets it back to false
        /// after a successful create, so later saves send updates instead.
        /// </summary>
        public bool IsAddMode
        {
            get { return _isAddMode; }
            set { SetProperty(ref _isAddMode, value); }
        }

        private bool _isEditable = true;
        /// <summary>
        /// In edit mode it is false when the edited user is a team owner and the current account is
        /// not an owner; OpenSetTFA also clears it while the two-factor panel is open.
        /// </summary>
        public bool IsEditable
        {
            get { return _isEditable; }
            set { SetProperty(ref _isEditable, value); }
        }

        private bool _isSupervisable = true;
        /// <summary>
        /// False for team owners, and for team admins unless the current account is an owner; it
        /// also gates IsStatisticsVisible.
        /// </summary>
        public bool IsSupervisable
        {
            get { return _isSupervisable; }
            set { SetProperty(ref _isSupervisable, value); }
        }

        private bool _isBusinessOwnerSectionVisible = default;
        public bool IsBusinessOwnerSectionVisible
        {
            get { return _isBusinessOwnerSectionVisible; }
            set { SetProperty(ref _isBusinessOwnerSectionVisible, value); }
        }

        private bool _isExternalUserSectionVisible = default;
        public bool IsExternalUserSectionVisible
        {
            get { return _isExternalUserSectionVisible; }
            set { SetProperty(ref _isExternalUserSectionVisible, value); }
        }

        private bool _isAllowAdminDeviceOptionVisible = default;
        public bool IsAllowAdminDeviceOptionVisible
        {
            get { return _isAllowAdminDeviceOptionVisible; }
            set { SetProperty(ref _isAllowAdminDeviceOptionVisible, value); }
        }

        private bool _isStatisticsVisible = default;
        public bool IsStatisticsVisible
        {
            get { return _isStatisticsVisible; }
            set { SetProperty(ref _isStatisticsVisible, value); }
        }

        private bool _isChangePasswordVisible = default;
        public bool IsChangePasswordVisible
        {
            get { return _isChangePasswordVisible; }
            set { SetProperty(ref _isChangePasswordVisible, value); }
        }

        private bool _isPasswordMatched = default;
        /// <summary>
        /// Set only by CheckPassword.
        /// </summary>
        public bool IsPasswordMatched
        {
            get { return _isPasswordMatched; }
            set { SetProperty(ref _isPasswordMatched, value); }
        }

        private string _newPassword = string.Empty;
        public string NewPassword
        {
            get { return _newPassword; }
            set { SetProperty(ref _newPassword, value); }
        }

        private string _retypeNewPassword = string.Empty;
        /// <summary>
        /// Must equal NewPassword before CheckPassword reports a match or ConfirmChangePassword
        /// copies the password into User.
        /// </summary>
        public string RetypeNewPassword
        {
            get { return _retypeNewPassword; }
            set { SetProperty(ref _retypeNewPassword, value); }
        }

        private string _confirmedPassword = string.Empty;
        /// <summary>
        /// The password last sent for this user, used by SendPasswordEmail and SharePassword; they
        /// do nothing while it is blank. ConfirmChangePassword sets it in edit mode, and SaveUser
        /// sets it after a successful create.
        /// </summary>
        public string ConfirmedPassword
        {
            get { return _confirmedPassword; }
            set { SetProperty(ref _confirmedPassword, value); }
        }

        private bool _isTFAVisible = default;
        public bool IsTFAVisible
        {
            get { return _isTFAVisible; }
            set { SetProperty(ref _isTFAVisible, value); }
        }

        private bool _enableTFA = default;
        /// <summary>
        /// The toggle's pending value; User.EnableTFA keeps the value the server has accepted, and
        /// OpenSetTFA and CloseSetTFA copy that back into the toggle.
        /// </summary>
        public bool EnableTFA
        {
            get { return _enableTFA; }
            set { SetProperty(ref _enableTFA, value); }
        }

        private bool _showQRCode = default;
        /// <summary>
        /// Becomes true only after the server accepts enabling two-factor login and sends a QR code
        /// and a manual key; SetUserTFA clears it again when disabling.
        /// </summary>
        public bool ShowQRCode
        {
            get { return _showQRCode; }
            set { SetProperty(ref _showQRCode, value); }
        }

        private string _qrCodeURL = string.Empty;
        /// <summary>
        /// Filled from the "QrCode" field of the two-factor response; SendTFAQRCodeEmail puts it in
        /// the mail body and, on Android, downloads it as an attachment.
        /// </summary>
        public string QRCodeURL
        {
            get { return _qrCodeURL; }
            set { SetProperty(ref _qrCodeURL, value); }
        }

        private string _manualPrivateKey = string.Empty;
        /// <summary>
        /// Filled from the "ManualKey" field of the two-factor response; it is shared by SendTFAPK
        /// and copied by CopyTFAPK.
        /// </summary>
        public string ManualPrivateKey
        {
            get { return _manualPrivateKey; }
            set { SetProperty(ref _manualPrivateKey, value); }
        }

        private bool _isLoginNameHelpVisible = default;
        public bool IsLoginNameHelpVisible
        {
            get { return _isLoginNameHelpVisible; }
            set { SetProperty(ref _isLoginNameHelpVisible, value); }
        }

        private bool _isIconViewVisible = default;
        public bool IsIconViewVisible
        {
            get { return _isIconViewVisible; }
            set { SetProperty(ref _isIconViewVisible, value); }
        }

        private User _user;
        public User User
        {
            get { return _user; }
            set { SetProperty(ref _user, value); }
        }
        #endregion


        #region -----Common Commands-----
        public DelegateCommand SaveUserCommand { get; set; }
        public DelegateCommand ChangePasswordCommand { get; set; }
        public DelegateCommand CheckPasswordCommand { get; set; }
        public DelegateCommand ConfirmChangePasswordCommand { get; set; }
        public DelegateCommand CancelChangePasswordCommand { get; set; }
        public DelegateCommand SendPasswordEmailCommand { get; set; }
        public DelegateCommand SharePasswordCommand { get; set; }
        public DelegateCommand OpenSetTFACommand { get; set; }
        public DelegateCommand ConfirmSetTFACommand { get; set; }
        public DelegateCommand CloseSetTFACommand { get; set; }
        public DelegateCommand SendTFAQRCodeEmailCommand { get; set; }
        public DelegateCommand SendTFAPKCommand { get; set; }
        public DelegateCommand CopyTFAPKCommand { get; set; }
        public DelegateCommand SetIconCommand { get; set; }
        public DelegateCommand UnsetIconCommand { get; set; }
        public DelegateCommand ReloadIconCommand { get; set; }
        public DelegateCommand ShowIconViewCommand { get; set; }
        public DelegateCommand HideIconViewCommand { get; set; }
        public DelegateCommand ShowLoginNameHelpCommand { get; set; }
        public DelegateCommand HideLoginNameHelpCommand { get; set; }
        public DelegateCommand GoToAdminUserGroupCommand { get; set; }
        public DelegateCommand GoToStatisticsCommand { get; set; }
        #endregion


        /// <summary>
        /// Receives its services through Prism's container, builds its own API service and binds
        /// each command to its handler; ReloadIconCommand wraps the task-returning
        /// ReloadCompanyUserIcon in an async lambda.
        /// </summary>
        public AdminUserDetailPageViewModel(
            INavigationService navigationService
            , IPageDialogService pageDialogService
            , IUploadService uploadService
            , IEventAggregator eventAggregator)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _uploadService = uploadService;
            _eventAggregator = eventAggregator;

            api_service = new ValnoDorAPIService(false);

            this.SaveUserCommand = new DelegateCommand(SaveUser);
            this.ChangePasswordCommand = new DelegateCommand(ShowChangePassword);
            this.CheckPasswordCommand = new DelegateCommand(CheckPassword);
            this.ConfirmChangePasswordCommand = new DelegateCommand(ConfirmChangePassword);
            this.CancelChangePasswordCommand = new DelegateCommand(CancelChangePassword);
            this.SendPasswordEmailCommand = new DelegateCommand(SendPasswordEmail);
            this.SharePasswordCommand = new DelegateCommand(SharePassword);
            this.OpenSetTFACommand = new DelegateCommand(OpenSetTFA);
            this.ConfirmSetTFACommand = new DelegateCommand(ConfirmSetTFA);
            this.CloseSetTFACommand = new DelegateCommand(CloseSetTFA);
            this.SendTFAQRCodeEmailCommand = new DelegateCommand(SendTFAQRCodeEmail);
            this.SendTFAPKCommand = new DelegateCommand(SendTFAPK);
            this.CopyTFAPKCommand = new DelegateCommand(CopyTFAPK);
            this.SetIconCommand = new DelegateCommand(ListSetIconOptions);
            this.UnsetIconCommand = new DelegateCommand(UnsetCompanyUserIcon);
            this.ReloadIconCommand = new DelegateCommand(async () => await ReloadCompanyUserIcon());
            this.ShowIconViewCommand = new DelegateCommand(ShowIconView);
            this.HideIconViewCommand = new DelegateCommand(HideIconView);
            this.ShowLoginNameHelpCommand = new DelegateCommand(ShowLoginNameHelp);
            this.HideLoginNameHelpCommand = new DelegateCommand(HideLoginNameHelp);
            this.GoToAdminUserGroupCommand = new DelegateCommand(GoToAdminUserGroup);
            this.GoToStatisticsCommand = new DelegateCommand(GoToStatistics);
        }


        #region -----Statistics-----
        /// <summary>
        /// Passes the current User under the "User" key; CanNavigate stays false until this page's
        /// OnNavigatedTo runs again, for example when the user comes back.
        /// </summary>
        private async void GoToStatistics()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                var navigationParameters = new NavigationParameters();
                navigationParameters.Add("User", User);

                await _navigationService.NavigateAsync(
                    new System.Uri("StatisticsPage", System.UriKind.Relative)
                    , navigationParameters, useModalNavigation: false, animated: true);
            }
        }
        #endregion


        #region -----Admin User Group-----
        /// <summary>
        /// Works like GoToStatistics but opens the user-group page with the same "User" parameter.
        /// </summary>
        private async void GoToAdminUserGroup()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                var navigationParameters = new NavigationParameters();
                navigationParameters.Add("User", User);

                await _navigationService.NavigateAsync(
                    new System.Uri("AdminUserGroupPage", System.UriKind.Relative)
                    , navigationParameters, useModalNavigation: false, animated: true);
            }
        }
        #endregion


        #region -----Password Toggle-----
        private void ShowChangePassword()
        {
            IsChangePasswordVisible = true;
        }

        /// <summary>
        /// Copies NewPassword into User.LoginPassword only when it is not blank and equals the
        /// retyped value. In add mode nothing is sent here, since the password goes to the server
        /// with CreateCompanyUser in SaveUser. In edit mode ChangePassword is started but not
        /// awaited, so ConfirmedPassword is set before the server answers.
        /// </summary>
        private void ConfirmChangePassword()
        {
            if (!string.IsNullOrWhiteSpace(NewPassword) && NewPassword == RetypeNewPassword)
            {
                User.LoginPassword = NewPassword;
            }

            if (!IsAddMode)
            {
                ChangePassword();
                ConfirmedPassword = NewPassword;
            }

            IsChangePasswordVisible = false;
        }

        /// <summary>
        /// Clears both inputs and closes the panel; User.LoginPassword and ConfirmedPassword keep
        /// any earlier value.
        /// </summary>
        public void CancelChangePassword()
        {
            NewPassword = string.Empty;
            RetypeNewPassword = string.Empty;
            IsChangePasswordVisible = false;
        }

        /// <summary>
        /// Needs a non-blank password of at least 6 characters that equals the retyped one. For
        /// example "abc12" gives false because its length is 5, while "abc123" typed twice gives
        /// true.
        /// </summary>
        private void CheckPassword()
        {
            if (!string.IsNullOrWhiteSpace(NewPassword) 
                && NewPassword.Length >= 6  
                && NewPassword == RetypeNewPassword)
            {
                IsPasswordMatched = true;
            }
            else
            {
                IsPasswordMatched = false;
            }
        }

        /// <summary>
        /// Checks the user's email format first and shows an alert if it fails. It then composes a
        /// mail only when a confirmed password exists. The template gets, in order, the user's
        /// name, login name, password, company code, the current account's user name and the
        /// company name. A device without email support gets an alert; any other exception ends the
        /// command without a message.
        /// </summary>
        private async void SendPasswordEmail()
        {
            if (!Common.ValidateEmailFormat(User.Email))
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_InvalidEmailFormat, AppResources.OK);
                return;
            }

            if (!string.IsNullOrWhiteSpace(ConfirmedPassword))
            {
                var subject = AppResources.EmailSubject_AccountNotification;
                var body = string.Format(AppResources.EmailTemplate_AccountNotification, User.UserName, User.LoginName, ConfirmedPassword, Settings.CompanyCode, Settings.UserName, Settings.CompanyName);
                var recipients = new List<string> { User.Email };

                try
                {
                    var message = new EmailMessage
                    {
                        Subject = subject,
                        Body = body,
                        To = recipients
                    };
                    await Email.ComposeAsync(message);
                }
                catch (FeatureNotSupportedException e)
                {
                    await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_EmailNotSupported, AppResources.OK);
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Sends the same text as SendPasswordEmail through the system share sheet, with no
        /// email-format check because no recipient is needed.
        /// </summary>
        private async void SharePassword()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(ConfirmedPassword))
                {
                    var subject = AppResources.EmailSubject_AccountNotification;
                    var body = string.Format(AppResources.EmailTemplate_AccountNotification, User.UserName, User.LoginName, ConfirmedPassword, Settings.CompanyCode, Settings.UserName, Settings.CompanyName);
                    await Share.RequestAsync(new ShareTextRequest
                    {
                        Title = subject,
                        Text = body
                    });
                }
            }
            catch (Exception e)
            {
            }
        }
        #endregion

        #region -----TFA Toggle-----
        /// <summary>
        /// Loads the stored two-factor state into the toggle and locks the main form while the
        /// panel is open.
        /// </summary>
        private void OpenSetTFA()
        {
            EnableTFA = User.EnableTFA;
            IsTFAVisible = true;
            IsEditable = false;
        }

        /// <summary>
        /// SetUserTFA runs without being awaited; the panel stays open so a returned QR code can be
        /// shown in it.
        /// </summary>
        private void ConfirmSetTFA()
        {
            SetUserTFA();
        }

        /// <summary>
        /// Closes the panel and resets the toggle to the stored value, dropping any change the
        /// server has not confirmed.
        /// </summary>
        private void CloseSetTFA()
        {
            IsTFAVisible = false;
            IsEditable = true;
            EnableTFA = User.EnableTFA;
        }

        /// <summary>
        /// Sends an HTML mail whose template gets the QR code URL as its fourth argument. On
        /// Android the QR image is also downloaded to qr.png under ChatPoint/temp in the app's
        /// external files folder, replacing any earlier copy, and then attached.
        /// WebClient.DownloadFile blocks the calling thread until the download ends. Setting Proxy
        /// to null makes the download skip any proxy.
        /// </summary>
        private async void SendTFAQRCodeEmail()
        {
            if (!Common.ValidateEmailFormat(User.Email))
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_InvalidEmailFormat, AppResources.OK);
                return;
            }

            if (!string.IsNullOrWhiteSpace(QRCodeURL))
            {
                var subject = AppResources.EmailSubject_AccountNotification;
                var body = string.Format(AppResources.EmailTemplate_TFANotification_QR, User.UserName, User.LoginName, Settings.CompanyCode, QRCodeURL, Settings.UserName, Settings.CompanyName);
                var recipients = new List<string> { User.Email };

                try
                {
                    var message = new EmailMessage
                    {
                        Subject = subject,
                        Body = body,
                        To = recipients,
                        BodyFormat = EmailBodyFormat.Html
                    };
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        var path = System.IO.Path.Combine(Android.App.Application.Context.GetExternalFilesDir("").AbsolutePath, "ChatPoint/temp");
                        System.IO.Directory.CreateDirectory(path);
                        var temp_file_path = System.IO.Path.Combine(path, "qr.png");

                        using (var client = new System.Net.WebClient())
                        {
                            client.Proxy = null;
                            var url = new Uri(QRCodeURL);
                            client.DownloadFile(url, temp_file_path);
                        }

                        message.Attachments.Add(new EmailAttachment(temp_file_path));
                    }
                    await Email.ComposeAsync(message);
                }
                catch (FeatureNotSupportedException e)
                {
                    await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_EmailNotSupported, AppResources.OK);
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Shares the manual two-factor key as text through the share sheet and does nothing while
        /// the key is blank.
        /// </summary>
        private async void SendTFAPK()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(ManualPrivateKey))
                {
                    var subject = AppResources.EmailSubject_AccountNotification;
                    var body = string.Format(AppResources.EmailTemplate_TFANotification_PK, User.UserName, User.LoginName, Settings.CompanyCode, ManualPrivateKey, Settings.UserName, Settings.CompanyName);
                    await Share.RequestAsync(new ShareTextRequest
                    {
                        Title = subject,
                        Text = body
                    });
                }
            }
            catch (Exception e)
            {
            }
        }

        private async void CopyTFAPK()
        {
            await Clipboard.SetTextAsync(ManualPrivateKey);
        }
        #endregion


        #region -----Icon Toggle-----
        /// <summary>
        /// Shows an action sheet. Photo picks an image through MediaPicker and copies it to a temp
        /// file path; TakePhoto captures one with the media plugin. Remove and View hand off to
        /// their own methods and return. Cancel, or any other choice, leaves image_path empty, so
        /// no cropper opens. A chosen image opens in the cropper, whose Success callback uploads
        /// the result.
        /// </summary>
        private async void ListSetIconOptions()
        {
            try
            {
                string image_path = string.Empty;
                string action = string.Empty;

                action = await _pageDialogService.DisplayActionSheetAsync(
                     AppResources.Upload
                     , AppResources.Cancel
                     , null
                     , AppResources.Photo
                     , AppResources.TakePhoto
                     , AppResources.Remove
                     , AppResources.View
                );

                if (action == AppResources.Photo)
                {
                    image_path = await Common.GetTempFilePathFromEssentialFileResult(await PickImage());
                }
                else if (action == AppResources.TakePhoto)
                {
                    image_path = (await TakePhotoAsMediaFile()).Path;
                }
                else if (action == AppResources.Remove)
                {
                    UnsetCompanyUserIcon();
                    return;
                }
                else if (action == AppResources.View)
                {
                    ShowIconView();
                    return;
                }

                if (!string.IsNullOrWhiteSpace(image_path))
                {
                    var imageCropper = PrepareImageCropper();
                    // On Android the cropper opens only after a one-second pause following the
                    // picker or camera.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await Task.Delay(1000);
                    }
                    DependencyService.Get<IImageCropperWrapper>().ShowFromFile(imageCropper, image_path);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Builds a rectangular cropper whose Success callback runs on the main thread. It takes
        /// the file name after the last "/" of the cropped path, so "/data/cache/crop1.jpg" gives
        /// "crop1.jpg", and passes the name and full path to SetCompanyUserIcon. Exceptions in the
        /// callback are caught and ignored.
        /// </summary>
        private ImageCropper PrepareImageCropper()
        {
            ImageSource image_source = null;

            var cropper = new ImageCropper
            {
                CropShape = ImageCropper.CropShapeType.Rectangle,
                Success = (imageFile) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            image_source = ImageSource.FromFile(imageFile);

                            var image_file_name = imageFile.Substring(imageFile.LastIndexOf("/") + 1);
                            var image_file_path = imageFile;
                            SetCompanyUserIcon(image_file_name, image_file_path);
                        }
                        catch (Exception e)
                        {
                        }
                    });
                }
            };

            return cropper;
        }

        /// <summary>
        /// Returns null when picking fails, after Common.HandleCommonException has reported the
        /// error.
        /// </summary>
        private async Task<FileResult> PickImage()
        {
            FileResult myfile = null;

            try
            {
                myfile = await MediaPicker.PickPhotoAsync();
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }

            return myfile;
        }

        /// <summary>
        /// Same error handling as PickImage, but it captures a new photo with Xamarin.Essentials.
        /// </summary>
        private async Task<FileResult> TakePhoto()
        {
            FileResult myfile = null;

            try
            {
                myfile = await MediaPicker.CapturePhotoAsync();
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }

            return myfile;
        }

        /// <summary>
        /// Captures a medium-sized photo at quality 92, rotated upright, not saved to the album,
        /// and without the plugin's own cropping, since the ImageCropper handles cropping. It
        /// returns null after reporting any error.
        /// </summary>
        private async Task<MediaFile> TakePhotoAsMediaFile()
        {
            MediaFile myfile = null;

            try
            {
                myfile = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    CompressionQuality = 92,
                    AllowCropping = false,
                    SaveToAlbum = false,
                    RotateImage = true,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium
                });
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }

            return myfile;
        }

        /// <summary>
        /// Ignores an empty name or path. It resets the reload counter so ReloadCompanyUserIcon can
        /// retry up to five times for the new image. The upload returns the stored icon file name,
        /// and the user's image source is rebuilt from the ID and that name.
        /// </summary>
        private async void SetCompanyUserIcon(string file_name, string file_path)
        {
            try
            {
                if (file_name != "" && file_path != "")
                {
                    _userIconImageSource_retry = 0;
                    User.IconFileName = await _uploadService.UploadCompanyUserIcon(User.ID, file_name, file_path);
                    User.UserIconImageSource = ChatPointX.Helpers.Common.GetCompanyUserImageSource(
                        User.ID.ToString()
                        , User.IconFileName
                        , ""
                        );
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// Asks the server to remove the icon; on success it clears IconFileName and rebuilds the
        /// image source with the empty name. A failure reply changes nothing, and a null reply logs
        /// out.
        /// </summary>
        private async void UnsetCompanyUserIcon()
        {
            try
            {
                var result = await api_service.UnsetCompanyUserIcon(User.ID);
                if (result != null)
                {
                    // The reply must have a "Result" object with a "success" field; a missing key
                    // throws and ends up in the catch below.
                    var result_dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(result);
                    if (Convert.ToBoolean(result_dict["Result"]["success"]))
                    {
                        User.IconFileName = string.Empty;
                        User.UserIconImageSource = ChatPointX.Helpers.Common.GetCompanyUserImageSource(
                            User.ID.ToString()
                            , User.IconFileName
                            , ""
                            );
                    }
                }
                else
                {
                    Common.Logout(_navigationService);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// Counts reloads since the last upload; only SetCompanyUserIcon resets it, so
        /// ReloadCompanyUserIcon does nothing after five calls.
        /// </summary>
        private int _userIconImageSource_retry = 0;
        /// <summary>
        /// After an 800 ms wait it sets the icon source to empty and then back to the saved value
        /// in iso, so the property changes twice even though its final value is the same. Each call
        /// adds one to the counter, for at most five tries per upload.
        /// </summary>
        private async Task ReloadCompanyUserIcon()
        {
            if (_userIconImageSource_retry < 5)
            {
                await Task.Delay(800);
                var iso = User.UserIconImageSource;
                User.UserIconImageSource = string.Empty;
                User.UserIconImageSource = iso;
                _userIconImageSource_retry++;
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

        private void ShowLoginNameHelp()
        {
            IsLoginNameHelpVisible = true;
        }

        public void HideLoginNameHelp()
        {
            IsLoginNameHelpVisible = false;
        }
        #endregion




        #region -----Page Life Cycle & Load Data-----
        /// <summary>
        /// Clears only the backing field, so no notification is raised.
        /// </summary>
        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            _isNavigatedTo = false;
        }

        /// <summary>
        /// Back navigation, for example returning from the statistics page, only reopens
        /// CanNavigate and keeps the loaded user and flags. For forward navigation with a "User"
        /// parameter, an owner account editing a team owner gets IsEditable true and IsSupervisable
        /// false. A non-owner editing a team admin gets IsSupervisable false. A non-owner editing a
        /// plain user gets both true, and sees statistics only if the domain level reaches the
        /// statistics requirement.
        /// </summary>
        void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;

            _isNavigatedTo = true;

            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                if (parameters.ContainsKey("User"))
                {
                    User = parameters.GetValue<User>("User");
                    IsEditable = (Settings.IsOwner || !User.TeamOwner);
                    IsSupervisable = (!User.TeamOwner && (!User.TeamAdmin || Settings.IsOwner));
                    IsStatisticsVisible = (IsSupervisable && !(Common.GetDomainLevel() < Common.RequiredDomainLevel_Statistics));
                    IsBusinessOwnerSectionVisible = (Settings.IsOwner || User.TeamOwner);
                    IsExternalUserSectionVisible = (User.ExternalUser);
                    IsAllowAdminDeviceOptionVisible = (Common.GetDomainLevel() >= Common.RequiredDomainLevel_DeviceAdministration);
                }
                else
                {
                    // Add mode starts from a blank User; the external-user section is always
                    // shown, and the business-owner section only for owner accounts.
                    User = new User();
                    IsAddMode = true;
                    IsBusinessOwnerSectionVisible = (Settings.IsOwner);
                    IsExternalUserSectionVisible = true;
                    IsAllowAdminDeviceOptionVisible = (Common.GetDomainLevel() >= Common.RequiredDomainLevel_DeviceAdministration);
                }
            }
        }
        #endregion


        #region -----Common Functions-----
        /// <summary>
        /// Validates User first, then sends a create or update request. A successful create keeps
        /// the page open in edit mode with the server's new ID, so the password can be sent. A
        /// successful update goes back. A failure reply shows the message for its error code, and a
        /// null reply logs out. IsSaving is cleared in finally, even after an early return.
        /// </summary>
        private async void SaveUser()
        {
            if (IsSaving) return;

            try
            {
                IsSaving = true;

                if (!User.IsValid())
                {
                    // Builds one message from every failed check, each followed by a blank line,
                    // so several problems are shown in one alert.
                    var err = string.Empty;
                    if (!User.IsLoginNameValid)
                    {
                        err += AppResources.ErrorMsg_LoginNameNotAllowed + "\n\n";
                    }
                    if (!User.IsLoginPasswordValid)
                    {
                        err += AppResources.ErrorMsg_PasswordMinLength + "\n\n";
                    }
                    if (!User.IsUserNameValid)
                    {
                        err += AppResources.ErrorMsg_UserNameCannotBeEmpty + "\n\n";
                    }
                    if (!User.IsEmailValid)
                    {
                        err += AppResources.ErrorMsg_InvalidEmailFormat + "\n\n";
                    }
                    await _pageDialogService.DisplayAlertAsync(AppResources.Error, err, AppResources.OK);
                    return;
                }
                

                // update user to server
                if (User.ExternalUser)
                {
                    User.MaxDiskQuota = 0; // no disk quota for external user
                }
                dynamic result = null;
                if (IsAddMode)
                {
                    User.AllowMobileLogin = true; // default allow mobile login to be true
                    result = await api_service.CreateCompanyUser(User.PersistentDynamicObject());
                }
                else
                {
                    result = await api_service.UpdateCompanyUser(User.PersistentDynamicObject());
                }

                // json result or error handling
                if (result != null)
                {
                    var result_dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(result);
                    if (Convert.ToBoolean(result_dict["Result"]["success"]))
                    {
                        if (IsAddMode)
                        {
                            // "ret_val" holds the new user's ID on a successful create.
                            User.ID = Convert.ToInt64(result_dict["Result"]["ret_val"]);
                            IsAddMode = false;
                            // Stores NewPassword, which is empty if the password panel was never
                            // used, so SendPasswordEmail and SharePassword stay inactive in that
                            // case.
                            ConfirmedPassword = NewPassword;
                        }
                        else
                        {
                            await this._navigationService.GoBackAsync();
                        }
                    }
                    else
                    {
                        // The error code is compared as a string, so a code the switch does not
                        // list falls to the default system-error message.
                        string error_code = result_dict["Result"]["error_code"];
                        var error_msg = string.Empty;
                        // format the error msg
                        switch (error_code)
                        {
                            case "-900":
                                error_msg = AppResources.ErrorMsg_NoAdminPrivileges;
                                break;
                            case "-100":
                                error_msg = AppResources.ErrorMsg_ExceedMaxInternalUsers;
                                break;
                            case "-101":
                                error_msg = AppResources.ErrorMsg_ExceedMaxExternalUsers;
                                break;
                            case "-102":
                                error_msg = AppResources.ErrorMsg_ExceedMaxMobileUsers;
                                break;
                            case "-110":
                                // Here "ret_val" is a nested JSON object, which Newtonsoft leaves
                                // as a JObject inside the dynamic value; the number is rounded to
                                // two places, so 12.3456 shows as 12.35.
                                double max_allowed = result_dict["Result"]["ret_val"].GetValue("max_allowed").ToObject<double>();
                                max_allowed = Math.Round(max_allowed, 2);
                                error_msg = string.Format(AppResources.ErrorMsg_ExceedMaxCompanyDiskQuota, max_allowed);
                                break;
                            case "-111":
                                // Read the same way as the "-110" case, but from the
                                // "user_space_used" field of "ret_val".
                                double user_space_used = result_dict["Result"]["ret_val"].GetValue("user_space_used").ToObject<double>();
                                user_space_used = Math.Round(user_space_used, 2);
                                error_msg = string.Format(AppResources.ErrorMsg_DiskQuotaLessThanUsedSpace, user_space_used);
                                break;
                            case "-120":
                                error_msg = AppResources.ErrorMsg_LoginNameInUse;
                                break;
                            default:
                                error_msg = AppResources.ErrorMsg_SystemError;
                                break;
                        }
                        if (!string.IsNullOrWhiteSpace(error_msg))
                        {
                            await _pageDialogService.DisplayAlertAsync(AppResources.Error, error_msg, AppResources.OK);
                        }
                    }
                }
                else
                {
                    Common.Logout(_navigationService);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
            finally
            {
                IsSaving = false;
            }
        }

        /// <summary>
        /// Sends the pending toggle value. On success it stores the value in User. When enabling,
        /// and the reply has both "QrCode" and "ManualKey", it fills and shows them. When
        /// disabling, it clears both and hides the QR code. Enabling without both fields keeps the
        /// earlier values. A failure reply changes nothing, and a null reply logs out.
        /// </summary>
        private async void SetUserTFA()
        {
            dynamic result = null;
            try
            {
                result = await api_service.EnableCompanyUser2FAJson(User.ID, EnableTFA);
                if (result != null)
                {
                    var result_dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(result);
                    if (Convert.ToBoolean(result_dict["Result"]["success"]))
                    {
                        User.EnableTFA = EnableTFA;
                        if (EnableTFA && result_dict["Result"].ContainsKey("QrCode") && result_dict["Result"].ContainsKey("ManualKey"))
                        { 
                            QRCodeURL = Convert.ToString(result_dict["Result"]["QrCode"]);
                            ManualPrivateKey = Convert.ToString(result_dict["Result"]["ManualKey"]);
                            ShowQRCode = true;
                        }
                        else if (!EnableTFA)
                        {
                            QRCodeURL = string.Empty;
                            ManualPrivateKey = string.Empty;
                            ShowQRCode = false;
                        }
                    }
                }
                else
                {
                    Common.Logout(_navigationService);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// Sends NewPassword for the user's ID. Success needs no further step, a failure reply
        /// shows the generic system error, and a null reply logs out.
        /// </summary>
        private async void ChangePassword()
        {
            dynamic result = null;
            try
            {
                result = await api_service.SetCompanyUserPassword(User.ID, NewPassword);
                if (result != null)
                {
                    var result_dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(result);
                    if (Convert.ToBoolean(result_dict["Result"]["success"]))
                    {
                    }
                    else
                    {
                        await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_SystemError, AppResources.OK);
                    }
                }
                else
                {
                    Common.Logout(_navigationService);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }
        #endregion

        ~AdminUserDetailPageViewModel()
        {
        }
    }
}
