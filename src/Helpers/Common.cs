using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ChatPointX.i18n;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;

namespace ChatPointX.Helpers
{
    /// <summary>
    /// Helpers shared by the services, models and screens.
    /// </summary>
    public static class Common
    {
        public const string PlanCode_Free = "F";
        public const string PlanCode_Pro = "P";
        public const string PlanCode_Enterprise = "E";

        /// <summary>How many Free-plan companies one phone may be signed in to.</summary>
        public const int Max_Allowed_PlanCode_Free = 2;

        /// <summary>The plan as a level (Free 0, Pro 1, Enterprise 2); a feature is open when the level reaches its RequiredDomainLevel.</summary>
        public static int GetDomainLevel() => Settings.PlanCode == PlanCode_Enterprise ? 2 : Settings.PlanCode == PlanCode_Pro ? 1 : 0;
        public const int RequiredDomainLevel_KeywordsMatrix = 1;
        public const int RequiredDomainLevel_Statistics = 1;
        public const int RequiredDomainLevel_AdminUserPublicRegistration = 1;
        public const int RequiredDomainLevel_DeviceAdministration = 1;
        public const int RequiredDomainLevel_SharePublicLinks_File = 1;
        public const int RequiredDomainLevel_SharePublicLinks_Folder = 1;
        public const int RequiredDomainLevel_PhotoAnalysis = 2;

        /// <summary>Who may write in a group (its write_policy_level): the lowest account level
        /// (GetMyAccountLevel) that may.</summary>
        public const int GroupWritePolicyLevel_BusinessOwner = 3;
        public const int GroupWritePolicyLevel_BusinessOwnerAndAdministrator = 2;
        public const int GroupWritePolicyLevel_InternalUsers = 1;
        public const int GroupWritePolicyLevel_AllUsers = 0;

        /// <summary>Files picked for a forward, waiting for the folder that receives them.</summary>
        public static List<Models.ForwardMessage> ForwardMessageList = new List<Models.ForwardMessage>();

        /// <summary>The search key groups each account keeps open on the search key page, by account key.</summary>
        public static Dictionary<string, List<long>> Expanded_Search_Key_Group_IDs = new Dictionary<string, List<long>>();

        /// <summary>The key of the signed-in account in Settings.AccountDirectory.</summary>
        public static string GetAccountKey() => Settings.CompanyCode + "|" + Settings.LoginName;

        /// <summary>Whether a company code and login name are the signed-in account's (case ignored).</summary>
        public static bool IsMyAccount(string domain, string login_name) =>
            string.Equals(domain, Settings.CompanyCode, StringComparison.OrdinalIgnoreCase) && string.Equals(login_name, Settings.LoginName, StringComparison.OrdinalIgnoreCase);

        /// <summary>A per-install device ID, made once and kept in the preferences.</summary>
        public static string GetDeviceId()
        {
            var id = Preferences.Get("DeviceId", "");
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString("N");
                Preferences.Set("DeviceId", id);
            }
            return id;
        }

        public static string GetPlatform() => DeviceInfo.Platform.ToString();

        /// <summary>Set once the push-notification tap handler is attached, so it is attached once.</summary>
        public static bool IsOpenPushNotificationEventHandlerInit = false;

        /// <summary>The app's languages; Settings.Language holds an index into this list.</summary>
        public static List<string> GetLanguageList() => new List<string> { "en", "zh-Hant", "zh-Hans", "ja", "ko", "fr" };

        /// <summary>
        /// Points each themed style key ("ContentPageStyle", "EntryStyle", …) at its Gray, Light or
        /// Dark variant in App.xaml, for theme "0", "1" or "2"; an empty theme is Gray.
        /// </summary>
        public static void SetTheme(string theme)
        {
            var name = theme == "1" ? "Light" : theme == "2" ? "Dark" : "Gray";
            var resources = Xamarin.Forms.Application.Current.Resources;
            foreach (var key in resources.Keys.Where(k => k.EndsWith("BasicStyle")).ToList())
            {
                var themed = key.Replace("BasicStyle", name + "ThemeStyle");
                resources[key.Replace("BasicStyle", "Style")] = resources.ContainsKey(themed) ? resources[themed] : resources[key];
            }
        }

