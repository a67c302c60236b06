/*
 * Edit page view model for one search key and its ordered list of values (KeyValueItem rows), used
 * in both add and edit mode. OnNavigatedTo picks the mode from the navigation parameters: an
 * existing SearchKey means edit, and a SearchKeyGroup means a new key is built in add mode. The
 * row commands change SearchKey.ValueList directly and remember the server IDs of deleted rows.
 * SaveSearchKey validates the key, flattens the rows, calls the add or update API and reads the
 * JSON reply to decide whether to go back, show an error or log out.
 */
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using Newtonsoft.Json;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// Prism view model that tracks navigation and active state; all edits happen on the SearchKey
    /// instance it holds, so callers that passed that object in see the same changes.
    /// </summary>
    public class AdminSearchKeyDetailPageViewModel : BindableBase, INavigatedAware, IActiveAware
    {
        #region = = = = = = = = = = = = Properties = = = = = = = = = = = =

        #region = = = = = = = = = = = = Protected Struct Members = = = = =

        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        protected ValnoDorAPIService api_service;
        bool _isNavigatedTo, _isActive;

        #endregion

        #region = = = = = = = = = = = = Private Members = = = = = = = =

        bool _canNavigate = true,
            _isAddMode;
        SearchKey _searchKey;
        /// <summary>
        /// Holds the positive IDs of rows removed since the last successful update; it is sent with
        /// UpdateSearchKey and cleared only after that call succeeds.
        /// </summary>
        List<long> _deletedSearchKeyLovIDs = new List<long>();

        #endregion

        #region = = = = = = = = = = = = Public Accessors = = = = = = =

        public event EventHandler IsActiveChanged;
        public DelegateCommand SaveSearchKeyCommand { get; set; }
        public DelegateCommand<KeyValueItem> ItemTappedCommand { get; set; }
        public DelegateCommand AddSearchKeyLovCommand { get; set; }
        public DelegateCommand<KeyValueItem> UpdateSearchKeyLovCommand { get; set; }
        public DelegateCommand<KeyValueItem> DeleteSearchKeyLovCommand { get; set; }
        public DelegateCommand<KeyValueItem> MoveUpSearchKeyLovCommand { get; set; }
        public DelegateCommand<KeyValueItem> MoveDownSearchKeyLovCommand { get; set; }
        public bool CanNavigate { get => _canNavigate; set => SetProperty(ref _canNavigate, value); }
        public bool IsNavigatedTo { get => _isNavigatedTo; set => SetProperty(ref _isNavigatedTo, value); }
        /// <summary>
        /// Prism's SetProperty runs the callback only when the value actually changes, so
        /// IsActiveChanged fires once per real transition.
        /// </summary>
        public bool IsActive { get => _isActive; set => SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }
        public bool IsAddMode { get => _isAddMode; set => SetProperty(ref _isAddMode, value); }
        public SearchKey SearchKey { get => _searchKey; set => SetProperty(ref _searchKey, value); }
        #endregion

        #endregion

        #region = = = = = = = = = = = = Constructor = = = = = = = = = =

        public AdminSearchKeyDetailPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            // The API service is built here with fixed arguments rather than injected, so each
            // view model instance gets its own.
            api_service = new ValnoDorAPIService(false, "");
            SaveSearchKeyCommand = new DelegateCommand(SaveSearchKey);

            AddSearchKeyLovCommand = new DelegateCommand(AddSearchKeyLov);
            UpdateSearchKeyLovCommand = new DelegateCommand<KeyValueItem>(UpdateSearchKeyLov);
            DeleteSearchKeyLovCommand = new DelegateCommand<KeyValueItem>(DeleteSearchKeyLov);
            MoveUpSearchKeyLovCommand = new DelegateCommand<KeyValueItem>(MoveUpSearchKeyLov);
            MoveDownSearchKeyLovCommand = new DelegateCommand<KeyValueItem>(MoveDownSearchKeyLov);
        }

        ~AdminSearchKeyDetailPageViewModel()
        {
        }

        #endregion

        #region = = = = = = = = = = = = Command Handlers = = = = = = = =

        /// <summary>
        /// New rows carry key "-1", which marks them as not yet stored: the delete handler ignores
        /// them, and on save they go out with id -1.
        /// </summary>
        void AddSearchKeyLov()
        {
            SearchKey.ValueList.Add(new KeyValueItem("-1", string.Empty));
        }

        void UpdateSearchKeyLov(KeyValueItem k)
        {
        }

        void DeleteSearchKeyLov(KeyValueItem k)
        {
            // Row keys are stored as strings but are numeric server IDs, so they are parsed before
            // comparison.
            long searchkeylov_id = Convert.ToInt64(k.Key);
            // Only stored rows (ID above zero) are recorded, each once; for example, deleting a
            // row with key "42" adds 42, while deleting a fresh "-1" row adds nothing.
            if (!_deletedSearchKeyLovIDs.Contains(searchkeylov_id) && searchkeylov_id > 0)
            {
                _deletedSearchKeyLovIDs.Add(searchkeylov_id);
            }
            SearchKey.ValueList.Remove(k);
        }

        void MoveUpSearchKeyLov(KeyValueItem k)
        {
            int index = SearchKey.ValueList.IndexOf(k);
            // IndexOf gives -1 for a missing item and 0 for the first one, so neither moves; an
            // item at index 2 moves to index 1.
            if (index > 0)
            {
                SearchKey.ValueList.Move(index, index - 1);
            }
        }

        void MoveDownSearchKeyLov(KeyValueItem k)
        {
            int index = SearchKey.ValueList.IndexOf(k);
            // The last item stays put; with three rows, the item at index 1 moves to index 2.
            if (index < SearchKey.ValueList.Count - 1)
            {
                SearchKey.ValueList.Move(index, index + 1);
            }
        }

        #endregion

        #region = = = = = = = = = = = = Navigation Events = = = = = = = =

        async void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            // The backing field is set directly, so no property change notification is raised for
            // IsNavigatedTo here.
            _isNavigatedTo = false;
        }

        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;
            _isNavigatedTo = true;

            try
            {
                // On back navigation the current SearchKey is kept, so edits survive returning
                // from a child page.
                if (parameters.GetNavigationMode() != NavigationMode.Back)
                {
                    if (parameters.ContainsKey("SearchKey"))
                    {
                        SearchKey = parameters.GetValue<SearchKey>("SearchKey");
                    }
                    else if (parameters.ContainsKey("SearchKeyGroup"))
                    {
                        SearchKeyGroup searchKeyGroup = parameters.GetValue<SearchKeyGroup>("SearchKeyGroup");
                        // A new key starts empty under the group's ID and name; add mode makes the
                        // save call AddSearchKey instead of UpdateSearchKey.
                        SearchKey = new SearchKey(searchKeyGroup.ID, searchKeyGroup.GroupName);
                        IsAddMode = true;
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        async void SaveSearchKey()
        {
            try
            {
                // When validation fails the alert is shown and nothing is sent; only an invalid
                // key name adds text to the message.
                if (!SearchKey.IsValid())
                {
                    string msg = "";
                    if (!SearchKey.IsKeyValid)
                    {
                        msg += AppResources.ErrorMsg_SearchKeyNameCannotBeEmpty + "\n\n";
                    }
                    await _pageDialogService.DisplayAlertAsync(AppResources.Error, msg, AppResources.OK);
                    return;
                }

                // Each row becomes a small object with id and keyvalue in the current list order,
                // so the order set by the move commands is what gets sent.
                var SearchKeyLovList = new List<dynamic>();
                foreach (KeyValueItem s in SearchKey.ValueList)
                {
                    dynamic temp = new System.Dynamic.ExpandoObject();
                    temp.id = Convert.ToInt64(s.Key);
                    temp.keyvalue = s.Value;
                    SearchKeyLovList.Add(temp);
                }

                dynamic saveSearchKeyAPI;
                // Update also sends the key's ID and the deleted row IDs, which add mode has no
                // use for.
                if (IsAddMode)
                {
                    saveSearchKeyAPI = await api_service.AddSearchKey(SearchKey.PersistentDynamicObject(), SearchKeyLovList);
                }
                else
                {
                    saveSearchKeyAPI = await api_service.UpdateSearchKey(SearchKey.ID, SearchKey.PersistentDynamicObject(), SearchKeyLovList, _deletedSearchKeyLovIDs);
                }

                // A null API reply leads to Common.Logout rather than an error dialog.
                if (saveSearchKeyAPI != null)
                {
                    // The reply is read as a JSON object whose "Result" entry holds "success" and,
                    // when that is false, "error_code".
                    Dictionary<string, Dictionary<string, dynamic>> saveSearchKeyAPIResult = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(saveSearchKeyAPI);
                    if (Convert.ToBoolean(saveSearchKeyAPIResult["Result"]["success"]))
                    {
                        // Both branches go back on success; the update branch clears the deleted
                        // IDs first so a later save does not send them again.
                        if (IsAddMode)
                        {
                            IsAddMode = false;
                            await _navigationService.GoBackAsync();
                        }
                        else
                        {
                            _deletedSearchKeyLovIDs.Clear();
                            await _navigationService.GoBackAsync();
                        }
                    }
                    else
                    {
                        string errorCode = saveSearchKeyAPIResult["Result"]["error_code"];
                        string displayErrorMsg = string.Empty;
                        // Known server codes map to specific localized messages, and any other
                        // code falls back to the system error text.
                        switch (errorCode)
                        {
                            case "-900":
                                displayErrorMsg = AppResources.ErrorMsg_NoAdminPrivileges;
                                break;
                            case "-201":
                                displayErrorMsg = AppResources.ErrorMsg_SearchKeyAlreadyExist;
                                break;
                            case "-210":
                                displayErrorMsg = AppResources.ErrorMsg_SearchKeyUpdateNotAllowed;
                                break;
                            default:
                                displayErrorMsg = AppResources.ErrorMsg_SystemError;
                                break;
                        }
                        if (!string.IsNullOrWhiteSpace(displayErrorMsg))
                        {
                            await _pageDialogService.DisplayAlertAsync(AppResources.Error, displayErrorMsg, AppResources.OK);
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
                // Any exception from validation, parsing or the API call ends here and is passed
                // to the shared handler with the dialog service.
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }


        #endregion
    }
}
