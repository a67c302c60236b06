/*
 * Shows and edits the search key values of one or more files for a chat group, and saves them
 * through the API service. On a forward navigation it takes the file IDs, group and write
 * permission from the parameters and loads the key definitions and file values twice: first from
 * the cache service, then from the API service. Both times UpdateItemList parses the JSON into
 * SearchKeyGroup objects. Edits set UpdateSearchKey through ToggleUpdateSearchKey, and Save or a
 * ten-second timer then sends every value through UpdateSearchKeyIndex. Which groups are expanded
 * is kept per account in Common.Expanded_Search_Key_Group_IDs, so it carries over to later
 * instances of this view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Net.Http;
using System.Threading.Tasks;

using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;

using FFImageLoading;

using Newtonsoft.Json;

using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
    public class FileKeyPageViewModel : BindableBase, INavigatedAware, IActiveAware
    {
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Two service instances: the one built with true is read first in GetFileKeyDetail and by
        /// Reset, and the plain one gives the values that make the page editable and receives the
        /// updates.
        /// </summary>
        protected ValnoDorAPIService api_service;
        protected ValnoDorAPIService cache_service;

        public FileKeyPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator)
        {
            this._navigationService = navigationService;
            this._pageDialogService = pageDialogService;
            this._eventAggregator = eventAggregator;
            this.api_service = new ValnoDorAPIService();
            this.cache_service = new ValnoDorAPIService(true);

            this.SaveCommand = new DelegateCommand(Save);
            this.ResetCommand = new DelegateCommand(Reset);
            this.ClearCommand = new DelegateCommand(Clear);
            this.ToggleUpdateSearchKeyCommand = new DelegateCommand<SearchKey>(ToggleUpdateSearchKey);
            this.ExpandSearchKeyGroupCommand = new DelegateCommand<SearchKeyGroup>(ExpandSearchKeyGroup);
            this.CollapseSearchKeyGroupCommand = new DelegateCommand<SearchKeyGroup>(CollapseSearchKeyGroup);
            this.ExpandCollapseSearchKeyGroupCommand = new DelegateCommand<SearchKeyGroup>(ExpandCollapseSearchKeyGroup);
            this.AlterMultipleKeyValuesCommand = new DelegateCommand<SearchKey>(AlterMultipleKeyValues);
            this.ClearSearchKeyValueCommand = new DelegateCommand<SearchKey>(ClearSearchKeyValue);
            this.ShowDocumentSelectorCommand = new DelegateCommand<SearchKey>(ShowDocumentSelector);

            // The per-account list object is shared, not copied. When the account already has an
            // entry, this instance adopts that same list, so the Add and Remove calls in the
            // expand and collapse commands change the shared entry directly. Otherwise this
            // instance's empty list is registered as the account's entry.
            string account_key = Common.GetAccountKey();
            if (Common.Expanded_Search_Key_Group_IDs.ContainsKey(account_key))
            {
                this.expanded_search_key_group_ids = Common.Expanded_Search_Key_Group_IDs[account_key];
            }
            else
            {
                Common.Expanded_Search_Key_Group_IDs[account_key] = this.expanded_search_key_group_ids;
            }

            // IsLoading stays true until UpdateItemList finishes a build. While it is true,
            // ToggleUpdateSearchKey ignores calls, so values set while keys are being built do not
            // mark the page for saving.
            this.IsLoading = true;
            this.GroupItems = new ObservableCollection<SearchKeyGroup>();
        }

        #region -- Public properties --

        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand ResetCommand { get; set; }
        public DelegateCommand ClearCommand { get; set; }
        public DelegateCommand<SearchKey> ToggleUpdateSearchKeyCommand { get; set; }
        public DelegateCommand<SearchKeyGroup> ExpandSearchKeyGroupCommand { get; set; }
        public DelegateCommand<SearchKeyGroup> CollapseSearchKeyGroupCommand { get; set; }
        public DelegateCommand<SearchKeyGroup> ExpandCollapseSearchKeyGroupCommand { get; set; }
        public DelegateCommand<SearchKey> AlterMultipleKeyValuesCommand { get; set; }
        public DelegateCommand<SearchKey> ClearSearchKeyValueCommand { get; set; }
        public DelegateCommand<SearchKey> ShowDocumentSelectorCommand { get; set; }

        public bool CanNavigate { get { return _canNavigate; } set { SetProperty(ref _canNavigate, value); } }
        public bool IsLoading { get { return _isLoading; } set { SetProperty(ref _isLoading, value); } }

        public bool IsEditable { get { return _isEditable; } set { SetProperty(ref _isEditable, value); } }
        public bool IsNavigatedTo { get { return _isNavigatedTo; } set { SetProperty(ref _isNavigatedTo, value); } }
        public bool IsWritePermitted { get { return _isWritePermitted; } set { SetProperty(ref _isWritePermitted, value); } }

        /// <summary>
        /// SetProperty runs RaiseIsActiveChanged only when the value actually changes, so setting
        /// the same value twice raises IsActiveChanged once.
        /// </summary>
        public bool IsActive { get => _isActive; set => SetProperty(ref _isActive, value, RaiseIsActiveChanged); }

        public event EventHandler IsActiveChanged;

        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }


        public ChatGroup Group { get { return _group; } set { SetProperty(ref _group, value); } }
        public DocumentSelector DocumentSelector { get { return _documentSelector; } set { SetProperty(ref _documentSelector, value); } }

        public List<long> IDs { get { return this._ids; } set { SetProperty(ref _ids, value); } }
        public bool IsOwner { get { return this._isOwner; } set { SetProperty(ref _isOwner, value); } }
        public bool UpdateSearchKey { get { return this._updateSearchKey; } set { SetProperty(ref _updateSearchKey, value); } }
        public ObservableCollection<SearchKeyGroup> GroupItems { get { return this._group_items; } set { SetProperty(ref _group_items, value); } }
        protected Dictionary<string, SearchKeyGroup> search_key_group_dict = new Dictionary<string, SearchKeyGroup>();

        #endregion

        #region -- Command events --

        /// <summary>
        /// The flag is cleared before the await, so a timer tick during the save does not start a
        /// second send. UpdateSearchKeyIndex then sends only if at least one key has MarkChanged
        /// set.
        /// </summary>
        private async void Save()
        {
            if (this.UpdateSearchKey)
            {
                this.UpdateSearchKey = false;
                await this.UpdateSearchKeyIndex();
            }
        }

        private async void Reset()
        {
            if (this.IsEditable)
            {
                string title = AppResources.Undo;
                string message = AppResources.ConfirmMsg_UndoSearchKeyValues;
                var answer = await this._pageDialogService.DisplayAlertAsync(title, message, AppResources.OK, AppResources.Cancel);

                if (answer == true)
                {
                    try
                    {
                        // The values are reloaded from the cache service and rebuilt with the key
                        // definitions already held, so the screen returns to the last cached
                        // state. After a successful save that cache holds the saved values.
                        this.file_search_key_index_data_src = await this.cache_service.GetFileSearchKeyIndexList(this.IDs);
                        this.UpdateItemList(this.search_key_data_src, this.file_search_key_index_data_src);
                        this.UpdateSearchKey = false;
                    }
                    catch (Exception ex)
                    {
                        Common.HandleCommonException(ex, this._pageDialogService);
                    }
                }
            }
        }

        /// <summary>
        /// Keys flagged ContainMultipleKeyValues, which hold differing values across the selected
        /// files, are skipped. UpdateSearchKey is then set directly, without going through
        /// ToggleUpdateSearchKey.
        /// </summary>
        private async void Clear()
        {
            if (this.IsEditable)
            {
                string title = AppResources.Clear;
                string message = AppResources.ConfirmMsg_ClearSearchKeyValues;
                var answer = await this._pageDialogService.DisplayAlertAsync(title, message, AppResources.OK, AppResources.Cancel);

                if (answer == true)
                {
                    foreach (SearchKeyGroup group in this.GroupItems)
                    {
                        foreach (SearchKey search_key in group.DataList())
                        {
                            if (!search_key.ContainMultipleKeyValues)
                            {
                                this.ClearSearchKeyValue(search_key);
                            }
                        }
                    }

                    this.UpdateSearchKey = true;
                }
            }
        }

        /// <summary>
        /// IsLoading is raised around the change, so any ToggleUpdateSearchKey call made during it
        /// is ignored. The group ID is recorded in the shared expanded list so later builds open
        /// this group.
        /// </summary>
        private void ExpandSearchKeyGroup(SearchKeyGroup group)
        {
            this.IsLoading = true;

            group.IsCollapsed = false;
            this.expanded_search_key_group_ids.Add(group.ID);

            this.IsLoading = false;
        }

        private void CollapseSearchKeyGroup(SearchKeyGroup group)
        {
            this.IsLoading = true;

            group.IsCollapsed = true;
            // Remove takes out one occurrence of the ID. The Contains check only skips the call
            // when the ID is absent.
            if (this.expanded_search_key_group_ids.Contains(group.ID))
            {
                this.expanded_search_key_group_ids.Remove(group.ID);
            }

            this.IsLoading = false;
        }

        private void ExpandCollapseSearchKeyGroup(SearchKeyGroup group)
        {
            this.IsLoading = true;

            // After the flip, the ID is added only when the group is now open and absent, and
            // removed only when it is now closed and present.
            group.IsCollapsed = !group.IsCollapsed;
            if (group.IsCollapsed && this.expanded_search_key_group_ids.Contains(group.ID))
            {
                this.expanded_search_key_group_ids.Remove(group.ID);
            }
            else if (!group.IsCollapsed && !this.expanded_search_key_group_ids.Contains(group.ID))
            {
                this.expanded_search_key_group_ids.Add(group.ID);
            }

            this.IsLoading = false;
        }

        /// <summary>
        /// A key counts only if it belongs to the current build (current_search_key_list) and has
        /// MarkChanged set. Calls for keys from an earlier build, or calls made while loading,
        /// leave UpdateSearchKey unchanged.
        /// </summary>
        private void ToggleUpdateSearchKey(SearchKey searchKey)
        {
            if (!this.IsLoading && searchKey != null && searchKey.MarkChanged && this.current_search_key_list.Contains(searchKey))
            {
                this.UpdateSearchKey = true;
            }
        }

        /// <summary>
        /// After confirmation the key drops its multiple-value state and its relation and gets an
        /// empty value, so it can be edited like a single-value key. UpdateSearchKey is not set
        /// here.
        /// </summary>
        private async void AlterMultipleKeyValues(SearchKey searchKey)
        {
            if (this.IsEditable)
            {
                string title = AppResources.MultipleValues;
                string message = AppResources.ConfirmMsg_AlterMultipleKeyValues;
                var answer = await this._pageDialogService.DisplayAlertAsync(title, message, AppResources.OK, AppResources.Cancel);

                if (answer == true)
                {
                    searchKey.ContainMultipleKeyValues = false;
                    searchKey.UnsetRelations();
                    searchKey.Value = string.Empty;
                }
            }
        }

        /// <summary>
        /// Combo keys are first set to " ", the same string as the blank entry UpdateItemList puts
        /// at the front of ValueList, before SetSelectedItem runs. The last if/else stands apart
        /// from the first two checks: every non-date key, combo keys included, ends with Value set
        /// to string.Empty.
        /// </summary>
        private void ClearSearchKeyValue(SearchKey searchKey)
        {
            if (searchKey.IsComboType)
            {
                searchKey.Value = " ";
                searchKey.SetSelectedItem();
            }
            if (searchKey.IsRelationType)
            {
                searchKey.UnsetRelations();
                searchKey.Value = string.Empty;
            }
            if (searchKey.IsDateType)
            {
                searchKey.DateValue = null;
                searchKey.Value = string.Empty;
            }
            else
            {
                searchKey.Value = string.Empty;
            }
        }

        /// <summary>
        /// The key is remembered in _document_selection_affected_keys so OnNavigatedTo can apply
        /// the choice when navigation returns. A non-blank Value is parsed as a document ID with
        /// Convert.ToInt64, which throws on non-numeric text.
        /// </summary>
        private async void ShowDocumentSelector(SearchKey searchKey)
        {
            if (searchKey != null && this.IsWritePermitted)
            {
                this._document_selection_affected_keys = new List<SearchKey>() { searchKey };

                this.DocumentSelector.DocumentIDs = new List<long>();
                if (!string.IsNullOrWhiteSpace(searchKey.Value))
                {
                    this.DocumentSelector.DocumentIDs = new List<long>() { Convert.ToInt64(searchKey.Value) };
                }
                // The same DocumentSelector instance goes along as a parameter. On return, its
                // IsConfirmed and Documents are read back.
                var nav_param = new NavigationParameters();
                nav_param.Add("GroupID", this.Group.GroupID);
                nav_param.Add("GroupName", this.Group.GroupName);
                nav_param.Add("FolderID", searchKey.RelationFolderID);
                nav_param.Add("DocumentSelector", this.DocumentSelector);
                await this._navigationService.NavigateAsync(new Uri("CustomNavigationPage/DocumentSelectionPage", UriKind.Relative), nav_param, true);
            }
        }

        #endregion

        #region -- Navigation event --

        /// <summary>
        /// Only the field is set, so no property change is raised. The running timer sees false at
        /// its next tick and stops.
        /// </summary>
        async void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            this._isNavigatedTo = false;
            this._eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(false);
        }

        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            this.CanNavigate = true;
            this._isNavigatedTo = true;

            // A back navigation keeps the current list and edits without reloading. It only
            // restores the nav bar and applies any document selection.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                if (this.Group != null && this.Group.GroupID > 0 && !this.Group.IsSearchPermitted)
                {
                    this._eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(true);
                }

                if (parameters.ContainsKey("BackFromDocumentSelector"))
                {
                    bool back_from_documentselector = parameters.GetValue<bool>("BackFromDocumentSelector");
                    if (back_from_documentselector && this.DocumentSelector.IsConfirmed)
                    {
                        // The first selected document becomes the relation, and its ID is stored
                        // as the key's value. An empty selection clears both the relation and the
                        // value.
                        _document_selection_affected_keys.ForEach(x =>
                        {
                            if (DocumentSelector.Documents.Count > 0)
                            {
                                Document selected_document = DocumentSelector.Documents[0];
                                x.SetFileRelations(selected_document);
                                x.Value = selected_document.ID.ToString();
                            }
                            else
                            {
                                x.UnsetRelations();
                                x.Value = string.Empty;
                            }
                        });
                    }
                }
            }
            else
            {
                if (parameters.ContainsKey("IDs"))
                {
                    this.IDs = parameters.GetValue<List<long>>("IDs");
                }

                // The group sets write permission first, and an explicit IsWritePermitted
                // parameter read afterwards overrides it.
                if (parameters.ContainsKey("Group"))
                {
                    this.Group = parameters.GetValue<ChatGroup>("Group");
                    this.IsWritePermitted = this.Group.IsWritePermitted;
                }
                if (parameters.ContainsKey("IsWritePermitted"))
                {
                    this.IsWritePermitted = parameters.GetValue<bool>("IsWritePermitted");
                }

                // UpdateNavBarEvent is published with true only for a real group (ID above zero)
                // that does not permit search. OnNavigatedFrom publishes false.
                if (this.Group != null && this.Group.GroupID > 0 && !this.Group.IsSearchPermitted)
                {
                    this._eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(true);
                }

                // Loading is awaited before the flag is reset and the timer started, so nothing
                // set during the load is saved by the first tick.
                await this.GetFileKeyDetail();

                this.UpdateSearchKey = false;
                this.StartUpdateTimer();
            }
        }

        #endregion

        #region -- Private helpers --

        ChatGroup _group = new ChatGroup();
        DocumentSelector _documentSelector = new DocumentSelector();
        bool _canNavigate = true;
        bool _isLoading;
        bool _isEditable;
        bool _isNavigatedTo;
        bool _isWritePermitted;
        List<long> _ids;
        bool _isOwner;
        bool _updateSearchKey;
        ObservableCollection<SearchKeyGroup> _group_items;
        bool _isActive;

        private List<SearchKey> _document_selection_affected_keys = new List<SearchKey>();

        List<long> expanded_search_key_group_ids = new List<long>();
        /// <summary>
        /// Both fields hold the raw JSON strings from the services. They are passed to
        /// UpdateItemList as dynamic, and Reset reuses search_key_data_src.
        /// </summary>
        object search_key_data_src;
        object file_search_key_index_data_src = string.Empty;
        List<SearchKey> current_search_key_list = new List<SearchKey>();

        /// <summary>
        /// The cache pass fills the screen only when both cached strings are non-null. The API pass
        /// then rebuilds the list and enables editing only if writing is permitted. A null from the
        /// API logs the user out. If an exception comes before any build, IsLoading keeps the true
        /// value set in the constructor.
        /// </summary>
        private async Task GetFileKeyDetail()
        {
            try
            {
                //get pool cache
                this.search_key_data_src = await this.cache_service.GetSearchKeyList();
                this.file_search_key_index_data_src = await this.cache_service.GetFileSearchKeyIndexList(this.IDs);
                if (this.search_key_data_src != null && this.file_search_key_index_data_src != null)
                {
                    this.UpdateItemList(this.search_key_data_src, this.file_search_key_index_data_src);
                }

                this.search_key_data_src = await this.api_service.GetSearchKeyList();
                this.file_search_key_index_data_src = await this.api_service.GetFileSearchKeyIndexList(this.IDs);
                if (this.search_key_data_src != null && this.file_search_key_index_data_src != null)
                {
                    this.UpdateItemList(this.search_key_data_src, this.file_search_key_index_data_src);
                    this.IsEditable = this.IsWritePermitted;
                }
                else
                {
                    Common.Logout(this._navigationService);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, this._pageDialogService);
            }
        }

        private void UpdateItemList(dynamic search_key_data_src, dynamic file_search_key_index_data_src)
        {
            // The key definitions parse as Result, then Table, a list whose first element maps
            // each group name to its key rows. The file values parse as Result, then Table, a list
            // of rows with search_keyid, search_value and optional r_ relation fields.
            Dictionary<string, Dictionary<string, List<Dictionary<string, List<Dictionary<string, dynamic>>>>>> so = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, List<Dictionary<string, dynamic>>>>>>>(search_key_data_src);
            Dictionary<string, Dictionary<string, List<Dictionary<string, dynamic>>>> fso = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, dynamic>>>>>(file_search_key_index_data_src);

            this.current_search_key_list.Clear();

            ObservableCollection<SearchKeyGroup> app_view_groups = new ObservableCollection<SearchKeyGroup>();
            Dictionary<long, dynamic> search_key_dict = new Dictionary<long, dynamic>();
            foreach (Dictionary<string, dynamic> item in fso["Result"]["Table"])
            {
                long search_key_id = Convert.ToInt64(item["search_keyid"]);

                dynamic eo = new ExpandoObject();
                eo.search_value = Convert.ToString(item["search_value"]);
                eo.r_filename = item.ContainsKey("r_filename") ? Convert.ToString(item["r_filename"]) : string.Empty;
                eo.r_physical_filename = item.ContainsKey("r_physical_filename") ? Convert.ToString(item["r_physical_filename"]) : string.Empty;
                eo.r_filetype = item.ContainsKey("r_filetype") ? Convert.ToString(item["r_filetype"]) : string.Empty;
                eo.r_folder_user_id = item.ContainsKey("r_folder_user_id") ? Convert.ToString(item["r_folder_user_id"]) : string.Empty;
                eo.r_folder_id = item.ContainsKey("r_folder_id") ? Convert.ToInt64(item["r_folder_id"]) : 0;

                // With several files, a key can appear once per file. The first row is kept, with
                // its relation fields. A later row with a different search_value sets the kept
                // value to null, and it stays null after that. For example, rows "A" and "B" for
                // key 3 give null, while "A" and "A" keep "A".
                if (!search_key_dict.ContainsKey(search_key_id))
                {
                    search_key_dict.Add(search_key_id, eo);
                }
                else
                {
                    if (search_key_dict[search_key_id].search_value != eo.search_value)
                    {
                        search_key_dict[search_key_id].search_value = null;
                    }
                }
            }

            foreach (KeyValuePair<string, List<Dictionary<string, dynamic>>> kvp in so["Result"]["Table"][0])
            {
                // The group's ID and sequence are read from its first row, so each group's row
                // list must be non-empty or the index throws.
                long app_view_group_id = Convert.ToInt64(kvp.Value[0]["id1"]);
                int app_view_group_sequence = Convert.ToInt32(kvp.Value[0]["seq1"]);
                SearchKeyGroup f_item = new SearchKeyGroup(app_view_group_id, kvp.Key, app_view_group_sequence);

                foreach (Dictionary<string, dynamic> item in kvp.Value)
                {
                    SearchKey sk;
                    // A key with a stored file value gets that value, possibly null after merging,
                    // and its relation. A key without one uses the definition alone.
                    if (search_key_dict.ContainsKey(Convert.ToInt64(item["id"])))
                    {
                        dynamic obj = search_key_dict[Convert.ToInt64(item["id"])];
                        sk = new SearchKey(item, obj.search_value);
                        sk.SetFileRelations(obj.r_filename, obj.r_filetype, obj.r_folder_user_id, obj.r_physical_filename, obj.r_folder_id);
                    }
                    else
                    {
                        sk = new SearchKey(item);
                    }
                    if (sk.IsComboType)
                    {
                        // Combo keys get a blank entry at position 0, so the cleared " " value has
                        // an item to select.
                        sk.ValueList.Insert(0, new KeyValueItem(string.Empty, " "));
                    }

                    f_item.Add(sk);
                    this.current_search_key_list.Add(sk);
                    // MarkChanged is reset after construction and SetFileRelations, so every key
                    // starts the build unchanged.
                    sk.MarkChanged = false;
                }

                // A group is open only if its ID is in the shared per-account list, so expansions
                // survive reloads and new instances.
                if (this.expanded_search_key_group_ids.Contains(f_item.ID))
                {
                    f_item.IsCollapsed = false;
                }
                else
                {
                    f_item.IsCollapsed = true;
                }
                app_view_groups.Add(f_item);
            }

            // A new collection replaces the old one, and current_search_key_list was cleared
            // above, so keys from the previous build no longer count as edits.
            this.GroupItems = app_view_groups;
            this.IsLoading = false;
        }


        /// <summary>
        /// Every key with a non-null Value goes into the payload, not only the changed ones. The
        /// request is sent only when force_update is true or some key has MarkChanged. MarkChanged
        /// is reset while the payload is collected, before the send result is known.
        /// </summary>
        private async Task UpdateSearchKeyIndex(bool force_update = false)
        {
            try
            {
                bool need_update = force_update;
                List<dynamic> search_key_data = new List<dynamic>();
                foreach (SearchKeyGroup group in this.GroupItems)
                {
                    foreach (SearchKey item in group.DataList())
                    {
                        if (item.Value != null)
                        {
                            dynamic eo = new ExpandoObject();
                            eo.search_keyid = item.ID;
                            eo.search_value = item.Value;

                            search_key_data.Add(eo);
                        }

                        if (item.MarkChanged)
                        {
                            need_update = true;
                            item.MarkChanged = false;
                        }
                    }
                }

                if (need_update)
                {
                    dynamic api_return = await this.api_service.UpdateFileSearchKeyIndex(this.IDs, search_key_data);

                    // A null reply logs the user out. A reply with success false is shown as an
                    // error; the values stay on screen, and all are sent with the next change.
                    if (api_return != null)
                    {
                        // The reply parses as Result, then success.
                        Dictionary<string, Dictionary<string, dynamic>> ao = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(api_return);
                        bool update_success = Convert.ToBoolean(ao["Result"]["success"]);

                        if (update_success)
                        {
                            // Renewed, so the cache holds the saved values for the next visit.
                            await this.api_service.GetFileSearchKeyIndexList(this.IDs, cache_renew: true);
                        }
                        else
                        {
                            await this._pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_SystemError, AppResources.OK);
                        }
                    }
                    else
                    {
                        Common.Logout(this._navigationService);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, this._pageDialogService);
            }
        }

        /// <summary>
        /// Device.StartTimer calls the callback every ten seconds until it returns false, which
        /// happens at the first tick after OnNavigatedFrom. The flag is cleared before the send
        /// starts, so the next tick does not send the same changes again. UpdateSearchKeyIndex then
        /// runs on the thread pool without being awaited, and its own try/catch handles any
        /// failure.
        /// </summary>
        private void StartUpdateTimer()
        {
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                if (!this._isNavigatedTo)
                    return false;

                if (this.UpdateSearchKey)
                {
                    this.UpdateSearchKey = false;
                    Task.Run(() => { return this.UpdateSearchKeyIndex(); });
                }

                return true;
            });
        }

        ~FileKeyPageViewModel() {}

        #endregion
    }
}
