/*
 * Sets up the Prism application: on start it picks and stores the UI culture, applies the theme,
 * routes to a first page from the stored login and role, and hooks push-notification taps once.
 * Settings holds the state every path reads: the token, role flags, language code and account
 * directory, which ReverseInitUserAccountDirectory backfills before routing. App links whose host
 * ends in messenger.example are parsed into registration or password-reset pages, and other
 * actions go to the system launcher. RegisterTypes binds each page name used in the navigation
 * URIs to its view model, and OnResume broadcasts a message asking subscribers to refresh recent
 * messages.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using ChatPointX.Helpers;
using ChatPointX.ViewModels;
using ChatPointX.Views;
using ChatPointX.i18n;
using Plugin.PushNotification;
using Prism;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Unity;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.Multilingual;

[assembly: ExportFont("FontAwesome5Free-Solid.otf", Alias = "FAS")]
[assembly: ExportFont("FontAwesome5Free-Regular.otf", Alias = "FAR")]
namespace ChatPointX
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// The optional initializer is handed to PrismApplication so a platform project can add its
        /// own registrations; leaving it null is allowed by the default.
        /// </summary>
        public App(IPlatformInitializer initializer = null) : base(initializer) { }

        /// <summary>
        /// Picks the start page from stored state: a non-empty token counts as logged in, so the
        /// directory is backfilled and the user lands on a tabbed page; otherwise a non-empty
        /// account directory leads to AccountDirectoryPage and an empty one to LoginPage. uri_kind
        /// applies to all four URIs, and the absolute default makes Prism replace the whole
        /// navigation stack.
        /// </summary>
        public void NavigateToFirstPage(UriKind uri_kind = UriKind.Absolute)
        {
            if (Settings.Token != "")
            {
                // Runs before the role checks so the current session gets a directory entry if it
                // has none yet.
                ReverseInitUserAccountDirectory();

                // Owner or admin is tested before the external flag, so a user marked both admin
                // and external lands on CustomTabbedPage, not ExternalUserTabbedPage.
                if ((Settings.IsOwner) || (Settings.IsAdmin))
                {
                    // selectedTab is a Prism query parameter naming the tab shown first, here
                    // RecentMessages.
                    NavigationService.NavigateAsync(new Uri("/CustomMasterDetailPage/CustomNavigationPage/CustomTabbedPage?selectedTab=RecentMessages", uri_kind));
                    return;
                }
                if (Settings.IsExternal)
                {
                    NavigationService.NavigateAsync(new Uri("/CustomMasterDetailPage/CustomNavigationPage/ExternalUserTabbedPage?selectedTab=RecentMessages", uri_kind));
                    return;
                }

                // A logged-in user who is neither owner, admin nor external also gets
                // CustomTabbedPage.
                NavigationService.NavigateAsync(new Uri("/CustomMasterDetailPage/CustomNavigationPage/CustomTabbedPage?selectedTab=RecentMessages", uri_kind));
                return;
            }

            if (Settings.AccountDirectory.Count > 0)
            {
                // Not logged in but with saved accounts: the directory page comes inside a
                // navigation page, without the master-detail shell.
                NavigationService.NavigateAsync(new Uri("/CustomNavigationPage/AccountDirectoryPage", uri_kind));
                return;
            }

            NavigationService.NavigateAsync(new Uri("/LoginPage", uri_kind));
        }

        /// <summary>
        /// Order matters here: the culture is set before InitializeComponent and before navigation
        /// creates any page, and the theme is applied before NavigateToFirstPage builds the first
        /// page.
        /// </summary>
        protected override void OnInitialized()
        {
            // 加入App Center的File未處理例外事件
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Initialize VSTS AppCenter
            AppCenter.Start("android={android-app-secret};" + "ios={ios-app-secret};", typeof(Analytics), typeof(Crashes));

            #region 語系初始化判斷

            // Settings.Language holds a numeric code as a string; once set, it is an index into
            // Common.GetLanguageList. The first launch writes a code in the else branch, so later
            // launches take this branch. Convert.ToInt32 throws on a non-numeric value, and the
            // index throws when the code is past the list's end.
            if (Settings.Language != "")
            {
                // 顯示語系選單
                List<string> languageList = Common.GetLanguageList();

                // 轉換文字為代碼，方便語系轉換
                int LanguageID = Convert.ToInt32(Settings.Language);

                // 初始化語系
                CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo(languageList[LanguageID]);
                i18n.AppResources.Culture = CrossMultilingual.Current.CurrentCultureInfo;
            }
            else
            {
                // 透過判斷作業系統取得第一次開啟時設備語系
                CultureInfo ci = CrossMultilingual.Current.DeviceCultureInfo;
                // First launch: the device culture is matched by prefix in the order ja, ko, fr,
                // zh, storing code 3, 4, 5, then 2 or 1, and 0 for anything else. Example: a
                // device culture of fr-CA starts with fr, so code 5 and culture fr are stored.
                if (ci.Name.StartsWith("ja"))
                {
                    Settings.Language = "3";
                    CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo("ja");
                }
                else
                {
                    if (ci.Name.StartsWith("ko"))
                    {
                        Settings.Language = "4";
                        CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo("ko");
                    }
                    else
                    {
                        if (ci.Name.StartsWith("fr"))
                        {
                            Settings.Language = "5";
                            CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo("fr");
                        }
                        else
                        {
                            if (ci.Name.StartsWith("zh"))
                            {
                                // Names starting with zh-Hans, plus zh-CN and zh-SG, count as
                                // simplified Chinese. Every other zh name, such as zh-TW, zh-HK or
                                // zh-Hant, gets code 1.
                                if ((ci.Name.StartsWith("zh-Hans")) || (ci.Name == "zh-CN") || (ci.Name == "zh-SG"))
                                {
                                    // Example: zh-Hans-CN matches the zh-Hans prefix, so code 2
                                    // and culture zh-Hans are stored.
                                    Settings.Language = "2";
                                    CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo("zh-Hans");
                                }
                                else
                                {
                                    Settings.Language = "1";
                                    CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo("zh-Hant");
                                }
                            }
                            else
                            {
                                // Every culture not matched above, such as de-DE or es-ES, stores
                                // code 0 and falls back to English.
                                Settings.Language = "0";
                                CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo("en");
                            }
                        }
                    }
                }

                // 開啟系統預設語系設定
                i18n.AppResources.Culture = CrossMultilingual.Current.CurrentCultureInfo;
            }

            #endregion

            // Runs after AppResources.Culture is set, so localized strings read while loading the
            // XAML use the chosen culture.
            InitializeComponent();

            // 初始化佈景主題
            Common.SetTheme(Settings.Theme);

            // 重構返回登入頁面方式(2020-09-11)
            NavigateToFirstPage();


            #region 點選通知訊息開啟頁面路由
            // The flag lives on Common rather than on this instance, so if OnInitialized runs
            // again in the same process the tap handler is not attached a second time, which would
            // navigate twice per tap.
            if (Common.IsOpenPushNotificationEventHandlerInit == false)
            {
                // 點選推播訊息進入開啟相關聯頁面
                CrossPushNotification.Current.OnNotificationOpened += (s, p) =>
                {
                    // Taps on notifications without data are ignored. The handler reads Settings
                    // at tap time, not when it was attached, so it follows whatever login state
                    // exists when the user taps.
                    if (p.Data.Count > 0)
                    {
                        // Navigation goes through the App that is current when the tap arrives,
                        // not through the instance that attached the handler.
                        App app = (App)Application.Current;
                        Dictionary<string, Dictionary<string, object>> AccountDirectory = Settings.AccountDirectory;

                        // 未登入
                        if (Settings.Token == "")
                        {
                            // 有可登入的帳號
                            if (AccountDirectory.Count > 0)
                            {
                                // Logged out: the same choice as NavigateToFirstPage, saved
                                // accounts first, otherwise the login page.
                                app.NavigationService.NavigateAsync(new Uri("/CustomNavigationPage/AccountDirectoryPage", UriKind.Absolute));
                            }
                            else // 無可登入的帳號
                            {
                                app.NavigationService.NavigateAsync(new Uri("/LoginPage", UriKind.Absolute));
                            }
                            return;
                        }

                        // 以登入
                        // 開啟已經登入的企業清單
                        if (AccountDirectory.Count > 1)
                        {
                            // Logged in with more than one saved account, the user picks an
                            // account on AccountDirectoryPage inside the master-detail shell; with
                            // one or none, routing follows the same role rules as
                            // NavigateToFirstPage.
                            app.NavigationService.NavigateAsync(new Uri("/CustomMasterDetailPage/CustomNavigationPage/AccountDirectoryPage", UriKind.Absolute));
                        }
                        else // 唯有一組 或 沒有已經登入的企業清單
                        {
                            if ((Settings.IsOwner) || (Settings.IsAdmin))
                            {
                                app.NavigationService.NavigateAsync(new Uri("/CustomMasterDetailPage/CustomNavigationPage/CustomTabbedPage?selectedTab=RecentMessages", UriKind.Absolute));
                            }
                            else if (Settings.IsExternal)
                            {
                                app.NavigationService.NavigateAsync(new Uri("/CustomMasterDetailPage/CustomNavigationPage/ExternalUserTabbedPage?selectedTab=RecentMessages", UriKind.Absolute));
                            }
                            else
                            {
                                app.NavigationService.NavigateAsync(new Uri("/CustomMasterDetailPage/CustomNavigationPage/CustomTabbedPage?selectedTab=RecentMessages", UriKind.Absolute));
                            }
                        }
                    }
                };
                // Set only after the subscription is added, so the guard above reflects an
                // attached handler.
                Common.IsOpenPushNotificationEventHandlerInit = true;
            }
            #endregion
        }

        /// <summary>
        /// Only hosts ending in messenger.example, compared case-insensitively, are handled; other
        /// links do nothing. The action is the first path segment, or the second when the first is
        /// ext. Example: for /ext/pub-user-reg/acme/k1 the Segments array is /, ext/,
        /// pub-user-reg/, acme/, k1, so actionName becomes pub-user-reg.
        /// </summary>
        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            if (uri.Host.EndsWith("messenger.example", StringComparison.OrdinalIgnoreCase))
            {
                string actionName = string.Empty;
                if (uri.Segments != null)
                {
                    if (uri.Segments.Length >= 2)
                    {
                        // Segments keep their trailing slash, hence the Replace before comparing.
                        actionName = uri.Segments[1].Replace("/", "").ToLower();
                        if (actionName == "ext")
                        {
                            // With /ext and nothing after it, actionName stays ext and falls to
                            // the default case, which opens the link in the launcher.
                            if (uri.Segments.Length >= 3)
                            {
                                actionName = uri.Segments[2].Replace("/", "").ToLower();
                            }
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(actionName))
                {
                    string domain = string.Empty;

                    switch (actionName)
                    {
                        case "pub-user-reg":
                            // 處理開啟企業公開註冊線
                            string key = string.Empty;
                            // The segment count tells the two forms apart: four segments means
                            // /pub-user-reg/domain/key, five means /ext/pub-user-reg/domain/key.
                            // Any other count leaves key empty, so the switch breaks and nothing
                            // opens. The key is taken as the last segment as given, without the
                            // Replace used on the domain.
                            if (uri.Segments.Length == 4)
                            {
                                domain = uri.Segments[2].Replace("/", "");
                                key = uri.Segments[3];
                            }
                            else if (uri.Segments.Length == 5)
                            {
                                domain = uri.Segments[3].Replace("/", "");
                                key = uri.Segments[4];
                            }
                            if (!string.IsNullOrEmpty(key))
                            {
                                // Navigation is posted to the main thread; the relative URI with
                                // modal navigation set to true pushes the page modally over
                                // whatever is showing instead of resetting the stack, with Domain
                                // and Key passed as navigation parameters.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    NavigationParameters np = new NavigationParameters();
                                    np.Add("Domain", domain);
                                    np.Add("Key", key);
                                    await NavigationService.NavigateAsync(new Uri("CustomNavigationPage/PublicUserRegistrationPage", UriKind.Relative), np, true, true);
                                });
                                // Returns right after posting, so the posted navigation runs
                                // later, after this method has ended.
                                return;
                            }
                            break;

                        case "password-reset":
                            // 處理開啟密碼重設連結
                            string token = string.Empty;
                            // Only four segments are accepted, that is /ext/password-reset/domain;
                            // the plain /password-reset/domain form has three segments and leaves
                            // token empty. The token is the whole query minus its leading question
                            // mark: for ?abc the token is abc, and a bare question mark gives
                            // empty, so nothing opens.
                            if (uri.Segments.Length == 4)
                            {
                                domain = uri.Segments[3].Replace("/", "");
                                // 取得?後的參數
                                token = uri.Query.Length > 1 ? uri.Query.Substring(1) : string.Empty;
                            }
                            if (!string.IsNullOrEmpty(token))
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    NavigationParameters np = new NavigationParameters();
                                    np.Add("Domain", domain);
                                    np.Add("Token", token);
                                    await NavigationService.NavigateAsync(new Uri("CustomNavigationPage/PasswordResetPage", UriKind.Relative), np, true, true);
                                });
                                return;
                            }
                            break;

                        default:
                            // Any other action under this host is handed to the operating system,
                            // which opens the URI in whatever handles it, such as a browser. The
                            // returned task is not awaited.
                            Launcher.OpenAsync(uri);
                            break;
                    }
                }
            }
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Registers each page for Prism navigation under its type name, most paired with a
            // view model; every segment used in this class's navigation URIs, like
            // CustomMasterDetailPage or AccountDirectoryPage, must be registered here for that
            // navigation to resolve.
            containerRegistry.RegisterForNavigation<NavigationPage>();

            containerRegistry.RegisterForNavigation<CustomTabbedPage, CustomTabbedPageViewModel>();
            containerRegistry.RegisterForNavigation<CustomMasterDetailPage, CustomMasterDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<CustomNavigationPage>();

            containerRegistry.RegisterForNavigation<ExternalUserTabbedPage, ExternalUserTabbedPageViewModel>();

            containerRegistry.RegisterForNavigation<AccountDirectoryPage, AccountDirectoryPageViewModel>();
            containerRegistry.RegisterForNavigation<LoginPage, LoginPageViewModel>();
            containerRegistry.RegisterForNavigation<PasswordRecoveryPage, PasswordRecoveryPageViewModel>();
            containerRegistry.RegisterForNavigation<PasswordResetPage, PasswordResetPageViewModel>();
            containerRegistry.RegisterForNavigation<PublicUserRegistrationPage, PublicUserRegistrationPageViewModel>();

            containerRegistry.RegisterForNavigation<HomePage, HomePageViewModel>();
            containerRegistry.RegisterForNavigation<RequestDeviceAuthorizationPage, RequestDeviceAuthorizationPageViewModel>();
            containerRegistry.RegisterForNavigation<UpgradeNotificationPage, UpgradeNotificationPageViewModel>();

            containerRegistry.RegisterForNavigation<RecentMessages, RecentMessagesViewModel>();
            containerRegistry.RegisterForNavigation<MyGroups, MyGroupsViewModel>();
            containerRegistry.RegisterForNavigation<AllGroups, AllGroupsViewModel>();
            containerRegistry.RegisterForNavigation<Contacts, ContactsViewModel>();

            containerRegistry.RegisterForNavigation<AddContactPage, AddContactPageViewModel>();
            containerRegistry.RegisterForNavigation<AddChatGroupPage, AddChatGroupPageViewModel>();

            containerRegistry.RegisterForNavigation<GroupMainPage, GroupMainPageViewModel>();
            containerRegistry.RegisterForNavigation<GroupDetailPage, GroupDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<GroupRecycleBinPage, GroupRecycleBinPageViewModel>();

            containerRegistry.RegisterForNavigation<ConferenceManagementPage, ConferenceManagementPageViewModel>();

            containerRegistry.RegisterForNavigation<UserDetailPage, UserDetailPageViewModel>();

            containerRegistry.RegisterForNavigation<FileDetailPage, FileDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<FileKeyPage, FileKeyPageViewModel>();
            containerRegistry.RegisterForNavigation<FileVersionPage, FileVersionPageViewModel>();
            containerRegistry.RegisterForNavigation<PhotoAnalysisPage, PhotoAnalysisPageViewModel>();

            containerRegistry.RegisterForNavigation<NotePage, NotePageViewModel>();
            containerRegistry.RegisterForNavigation<KeywordsMatrixPage, KeywordsMatrixPageViewModel>();
            containerRegistry.RegisterForNavigation<KeywordsMatrixHistoryPage, KeywordsMatrixHistoryPageViewModel>();
            containerRegistry.RegisterForNavigation<KeywordsMatrixMathExpressionPage, KeywordsMatrixMathExpressionPageViewModel>();
            containerRegistry.RegisterForNavigation<KeywordsMatrixRelationPage, KeywordsMatrixRelationPageViewModel>();

            containerRegistry.RegisterForNavigation<ChatRoomPro, ChatRoomProViewModel>();
            containerRegistry.RegisterForNavigation<ChatRoomProOutgoingMessageList, ChatRoomProOutgoingMessageListViewModel>();
            containerRegistry.RegisterForNavigation<ChatRoomProChatTextTemplateList, ChatRoomProChatTextTemplateListViewModel>();
            containerRegistry.RegisterForNavigation<ChatRoomProMessageDetailPage, ChatRoomProMessageDetailPageViewModel>();

            containerRegistry.RegisterForNavigation<SettingsPage, SettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<AccountPage, AccountPageViewModel>();
            containerRegistry.RegisterForNavigation<VersionPage, VersionPageViewModel>();
            containerRegistry.RegisterForNavigation<DomainPage, DomainPageViewModel>();
            containerRegistry.RegisterForNavigation<StatisticsPage, StatisticsPageViewModel>();

            containerRegistry.RegisterForNavigation<SearchTabbedPage, SearchTabbedPageViewModel>();
            containerRegistry.RegisterForNavigation<SearchDocumentPage, SearchDocumentPageViewModel>();
            containerRegistry.RegisterForNavigation<SearchMessagePage, SearchMessagePageViewModel>();
            containerRegistry.RegisterForNavigation<SearchLinkPage, SearchLinkPageViewModel>();
            containerRegistry.RegisterForNavigation<SearchPhotoPage, SearchPhotoPageViewModel>();

            containerRegistry.RegisterForNavigation<SearchDocumentResultPage, SearchDocumentResultPageViewModel>();
            containerRegistry.RegisterForNavigation<SearchMessageResultPage, SearchMessageResultPageViewModel>();
            containerRegistry.RegisterForNavigation<SearchLinkResultPage, SearchLinkResultPageViewModel>();
            containerRegistry.RegisterForNavigation<SearchPhotoResultPage, SearchPhotoResultPageViewModel>();

            containerRegistry.RegisterForNavigation<GroupContactSelectionPage, GroupContactSelectionPageViewModel>();
            containerRegistry.RegisterForNavigation<DocumentSelectionPage, DocumentSelectionPageViewModel>();
            containerRegistry.RegisterForNavigation<UserSelectionPage, UserSelectionPageViewModel>();
            containerRegistry.RegisterForNavigation<DomainSelectionPage, DomainSelectionPageViewModel>();
            
            containerRegistry.RegisterForNavigation<AdminUserDevicePage, AdminUserDevicePageViewModel>();
            containerRegistry.RegisterForNavigation<AdminUserListPage, AdminUserListPageViewModel>();
            containerRegistry.RegisterForNavigation<AdminUserPublicRegistrationPage, AdminUserPublicRegistrationPageViewModel>();
            containerRegistry.RegisterForNavigation<AdminUserDetailPage, AdminUserDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<AdminUserGroupPage, AdminUserGroupPageViewModel>();
            containerRegistry.RegisterForNavigation<AdminSearchKeyPage, AdminSearchKeyPageViewModel>();
            containerRegistry.RegisterForNavigation<AdminSearchKeyDetailPage, AdminSearchKeyDetailPageViewModel>();

        }
        /// <summary>
        /// Adds the current session to Settings.AccountDirectory when the token, user ID, login
        /// name and company code are all non-blank and no entry exists under Common.GetAccountKey.
        /// An existing entry under that key is kept as it is, not refreshed.
        /// </summary>
        private void ReverseInitUserAccountDirectory()
        {
            // 登入成功時建立可登入帳號資訊目錄--僅主域資料可進行局部轉換

            // 對於有登入過App，但資料都沒有更新到ChatPointX.Helpers.Settings.AccountDirectory的使用要補資料。

            if (!string.IsNullOrWhiteSpace(Settings.Token) &&
                !string.IsNullOrWhiteSpace(Settings.UserID) &&
                !string.IsNullOrWhiteSpace(Settings.LoginName) &&
                !string.IsNullOrWhiteSpace(Settings.CompanyCode))
            {
                Dictionary<string, Dictionary<string, object>> AccountDirectory = Settings.AccountDirectory;
                string accountKey = Common.GetAccountKey();
                if (!AccountDirectory.ContainsKey(accountKey))
                {
                    // One entry holds a snapshot of the current session's settings, one key per
                    // value, including the role flags and the token.
                    Dictionary<string, object> AccountInfo = new Dictionary<string, object>();
                    AccountInfo["CompanyHost"] = Settings.CompanyHost;
                    AccountInfo["UserID"] = Settings.UserID;
                    AccountInfo["LoginName"] = Settings.LoginName;
                    AccountInfo["Password"] = Settings.Password;
                    AccountInfo["CompanyCode"] = Settings.CompanyCode;
                    AccountInfo["UserName"] = Settings.UserName;
                    AccountInfo["CompanyName"] = Settings.CompanyName;
                    AccountInfo["PlanCode"] = Settings.PlanCode;
                    AccountInfo["IconFileName"] = Settings.IconFileName;
                    AccountInfo["IsOwner"] = Settings.IsOwner;
                    AccountInfo["IsAdmin"] = Settings.IsAdmin;
                    AccountInfo["IsExternal"] = Settings.IsExternal;
                    AccountInfo["AllowCreateCpGroup"] = Settings.AllowCreateCpGroup;
                    AccountInfo["AllowInviteCpContact"] = Settings.AllowInviteCpContact;
                    AccountInfo["AllowAdminCpUser"] = Settings.AllowAdminCpUser;
                    AccountInfo["AllowAdminCpSearchKey"] = Settings.AllowAdminCpSearchKey;
                    AccountInfo["AllowAdminCpDevice"] = Settings.AllowAdminCpDevice;
                    AccountInfo["UploadFilesizeLimit"] = Settings.UploadFilesizeLimit;
                    AccountInfo["Token"] = Settings.Token;

                    AccountDirectory.Add(accountKey, AccountInfo);

                    // The dictionary is assigned back to Settings.AccountDirectory so the added
                    // entry is stored through that setter, not only in the local reference.
                    Settings.AccountDirectory = AccountDirectory;
                }
            }
        }
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        /// <summary>
        /// MessagingCenter delivers this with the App as sender, so subscribers must subscribe with
        /// App as the sender type to receive it.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // 重連心跳
            MessagingCenter.Send(this, "GetAccountRecentMessages");
        }
        protected override void OnSleep()
        {
            base.OnSleep();
        }
    }
}
