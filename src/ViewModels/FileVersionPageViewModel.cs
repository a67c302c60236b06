/*
 * Shows the archived versions of the Document received on navigation, and lets the user restore or
 * remove one. OnNavigatedTo stores the Document, plus an optional Group, and calls GetVersionList
 * to fill Items. Tapping a version records it in selected_version and opens an action sheet.
 * GoAction reads the picked key, asks for confirmation, calls the restore or remove API for the
 * Document and selected_version, and passes the reply to OnVersion. OnVersion signs out on a null
 * reply, reloads the list on success, or shows the server's error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// A file's archived versions (version control on): restore one, which makes it the current
    /// file, or remove one.
    /// </summary>
    public class FileVersionPageViewModel : BindableBase, INavigatedAware
    {
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;
        protected ValnoDorAPIService api_service;

        public DelegateCommand<Document> ItemTappedCommand { get; set; }
        public DelegateCommand<object> ListActionItemTappedCommand { get; set; }
        public DelegateCommand CancelActionCommand { get; set; }

        private Document _document;
        public Document Document { get => _document; set => SetProperty(ref _document, value); }

        private ChatGroup _group;
        public ChatGroup Group { get => _group; set => SetProperty(ref _group, value); }

        private ObservableCollection<Document> _items = new ObservableCollection<Document>();
        public ObservableCollection<Document> Items { get => _items; set => SetProperty(ref _items, value); }

        private bool _isLoading;
        public bool IsLoading { get => _isLoading; set => SetProperty(ref _isLoading, value); }

        private bool _isFileNotFound;
        public bool IsFileNotFound { get => _isFileNotFound; set => SetProperty(ref _isFileNotFound, value); }

        private string _actionSheetName = string.Empty;
        public string ActionSheetName { get => _actionSheetName; set => SetProperty(ref _actionSheetName, value); }

        private ObservableCollection<object> _action_list = new ObservableCollection<object>();
        public ObservableCollection<object> ActionList { get => _action_list; set => SetProperty(ref _action_list, value); }

        private bool _showActionList;
        public bool ShowActionList { get => _showActionList; set => SetProperty(ref _showActionList, value); }

        /// <summary>The version the action sheet acts on.</summary>
        private Document selected_version;

        public FileVersionPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            api_service = new ValnoDorAPIService(false);

            ItemTappedCommand = new DelegateCommand<Document>(ListVersionAction);
            ListActionItemTappedCommand = new DelegateCommand<object>(GoAction);
            // Cancel only hides the sheet; selected_version stays set until the next tap.
            CancelActionCommand = new DelegateCommand(() => ShowActionList = false);
        }

        private void ListVersionAction(Document version)
        {
            selected_version = version;
            // The sheet is titled with the version's upload time, as yyyy-MM-dd HH:mm:ss.
            ActionSheetName = version.UploadedTime.ToString("yyyy-MM-dd HH:mm:ss");
            ActionList = new ObservableCollection<object>
            {
                new ActionSheetItem(AppResources.Recover, AppResources.Recover, "cp_recycle_w.png", "Item"),
                new ActionSheetItem(AppResources.Remove, AppResources.Remove, "cp_remove_w.png", "Item"),
            };
            ShowActionList = true;
        }

        private async void GoAction(object s)
        {
            var key = ((ActionSheetItem)s).Key;
            // The sheet closes before the confirmation dialog opens.
            ShowActionList = false;
            if (key == AppResources.Recover)
            {
                if (await _pageDialogService.DisplayAlertAsync(AppResources.Recover, AppResources.ConfirmMsg_RecoverItems, AppResources.OK, AppResources.Cancel))
                {
                    // The file's ID and the chosen version's ID go to the server together.
                    await OnVersion(await api_service.RestoreArchFile(Document.ID, selected_version.ID));
                }
            }
            else if (key == AppResources.Remove)
            {
                if (await _pageDialogService.DisplayAlertAsync(AppResources.Remove, AppResources.ConfirmMsg_PermanentRemoveItems, AppResources.OK, AppResources.Cancel))
                {
                    await OnVersion(await api_service.RemoveArchFile(Document.ID, selected_version.ID));
                }
            }
        }

        /// <summary>
        /// A null answer signs the user out; success reloads the versions, a failure shows the
        /// server's message.
        /// </summary>
        private async Task OnVersion(dynamic remote_data_src)
        {
            try
            {
                if (remote_data_src == null)
                {
                    Common.Logout(_navigationService, "");
                    return;
                }
                // The reply must have the shape {"Result":{"success":…, "error":…}}. A missing key
                // throws and ends in HandleCommonException.
                var d = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>((string)remote_data_src);
                if (Convert.ToBoolean(d["Result"]["success"]))
                {
                    // The list is read again so the change shows up.
                    await GetVersionList();
                }
                else
                {
                    await _pageDialogService.DisplayAlertAsync(AppResources.Version, Convert.ToString(d["Result"]["error"]), AppResources.OK);
                }
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }

        private async Task GetVersionList()
        {
            try
            {
                IsLoading = true;
                var data_src = await api_service.GetArchFileList(Document.ID);
                // A null reply signs the user out. IsLoading is still cleared by the finally
                // block.
                if (data_src == null)
                {
                    Common.Logout(_navigationService, "");
                    return;
                }
                var d = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>((string)data_src);
                var items = new ObservableCollection<Document>();
                foreach (var row in d["Result"]["Table"])
                {
                    // Group?.Target passes null when no Group came with the navigation.
                    items.Add(new Document("file", row, Group?.Target));
                }
                Items = items;
                // An empty list sets the not-found state; so does an empty Table.
                IsFileNotFound = Items.Count == 0;
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
            finally
            {
                IsLoading = false;
            }
        }

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            // The Document is read, and the list loaded, only on forward navigation. Returning
            // from another page keeps the list as it was.
            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                Document = parameters.GetValue<Document>("Document");
                // Group is optional; without it, Group keeps its previous value.
                if (parameters.ContainsKey("Group"))
                {
                    Group = parameters.GetValue<ChatGroup>("Group");
                }
                await GetVersionList();
            }
        }
    }
}
