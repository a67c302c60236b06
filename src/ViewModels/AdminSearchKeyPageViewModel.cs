/*
 * Drives an admin page that lists search key groups, each holding its search keys, and lets the
 * user filter, add, rename, reorder, collapse and delete them. On every navigation to the page,
 * GetSearchKeyList fetches the data through ValnoDorAPIService and caches the parsed rows in
 * search_key_list. It then rebuilds SearchKeyGroup objects into GroupItems. ApplyFilter rebuilds
 * GroupItems from that cache without a server call, while each successful add, update or delete
 * reloads everything from the server. Collapse state is kept by group ID in _collapsed_group_ids
 * so it survives these rebuilds. Deleting takes three calls: a PreDelete method, then
 * CheckDeleteSearchKeyConfirmText, then ConfirmDeleteSearchKey.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Newtonsoft.Json;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using Settings = ChatPointX.Helpers.Settings;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// Prism view model implementing INavigatedAware so the list reloads on each arrival, and
    /// IActiveAware so the page can report whether it is the active one.
    /// </summary>
    public class AdminSearchKeyPageViewModel : BindableBase, INavigatedAware, IActiveAware
    {

        #region Class Level Field Variables

        private INavigationService _navigationService = null;
        private IPageDialogService _pageDialogService = null;
        /// <summary>
        /// Client for the server calls made in the Service Calls region; created once in the
        /// constructor and shared by all of them.
        /// </summary>
        protected ValnoDorAPIService api_service;
        /// <summary>
        /// Last parsed server result, keyed by group name. Each row dictionary carries the group
        /// columns id1 and seq1 and the key columns such as id and search_key. A row whose id is
        /// null ends a group's key list. ApplyFilter reads only this cache, so filtering never
        /// refetches.
        /// </summary>
        private Dictionary<string, List<Dictionary<string, object>>> search_key_list = new Dictionary<string, List<Dictionary<string, object>>>();
        private bool _isNavigatedTo = false;
        /// <summary>
        /// Guards against a second navigation from a double tap. The navigation methods set it
        /// false before navigating, and OnNavigatedTo sets it true again when the page is shown.
        /// </summary>
        private bool _canNavigate = true;
        /// <summary>
        /// Current filter text; compared trimmed and case-insensitively in ApplyFilter.
        /// </summary>
        private string _filter_term = string.Empty;
        private bool _isActive;

        /// <summary>
        /// True from construction until the first non-null response arrives in GetSearchKeyList.
        /// </summary>
        private bool _isLoading = false;
        private bool _showFilter = false;
        private bool _isRecordNotFound = false;
        /// <summary>
        /// Shows or hides the shared add/rename group dialog; NewSearchKeyGroupName holds its text
        /// field.
        /// </summary>
        private bool _isEditSearchKeyGroupVisible = false;
        private string _newSearchKeyGroupName = string.Empty;
        /// <summary>
        /// Null means the group dialog is adding a new group; a non-null value means it is renaming
        /// this group.
        /// </summary>
        private SearchKeyGroup _editingSearchKeyGroup = null;
        /// <summary>
        /// IDs of groups the user has collapsed. GroupItems is rebuilt with new SearchKeyGroup
        /// objects after every fetch and filter, so this list is how collapse state is carried
        /// across rebuilds.
        /// </summary>
        private List<long> _collapsed_group_ids = new List<long>();

        /// <summary>
        /// These fields back the typed-confirmation delete dialog that is used for both groups and
        /// single keys.
        /// </summary>
        private bool _isDeleteSearchKeyVisible = false;
        private bool _isDeleteSearchKeyConfirmButtonVisible = false;
        private string _deleteSearchKeyTitle = string.Empty;
        private string _deleteSearchKeyMessage = string.Empty;
        private string _deleteSearchKeyConfirmText = string.Empty;
        /// <summary>
        /// The item awaiting deletion, either a SearchKeyGroup or a SearchKey; the delete methods
        /// branch on its runtime type.
        /// </summary>
        private object _deleteInstance = null;

        private ObservableCollection<SearchKeyGroup> _groupItems;

        #endregion


        #region Constructors

        /// <summary>
        /// Receives the Prism navigation and dialog services and wires every bound command to its
        /// handler.
        /// </summary>
        public AdminSearchKeyPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            api_service = new ValnoDorAPIService(false, "");

            ShowAddSearchKeyGroupCommand = new DelegateCommand(ShowAddSearchKeyGroup);
            ConfirmEditSearchKeyGroupCommand = new DelegateCommand(ConfirmEditSearchKeyGroup);
            CancelEditSearchKeyGroupCommand = new DelegateCommand(CancelEditSearchKeyGroup);
            ShowUpdateSearchKeyGroupCommand = new DelegateCommand<SearchKeyGroup>(ShowUpdateSearchKeyGroup);
            DeleteSearchKeyGroupCommand = new DelegateCommand<SearchKeyGroup>(PreDeleteSearchKeyGroup);
            MoveUpSearchKeyGroupCommand = new DelegateCommand<SearchKeyGroup>(MoveUpSearchKeyGroup);
            MoveDownSearchKeyGroupCommand = new DelegateCommand<SearchKeyGroup>(MoveDownSearchKeyGroup);
            ExpandSearchKeyGroupCommand = new DelegateCommand<SearchKeyGroup>(ExpandSearchKeyGroup);
            CollapseSearchKeyGroupCommand = new DelegateCommand<SearchKeyGroup>(CollapseSearchKeyGroup);
            ExpandCollapseSearchKeyGroupCommand = new DelegateCommand<SearchKeyGroup>(ExpandCollapseSearchKeyGroup);
            ShowSearchKeyGroupMoreActionsCommand = new DelegateCommand<SearchKeyGroup>(ShowSearchKeyGroupMoreActions);
            AddSearchKeyCommand = new DelegateCommand<SearchKeyGroup>(GoToAddSearchKey);
            MoveUpSearchKeyCommand = new DelegateCommand<SearchKey>(MoveUpSearchKey);
            MoveDownSearchKeyCommand = new DelegateCommand<SearchKey>(MoveDownSearchKey);
            ItemTappedCommand = new DelegateCommand<SearchKey>(GoToUpdateSearchKey);
            DeleteSearchKeyCommand = new DelegateCommand<SearchKey>(PreDeleteSearchKey);
            CheckDeleteSearchKeyConfirmTextCommand = new DelegateCommand(CheckDeleteSearchKeyConfirmText);
            ConfirmDeleteSearchKeyCommand = new DelegateCommand(ConfirmDeleteSearchKey);
            CancelDeleteSearchKeyCommand = new DelegateCommand(CancelDeleteSearchKey);


            // The filter show and hide commands take the filter Entry as their command parameter
            // so they can move keyboard focus.
            ShowFilterCommand = new DelegateCommand<object>(ShowFilterBar);
            HideFilterCommand = new DelegateCommand<object>(HideFilterBar);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);

            // GroupItems starts as an empty collection, so bindings and the plan limit check in
            // ShowAddSearchKeyGroup can read Count before the first fetch.
            this.GroupItems = new ObservableCollection<SearchKeyGroup>();
            this.IsLoading = true;
            _collapsed_group_ids = new List<long>();
        }

        ~AdminSearchKeyPageViewModel()
        {
        }

        #endregion


        #region Public Properties

        public DelegateCommand<object> ShowFilterCommand { get; set; }
        public DelegateCommand<object> HideFilterCommand { get; set; }
        public DelegateCommand ApplyFilterCommand { get; set; }
        public DelegateCommand ShowAddSearchKeyGroupCommand { get; set; }
        public DelegateCommand ConfirmEditSearchKeyGroupCommand { get; set; }
        public DelegateCommand CancelEditSearchKeyGroupCommand { get; set; }
        public DelegateCommand<SearchKeyGroup> ShowUpdateSearchKeyGroupCommand { get; set; }
        public DelegateCommand<SearchKeyGroup> DeleteSearchKeyGroupCommand { get; set; }
        public DelegateCommand<SearchKeyGroup> MoveUpSearchKeyGroupCommand { get; set; }
        public DelegateCommand<SearchKeyGroup> MoveDownSearchKeyGroupCommand { get; set; }
        public DelegateCommand<SearchKeyGroup> ExpandSearchKeyGroupCommand { get; set; }
        public DelegateCommand<SearchKeyGroup> CollapseSearchKeyGroupCommand { get; set; }
        public DelegateCommand<SearchKeyGroup> ExpandCollapseSearchKeyGroupCommand { get; set; }
        public DelegateCommand<SearchKeyGroup> ShowSearchKeyGroupMoreActionsCommand { get; set; }
        public DelegateCommand<SearchKeyGroup> AddSearchKeyCommand { get; set; }
        public DelegateCommand<SearchKey> MoveUpSearchKeyCommand { get; set; }
        public DelegateCommand<SearchKey> MoveDownSearchKeyCommand { get; set; }
        public DelegateCommand<SearchKey> ItemTappedCommand { get; set; }
        public DelegateCommand<SearchKey> DeleteSearchKeyCommand { get; set; }
        public DelegateCommand CheckDeleteSearchKeyConfirmTextCommand { get; set; }
        public DelegateCommand ConfirmDeleteSearchKeyCommand { get; set; }
        public DelegateCommand CancelDeleteSearchKeyCommand { get; set; }




        /// <summary>
        /// When false, the navigation methods return without navigating.
        /// </summary>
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
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }

        /// <summary>
        /// SetProperty invokes this only when IsActive actually changes value, so listeners are not
        /// notified on redundant sets.
        /// </summary>
        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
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

        public bool IsEditSearchKeyGroupVisible
        {
            get { return _isEditSearchKeyGroupVisible; }
            set { SetProperty(ref _isEditSearchKeyGroupVisible, value); }
        }

        public string NewSearchKeyGroupName
        {
            get { return _newSearchKeyGroupName; }
            set { SetProperty(ref _newSearchKeyGroupName, value); }
        }

        public bool IsDeleteSearchKeyVisible
        {
            get { return _isDeleteSearchKeyVisible; }
            set { SetProperty(ref _isDeleteSearchKeyVisible, value); }
        }

        public bool IsDeleteSearchKeyConfirmButtonVisible
        {
            get { return _isDeleteSearchKeyConfirmButtonVisible; }
            set { SetProperty(ref _isDeleteSearchKeyConfirmButtonVisible, value); }
        }

        public string DeleteSearchKeyTitle
        {
            get { return _deleteSearchKeyTitle; }
            set { SetProperty(ref _deleteSearchKeyTitle, value); }
        }

        public string DeleteSearchKeyMessage
        {
            get { return _deleteSearchKeyMessage; }
            set { SetProperty(ref _deleteSearchKeyMessage, value); }
        }

        public string DeleteSearchKeyConfirmText
        {
            get { return _deleteSearchKeyConfirmText; }
            set { SetProperty(ref _deleteSearchKeyConfirmText, value); }
        }

        /// <summary>
        /// Typed as object because it holds either a SearchKeyGroup or a SearchKey.
        /// </summary>
        public object DeleteInstance
        {
            get { return _deleteInstance; }
            set { SetProperty(ref _deleteInstance, value); }
        }

        /// <summary>
        /// Bound list of groups. The code replaces it wholesale on each rebuild rather than
        /// mutating it, and the setter raises the change notification.
        /// </summary>
        public ObservableCollection<SearchKeyGroup> GroupItems
        {
            get { return _groupItems; }
            set { SetProperty(ref _groupItems, value); }
        }

        #endregion


        #region Functions

        /// <summary>
        /// Marks the page as no longer shown and adds a flag to the outgoing parameters so the page
        /// navigated to can tell it came from here. Any exception from adding the flag is ignored.
        /// </summary>
        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            this._isNavigatedTo = false;

            try
            {
                parameters.Add("BackFromSearchKeyAdministration", true);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs on every arrival. Any navigation mode other than Back counts as initial, which
        /// resets collapse state; returning via Back from a detail page keeps the user's collapse
        /// choices.
        /// </summary>
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            this.CanNavigate = true;
            this._isNavigatedTo = true;

            try
            {
                bool is_from_inital_navigation = parameters.GetNavigationMode() != NavigationMode.Back;
                await GetSearchKeyList(is_from_inital_navigation);
            }
            catch (Exception ex)
            {
                // The method is async void, so an exception left here would not reach any caller;
                // it is routed to the shared handler instead.
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// Opens the filter bar and focuses the Entry passed as the command parameter. A parameter
        /// that is not an Entry makes the cast throw.
        /// </summary>
        private void ShowFilterBar(object obj)
        {
            this.ShowFilter = true;
            ((Entry)obj).Focus();
        }

        /// <summary>
        /// Clears the term and reapplies the filter, which restores the full list and, because the
        /// term is now empty, also closes the bar.
        /// </summary>
        private void HideFilterBar(object obj)
        {
            this.FilterTerm = string.Empty;
            ((Entry)obj).Unfocus();
            ApplyFilter();
        }

        /// <summary>
        /// Rebuilds GroupItems from the cache. A group whose name contains the term keeps all its
        /// keys. Otherwise only keys whose search_key contains the term are kept, and the group is
        /// dropped if none match. For example, with the term "ship", a group named "Orders" holding
        /// "shipping" and "billing" is shown with only "shipping". A group named "Shipments" is
        /// shown with all its keys.
        /// </summary>
        private void ApplyFilter()
        {
            ObservableCollection<SearchKeyGroup> filtererd_list = new ObservableCollection<SearchKeyGroup>();
            // An empty or whitespace-only term closes the filter bar, but the rebuild below still
            // runs and then includes every group with all its keys.
            if (this.FilterTerm.Trim() == string.Empty)
            {
                this.ShowFilter = false;
            }

            foreach (KeyValuePair<string, List<Dictionary<string, object>>> key_value in search_key_list)
            {
                // Group ID and sequence come from the first row of the group, so a group with an
                // empty row list would throw here.
                long id = Convert.ToInt64(key_value.Value[0]["id1"]);
                int seq = Convert.ToInt32(key_value.Value[0]["seq1"]);
                SearchKeyGroup search_key_group = new SearchKeyGroup(id, key_value.Key, seq);

                // Comparison is case-insensitive through lowercasing both sides, and an empty term
                // matches every group.
                if (this.FilterTerm.Trim() == string.Empty || key_value.Key.ToLower().Contains(this.FilterTerm.Trim().ToLower()))
                {
                    //Load all SearchKeys of the Group
                    foreach (Dictionary<string, object> search_key_item in key_value.Value)
                    {
                        // A null id ends the group's key list, so no later rows of this group are
                        // read. A group whose first row has a null id is shown with no keys.
                        if (search_key_item["id"] == null)
                        {
                            break;
                        }

                        SearchKey k = new SearchKey(search_key_item, "");
                        search_key_group.Add(k);
                    }

                    //Add Group to Collection
                    filtererd_list.Add(search_key_group);
                }
                else
                {
                    //Load the matched SearchKey of the Group
                    foreach (Dictionary<string, object> search_key_item in key_value.Value)
                    {
                        if (search_key_item["id"] == null)
                        {
                            break;
                        }

                        // Only the search_key column is matched in this branch; a null search_key
                        // value would throw on ToString.
                        if (search_key_item["search_key"].ToString().ToLower().Contains(this.FilterTerm.Trim().ToLower()))
                        {
                            SearchKey s = new SearchKey(search_key_item, "");
                            search_key_group.Add(s);
                        }
                    }

                    // Groups with no matching key are left out, so a group without keys appears
                    // only when its name matches or there is no filter term.
                    if (search_key_group.Count > 0)
                    {
                        filtererd_list.Add(search_key_group);
                    }
                }

                // Reapplies saved collapse state to the freshly built group object.
                if (_collapsed_group_ids.Contains(search_key_group.ID))
                {
                    search_key_group.IsCollapsed = true;
                }
            }

            this.GroupItems = filtererd_list;

            // Drives the empty-state view: true when the filter or the data leaves no groups.
            if (this.GroupItems.Count > 0)
            {
                this.IsRecordNotFound = false;
            }
            else
            {
                this.IsRecordNotFound = true;
            }
        }

        /// <summary>
        /// Opens the detail page in add mode by passing the group. CanNavigate is cleared first so
        /// further taps are ignored until OnNavigatedTo sets it back.
        /// </summary>
        private async void GoToAddSearchKey(SearchKeyGroup s)
        {
            if (this.CanNavigate)
            {
                this.CanNavigate = false;
                NavigationParameters navigationParams = new NavigationParameters();
                navigationParams.Add("SearchKeyGroup", s);
                await _navigationService.NavigateAsync(new Uri("AdminSearchKeyDetailPage", UriKind.Relative), navigationParams, useModalNavigation: false, animated: true);
            }
        }

        /// <summary>
        /// Opens the detail page for an existing key by passing it under "SearchKey". A null item
        /// from the tap is ignored. The inner CanNavigate check repeats the outer one.
        /// </summary>
        private async void GoToUpdateSearchKey(SearchKey s)
        {
            if (this.CanNavigate)
            {
                if (s == null)
                {
                    return;
                }

                if (this.CanNavigate)
                {
                    this.CanNavigate = false;
                    NavigationParameters navigationParams = new NavigationParameters();
                    navigationParams.Add("SearchKey", s);
                    await _navigationService.NavigateAsync(new Uri("AdminSearchKeyDetailPage", UriKind.Relative), navigationParams, useModalNavigation: false, animated: true);
                }
            }
        }



        /// <summary>
        /// On the free plan, refuses to open the dialog once GroupItems already holds two or more
        /// groups and shows the limit as 2 in the message. Otherwise it opens the dialog in add
        /// mode.
        /// </summary>
        private async void ShowAddSearchKeyGroup()
        {
            if (Settings.PlanCode == Common.PlanCode_Free)
            {
                // Counts GroupItems as currently built, which is the filtered list while a filter
                // is applied.
                if (GroupItems.Count >= 2)
                {
                    string error_msg = string.Format(i18n.AppResources.ErrorMsg_MaxAllowedSearchKeyGroupExceeded, 2);
                    await _pageDialogService.DisplayAlertAsync(i18n.AppResources.Error, error_msg, i18n.AppResources.OK);
                    return;
                }
            }

            // Clearing the editing group is what puts ConfirmEditSearchKeyGroup into add mode.
            this._editingSearchKeyGroup = null;
            this.NewSearchKeyGroupName = string.Empty;
            this.IsEditSearchKeyGroupVisible = true;
        }

        /// <summary>
        /// Opens the same dialog in rename mode, prefilled with the group's current name.
        /// </summary>
        private void ShowUpdateSearchKeyGroup(SearchKeyGroup s)
        {
            this._editingSearchKeyGroup = s;
            this.NewSearchKeyGroupName = s.GroupName;
            this.IsEditSearchKeyGroupVisible = true;
        }

        /// <summary>
        /// A blank or whitespace-only name closes the dialog without any server call. Otherwise it
        /// adds or renames depending on _editingSearchKeyGroup. The add and update calls are async
        /// void and not awaited, so the dialog closes before their result arrives.
        /// </summary>
        private void ConfirmEditSearchKeyGroup()
        {
            if (!string.IsNullOrWhiteSpace(this.NewSearchKeyGroupName))
            {
                if (_editingSearchKeyGroup == null)
                {
                    AddSearchKeyGroup(this.NewSearchKeyGroupName);
                }
                else
                {
                    // Rename passes the group's existing Seq so its position is unchanged.
                    UpdateSearchKeyGroup(_editingSearchKeyGroup, this.NewSearchKeyGroupName, _editingSearchKeyGroup.Seq);
                }
            }
            this.IsEditSearchKeyGroupVisible = false;
        }

        /// <summary>
        /// Resets the dialog to add mode with an empty name and hides it; nothing is sent to the
        /// server.
        /// </summary>
        public void CancelEditSearchKeyGroup()
        {
            this._editingSearchKeyGroup = null;
            this.NewSearchKeyGroupName = string.Empty;
            this.IsEditSearchKeyGroupVisible = false;
        }

        /// <summary>
        /// Requests the sequence one lower, floored at zero. For example, Seq 3 becomes 2, and Seq
        /// 0 stays 0. The list is reloaded if the server reports success.
        /// </summary>
        private void MoveUpSearchKeyGroup(SearchKeyGroup s)
        {
            int new_seq = Math.Max(0, s.Seq - 1);
            UpdateSearchKeyGroup(s, s.GroupName, new_seq);
        }

        /// <summary>
        /// Requests a sequence two higher, so Seq 3 becomes 5; the reload on success shows the
        /// resulting order.
        /// </summary>
        private void MoveDownSearchKeyGroup(SearchKeyGroup s)
        {
            int new_seq = s.Seq + 2;
            UpdateSearchKeyGroup(s, s.GroupName, new_seq);
        }

        /// <summary>
        /// Expands the group and forgets its ID; removing an ID that is not in the list changes
        /// nothing.
        /// </summary>
        private void ExpandSearchKeyGroup(SearchKeyGroup s)
        {
            s.IsCollapsed = false;
            _collapsed_group_ids.Remove(s.ID);
        }

        /// <summary>
        /// Collapses the group and records its ID once, so repeated collapses leave no duplicates.
        /// </summary>
        private void CollapseSearchKeyGroup(SearchKeyGroup s)
        {
            s.IsCollapsed = true;
            if (!_collapsed_group_ids.Contains(s.ID))
            {
                _collapsed_group_ids.Add(s.ID);
            }
        }

        /// <summary>
        /// Toggles between the two branches of Expand and Collapse based on the group's current
        /// state.
        /// </summary>
        private void ExpandCollapseSearchKeyGroup(SearchKeyGroup s)
        {
            if (s.IsCollapsed)
            {
                s.IsCollapsed = false;
                _collapsed_group_ids.Remove(s.ID);
            }
            else
            {
                s.IsCollapsed = true;
                if (!_collapsed_group_ids.Contains(s.ID))
                {
                    _collapsed_group_ids.Add(s.ID);
                }
            }
        }

        /// <summary>
        /// Shows an action sheet titled with the group name and matches the returned label against
        /// the same localized strings. Choosing Cancel or dismissing the sheet matches none of
        /// them, so nothing happens.
        /// </summary>
        private async void ShowSearchKeyGroupMoreActions(SearchKeyGroup s)
        {
            string selected_action = string.Empty;
            List<string> sheet_action_list = new List<string>();
            sheet_action_list.Add(i18n.AppResources.AddSearchKey);
            sheet_action_list.Add(i18n.AppResources.Rename);
            sheet_action_list.Add(i18n.AppResources.Remove);

            selected_action = await _pageDialogService.DisplayActionSheetAsync(s.GroupName, i18n.AppResources.Cancel, null, sheet_action_list.ToArray());

            if (selected_action == i18n.AppResources.AddSearchKey)
            {
                GoToAddSearchKey(s);
            }
            else if (selected_action == i18n.AppResources.Rename)
            {
                ShowUpdateSearchKeyGroup(s);
            }
            else if (selected_action == i18n.AppResources.Remove)
            {
                PreDeleteSearchKeyGroup(s);
            }
        }

        /// <summary>
        /// Changes Seq on the local object before sending it, so the item shows the new value even
        /// if the update fails, until the next reload.
        /// </summary>
        private void MoveUpSearchKey(SearchKey s)
        {
            s.Seq = Math.Max(0, s.Seq - 1);
            UpdateSearchKey(s);
        }

        /// <summary>
        /// Adds two to the key's Seq, so 4 becomes 6, and sends the whole key through
        /// UpdateSearchKey.
        /// </summary>
        private void MoveDownSearchKey(SearchKey s)
        {
            s.Seq = s.Seq + 2;
            UpdateSearchKey(s);
        }


        /// <summary>
        /// Opens the delete dialog for a group. The message asks the user to type the group ID
        /// left-padded with zeros to five digits, so ID 42 must be typed as "00042". IDs of five or
        /// more digits are used as they are.
        /// </summary>
        private void PreDeleteSearchKeyGroup(SearchKeyGroup s)
        {
            this.IsDeleteSearchKeyVisible = true;
            this.DeleteInstance = s;
            this.DeleteSearchKeyTitle = i18n.AppResources.Delete + " - " + s.GroupName;
            this.DeleteSearchKeyMessage = i18n.AppResources.ConfirmMsg_DeleteSearchKeyGroup + "\n\n" + string.Format(i18n.AppResources.ConfirmMsg_TypeConfirmText, s.ID.ToString().PadLeft(5, '0'));
        }

        /// <summary>
        /// Same as the group version but for a single key, showing the key's text in the title.
        /// </summary>
        private void PreDeleteSearchKey(SearchKey s)
        {
            this.IsDeleteSearchKeyVisible = true;
            this.DeleteInstance = s;
            this.DeleteSearchKeyTitle = i18n.AppResources.Delete + " - " + s.Key;
            this.DeleteSearchKeyMessage = i18n.AppResources.ConfirmMsg_DeleteSearchKey + "\n\n" + string.Format(i18n.AppResources.ConfirmMsg_TypeConfirmText, s.ID.ToString().PadLeft(5, '0'));
        }

        /// <summary>
        /// Shows the confirm button only when the typed text equals the pending item's padded ID,
        /// built the same way as in the PreDelete message. With no pending item, confirm_id stays
        /// empty and the whitespace check keeps the button hidden.
        /// </summary>
        private void CheckDeleteSearchKeyConfirmText()
        {
            string confirm_id = string.Empty;
            if (this.DeleteInstance is SearchKeyGroup)
            {
                confirm_id = (this.DeleteInstance as SearchKeyGroup).ID.ToString().PadLeft(5, '0');
            }
            else if (this.DeleteInstance is SearchKey)
            {
                confirm_id = (this.DeleteInstance as SearchKey).ID.ToString().PadLeft(5, '0');
            }

            if (!string.IsNullOrWhiteSpace(this.DeleteSearchKeyConfirmText) && this.DeleteSearchKeyConfirmText == confirm_id)
            {
                this.IsDeleteSearchKeyConfirmButtonVisible = true;
            }
            else
            {
                this.IsDeleteSearchKeyConfirmButtonVisible = false;
            }
        }

        /// <summary>
        /// Deletes the pending item by its runtime type and awaits the call. The finally block then
        /// closes and resets the dialog whether the delete succeeded, failed or threw.
        /// </summary>
        private async void ConfirmDeleteSearchKey()
        {
            try
            {
                if (this.DeleteInstance is SearchKeyGroup)
                {
                    await DeleteSearchKeyGroup(this.DeleteInstance as SearchKeyGroup);
                }
                else if (this.DeleteInstance is SearchKey)
                {
                    await DeleteSearchKey(this.DeleteInstance as SearchKey);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
            finally
            {
                this.IsDeleteSearchKeyVisible = false;
                this.IsDeleteSearchKeyConfirmButtonVisible = false;
                this.DeleteSearchKeyConfirmText = string.Empty;
                this.DeleteInstance = null;
            }
        }

        /// <summary>
        /// Resets the same four dialog fields as the finally block of ConfirmDeleteSearchKey,
        /// without calling the server.
        /// </summary>
        public void CancelDeleteSearchKey()
        {
            this.IsDeleteSearchKeyVisible = false;
            this.IsDeleteSearchKeyConfirmButtonVisible = false;
            this.DeleteSearchKeyConfirmText = string.Empty;
            this.DeleteInstance = null;
        }



        #region Service Calls

        /// <summary>
        /// Fetches every group with its keys and rebuilds GroupItems. The expected response nests
        /// Result, Table and a list whose first element maps group names to rows. A response of
        /// another shape, such as an error object, fails deserialization and is handled by the
        /// JsonSerializationException branch.
        /// </summary>
        private async System.Threading.Tasks.Task GetSearchKeyList(bool is_from_inital_navigation = false)
        {
            // Declared outside the try block so the JsonSerializationException handler can parse
            // the same response text again.
            dynamic data_src = string.Empty;
            try
            {
                data_src = await api_service.GetSearchKeyList(true, true, true, 0);
                if (data_src != null)
                {
                    // Loading ends as soon as any non-null response arrives, before parsing, so it
                    // also ends when parsing then fails.
                    this.IsLoading = false;

                    search_key_list = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, List<Dictionary<string, object>>>>>>>(data_src)["Result"]["Table"][0];
                    ObservableCollection<SearchKeyGroup> source_list = new ObservableCollection<SearchKeyGroup>();
                    foreach (KeyValuePair<string, List<Dictionary<string, object>>> key_value in search_key_list)
                    {
                        long id = Convert.ToInt64(key_value.Value[0]["id1"]);
                        int seq = Convert.ToInt32(key_value.Value[0]["seq1"]);
                        SearchKeyGroup search_key_group = new SearchKeyGroup(id, key_value.Key, seq);

                        foreach (Dictionary<string, object> search_key_item in key_value.Value)
                        {
                            if (search_key_item["id"] == null)
                            {
                                break;
                            }

                            SearchKey k = new SearchKey(search_key_item, "");
                            search_key_group.Add(k);
                        }

                        // On initial navigation, the first group is expanded and every later group
                        // is collapsed and recorded. With groups A, B and C on first visit, A is
                        // open and the IDs of B and C are saved. On any other call, such as a
                        // reload after an edit, saved state is reapplied.
                        if (is_from_inital_navigation)
                        {
                            if (source_list.Count == 0)
                            {
                                search_key_group.IsCollapsed = false;
                            }
                            else
                            {
                                search_key_group.IsCollapsed = true;
                                if (!_collapsed_group_ids.Contains(search_key_group.ID))
                                {
                                    _collapsed_group_ids.Add(search_key_group.ID);
                                }
                            }
                        }
                        else
                        {
                            if (_collapsed_group_ids.Contains(search_key_group.ID))
                            {
                                search_key_group.IsCollapsed = true;
                            }
                        }

                        source_list.Add(search_key_group);
                    }
                    this.GroupItems = source_list;
                    // Drives the empty-state view when the server returns no groups.
                    this.IsRecordNotFound = this.GroupItems.Count == 0;
                }
                else
                {
                    // A null response is treated as a lost session and logs the user out.
                    Common.Logout(_navigationService, "", false);
                }
            }
            catch (JsonSerializationException jse)
            {
                try
                {
                    // Reparses the response as a flat Result object to read success and
                    // error_code. Error code -900 sends the user to AccountPage by an absolute
                    // URI, which replaces the navigation stack. Any other failure, and any error
                    // in this reparse, is ignored.
                    Dictionary<string, Dictionary<string, object>> response = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(data_src);

                    if (!Convert.ToBoolean(response["Result"]["success"]))
                    {
                        if (Convert.ToString(response["Result"]["error_code"]) == "-900")
                        {
                            await _navigationService.NavigateAsync(new Uri("/CustomMasterDetailPage/CustomNavigationPage/AccountPage", UriKind.Absolute));
                        }
                    }
                }
                catch { }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// Creates a group and reloads the list on success. Known error codes map to messages: -900
        /// means no admin privileges and -200 means the group name already exists. Any other code
        /// shows a generic system error.
        /// </summary>
        private async void AddSearchKeyGroup(string name)
        {
            try
            {
                dynamic data_src = await api_service.AddSearchKeyGroup(name, 0);
                if (data_src != null)
                {
                    Dictionary<string, Dictionary<string, object>> response = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(data_src);

                    if (Convert.ToBoolean(response["Result"]["success"]))
                    {
                        await GetSearchKeyList();
                    }
                    else
                    {
                        string error_code = Convert.ToString(response["Result"]["error_code"]);
                        string error_msg = string.Empty;
                        switch (error_code)
                        {
                            case "-900":
                                error_msg = i18n.AppResources.ErrorMsg_NoAdminPrivileges;
                                break;
                            case "-200":
                                error_msg = i18n.AppResources.ErrorMsg_SearchKeyGroupAlreadyExist;
                                break;
                            default:
                                error_msg = i18n.AppResources.ErrorMsg_SystemError;
                                break;
                        }

                        if (!string.IsNullOrWhiteSpace(error_msg))
                        {
                            await _pageDialogService.DisplayAlertAsync(i18n.AppResources.Error, error_msg, i18n.AppResources.OK);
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
        /// Serves rename, move up and move down, which differ only in the name and seq passed. The
        /// error codes are mapped the same way as in AddSearchKeyGroup.
        /// </summary>
        private async void UpdateSearchKeyGroup(SearchKeyGroup s, string name, int seq)
        {
            try
            {
                dynamic data_src = await api_service.UpdateSearchKeyGroup(s.ID, name, seq);
                if (data_src != null)
                {
                    Dictionary<string, Dictionary<string, object>> response = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(data_src);

                    if (Convert.ToBoolean(response["Result"]["success"]))
                    {
                        await GetSearchKeyList();
                    }
                    else
                    {
                        string error_code = Convert.ToString(response["Result"]["error_code"]);
                        string error_msg = string.Empty;
                        switch (error_code)
                        {
                            case "-900":
                                error_msg = i18n.AppResources.ErrorMsg_NoAdminPrivileges;
                                break;
                            case "-200":
                                error_msg = i18n.AppResources.ErrorMsg_SearchKeyGroupAlreadyExist;
                                break;
                            default:
                                error_msg = i18n.AppResources.ErrorMsg_SystemError;
                                break;
                        }

                        if (!string.IsNullOrWhiteSpace(error_msg))
                        {
                            await _pageDialogService.DisplayAlertAsync(i18n.AppResources.Error, error_msg, i18n.AppResources.OK);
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
        /// Returns a Task so ConfirmDeleteSearchKey can await it before resetting the dialog. It
        /// reloads on success, and a response with success false shows no message.
        /// </summary>
        private async System.Threading.Tasks.Task DeleteSearchKeyGroup(SearchKeyGroup s)
        {
            try
            {
                dynamic data_src = await api_service.RemoveSearchKeyGroup(s.ID);
                if (data_src != null)
                {
                    Dictionary<string, Dictionary<string, object>> response = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(data_src);

                    if (Convert.ToBoolean(response["Result"]["success"]))
                    {
                        await GetSearchKeyList();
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
        /// Sends the key's persisted fields built by PersistentDynamicObject. It reloads on success
        /// and shows no message when the server reports failure.
        /// </summary>
        private async void UpdateSearchKey(SearchKey s)
        {
            try
            {
                dynamic data_src = await api_service.UpdateSearchKey(s.ID, s.PersistentDynamicObject());
                if (data_src != null)
                {
                    Dictionary<string, Dictionary<string, object>> response = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(data_src);

                    if (Convert.ToBoolean(response["Result"]["success"]))
                    {
                        await GetSearchKeyList();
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
        /// Removes a key using both its group ID and its own ID. Error code -210 shows a message
        /// that this key may not be deleted, and any other failure code shows a system error.
        /// </summary>
        private async System.Threading.Tasks.Task DeleteSearchKey(SearchKey s)
        {
            try
            {
                dynamic data_src = await api_service.RemoveSearchKey(s.SearchKeyGroupID, s.ID, false);
                if (data_src != null)
                {
                    Dictionary<string, Dictionary<string, object>> response = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(data_src);

                    if (Convert.ToBoolean(response["Result"]["success"]))
                    {
                        await GetSearchKeyList();
                    }
                    else
                    {
                        string error_code = Convert.ToString(response["Result"]["error_code"]);
                        string error_msg = string.Empty;
                        if (error_code == "-210")
                        {
                            error_msg = i18n.AppResources.ErrorMsg_SearchKeyDeleteNotAllowed;
                        }
                        else
                        {
                            error_msg = i18n.AppResources.ErrorMsg_SystemError;
                        }

                        if (!string.IsNullOrWhiteSpace(error_msg))
                        {
                            await _pageDialogService.DisplayAlertAsync(i18n.AppResources.Error, error_msg, i18n.AppResources.OK);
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

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// Raised by RaiseIsActiveChanged whenever IsActive changes value.
        /// </summary>
        public event EventHandler IsActiveChanged;

        #endregion

    }
}
