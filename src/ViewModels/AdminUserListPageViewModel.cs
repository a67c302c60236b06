/*
 * Backs an admin page that lists a domain's users, filters them, and deletes them after a typed
 * confirmation. Each time the page is shown, it fetches domain and license info, and it loads the
 * user list only after a domain row arrives, because the list pass reads the domain's disk quota
 * and writes its user counts. Raw rows from that load are kept so the filter can rebuild Items
 * locally without another call. Deleting is a three-step dialog: DeleteUser opens it,
 * CheckDeleteUserConfirmText enables the confirm button when the typed text matches, and
 * ConfirmDeleteUser calls the API and reloads. The navigation commands share CanNavigate, so only
 * one navigation starts until the page is shown again.
 */
using System;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Prism.Mvvm;
using System.Collections.Generic;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using ChatPointX.i18n;
using ChatPointX.Models;
using System.Linq;
using System.Collections.ObjectModel;
using Prism;
using Prism.Commands;
using Xamarin.Essentials;
using ChatPointX.Services;
using ChatPointX.Helpers;


namespace ChatPointX.ViewModels
{
    /// <summary>
    /// Prism calls the INavigatedAware hooks, which start the loading; IActiveAware lets a host set
    /// IsActive and listen to IsActiveChanged.
    /// </summary>
    public class AdminUserListPageViewModel : BindableBase, INavigatedAware, IActiveAware
    {
        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        /// <summary>
        /// Created in the constructor; each call returns JSON text or null, and this class treats a
        /// null response as a lost session and logs out.
        /// </summary>
        protected ValnoDorAPIService api_service;

        //Show Search bar
        private bool _showFilter = false;

        //Show not found
        private bool _isRecordNotFound = false;


        /// <summary>
        /// Raw rows from the last GetUserList, super users included; ApplyFilter builds new User
        /// objects from these on each pass, so filtering needs no server call. It is empty until
        /// the first load, so filtering before then yields no rows and sets IsRecordNotFound.
        /// </summary>
        private List<Dictionary<string, Object>> user_list = new List<Dictionary<string, object>>();
        private bool _isNavigatedTo;
        private bool _isActive;
        private bool _isLoading;
        private bool _isAdminUserPublicRegistrationVisible;
        /// <summary>
        /// Starts true; each navigation command sets it false before navigating, and OnNavigatedTo
        /// sets it true again, so repeated taps start only one navigation.
        /// </summary>
        private bool _canNavigate = true;

        private string _filter_term = string.Empty;
        /// <summary>
        /// Holds the type criteria that ApplyFilter checks; HideFilterBar resets it in place rather
        /// than replacing it.
        /// </summary>
        private AdminUserListTypeFilter _typeFilter = new AdminUserListTypeFilter();
        private bool _showDeleteUser = false;
        private bool _showDeleteUserConfirmButton = false;
        private string _deleteUserTitle = string.Empty;
        private string _deleteUserMessage = string.Empty;
        private string _deleteUserConfirmText = string.Empty;
        /// <summary>
        /// The user the delete dialog is about; DeleteUser sets it and confirm or cancel clears it
        /// to null, so CheckDeleteUserConfirmText relies on DeleteUser having run first.
        /// </summary>
        private User _deleteUserInstance;
        private Domain _domain;
        
        private ObservableCollection<User> _items;

        public event EventHandler IsActiveChanged;
        
        public DelegateCommand<object> ShowFilterCommand { get; set; }
        public DelegateCommand<object> HideFilterCommand { get; set; }
        public DelegateCommand ApplyFilterCommand { get; set; }
       
        public DelegateCommand<User> ItemTappedCommand { get; set; }
        public DelegateCommand<User> GoToUserDetailCommand { get; set; }

        public DelegateCommand<User> DeleteUserCommand { get; set; }
        public DelegateCommand AddUserCommand { get; set; }
        public DelegateCommand CheckDeleteUserConfirmTextCommand { get; set; }
        public DelegateCommand ConfirmDeleteUserCommand { get; set; }
        public DelegateCommand CancelDeleteUserCommand { get; set; }

        public DelegateCommand AdminUserPublicRegistrationCommand { get; set; }

        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        public bool IsNavigatedTo
        {
            get { return _isNavigatedTo; }
            set { SetProperty(ref _isNavigatedTo, value); }
        }

        public bool IsActive
        {
            get { return _isActive; }
            // The callback runs only when the value actually changes, so IsActiveChanged fires on
            // transitions, not on every assignment.
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }

        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }
        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        public bool IsAdminUserPublicRegistrationVisible
        {
            get { return _isAdminUserPublicRegistrationVisible; }
            set { SetProperty(ref _isAdminUserPublicRegistrationVisible, value); }
        }

