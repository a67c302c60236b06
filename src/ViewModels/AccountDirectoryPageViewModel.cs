/*
 * Builds the list of saved accounts from Settings.AccountDirectory each time the page is navigated
 * to, keeps it whole in a private list, and shows a filtered copy in Items. The filter matches a
 * lowercased term against the company name, company code, user name and login name joined by
 * spaces; hiding the filter clears the term and refills Items with every account. CanNavigate
 * stops a second tap from starting another navigation while one is still running. Opening a row is
 * handed to Common.OpenAccount, with "LoginPage" passed along.
 */
using ChatPointX.Helpers;
using ChatPointX.Models;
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
    /// The company accounts saved on this phone, most recently used first. Tapping a signed-in
    /// account makes it the current one and opens its tabs; a signed-out one opens the login page
    /// filled in with its login name and company code.
    /// </summary>
    public class AccountDirectoryPageViewModel : BindableBase, INavigatedAware
    {
        INavigationService _navigationService;
        IPageDialogService _pageDialogService;

        /// <summary>
        /// The full sorted list; Items is rebuilt from it on each filter, so clearing the term
        /// brings back every row without reading the settings again.
        /// </summary>
        private List<Account> accounts = new List<Account>();

        public ObservableCollection<Account> Items { get; } = new ObservableCollection<Account>();

        public DelegateCommand<Account> ItemTappedCommand { get; set; }
        public DelegateCommand SignInAccountCommand { get; set; }
        public DelegateCommand<object> ShowFilterCommand { get; set; }
        public DelegateCommand<object> HideFilterCommand { get; set; }
        public DelegateCommand ApplyFilterCommand { get; set; }

        private bool _canNavigate = true;
        public bool CanNavigate { get => _canNavigate; set => SetProperty(ref _canNavigate, value); }

        private bool _isLoading;
        public bool IsLoading { get => _isLoading; set => SetProperty(ref _isLoading, value); }

        private bool _isRecordNotFound;
        public bool IsRecordNotFound { get => _isRecordNotFound; set => SetProperty(ref _isRecordNotFound, value); }

        private bool _showFilter;
        public bool ShowFilter { get => _showFilter; set => SetProperty(ref _showFilter, value); }

        private string _filterTerm = string.Empty;
        public string FilterTerm { get => _filterTerm; set => SetProperty(ref _filterTerm, value); }

        public AccountDirectoryPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;

            ItemTappedCommand = new DelegateCommand<Account>(OpenAccount);
            SignInAccountCommand = new DelegateCommand(SignInAccount);
            ShowFilterCommand = new DelegateCommand<object>(obj => ShowFilter = true);
            HideFilterCommand = new DelegateCommand<object>(obj =>
            {
                ShowFilter = false;
                FilterTerm = string.Empty;
                ApplyFilter();
            });
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);
        }

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters) { }

        void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            // SignInAccount leaves CanNavigate false after it navigates away, so coming back to
            // this page is what opens it to taps again.
            CanNavigate = true;
            IsLoading = true;
            // The current account's key is looked up only when Settings.Token is set; IsCurrent
            // below compares each saved key with this value.
            string current = Settings.Token != "" ? Common.GetAccountKey() : string.Empty;
            // Entries without LastAccessTime sort as 0, after any with a positive time; times 200,
            // 100 and a missing one give the order 200, 100, missing. IsSignedIn depends only on
            // whether the saved Token value is non-empty.
            accounts = Settings.AccountDirectory
                .OrderByDescending(x => x.Value.ContainsKey("LastAccessTime") ? Convert.ToInt64(x.Value["LastAccessTime"]) : 0L)
                .Select(x => new Account
                {
                    Key = x.Key,
                    CompanyCode = Convert.ToString(x.Value["CompanyCode"]),
                    CompanyName = Convert.ToString(x.Value["CompanyName"]),
                    LoginName = Convert.ToString(x.Value["LoginName"]),
                    UserName = Convert.ToString(x.Value["UserName"]),
                    IsSignedIn = !string.IsNullOrEmpty(Convert.ToString(x.Value["Token"])),
                    IsCurrent = x.Key == current,
                }).ToList();
            ApplyFilter();
            IsLoading = false;
        }

        private void ApplyFilter()
        {
            // A null term counts as empty and shows every account. Because the fields are joined
            // with spaces, a term can span two of them: " ACME A01 " becomes "acme a01" and
            // matches company name "Acme" followed by code "A01".
            string term = (FilterTerm ?? string.Empty).Trim().ToLower();
            Items.Clear();
            foreach (var account in accounts.Where(a => term == string.Empty ||
                (a.CompanyName + " " + a.CompanyCode + " " + a.UserName + " " + a.LoginName).ToLower().Contains(term)))
            {
                Items.Add(account);
            }
            // True both when nothing matches and when no accounts are saved.
            IsRecordNotFound = Items.Count == 0;
        }

        private async void SignInAccount()
        {
            if (CanNavigate)
            {
                // Not set back here; OnNavigatedTo restores it when this page is shown again.
                CanNavigate = false;
                await _navigationService.NavigateAsync("LoginPage");
            }
        }

        private async void OpenAccount(Account account)
        {
            // Ignores a null row and any tap made while another navigation is pending.
            if (!CanNavigate || account == null)
            {
                return;
            }
            CanNavigate = false;
            try
            {
                await Common.OpenAccount(_navigationService, account, "LoginPage");
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
            finally
            {
                // Taps are re-enabled whether opening succeeded or went to the exception handler.
                CanNavigate = true;
            }
        }
    }
}
