using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// The side menu of the app's shell: the company accounts saved on this phone, each with the
    /// number of messages not read yet in its recent conversations. Tapping a signed-in account
    /// makes it the current one and opens its tabs; a signed-out one opens the login page filled
    /// in with it.
    /// </summary>
    public class CustomMasterDetailPageViewModel : BindableBase, INavigatedAware
    {
        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        IShareLoginService _shareLoginService;

        public ObservableCollection<Account> Items { get; } = new ObservableCollection<Account>();

        public DelegateCommand<Account> ItemTappedCommand { get; set; }
        public DelegateCommand SignInAccountCommand { get; set; }

        private bool _canNavigate = true;
        public bool CanNavigate { get => _canNavigate; set => SetProperty(ref _canNavigate, value); }

        public CustomMasterDetailPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IShareLoginService shareLoginService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _shareLoginService = shareLoginService;

            ItemTappedCommand = new DelegateCommand<Account>(OpenAccount);
            SignInAccountCommand = new DelegateCommand(SignInAccount);
        }

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters) { }

        void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;
            GetAccountRecentMessages(null);
        }

        /// <summary>
        /// Reads the saved accounts again, then each signed-in account's recent conversations with
        /// its own credentials, and shows the sum of their unread messages. App.OnResume asks for
        /// this through MessagingCenter.
        /// </summary>
        public async void GetAccountRecentMessages(App sender)
        {
            string current = Settings.Token != "" ? Common.GetAccountKey() : string.Empty;
            Items.Clear();
            foreach (var x in Settings.AccountDirectory.OrderByDescending(x => x.Value.ContainsKey("LastAccessTime") ? Convert.ToInt64(x.Value["LastAccessTime"]) : 0L))
            {
                Items.Add(new Account
                {
                    Key = x.Key,
                    CompanyCode = Convert.ToString(x.Value["CompanyCode"]),
                    CompanyName = Convert.ToString(x.Value["CompanyName"]),
                    LoginName = Convert.ToString(x.Value["LoginName"]),
                    UserName = Convert.ToString(x.Value["UserName"]),
                    IsSignedIn = !string.IsNullOrEmpty(Convert.ToString(x.Value["Token"])),
                    IsCurrent = x.Key == current,
                });
            }

            foreach (var account in Items.Where(a => a.IsSignedIn).ToList())
            {
                try
                {
                    // Only the account in use counts as an active user; the others are read in
                    // the background.
                    var api_service = new ValnoDorAPIService(false, account.Key);
                    string res = (string)await api_service.GetRecentChatMessageList(account.IsCurrent, account.Key);
                    if (res == null)
                    {
                        continue;
                    }
                    var data = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(res);
                    account.UnreadNum = data["Result"]["Table"].Sum(d => new RecentMessage(d).UnreadNum);
                }
                catch (Exception)
                {
                    // One account that cannot be reached leaves its count as it was.
                }
            }
        }

        /// <summary>
        /// After a sign-in (also a silent one of a saved account), the account's login goes to the
        /// shared login data, and the menu shows it.
        /// </summary>
        public void SyncShareDataLogin(string account_key)
        {
            var directory = Settings.AccountDirectory;
            if (directory.ContainsKey(account_key))
            {
                _shareLoginService.SaveAccountToShareLoginData(directory[account_key].ToDictionary(kv => kv.Key, kv => Convert.ToString((object)kv.Value)));
            }
            // A silent sign-in may come from a background request.
            Device.BeginInvokeOnMainThread(() => GetAccountRecentMessages(null));
        }

        private async void SignInAccount()
        {
            if (!CanNavigate) return;

            CanNavigate = false;
            await _navigationService.NavigateAsync("CustomNavigationPage/LoginPage");
            CanNavigate = true;
        }

        private async void OpenAccount(Account account)
        {
            if (!CanNavigate || account == null) return;

            CanNavigate = false;
            try
            {
                await Common.OpenAccount(_navigationService, account, "CustomNavigationPage/LoginPage");
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }
}
