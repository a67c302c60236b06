/*
 * Lets the user tick one or more company users and writes the ticks back into the UserSelector
 * received on entry. On forward navigation it reads the selector's options and preselected IDs,
 * then loads the user list twice, first through cache_service and then through api_service, with
 * each load rebuilding the list and keeping ticks made so far. _full_user_items holds every
 * eligible user with its tick state, and ApplyFilter derives the shown UserItems from it by name
 * search. Confirm copies the ticked users into the selector and goes back, while Cancel goes back
 * without touching it, and CanNavigate stops a second tap from navigating twice.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
    public class UserSelectionPageViewModel : BindableBase, INavigatedAware
    {
        public event EventHandler IsActiveChanged;

        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;
        private IEventAggregator _eventAggregator;

        public DelegateCommand<object> ShowFilterCommand { get; set; }
        public DelegateCommand<object> HideFilterCommand { get; set; }
        public DelegateCommand ApplyFilterCommand { get; set; }

        public DelegateCommand<Selectable<User>> ItemTappedCommand { get; set; }
        public DelegateCommand ConfirmCommand { get; set; }
        public DelegateCommand ResetCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// Cleared while Confirm or Cancel is awaiting navigation so a repeated tap does nothing;
        /// restored in their finally blocks and on every arrival.
        /// </summary>
        private bool _canNavigate = true;
        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        /// <summary>
        /// ApplyFilter reads this field directly, trimmed and lower-cased, rather than through
        /// FilterTerm.
        /// </summary>
        private string _filter_term = string.Empty;

        private bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        private bool _showFilter;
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

        /// <summary>
        /// Only updated when the full list is non-empty, so it stays false while nothing has
        /// loaded.
        /// </summary>
        private bool _isUserNotFound;
        public bool IsUserNotFound
        {
            get { return _isUserNotFound; }
            set { SetProperty(ref _isUserNotFound, value); }
        }

        /// <summary>
        /// A default instance until OnNavigatedTo replaces it with the one passed in; its
        /// AllowMultipleSelect, ShowInactiveUser, ShowExternalUser and IncludeCurrentUser options
        /// drive selection and list filtering.
        /// </summary>
        private UserSelector _user_selector = new UserSelector();
        public UserSelector UserSelector
        {
            get { return _user_selector; }
            set { SetProperty(ref _user_selector, value); }
        }

        private ObservableCollection<UserGroupingSelectable> _user_items;
        public ObservableCollection<UserGroupingSelectable> UserItems
        {
            get { return _user_items; }
            set { SetProperty(ref _user_items, value); }
        }

        /// <summary>
        /// Built with false and true flags; GetContactDetail asks cache_service first and
        /// api_service second.
        /// </summary>
        protected ValnoDorAPIService api_service;
        protected ValnoDorAPIService cache_service;

        protected List<Dictionary<string, object>> company_user_contact_list = new List<Dictionary<string, object>>();

        /// <summary>
        /// Keyed case-insensitively by company code; ApplyFilter clears it and adds a single entry
        /// on each run.
        /// </summary>
        protected Dictionary<string, UserGroupingSelectable> user_grouping_dict = new Dictionary<string, UserGroupingSelectable>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Every user that passed the eligibility checks, whatever the search term; the shown
        /// groups hold these same objects, so ticks survive filtering.
        /// </summary>
        private List<Selectable<User>> _full_user_items = new List<Selectable<User>>();
        /// <summary>
        /// IDs to tick on the next load, seeded from UserSelector.UserIDs and merged with on-screen
        /// ticks before each reload.
        /// </summary>
        private List<long> _selected_user_ids = new List<long>();

        public UserSelectionPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _eventAggregator = eventAggregator;

            api_service = new ValnoDorAPIService(false);
            cache_service = new ValnoDorAPIService(true);

            ShowFilterCommand = new DelegateCommand<object>(ShowFilterBar);
            HideFilterCommand = new DelegateCommand<object>(HideFilterBar);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);

            ItemTappedCommand = new DelegateCommand<Selectable<User>>(Select);
            ConfirmCommand = new DelegateCommand(async () => await Confirm());
            ResetCommand = new DelegateCommand(Reset);
            CancelCommand = new DelegateCommand(async () => await Cancel());

            UserItems = new ObservableCollection<UserGroupingSelectable>();

            // Stays true until the first forward navigation has finished loading.
            IsLoading = true;
        }

        /// <summary>
        /// In single-select mode, ticking one user clears every other user in the full list, hidden
        /// ones included; unticking leaves the rest alone. Example: A is ticked and B is tapped, so
        /// B becomes ticked and A is cleared.
        /// </summary>
        private void Select(Selectable<User> ss)
        {
            ss.Selected = !ss.Selected;

            if (ss.Selected)
            {
                if (!UserSelector.AllowMultipleSelect)
                {
                    _full_user_items.ForEach(x => { if (x != ss) x.Selected = false; });
                }
            }
        }

        private async Task Confirm()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Reset, assign, then Apply: the users come from all ticked items in the full
                    // list, including ones the current filter hides.
                    UserSelector.Reset();
                    UserSelector.Users = new ObservableCollection<User>(_full_user_items.Where(x => x.Selected).Select(y => y.Data).ToList());
                    UserSelector.Apply();
                    await _navigationService.GoBackAsync();
                }
                catch (Exception e)
                {
                    Helpers.Common.HandleCommonException(e, _pageDialogService);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Clears ticks on all users, including those hidden by the filter.
        /// </summary>
        private void Reset()
        {
            _full_user_items.ForEach(x => { x.Selected = false; });
        }

        private async Task Cancel()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await _navigationService.GoBackAsync();
                }
                catch (Exception e)
                {
                    Helpers.Common.HandleCommonException(e, _pageDialogService);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The command parameter must be an Entry, since it is cast directly to focus the search
        /// box.
        /// </summary>
        private void ShowFilterBar(object obj)
        {
            ShowFilter = true;
            ((Entry)obj).Focus();
        }

        /// <summary>
        /// Clearing the term and reapplying brings the whole list back.
        /// </summary>
        private void HideFilterBar(object obj)
        {
            ShowFilter = false;
            FilterTerm = string.Empty;
            ApplyFilter();
        }

        /// <summary>
        /// Does nothing when no users are loaded, so UserItems keeps its previous value. Matching
        /// is a case-insensitive substring test on UserName, and an empty term matches everyone.
        /// Example: the term " Jo " becomes "jo" and matches "JOHN" and "Majo".
        /// </summary>
        private void ApplyFilter()
        {
            if (_full_user_items.Count > 0)
            {
                ObservableCollection<UserGroupingSelectable> user_items = new ObservableCollection<UserGroupingSelectable>();
                List<Selectable<User>> fil_user_items = _full_user_items.FindAll(suser => suser.Data.UserName.ToLower().Contains(_filter_term.Trim().ToLower()));

                user_grouping_dict.Clear();

                // A single group titled with the company code and name holds every matching user.
                UserGroupingSelectable user_grouping = new UserGroupingSelectable($"{Settings.CompanyCode} - {Settings.CompanyName}");
                user_grouping_dict.Add(Settings.CompanyCode, user_grouping);
                user_items.Add(user_grouping);

                foreach (var fil_user_item in fil_user_items)
                {
                    user_grouping.Add(fil_user_item);
                }

                // A new collection replaces UserItems instead of editing the old one.
                UserItems = user_items;

                IsUserNotFound = fil_user_items.Count == 0;
            }
        }

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                // Marks the parameters handed back to the previous page; any exception here is
                // ignored.
                parameters.Add("BackFromUserSelector", true);
            }
            catch (Exception)
            {
                //Do nothing
            }
        }

        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;

            try
            {
                // On back navigation nothing is reloaded, so loaded users and ticks are kept.
                if (parameters.GetNavigationMode() != NavigationMode.Back)
                {
                    if (parameters.ContainsKey("UserSelector"))
                    {
                        UserSelector = parameters.GetValue<UserSelector>("UserSelector");
                        UserSelector.IsConfirmed = false;
                        _selected_user_ids = UserSelector.UserIDs;
                    }

                    await GetContactDetail();

                    // Only reached when loading did not throw, so after an error the page stays in
                    // its loading state.
                    IsLoading = false;
                }
            }
            catch (Exception e)
            {
                Helpers.Common.HandleCommonException(e, _pageDialogService);
            }
        }

        private async Task GetContactDetail()
        {
            try
            {
                try
                {
                    // A cached result, if any, is shown first; any failure on this path is ignored
                    // so the live request still runs.
                    var company_user_data_src_cd = await cache_service.GetCompanyUserList(UserSelector.ShowInactiveUser, true, 5);

                    if (company_user_data_src_cd != null)
                    {
                        UpdateContactItemList(company_user_data_src_cd);
                    }
                }
                catch (Exception)
                {
                    //Do nothing
                }

                // The live result replaces the cached list, and a null result logs the user out.
                var company_user_data_src = await api_service.GetCompanyUserList(UserSelector.ShowInactiveUser, true, 5);
                if (company_user_data_src != null)
                {
                    UpdateContactItemList(company_user_data_src);
                }
                else
                {
                    Helpers.Common.Logout(_navigationService);
                }
            }
            catch (Exception e)
            {
                Helpers.Common.HandleCommonException(e, _pageDialogService);
            }
        }

        private void UpdateContactItemList(string company_user_data_src)
        {
            // Carries ticks made on the already shown list into the next load.
            _selected_user_ids = _selected_user_ids.Where(id => !_full_user_items.Any(x => x.Data.ID == id)).Concat(_full_user_items.Where(x => x.Selected).Select(x => x.Data.ID)).ToList();
            // Example of the merge above: the pending IDs are {1, 7}, and the list on screen has 1
            // unticked and 3 ticked, which gives {7, 3}. The list is only cleared after that,
            // because the merge reads the current ticks.
            _full_user_items.Clear();

            // Expects an object whose "Result" member holds a "Table" array of rows. A missing key
            // throws, and GetContactDetail catches it: quietly for the cached load, with a dialog
            // for the live load.
            var dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(company_user_data_src);
            company_user_contact_list = dict["Result"]["Table"];
            // Rows are ordered by their "username" text using culture-sensitive CompareTo, and the
            // shown list keeps this order.
            company_user_contact_list.Sort(delegate (Dictionary<string, object> x, Dictionary<string, object> y) { return x["username"].ToString().CompareTo(y["username"].ToString()); });

            foreach (var company_user_contact in company_user_contact_list)
            {
                // Superusers are always skipped. Inactive users are skipped unless
                // ShowInactiveUser is set, external users unless ShowExternalUser is set, and the
                // signed-in user unless IncludeCurrentUser is set, matched by comparing the ID as
                // a string with Settings.UserID.
                User permission = new User(company_user_contact);

                if (!permission.SuperUser)
                {
                    if (UserSelector.ShowInactiveUser || permission.IsActive)
                    {
                        if (UserSelector.ShowExternalUser || !permission.ExternalUser)
                        {
                            if (!UserSelector.IncludeCurrentUser)
                            {
                                if (permission.ID.ToString() == Settings.UserID)
                                {
                                    continue;
                                }
                            }

                            var user = new Selectable<User>(permission);
                            // Ticks come from the IDs passed in on entry, updated with taps made
                            // on the previously shown list.
                            user.Selected = _selected_user_ids.Contains(user.Data.ID);
                            _full_user_items.Add(user);
                        }
                    }
                }
            }

            // Rebuilds the shown list with the current term, so a reload keeps any active search.
            ApplyFilter();
        }
    }
}