        public bool ShowFilter
        {
            get { return _showFilter; }
            set { SetProperty(ref _showFilter, value); }
        }

        public string FilterTerm
        {
            get { return _filter_term; }
            set { SetProperty(ref _filter_term, value); }
        }

        public bool IsRecordNotFound
        {
            get { return _isRecordNotFound; }
            set { SetProperty(ref _isRecordNotFound, value); }
        }

        public AdminUserListTypeFilter TypeFilter
        {
            get { return _typeFilter; }
            set { SetProperty(ref _typeFilter, value); }
        }

        public bool ShowDeleteUser
        {
            get { return _showDeleteUser; }
            set { SetProperty(ref _showDeleteUser, value); }
        }

        public bool ShowDeleteUserConfirmButton
        {
            get { return _showDeleteUserConfirmButton; }
            set { SetProperty(ref _showDeleteUserConfirmButton, value); }
        }

        public string DeleteUserTitle
        {
            get { return _deleteUserTitle; }
            set { SetProperty(ref _deleteUserTitle, value); }
        }

        public string DeleteUserMessage
        {
            get { return _deleteUserMessage; }
            set { SetProperty(ref _deleteUserMessage, value); }
        }

        public string DeleteUserConfirmText
        {
            get { return _deleteUserConfirmText; }
            // After a change the callback writes the lowercased text back through this setter; an
            // already lowercase value is equal, so SetProperty stops there and the callback runs
            // at most one extra time. Example: typing "Bob" stores "bob".
            set { SetProperty(ref _deleteUserConfirmText, value, ConvertConfirmText); }
        }

        protected virtual void ConvertConfirmText()
        {
            DeleteUserConfirmText = DeleteUserConfirmText.ToLower();
        }

        public User DeleteUserInstance
        {
            get { return _deleteUserInstance; }
            set { SetProperty(ref _deleteUserInstance, value); }
        }

        public Domain Domain
        {
            get { return _domain; }
            set { SetProperty(ref _domain, value); }
        }

