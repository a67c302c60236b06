/*
 * Backs the settings page: it shows localized titles and menu items, switches language and theme,
 * and handles the account and application-info menus, including logout and cache clearing. The
 * constructor reads the saved language index and theme key from Settings and fills the bound
 * collections. The language and theme commands write their choice back to Settings. A language
 * change also republishes every localized string and rebuilds the theme list. Menu taps are
 * matched against the current localized resource text. A shared CanNavigate flag blocks repeated
 * taps until the action ends or the page is navigated to again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

using Android.App;
using FFImageLoading;
using MonkeyCache.SQLite;
using Plugin.Multilingual;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// Prism calls the INavigatedAware members on navigation, and IActiveAware lets the tab host
    /// set IsActive.
    /// </summary>
    public class SettingsPageViewModel : BindableBase, INavigatedAware, IActiveAware
    {
        #region >>> Private & Protected Variables <<<                                
        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        IShareLoginService _shareLoginService;
        IEventAggregator _eventAggregator;

        protected ValnoDorAPIService api_service;

        private bool _isActive;
        private string _title;
        private string _language_title;
        private string _theme_title;
        private string _account_detail_title;
        private string _application_info_title;
        private int _languageSelectedIndex;
        private KeyValueItem _themeSelectedItem;
        /// <summary>
        /// Starts true so the first tap is accepted; each tap handler sets it false while its
        /// action runs.
        /// </summary>
        private bool _canNavigate = true;
        private bool _isClearingCache;
        private string _cacheClearingMessage = string.Empty;
        #endregion
        #region >>> Public Variables <<<                
        public event EventHandler IsActiveChanged;
        public DelegateCommand SelectedLanguageChanged { get; set; }
        public DelegateCommand SelectedThemeChanged { get; set; }
        public DelegateCommand<string> AccountDetailsItemTappedCommand { get; set; }
        public DelegateCommand<string> ApplicationInformationItemTappedCommand { get; set; }

        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }
        public bool IsActive
        {
            get { return _isActive; }
            // Prism's SetProperty runs the callback only when the value actually changes, so
            // IsActiveChanged fires once per real switch.
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }
        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        public string LanguageTitle
        {
            get { return _language_title; }
            set { SetProperty(ref _language_title, value); }
        }
        public string ThemeTitle
        {
            get { return _theme_title; }
            set { SetProperty(ref _theme_title, value); }
        }
        public string AccountDetailTitle
        {
            get { return _account_detail_title; }
            set { SetProperty(ref _account_detail_title, value); }
        }
        public string ApplicationInfoTitle
        {
            get { return _application_info_title; }
            set { SetProperty(ref _application_info_title, value); }
        }
        public string CacheClearingMessage
        {
            get { return _cacheClearingMessage; }
            set { SetProperty(ref _cacheClearingMessage, value); }
        }
        /// <summary>
        /// These hold localized display strings, and the tap handlers compare the tapped string
        /// with the same resource values to decide what to do.
        /// </summary>
        public ObservableCollection<string> AccountDetailItems { get; set; }
        public ObservableCollection<string> ApplicationInfoItems { get; set; }
        public ObservableCollection<KeyValueItem> ThemeList { get; set; }
        /// <summary>
        /// Position in Common.GetLanguageList(); it is also saved to Settings.Language as a decimal
        /// string.
        /// </summary>
        public int LanguageSelectedIndex
        {
            get { return _languageSelectedIndex; }
            set { SetProperty(ref _languageSelectedIndex, value); }
        }
        public KeyValueItem ThemeSelectedItem
        {
            get { return _themeSelectedItem; }
            set { SetProperty(ref _themeSelectedItem, value); }
        }
        public bool IsClearingCache
        {
            get { return _isClearingCache; }
            set { SetProperty(ref _isClearingCache, value); }
        }
        #endregion
        #region >>> Constructor <<<                
        public SettingsPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IShareLoginService shareLoginService, IEventAggregator eventAggregator)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _shareLoginService = shareLoginService;
            _eventAggregator = eventAggregator;
            api_service = new ValnoDorAPIService(false);

            SelectedLanguageChanged = new DelegateCommand(ChangeLanguage);
            SelectedThemeChanged = new DelegateCommand(ChangeTheme);
            AccountDetailsItemTappedCommand = new DelegateCommand<string>(OnAccountDetailsItemTapped);
            ApplicationInformationItemTappedCommand = new DelegateCommand<string>(OnApplicationInformationItemTapped);

            // Settings.Language holds the index as text, for example "2" gives index 2; an empty
            // value falls back to the first language.
            if (Settings.Language != "")
            {
                LanguageSelectedIndex = Convert.ToInt32(Settings.Language);
            }
            else
            {
                LanguageSelectedIndex = 0;
            }

            Title = i18n.AppResources.Settings;
            LanguageTitle = i18n.AppResources.Language;
            ThemeTitle = i18n.AppResources.Theme;
            AccountDetailTitle = i18n.AppResources.AccountDetails;
            ApplicationInfoTitle = i18n.AppResources.ApplicationInfo;
            CacheClearingMessage = i18n.AppResources.CacheClearingInProgressMessage;

            AccountDetailItems = new ObservableCollection<string>();
            AccountDetailItems.Add(i18n.AppResources.Account);
            AccountDetailItems.Add(i18n.AppResources.Logout);

            ApplicationInfoItems = new ObservableCollection<string>();
            ApplicationInfoItems.Add(i18n.AppResources.Version);
            ApplicationInfoItems.Add(i18n.AppResources.HelpCenter);
            ApplicationInfoItems.Add(i18n.AppResources.ClearCache);

            // The collection must exist before InitThemeList, which clears and refills it.
            ThemeList = new ObservableCollection<KeyValueItem>();
            InitThemeList();
        }
        #endregion
        #region >>> Private & Protected Methods <<<                
        /// <summary>
        /// Theme keys "0", "1" and "2" equal their list positions, so the saved key doubles as an
        /// index: Settings.Theme "2" selects DarkTheme. An empty, "0" or negative value rewrites
        /// Settings.Theme to "0" and selects the gray theme.
        /// </summary>
        private void InitThemeList()
        {
            ThemeList.Clear();
            ThemeList.Add(new KeyValueItem("0", i18n.AppResources.GrayTheme));
            ThemeList.Add(new KeyValueItem("1", i18n.AppResources.LightTheme));
            ThemeList.Add(new KeyValueItem("2", i18n.AppResources.DarkTheme));

            if (Settings.Theme != "" && Convert.ToInt32(Settings.Theme) > 0)
            {
                ThemeSelectedItem = ThemeList[Convert.ToInt32(Settings.Theme)];
            }
            else
            {
                Settings.Theme = "0";
                ThemeSelectedItem = ThemeList[0];
            }
        }
        /// <summary>
        /// The culture is set before any resource is read again, so every string reassigned below
        /// comes out in the new language. Other listeners are notified through ChangeLanguageEvent.
        /// The language index is then written to the shared login data under the "language" key.
        /// </summary>
        private void ChangeLanguage()
        {
            List<string> languageList = Common.GetLanguageList();
            CrossMultilingual.Current.CurrentCultureInfo = new System.Globalization.CultureInfo(languageList[LanguageSelectedIndex]);
            i18n.AppResources.Culture = CrossMultilingual.Current.CurrentCultureInfo;
            Settings.Language = LanguageSelectedIndex.ToString();

            _eventAggregator.GetEvent<ChangeLanguageEvent>().Publish(true);

            Title = i18n.AppResources.Settings;
            LanguageTitle = i18n.AppResources.Language;
            ThemeTitle = i18n.AppResources.Theme;
            AccountDetailTitle = i18n.AppResources.AccountDetails;
            ApplicationInfoTitle = i18n.AppResources.ApplicationInfo;
            CacheClearingMessage = i18n.AppResources.CacheClearingInProgressMessage;

            AccountDetailItems.Clear();
            AccountDetailItems.Add(i18n.AppResources.Account);
            AccountDetailItems.Add(i18n.AppResources.Logout);

            ApplicationInfoItems.Clear();
            ApplicationInfoItems.Add(i18n.AppResources.Version);
            ApplicationInfoItems.Add(i18n.AppResources.HelpCenter);
            ApplicationInfoItems.Add(i18n.AppResources.ClearCache);

            // Rebuilds the theme names in the new language; ThemeSelectedItem becomes a new item
            // instance taken from the rebuilt list.
            InitThemeList();

            Dictionary<string, string> dict_data = new Dictionary<string, string>();
            dict_data["language"] = Settings.Language;
            _shareLoginService.WriteShareLoginData(dict_data);                    
        }
        /// <summary>
        /// Stores the key and applies it at once. When no item is selected, both the saved and the
        /// applied theme stay as they were.
        /// </summary>
        private void ChangeTheme()
        {
            if (ThemeSelectedItem != null)
            {
                Settings.Theme = ThemeSelectedItem.Key;
                Common.SetTheme(ThemeSelectedItem.Key);
            }
        }
        /// <summary>
        /// The string is compared with the current localized texts, so the match depends on the
        /// menu items having been rebuilt after the last language change.
        /// </summary>
        private async void OnAccountDetailsItemTapped(string s)
        {
            //*** Multi Clicking Issue                                    	
            if (CanNavigate)
            {
                CanNavigate = false;

                //*** Navigate
                if (s == i18n.AppResources.Account)
                {
                    // Arguments are no parameters, non-modal and animated. CanNavigate stays false
                    // here; OnNavigatedTo sets it back when this page is shown again.
                    await _navigationService.NavigateAsync(new Uri("AccountPage", UriKind.Relative), null, false, true);
                }
                else if (s == i18n.AppResources.Logout)
                {
                    var result = await _pageDialogService.DisplayAlertAsync(i18n.AppResources.Logout, i18n.AppResources.ConfirmMsg_Logout, i18n.AppResources.OK, i18n.AppResources.Cancel);
                    if (result)
                    {
                        string company_code = Settings.CompanyCode;
                        string login_name = Settings.LoginName;
                        // Logout runs first, and the shared login data is cleared after it.
                        Common.Logout(_navigationService, "", false);
                        _shareLoginService.ClearShareLoginData();
                        CanNavigate = true;
                    }
                    else
                    {
                        // A cancelled confirmation releases the guard without changing anything.
                        CanNavigate = true;
                    }
                }
                else
                {
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// Follows the same CanNavigate guard as the account menu. Only the Version entry leaves
        /// the flag false, relying on OnNavigatedTo to reset it.
        /// </summary>
        private async void OnApplicationInformationItemTapped(string s)
        {
            //*** Multi Clicking Issue                                
            if (CanNavigate)
            {
                CanNavigate = false;

                //*** Navigate
                if (s == i18n.AppResources.Version)
                {
                    await _navigationService.NavigateAsync(new Uri("VersionPage", UriKind.Relative), null, false, true);
                }
                else if (s == i18n.AppResources.HelpCenter)
                {
                    // OpenHelpCenter is async void and is not awaited, so the guard is released
                    // while the browser is still opening.
                    OpenHelpCenter();
                    CanNavigate = true;
                }
                else if (s == i18n.AppResources.ClearCache)
                {
                    var result = await _pageDialogService.DisplayAlertAsync(i18n.AppResources.ClearCache, i18n.AppResources.ConfirmMsg_ClearCache, i18n.AppResources.OK, i18n.AppResources.Cancel);
                    if (result)
                    {
                        // IsClearingCache is true for the whole await so the view can show
                        // CacheClearingMessage. ClearCache catches its own exceptions, so the flag
                        // is always turned off again.
                        IsClearingCache = true;
                        await ClearCache();
                        IsClearingCache = false;
                    }
                    CanNavigate = true;
                }
                else
                {
                    CanNavigate = true;
                }
            }
        }
        private async void OpenHelpCenter()
        {
            // Opens the help center URL in the system-preferred browser mode.
            await Browser.OpenAsync(Common.GetWebSiteHelpCenterURL(), BrowserLaunchMode.SystemPreferred);
        }
        /// <summary>
        /// Clears three stores in order: MonkeyCache entries, the FFImageLoading caches and the
        /// attachment folder on external storage. Any exception ends the sequence quietly, so the
        /// stores after the failing step are left untouched.
        /// </summary>
        private async Task ClearCache()
        {
            try
            {
                // This half-second wait comes before any store is touched, so the busy state set
                // by the caller lasts at least that long.
                await Task.Delay(500);

                // Clear Monkey Cache
                Barrel.ApplicationId = "ChatPoint";
                // MonkeyCache needs ApplicationId set before Barrel.Current is used; EmptyAll then
                // removes every entry in that barrel.
                Barrel.Current.EmptyAll();

                // Clear Image Cache
                await ImageService.Instance.InvalidateCacheAsync(FFImageLoading.Cache.CacheType.All);

                // Clear Attachment Caches
                string folderName = System.IO.Path.Combine(Application.Context.GetExternalFilesDir("").AbsolutePath, "ChatPoint/");
                // The folder is deleted recursively only if it exists, so a missing folder is not
                // an error.
                if (System.IO.Directory.Exists(folderName))
                {
                    System.IO.Directory.Delete(folderName, true);
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion
        #region >>> Event Handler <<<
        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
        }
        /// <summary>
        /// Re-arms the tap guard each time this page becomes current, including on return from
        /// AccountPage or VersionPage.
        /// </summary>
        void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;
        }
        #endregion
        ~SettingsPageViewModel()
        {
        }
    }
}