        /// <summary>
        /// Makes a saved account the signed-in one: its values in Settings.AccountDirectory go back
        /// into the settings that every call reads, and it becomes the most recently used.
        /// </summary>
        public static void SwitchToAccount(string account_key)
        {
            var directory = Settings.AccountDirectory;
            var entry = directory[account_key];
            Settings.CompanyHost = Convert.ToString(entry["CompanyHost"]);
            Settings.UserID = Convert.ToString(entry["UserID"]);
            Settings.LoginName = Convert.ToString(entry["LoginName"]);
            Settings.Password = Convert.ToString(entry["Password"]);
            Settings.CompanyCode = Convert.ToString(entry["CompanyCode"]);
            Settings.UserName = Convert.ToString(entry["UserName"]);
            Settings.CompanyName = Convert.ToString(entry["CompanyName"]);
            Settings.PlanCode = Convert.ToString(entry["PlanCode"]);
            Settings.IconFileName = Convert.ToString(entry["IconFileName"]);
            Settings.IsOwner = Convert.ToBoolean(entry["IsOwner"]);
            Settings.IsAdmin = Convert.ToBoolean(entry["IsAdmin"]);
            Settings.IsExternal = Convert.ToBoolean(entry["IsExternal"]);
            Settings.AllowCreateCpGroup = Convert.ToBoolean(entry["AllowCreateCpGroup"]);
            Settings.AllowInviteCpContact = Convert.ToBoolean(entry["AllowInviteCpContact"]);
            Settings.AllowAdminCpUser = Convert.ToBoolean(entry["AllowAdminCpUser"]);
            Settings.AllowAdminCpSearchKey = Convert.ToBoolean(entry["AllowAdminCpSearchKey"]);
            Settings.AllowAdminCpDevice = Convert.ToBoolean(entry["AllowAdminCpDevice"]);
            Settings.UploadFilesizeLimit = Convert.ToInt32(entry["UploadFilesizeLimit"]);
            Settings.Token = Convert.ToString(entry["Token"]);
            entry["LastAccessTime"] = DateTime.Now.Ticks;
            Settings.AccountDirectory = directory;
        }

        /// <summary>
        /// Opens a saved account: one signed in becomes the signed-in one and its first page opens;
        /// any other opens the sign-in page given, filled in for it.
        /// </summary>
        public static async System.Threading.Tasks.Task OpenAccount(INavigationService navigation_service, Models.Account account, string login_page)
        {
            if (!account.IsSignedIn || !Settings.AccountDirectory.ContainsKey(account.Key))
            {
                await navigation_service.NavigateAsync(login_page, new NavigationParameters { { "Account", account } });
                return;
            }
            SwitchToAccount(account.Key);
            ((App)Xamarin.Forms.Application.Current).NavigateToFirstPage();
        }

        public static string GetWebSiteRegistrationURL() => "https://www.chatpointx.example/register";
        public static string GetWebSiteHelpCenterURL() => "https://www.chatpointx.example/help";
        public static string GetWebSiteProductURL() => "https://www.chatpointx.example/product";
        public static string GetWebSiteProductProURL() => "https://www.chatpointx.example/product/pro";
        public static string GetWebSiteContactUsURL() => "https://www.chatpointx.example/contact";

        /// <summary>Whether a company's plan can be bought up from the app (any company with a code).</summary>
        public static bool IsUpgradableDomain(string domain_code) => !string.IsNullOrEmpty(domain_code);

        public static DateTime ConvertToLocalDateTime(DateTime date) =>
            DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();

        public static DateTime ConvertToUniversalDateTime(DateTime date) => date.ToUniversalTime();

        /// <summary>A UTC date in the form the ValnoDor server reads.</summary>
        public static string ConvertToWCFDate(DateTime date) => date.ToString("yyyy-MM-dd'T'HH:mm:ss");

        private static string Host(string host) => string.IsNullOrEmpty(host) ? Settings.CompanyHost : host;

        /// <summary>The address of a user's icon, or an empty string when the user has none.</summary>
        public static string GetCompanyUserImageSource(string user_id, string icon_filename, string host = "") =>
            string.IsNullOrEmpty(icon_filename) ? string.Empty : $"{Host(host)}/dpmobile/icon/user/{user_id}/{Uri.EscapeDataString(icon_filename)}";

        /// <summary>The address of a group's icon, or an empty string when the group has none.</summary>
        public static string GetChatGroupImageSource(string group_id, string icon_filename, string host = "") =>
            string.IsNullOrEmpty(icon_filename) ? string.Empty : $"{Host(host)}/dpmobile/icon/group/{group_id}/{Uri.EscapeDataString(icon_filename)}";