        public ObservableCollection<User> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        public AdminUserListPageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService
            )
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            api_service = new ValnoDorAPIService();

            GoToUserDetailCommand = new DelegateCommand<User>(GoToUserDetail);
            ItemTappedCommand = new DelegateCommand<User>(GoToUpdateUser);
            AddUserCommand = new DelegateCommand(GoToAddUser);
            DeleteUserCommand = new DelegateCommand<User>(DeleteUser);
            CheckDeleteUserConfirmTextCommand = new DelegateCommand(CheckDeleteUserConfirmText);
            ConfirmDeleteUserCommand = new DelegateCommand(ConfirmDeleteUser);
            CancelDeleteUserCommand = new DelegateCommand(CancelDeleteUser);

            AdminUserPublicRegistrationCommand = new DelegateCommand(GoToAdminUserPublicRegistration);

            ShowFilterCommand = new DelegateCommand<object>(ShowFilterBar);
            HideFilterCommand = new DelegateCommand<object>(HideFilterBar);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);

            // Stays true until GetUserList finishes with a non-null response.
            IsLoading = true;
            // Computed once here from the domain level, so it does not change while this view
            // model lives.
            IsAdminUserPublicRegistrationVisible = (Common.GetDomainLevel() >= Common.RequiredDomainLevel_AdminUserPublicRegistration);

            Items = new ObservableCollection<User>();
        }

        /// <summary>
        /// The command parameter must be the filter Entry; any other object makes the cast throw.
        /// </summary>
        private void ShowFilterBar(object obj)
        {
            ShowFilter = true;
            ((Xamarin.Forms.Entry)obj).Focus();
        }

        /// <summary>
        /// Clears both criteria before ApplyFilter so the list returns to every non-super user, and
        /// only then hides the bar.
        /// </summary>
        private void HideFilterBar(object obj)
        {
            FilterTerm = string.Empty;
            TypeFilter.Reset();
            ((Xamarin.Forms.Entry)obj).Unfocus();
            ApplyFilter();
            ShowFilter = false;
        }

        /// <summary>
        /// Rebuilds Items from user_list rather than from the current Items, so narrowing and
        /// widening the term both work. A row passes when it is not a super user, meets TypeFilter,
        /// and the trimmed term is blank or found case-insensitively in UserName, Email or
        /// UserType. Example: the term " Ann " becomes "ann" and matches the user name "Joanna".
        /// </summary>
        private void ApplyFilter()
        {
            ObservableCollection<User> adminUsers = new ObservableCollection<User>();
            List<Dictionary<string, object>> filtered_user_list = new List<Dictionary<string, object>>();

                filtered_user_list = user_list.FindAll(d =>
                {
                    User user = new User(d);
                    return (
                        !user.SuperUser &&
                        TypeFilter.Satisfy(user) &&
                        (
                            string.IsNullOrWhiteSpace(FilterTerm) ||
                            user.UserName.ToString().ToLower().Contains(FilterTerm.Trim().ToLower()) ||
                            user.Email.ToString().ToLower().Contains(FilterTerm.Trim().ToLower()) ||
                            user.UserType.ToString().ToLower().Contains(FilterTerm.Trim().ToLower())
                        )
                        );
                });

                if (filtered_user_list.Count > 0)
                {
                    IsRecordNotFound = false;
                    foreach (Dictionary<string, object> user in filtered_user_list)
                    {
                        adminUsers.Add(new User(user));
                    }
                }
                else
                {
                    IsRecordNotFound = true;
                }

                // Items gets a new collection instead of being edited, so the setter raises one
                // change notification for the whole list.
                Items = adminUsers;
        }

        /// <summary>
        /// Opens AdminUserDetailPage with no parameters, unlike GoToUpdateUser, which passes the
        /// tapped user under the key "User".
        /// </summary>
        private async void GoToAddUser()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                await _navigationService.NavigateAsync("AdminUserDetailPage");
            }
        }

        private async void GoToUpdateUser(User s)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("User", s);

                await _navigationService.NavigateAsync("AdminUserDetailPage", parameters);
            }
        }

        /// <summary>
        /// Uses the same guard as the other navigations, but opens UserDetailPage.
        /// </summary>
        private async void GoToUserDetail(User s)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("User", s);

                await _navigationService.NavigateAsync("UserDetailPage", parameters);
            }
        }

        /// <summary>
        /// Passes the Domain loaded by GetDomainInfoAndLicense; before that load it is null.
        /// </summary>
        private async void GoToAdminUserPublicRegistration()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("Domain", Domain);

                await _navigationService.NavigateAsync("AdminUserPublicRegistrationPage", parameters);
            }
        }

        /// <summary>
        /// Writes the backing field directly, so no PropertyChanged is raised for IsNavigatedTo
        /// here or in OnNavigatedTo.
        /// </summary>
        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            _isNavigatedTo = false;
        }

        /// <summary>
        /// Runs each time the page is shown, including on return from the detail pages, so
        /// CanNavigate is enabled again and the domain and list are fetched again.
        /// </summary>
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;
            _isNavigatedTo = true;

            try
            {
                await GetDomainInfoAndLicense();
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// Expects JSON shaped as Result, then Table, then a list of rows. When rows are present,
        /// the first becomes Domain and the user list loads after it; an empty Table loads nothing,
        /// and a null response logs out.
        /// </summary>
        private async Task GetDomainInfoAndLicense()
        {
            // Starts as an empty string so the catch below always has a value to parse.
            dynamic data_src = string.Empty;

            try
            {
                data_src = await api_service.GetDomainInfoAndLicense();

                if (data_src != null)
                {
                    Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>> domain_result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(data_src);

                    if (domain_result["Result"]["Table"].Count > 0)
                    {
                        Domain = new Domain(domain_result["Result"]["Table"][0]);
                        await GetUserList();
                        return;
                    }
                }
                else
                {
                    Common.Logout(_navigationService, "", false);
                }
            }
            catch (JsonSerializationException)
            {
                // Reached when the text does not fit the table shape; it is parsed again as a flat
                // Result object, and a failed result with error_code "-900" resets navigation to
                // AccountPage by absolute URI. Any failure in this second parse is ignored.
                try
                {
                    Dictionary<string, Dictionary<string, object>> error_result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(data_src);
                    if (!Convert.ToBoolean(error_result["Result"]["success"]))
                    {
                        if ((string)error_result["Result"]["error_code"] == "-900")
                        {
                            await _navigationService.NavigateAsync(new Uri("/CustomMasterDetailPage/CustomNavigationPage/AccountPage", UriKind.Absolute));
                        }
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// Must run after Domain is set, because each row reads Domain.MaxDiskQuota and the loop
        /// writes Domain's counters and public registration contact.
        /// </summary>
        private async Task GetUserList()
        {
            // Read past the cache: the list is read again right after a user is added, changed or deleted.
            dynamic data_src = await api_service.GetCompanyUserList(cache_enabled: false);

            if (data_src != null)
            {
                Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>> user_list_result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(data_src);
                user_list = user_list_result["Result"]["Table"];

                ObservableCollection<User> adminUsers = new ObservableCollection<User>();
                // The counters are zeroed first because Domain may hold counts from an earlier
                // load, and only non-super users are counted. Example: three such users, one
                // external and two allowed mobile login, give External 1, Internal 2, Mobile 2.
                Domain.ExternalUserNum = 0;
                Domain.InternalUserNum = 0;
                Domain.MobileUserNum = 0;
                foreach (Dictionary<string, object> user in user_list)
                {
                    User userModel = new User(user);
                    // The share of the domain quota this user occupies, rounded to two decimals
                    // and suffixed with "%".
                    userModel.DisplayUserStoragePercentage = string.Format("{0}%", Math.Round(userModel.SpaceUsed / Domain.MaxDiskQuota * 100d, 2));
                    if (!userModel.SuperUser)
                    {
                        adminUsers.Add(userModel);
                        if (userModel.ExternalUser)
                        {
                            Domain.ExternalUserNum++;
                        }
                        else
                        {
                            Domain.InternalUserNum++;
                        }

                        if (userModel.AllowMobileLogin)
                        {
                            Domain.MobileUserNum++;
                        }
                    }

                    // Checked for every row, super users included, so the public registration
                    // contact is found even when that user is not listed.
                    if (userModel.ID == Domain.UserPublicRegistration.PIC)
                    {
                        Domain.UserPublicRegistration.PICUser = userModel;
                    }
                }
                // Runs after the loop so the display reflects the final counts.
                Domain.UpdateDisplayUsage();
                
                // Shows the full non-super list; a filter term still typed in the bar is not
                // applied again here.
                Items = adminUsers;
                IsLoading = false;
                // The flag follows whether the reloaded list is empty.
                IsRecordNotFound = Items.Count == 0;
            }
            else
            {
                Common.Logout(_navigationService, "", false);
            }
        }

        /// <summary>
        /// Sends the user's persistent form; on success it reloads domain info and the list so the
        /// counts and Items reflect the removal. A false success shows a generic system error
        /// alert, a null response logs out, and exceptions go to the common handler rather than to
        /// the caller.
        /// </summary>
        private async Task DeleteCompanyUser(User user)
        {
            try
            {
                dynamic data_src = await api_service.DeleteCompanyUser(user.PersistentDynamicObject());
                if (data_src != null)
                {
                    Dictionary<string, Dictionary<string, object>> delete_result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(data_src);
                    if (Convert.ToBoolean(delete_result["Result"]["success"]))
                    {
                        await GetDomainInfoAndLicense();
                        await GetUserList();
                    }
                    else
                    {
                        string error_msg = AppResources.ErrorMsg_SystemError;
                        // The alert is skipped when the localized message is blank.
                        if (!string.IsNullOrWhiteSpace(error_msg))
                        {
                            await _pageDialogService.DisplayAlertAsync(AppResources.Error, error_msg, AppResources.OK);
                        }
                    }
                }
                else
                {
                    Common.Logout(_navigationService, "", false);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// Opens the confirm dialog for this user; the message asks the admin to type the user's
        /// LoginName, and the confirm button stays hidden until CheckDeleteUserConfirmText finds a
        /// match.
        /// </summary>
        private void DeleteUser(User user)
        {
            ShowDeleteUser = true;
            DeleteUserInstance = user;
            DeleteUserTitle = string.Format("{0} - {1}", AppResources.Delete, user.UserName);
            DeleteUserMessage = string.Format("{0}\n\n{1}", AppResources.ConfirmMsg_DeleteUser, string.Format(AppResources.ConfirmMsg_TypeConfirmText, DeleteUserInstance.LoginName));
        }

        /// <summary>
        /// Requires non-blank text exactly equal to LoginName, compared case-sensitively against
        /// the text the DeleteUserConfirmText setter has already lowercased.
        /// </summary>
        private void CheckDeleteUserConfirmText()
        {
            if (!string.IsNullOrWhiteSpace(DeleteUserConfirmText) && DeleteUserConfirmText == DeleteUserInstance.LoginName)
            {
                ShowDeleteUserConfirmButton = true;
            }
            else
            {
                ShowDeleteUserConfirmButton = false;
            }
        }

        /// <summary>
        /// The finally block closes and resets the dialog whether the delete succeeded, failed or
        /// threw, so each delete starts from a clean dialog state.
        /// </summary>
        private async void ConfirmDeleteUser()
        {
            try
            {
                await DeleteCompanyUser(DeleteUserInstance);
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
            finally
            {
                ShowDeleteUser = false;
                ShowDeleteUserConfirmButton = false;
                DeleteUserConfirmText = string.Empty;
                DeleteUserInstance = null;
            }
        }

        /// <summary>
        /// Resets the same dialog state as ConfirmDeleteUser's finally block, without calling the
        /// API.
        /// </summary>
        public void CancelDeleteUser()
        {
            ShowDeleteUser = false;
            ShowDeleteUserConfirmButton = false;
            DeleteUserConfirmText = string.Empty;
            DeleteUserInstance = null;
        }
    }
}