        /// <summary>The address of a file's preview; thumbnail asks for the small one.</summary>
        public static string GetFileImageSource(string file_type, string folder_user_id, string physical_file_name, bool thumbnail = false, string host = "") =>
            $"{Host(host)}/dpmobile/preview/{folder_user_id}/{Uri.EscapeDataString(physical_file_name ?? string.Empty)}?type={file_type}&thumbnail={thumbnail.ToString().ToLower()}";

        public static string GetLocalFileImageSource(string file_path) => File.Exists(file_path) ? file_path : string.Empty;
        public static string GetLocalFileImageSource(string file_path, string file_name, byte[] file_data) => GetLocalFileImageSource(file_path);

        /// <summary>The shown name of a photo analysis class.</summary>
        public static string GetLocalizedPhotoClass(string class_name, string lang_code) => class_name;

        /// <summary>The photo classes the server knows, by id: each a row of its names by language code ("en", ...).</summary>
        public static Dictionary<string, Dictionary<string, string>> Photo_Class_Dictionary { get; } = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>The code of the app's language among GetLanguageList() ("en", "zh-Hant", "ja", ...); "en" when none.</summary>
        public static string GetCurrentLanguageCode()
        {
            var name = (i18n.AppResources.Culture ?? System.Globalization.CultureInfo.CurrentUICulture).Name;
            return GetLanguageList().FirstOrDefault(l => name.StartsWith(l, StringComparison.OrdinalIgnoreCase)) ?? "en";
        }

        /// <summary>A link preview's image address with the page's scheme when it has none.</summary>
        public static string AddUriSchemeToMessageLinkImage(string address, string image)
        {
            if (string.IsNullOrEmpty(image) || !image.StartsWith("//")) return image;
            return (Uri.TryCreate(address, UriKind.Absolute, out var uri) ? uri.Scheme : "https") + ":" + image;
        }

        public static string GetFileExtensionFromFilePath(string file_path) => Path.GetExtension(file_path ?? string.Empty).TrimStart('.').ToLower();

        private static bool IsType(string file_type, params string[] types) => types.Contains((file_type ?? string.Empty).TrimStart('.').ToLower());

        public static bool IsImageFile(string file_type) => IsType(file_type, "jpg", "jpeg", "png", "gif", "bmp", "heic", "tif", "tiff");
        public static bool IsVideoFile(string file_type) => IsType(file_type, "mp4", "mov", "avi", "wmv", "mkv", "3gp", "m4v");
        public static bool IsPdfFile(string file_type) => IsType(file_type, "pdf");
        public static bool IsMSDocFile(string file_type) => IsType(file_type, "doc", "docx", "xls", "xlsx", "ppt", "pptx");
        public static bool IsAiFile(string file_type) => IsType(file_type, "ai");
        public static bool IsSvgFile(string file_type) => IsType(file_type, "svg");
        public static bool IsWebpFile(string file_type) => IsType(file_type, "webp");
        public static bool IsNote(string file_type) => IsType(file_type, "note");

        /// <summary>Login names: letters, digits and . _ - @, 3 to 50 of them.</summary>
        public static bool ValidateLoginNameFormat(string login_name) =>
            !string.IsNullOrEmpty(login_name) && Regex.IsMatch(login_name, @"^[A-Za-z0-9._@-]{3,50}$");

        /// <summary>At least 8 characters: the one rule its message (ErrorMsg_PasswordMinLength) names.</summary>
        public static bool ValidateLoginPasswordStrength(string password) =>
            !string.IsNullOrEmpty(password) && password.Length >= 8;

        public static bool ValidateEmailFormat(string email) =>
            !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>
        /// Tells the user what went wrong: the app's own "#ChatPointX_Exception#…#" errors in their
        /// words, anything else as a system error.
        /// </summary>
        public static async void HandleCommonException(Exception ex, IPageDialogService pageDialogService)
        {
            var message = ex.Message.Contains("#No_Internet_Connection#") ? AppResources.ErrorMsg_FailedToConnectToChatPoint : AppResources.ErrorMsg_SystemError;
            if (pageDialogService != null)
            {
                await pageDialogService.DisplayAlertAsync(AppResources.Error, message, AppResources.OK);
            }
        }

        /// <summary>
        /// Signs an account out on this phone (the current one when no key is given): its token is
        /// dropped from the settings and the account directory, which keeps the account to sign in
        /// again. Signing out the current account starts the app over on the account directory.
        /// </summary>
        public static async void Logout(INavigationService navigationService, string account_key = "", bool animated = true)
        {
            var key = string.IsNullOrEmpty(account_key) ? GetAccountKey() : account_key;
            var directory = Settings.AccountDirectory;
            if (directory.ContainsKey(key))
            {
                directory[key]["Token"] = string.Empty;
                Settings.AccountDirectory = directory;
            }
            if (key != GetAccountKey()) return;
            Settings.Token = string.Empty;
            await navigationService.NavigateAsync(new Uri(directory.Count > 0 ? "/CustomNavigationPage/AccountDirectoryPage" : "/LoginPage", UriKind.Absolute), null, null, animated);
        }

        /// <summary>
        /// Copies a picked photo into the app's cache folder and gives that copy's path, or an empty
        /// string when nothing was picked.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> GetTempFilePathFromEssentialFileResult(FileResult file_result)
        {
            if (file_result == null) return string.Empty;
            var path = Path.Combine(FileSystem.CacheDirectory, file_result.FileName);
            using (var source = await file_result.OpenReadAsync())
            using (var target = File.Create(path))
            {
                await source.CopyToAsync(target);
            }
            return path;
        }

        /// <summary>Tells the user that the phone has no room for a file.</summary>
        public static void HandleNotEnoughSpaceError(string file_name) =>
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                AppResources.Error, string.Format(AppResources.ErrorMsg_NotEnoughSpace, file_name), AppResources.OK));

        /// <summary>Tells the user that a file is over the company's upload size limit, given in MB.</summary>
        public static void HandleMaxUploadLimitError(string file_name, int max_file_size_mb) =>
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                AppResources.Error, string.Format(AppResources.ErrorMsg_MaxUploadLimit, file_name, max_file_size_mb), AppResources.OK));

        /// <summary>The chat text templates of the user, as the chat last read them.</summary>
        public static System.Collections.ObjectModel.ObservableCollection<Models.ChatTextTemplate> Chat_Text_Template_List = new System.Collections.ObjectModel.ObservableCollection<Models.ChatTextTemplate>();
        /// <summary>The drafts of each chat (by account key, then the chat's document id), kept while the chat is closed.</summary>
        public static Dictionary<string, Dictionary<long, System.Collections.ObjectModel.ObservableCollection<Models.OutgoingMessage>>> ChatRoom_Outgoing_Messages = new Dictionary<string, Dictionary<long, System.Collections.ObjectModel.ObservableCollection<Models.OutgoingMessage>>>();
        /// <summary>The messages being sent of each chat (by account key, then the chat's document id), shown as its "Sending" group.</summary>
        public static Dictionary<string, Dictionary<long, Models.ChatRoomMessageGroup>> ChatRoom_Uploading_Groups = new Dictionary<string, Dictionary<long, Models.ChatRoomMessageGroup>>();
        /// <summary>The folder of the copies of files picked for sending, until they are sent.</summary>
        public static string upload_tmp_folder = Path.Combine(Path.GetTempPath(), "upload_tmp");
        public const int RequiredDomainLevel_VideoConference = 1;

        public static string GetUploadTempFolderForAndroid() => Directory.CreateDirectory(Path.Combine(upload_tmp_folder, DateTime.Now.Ticks.ToString())).FullName;
        public static string GetUploadTempFolderForIOS() => GetUploadTempFolderForAndroid();

        /// <summary>The web addresses in a text, in order.</summary>
        public static List<string> ParseHyperlinks(string text) =>
            System.Text.RegularExpressions.Regex.Matches(text ?? string.Empty, @"(https?://|www\.)[^\s]+").Select(m => m.Value).ToList();

        /// <summary>A message with only a file, as a reply or a preview shows it: the file's type and name after the text.</summary>
        public static string GetDecoratedReplytoMessageWithCommentFile(string file_type, string file_name, string message) =>
            ((message ?? string.Empty) + " [" + (IsImageFile(file_type) ? AppResources.Photo : IsVideoFile(file_type) ? AppResources.Video : AppResources.Document) + ": " + file_name + "]").Trim();

        /// <summary>
        /// The user's level in a group, to compare with its write policy (0 all users, 1 internal
        /// users, 2 the owner and administrators, 3 the owner): the owner 3, an administrator 2,
        /// an internal user with write rights 1, an external one 0, no write rights -1.
        /// </summary>
        public static int GetMyAccountLevel(bool is_owner, bool is_admin, bool is_read_write_allowed) =>
            is_owner ? GroupWritePolicyLevel_BusinessOwner : is_admin ? GroupWritePolicyLevel_BusinessOwnerAndAdministrator : !is_read_write_allowed ? -1 : Settings.IsExternal ? GroupWritePolicyLevel_AllUsers : GroupWritePolicyLevel_InternalUsers;
    }
}
