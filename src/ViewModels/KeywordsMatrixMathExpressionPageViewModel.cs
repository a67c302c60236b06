/*
 * Backs a page where the user writes named math expressions for one SearchKeyGroup, choosing from
 * three reference lists: variables (x1, x2, ... assigned to the group's plain keywords, plus fixed
 * constants), operators and functions. Tapping a reference item copies a short token to the
 * clipboard, looked up in _math_copy_dictionary, which the constructor fills for operators and
 * functions and OnNavigatedTo extends for variables. The expressions live in MathExpList. Save
 * writes them to Xamarin.Essentials Preferences as JSON keyed by account and group ID, and
 * LoadMathExpList reads them back. The list can also be shown as a QR code holding its JSON, and
 * imported by scanning such a code. IsChanged tracks unsaved edits, and IsLoading stays true from
 * construction until the first OnNavigatedTo completes.
 */
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;

namespace ChatPointX.ViewModels
{
    public class KeywordsMatrixMathExpressionPageViewModel : BindableBase, INavigatedAware
    {
        #region -- Global text:Private --

        /// <summary>
        /// Used only by Cancel to go back to the previous page.
        /// </summary>
        private INavigationService _navigationService;

        /// <summary>
        /// Shows the empty-field alert in Save and is handed to Common.HandleCommonException when
        /// going back fails.
        /// </summary>
        private IPageDialogService _pageDialogService;

        /// <summary>
        /// Opens the saved QR image in OpenQR.
        /// </summary>
        private IDownloadService _downloadService;

        private IEventAggregator _eventAggregator;

        /// <summary>
        /// Guard for Cancel: it is cleared while GoBackAsync runs and restored in the finally
        /// block, so a second cancel tapped during that time does nothing. It starts true so the
        /// first cancel can navigate.
        /// </summary>
        private bool _canNavigate = true;

        /// <summary>
        /// API services for all requests
        /// </summary>
        protected ValnoDorAPIService api_service;

        /// <summary>
        /// API cache services for all requests
        /// </summary>
        protected ValnoDorAPIService cache_service;

        /// <summary>
        /// Control property for QR text
        /// </summary>
        private string _qr_text = string.Empty;

        /// <summary>
        /// This dictionary stores the string that should be copied rather than to show to users
        /// For example, the text "Multiplication (x1 * x2)" should be copied as " *" rather than "Multiplication (x1 * x2)"
        /// Every Key should be an exsiting multi-language resource such as AppResources.MathExp_Multiplication and this Key should exist in this dictionary
        /// </summary>
        private Dictionary<string, string> _math_copy_dictionary = new Dictionary<string, string>();

        #endregion -- Global text:Private --

        #region -- Global text:Public --

        /// <summary>
        /// The three Show*ListCommand commands switch which reference list is visible; after any of
        /// them runs, exactly one of the three visibility flags is true.
        /// </summary>
        public DelegateCommand ShowVariableListCommand { get; set; }

        public DelegateCommand ShowOperatorListCommand { get; set; }

        public DelegateCommand ShowFunctionListCommand { get; set; }

        /// <summary>
        /// The parameter is the Selectable wrapper rather than the KeyValueItem, because Copy needs
        /// to set the tapped item's Selected flag.
        /// </summary>
        public DelegateCommand<Selectable<KeyValueItem>> CopyCommand { get; set; }

        public DelegateCommand AddCommand { get; set; }

        public DelegateCommand<KeyValueItem> UpdateCommand { get; set; }

        public DelegateCommand<KeyValueItem> RemoveCommand { get; set; }

        public DelegateCommand<KeyValueItem> MoveUpCommand { get; set; }

        public DelegateCommand<KeyValueItem> MoveDownCommand { get; set; }

        public DelegateCommand SaveCommand { get; set; }

        public DelegateCommand ResetCommand { get; set; }

        public DelegateCommand CancelCommand { get; set; }

        public DelegateCommand ShowQRCommand { get; set; }

        public DelegateCommand HideQRCommand { get; set; }

        public DelegateCommand OpenQRCommand { get; set; }

        public DelegateCommand ShowScanQRCommand { get; set; }

        public DelegateCommand HideScanQRCommand { get; set; }

        public DelegateCommand ManipulateScanQRResultCommand { get; set; }

        public bool CanNavigate
        {
            get => _canNavigate;
            set
            {
                SetProperty(ref _canNavigate, value);
            }
        }

        /// <summary>
        /// True from the end of the constructor until OnNavigatedTo has loaded both lists; Update
        /// ignores calls while it is set.
        /// </summary>
        private bool _isLoading;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                SetProperty(ref _isLoading, value);
            }
        }

        private bool _isSaving;

        public bool IsSaving
        {
            get => _isSaving;
            set
            {
                SetProperty(ref _isSaving, value);
            }
        }

        /// <summary>
        /// Both navigation callbacks write the backing field directly, skipping SetProperty, so
        /// those writes raise no change notification for IsNavigatedTo.
        /// </summary>
        private bool _isNavigatedTo = false;

        public bool IsNavigatedTo
        {
            get => _isNavigatedTo;
            set
            {
                SetProperty(ref _isNavigatedTo, value);
            }
        }

        /// <summary>
        /// Set by Add, Update, Remove, MoveUp and MoveDown; cleared by a successful Save, by Reset
        /// and by OnNavigatedTo.
        /// </summary>
        private bool _isChanged;

        public bool IsChanged
        {
            get => _isChanged;
            set
            {
                SetProperty(ref _isChanged, value);
            }
        }

        private bool _isVariableListVisible;

        public bool IsVariableListVisible
        {
            get => _isVariableListVisible;
            set
            {
                SetProperty(ref _isVariableListVisible, value);
            }
        }

        private bool _isOperatorListVisible;

        public bool IsOperatorListVisible
        {
            get => _isOperatorListVisible;
            set
            {
                SetProperty(ref _isOperatorListVisible, value);
            }
        }

        private bool _isFunctionListVisible;

        public bool IsFunctionListVisible
        {
            get => _isFunctionListVisible;
            set
            {
                SetProperty(ref _isFunctionListVisible, value);
            }
        }

        /// <summary>
        /// IsQRVisible shows the generated code; QRText holds the JSON it encodes, written by
        /// ShowQR and OpenQR.
        /// </summary>
        private bool _isQRVisible;

        public bool IsQRVisible
        {
            get => _isQRVisible;
            set
            {
                SetProperty(ref _isQRVisible, value);
            }
        }

        public string QRText
        {
            get => _qr_text;
            set
            {
                SetProperty(ref _qr_text, value);
            }
        }

        /// <summary>
        /// ShowScanQR raises IsScanQRVisible, IsAnalyzingQR and IsScanningQR together; HideScanQR
        /// lowers them again, with an Android exception for IsScanningQR.
        /// </summary>
        private bool _is_scan_qr_visible;

        public bool IsScanQRVisible
        {
            get => _is_scan_qr_visible;
            set
            {
                SetProperty(ref _is_scan_qr_visible, value);
            }
        }

        private bool _is_analyzing_qr;

        public bool IsAnalyzingQR
        {
            get => _is_analyzing_qr;
            set
            {
                SetProperty(ref _is_analyzing_qr, value);
            }
        }

        private bool _is_scanning_qr;

        public bool IsScanningQR
        {
            get => _is_scanning_qr;
            set
            {
                SetProperty(ref _is_scanning_qr, value);
            }
        }

        /// <summary>
        /// Holds the last scan as a ZXing Result; ManipulateScanQRResult reads its Text when the
        /// scan command fires.
        /// </summary>
        private Result _scan_qr_result;

        public Result ScanQRResult
        {
            get => _scan_qr_result;
            set
            {
                SetProperty(ref _scan_qr_result, value);
            }
        }

        /// <summary>
        /// Taken from the "SearchKeyGroup" navigation parameter. Its ID selects which saved
        /// expression list is loaded and saved, and its non-expression items become the variables
        /// x1, x2, ...
        /// </summary>
        private SearchKeyGroup _search_key_group;

        public SearchKeyGroup SearchKeyGroup
        {
            get => _search_key_group;
            set
            {
                SetProperty(ref _search_key_group, value);
            }
        }

        /// <summary>
        /// The outer list holds the group headers. Each KeyValueItemGroup holds Selectable items
        /// whose Selected flag marks the last copied entry across all three lists.
        /// </summary>
        private List<KeyValueItemGroup> _math_var_list;

        public List<KeyValueItemGroup> MathVarList
        {
            get => _math_var_list;
            set
            {
                SetProperty(ref _math_var_list, value);
            }
        }

        private List<KeyValueItemGroup> _math_op_list;

        public List<KeyValueItemGroup> MathOpList
        {
            get => _math_op_list;
            set
            {
                SetProperty(ref _math_op_list, value);
            }
        }

        private List<KeyValueItemGroup> _math_func_list;

        public List<KeyValueItemGroup> MathFuncList
        {
            get => _math_func_list;
            set
            {
                SetProperty(ref _math_func_list, value);
            }
        }

        /// <summary>
        /// LoadMathExpList replaces this collection rather than clearing it, so the bound instance
        /// changes on every load or reset. Save stores this same instance in the dictionary it
        /// serializes.
        /// </summary>
        private ObservableCollection<KeyValueItem> _math_exp_list;

        public ObservableCollection<KeyValueItem> MathExpList
        {
            get => _math_exp_list;
            set
            {
                SetProperty(ref _math_exp_list, value);
            }
        }

        #endregion -- Global text:Public --

        #region -- Constructors --

        public KeywordsMatrixMathExpressionPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IDownloadService downloadService, IEventAggregator eventAggregator)
        {
            // Services:Navigation/Page/Download
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _downloadService = downloadService;
            _eventAggregator = eventAggregator;

            // API services
            {
                // HTTP Request related services
                api_service = new ValnoDorAPIService(false);
                cache_service = new ValnoDorAPIService(true);
            }

            // Commands
            ShowVariableListCommand = new DelegateCommand(ShowVariableList);
            ShowOperatorListCommand = new DelegateCommand(ShowOperatorList);
            ShowFunctionListCommand = new DelegateCommand(ShowFunctionList);
            CopyCommand = new DelegateCommand<Selectable<KeyValueItem>>(Copy);
            AddCommand = new DelegateCommand(Add);
            UpdateCommand = new DelegateCommand<KeyValueItem>(Update);
            RemoveCommand = new DelegateCommand<KeyValueItem>(Remove);
            MoveUpCommand = new DelegateCommand<KeyValueItem>(MoveUp);
            MoveDownCommand = new DelegateCommand<KeyValueItem>(MoveDown);
            SaveCommand = new DelegateCommand(async () => await Save());
            ResetCommand = new DelegateCommand(Reset);
            CancelCommand = new DelegateCommand(async () => await Cancel());
            ShowQRCommand = new DelegateCommand(ShowQR);
            HideQRCommand = new DelegateCommand(HideQR);
            OpenQRCommand = new DelegateCommand(OpenQR);
            ShowScanQRCommand = new DelegateCommand(ShowScanQR);
            HideScanQRCommand = new DelegateCommand(HideScanQR);
            ManipulateScanQRResultCommand = new DelegateCommand(ManipulateScanQRResult);

            // List
            MathVarList = new List<KeyValueItemGroup>();
            // Starting MathVarList as an empty list lets Copy's ForEach pass run even before
            // OnNavigatedTo fills it.
            MathExpList = new ObservableCollection<KeyValueItem>();

            // Load fix lists
            LoadMathOpList();
            LoadMathFuncList();

            // Init states
            IsVariableListVisible = true;

            // Finally, set loading
            IsLoading = true;
        }

        #endregion -- Constructors --

        #region -- Public methods --

        /// <summary>
        /// Show variable list in page
        /// </summary>
        private void ShowVariableList()
        {
            IsVariableListVisible = true;
            IsOperatorListVisible = false;
            IsFunctionListVisible = false;
        }

        /// <summary>
        /// Show operator list in page
        /// </summary>
        private void ShowOperatorList()
        {
            IsOperatorListVisible = true;
            IsVariableListVisible = false;
            IsFunctionListVisible = false;
        }

        /// <summary>
        /// Show function list in page
        /// </summary>
        private void ShowFunctionList()
        {
            IsFunctionListVisible = true;
            IsVariableListVisible = false;
            IsOperatorListVisible = false;
        }

        /// <summary>
        /// Copy text to clipboard
        /// </summary>
        /// <param name="ss"></param>
        private async void Copy(Selectable<KeyValueItem> ss)
        {
            // Clears Selected on every reference item in the three lists, so after the tap only
            // the tapped entry is marked.
            MathVarList.ForEach(x => x.ForEach(y => y.Selected = false));
            MathOpList.ForEach(x => x.ForEach(y => y.Selected = false));
            MathFuncList.ForEach(x => x.ForEach(y => y.Selected = false));
            ss.Selected = true;

            var s = ss.Data;
            // The default copy text is the displayed sample value. The dictionary lookup below
            // replaces it when the item's Key (its localized name) has an entry. Example:
            // Multiplication shows "x1 * x2 * 3.5" but copies " *"; a variable row shows and
            // copies "x1"; Maximum shows "max(x1, x2, x3, ...)" but copies "max(x1,x2)".
            var copy_s = s.Value;

            // Some operation should be handled
            if (_math_copy_dictionary.ContainsKey(s.Key)) { copy_s = _math_copy_dictionary[s.Key]; }

            await Clipboard.SetTextAsync(copy_s);
        }

        /// <summary>
        /// Add an empty expression
        /// </summary>
        private void Add()
        {
            // The default name is one past the current count: with 2 expressions, the new one is
            // "Expression 3". Names are not checked for uniqueness, so after removing one of three
            // and adding, a second "Expression 3" can appear.
            var count = MathExpList.Count + 1;
            // Starts with an empty value; Save refuses to store the list until that value is
            // filled in.
            var kvi = new KeyValueItem($"Expression {count}", string.Empty);

            MathExpList.Add(kvi);

            IsChanged = true;
        }

        /// <summary>
        /// Update an expression
        /// </summary>
        private void Update(KeyValueItem s)
        {
            // Ignores a null item and any call while IsLoading is true; otherwise it only raises
            // IsChanged.
            if (s is null || IsLoading) { return; }

            IsChanged = true;
        }

        /// <summary>
        /// Remove an expression
        /// </summary>
        /// <param name="s"></param>
        private void Remove(KeyValueItem s)
        {
            // ObservableCollection.Remove returns false without throwing when the item is not in
            // the list; IsChanged is set either way.
            MathExpList.Remove(s);

            IsChanged = true;
        }

        /// <summary>
        /// Move up an expression
        /// </summary>
        /// <param name="s"></param>
        private void MoveUp(KeyValueItem s)
        {
            var index = MathExpList.IndexOf(s);
            // An item at index 0 stays in place, and IsChanged is still set below even when
            // nothing moved.
            if (index > 0)
            {
                MathExpList.Move(index, index - 1);
            }

            IsChanged = true;
        }

        /// <summary>
        /// Move down an expression
        /// </summary>
        /// <param name="s"></param>
        private void MoveDown(KeyValueItem s)
        {
            var index = MathExpList.IndexOf(s);
            // The last item (index Count - 1) stays where it is. Move raises a collection change,
            // so the bound list reorders without being rebuilt.
            if (index < (MathExpList.Count - 1))
            {
                MathExpList.Move(index, index + 1);
            }

            IsChanged = true;
        }

        /// <summary>
        /// Save current math expression list to preferences
        /// </summary>
        private async Task Save()
        {
            // Any exception from reading, parsing or writing is swallowed by the empty catch
            // below. In that case IsChanged stays true and no message is shown.
            try
            {
                // If there is any expression that is empty or has no value
                foreach (var item in MathExpList)
                {
                    // Validation covers the whole list before anything is written. One blank name
                    // or blank expression shows the alert and leaves Preferences and IsChanged
                    // untouched.
                    if (string.IsNullOrWhiteSpace(item.Key) || string.IsNullOrWhiteSpace(item.Value))
                    {
                        await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_NameAndMathExpCannotBeEmpty, AppResources.OK);

                        return;
                    }
                }

                // Preferences
                var values = Preferences.Get("KeywordsMatrixMathExpressions", string.Empty);
                // The stored JSON maps account key to (SearchKeyGroup ID to expression list), so
                // every account and group shares one Preferences entry.
                var dictionary = new Dictionary<long, ObservableCollection<KeyValueItem>>();
                var account_key = Common.GetAccountKey();
                var all_dictionary = new Dictionary<string, Dictionary<long, ObservableCollection<KeyValueItem>>>();

                // Load from preferences and deserialize to dictionary
                if (!string.IsNullOrWhiteSpace(values))
                {
                    // Reading the existing entry first keeps other accounts and other groups; only
                    // this group's slot under this account is overwritten below.
                    all_dictionary = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<long, ObservableCollection<KeyValueItem>>>>(values);
                    if (all_dictionary.ContainsKey(account_key))
                    {
                        dictionary = all_dictionary[account_key];
                    }
                }

                // Modify current dictionary and save back to preferences
                dictionary[SearchKeyGroup.ID] = MathExpList;
                // Example: stored {"A": {"5": [...]}} with account "A" and group ID 7 becomes
                // {"A": {"5": [...], "7": current list}}. An account missing from the store gets a
                // new inner dictionary holding only this group.
                all_dictionary[account_key] = dictionary;
                // LoadMathExpList reads the same "KeywordsMatrixMathExpressions" key, so both
                // methods must agree on the key and on the JSON shape.
                Preferences.Set("KeywordsMatrixMathExpressions", JsonConvert.SerializeObject(all_dictionary));

                // Clear flag
                IsChanged = false;
            }
            catch { }
        }

        /// <summary>
        /// Reset from preferences
        /// </summary>
        private void Reset()
        {
            // Reload math expression list from preferences then return
            LoadMathExpList();

            // Clear flag
            IsChanged = false;
        }

        /// <summary>
        /// 导航-取消
        /// </summary>
        /// <returns></returns>
        private async Task Cancel()
        {
            // If the QR page is visible, hide it first
            if (IsScanQRVisible)
            {
                // While the scanner overlay is showing, cancel only closes it and stays on this
                // page.
                HideScanQR();
            }
            else
            {
                if (CanNavigate)
                {
                    CanNavigate = false;

                    try
                    {
                        // Going back makes Prism call this view model's OnNavigatedFrom, which
                        // adds the "BackFromMathExpressionBuilder" flag to the parameters.
                        await _navigationService.GoBackAsync();
                    }
                    catch (Exception ex)
                    {
                        // Failures are reported through Common.HandleCommonException instead of
                        // escaping the async command.
                        Common.HandleCommonException(ex, _pageDialogService);
                    }
                    finally
                    {
                        CanNavigate = true;
                    }
                }
            }
        }

        /// <summary>
        /// Show QR code
        /// </summary>
        private void ShowQR()
        {
            // The payload is the JSON array of the current expressions. ManipulateScanQRResult
            // deserializes the same shape, so a code shown here can be scanned into another list.
            QRText = JsonConvert.SerializeObject(_math_exp_list);

            IsQRVisible = true;
        }

        /// <summary>
        /// Hide QR code
        /// </summary>
        public void HideQR()
        {
            IsQRVisible = false;
        }

        /// <summary>
        /// Save image and open it
        /// </summary>
        private async void OpenQR()
        {
            // Errors from serializing, saving or launching are swallowed by the empty catch, so a
            // failed open shows nothing.
            try
            {
                // Regenerates the text here as well, so the saved image matches the current list
                // even if ShowQR has not run.
                QRText = JsonConvert.SerializeObject(_math_exp_list);

                if (!string.IsNullOrWhiteSpace(QRText))
                {
                    // The barcode service is resolved from Xamarin.Forms DependencyService at call
                    // time. When it returns the string "false", the image is not opened.
                    var image_path = await DependencyService.Get<IBarcodeService>().SaveQRAsImage(QRText);

                    if (image_path != "false")
                    {
                        _downloadService.LaunchApp(image_path);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 显示扫描二维码
        /// </summary>
        private void ShowScanQR()
        {
            IsAnalyzingQR = true;
            IsScanningQR = true;
            IsScanQRVisible = true;
        }

        /// <summary>
        /// 隐藏扫描二维码
        /// </summary>
        public void HideScanQR()
        {
            IsAnalyzingQR = false;

            // On Android, IsScanningQR stays true after hiding, so only IsAnalyzingQR and
            // IsScanQRVisible change there.
            if (Device.RuntimePlatform != Device.Android)
            {
                IsScanningQR = false;
            }

            IsScanQRVisible = false;
        }

        /// <summary>
        /// Manipulate scan QR result
        /// </summary>
        private void ManipulateScanQRResult()
        {
            try
            {
                // A null result or blank text adds nothing, and the finally block still closes the
                // scanner.
                if (ScanQRResult != null)
                {
                    var text = ScanQRResult.Text;

                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        // Text that is not a JSON array of KeyValueItem objects throws here. The
                        // empty catch swallows it, leaving MathExpList unchanged.
                        var qr_list = JsonConvert.DeserializeObject<List<KeyValueItem>>(text);

                        qr_list.ForEach(x =>
                        {
                            // Entries with a blank name or expression are dropped, the same rule
                            // Save enforces. The rest are appended after the existing expressions
                            // without any duplicate check.
                            if (!string.IsNullOrWhiteSpace(x.Key) && !string.IsNullOrWhiteSpace(x.Value))
                            {
                                MathExpList.Add(x);
                            }
                        });
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on success and on failure, so every scan attempt ends with the scanner
                // overlay closed.
                HideScanQR();
            }
        }

        /// <summary>
        /// Load variables for current search key group
        /// </summary>
        private void LoadMathVarList()
        {
            var search_key_group = SearchKeyGroup;

            // User defined variables
            var user_var_index = 1;
            var user_var_group = new KeyValueItemGroup(AppResources.Math_Variables);

            // Walks the group's items in order and numbers only those whose IsMathExpression is
            // false; expression items are skipped and use no number. Example: items A (plain), B
            // (expression), C (plain) become A = x1 and C = x2.
            foreach (var item in search_key_group)
            {
                if (!item.IsMathExpression)
                {
                    var item_value = $"x{user_var_index}";

                    user_var_group.Add(new Selectable<KeyValueItem>(new KeyValueItem(item.Key, item_value)));
                    user_var_index++;
                    // Maps the keyword name to its variable token, so copying a keyword inserts
                    // "x1" rather than the keyword text. The indexer overwrites an existing entry,
                    // so loading the list again does not throw.
                    _math_copy_dictionary[item.Key] = item_value;
                }
            }

            // System defined constants
            var sys_const_group = new KeyValueItemGroup(AppResources.Math_Constants)
            {
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Pi, "pi")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_NaturalNumber, "e")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_GoldenRatio, "[phi]")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_PlasticConstant, "[PN]")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_OmegaConstant, "[Om]")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_LightSpeed, "[c]")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_GravitationalAcceleration, "[g]")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_LightYear, "[ly]")),
            };

            // Constants copy their value as shown ("pi", "[c]" and so on). Like the variables,
            // they are written through the indexer, so this method can run on every navigation
            // without a duplicate-key error. Because constants are written after variables, a
            // keyword named the same as a constant's localized name gets the constant's value.
            sys_const_group.ForEach(x =>
            {
                _math_copy_dictionary[x.Data.Key] = x.Data.Value;
            });

            // Final, load to global property, this will refresh the list in page
            var res = new List<KeyValueItemGroup>()
            {
                user_var_group,
                sys_const_group,
            };

            // Assigning a new list raises PropertyChanged for MathVarList, so the page rebinds to
            // it.
            MathVarList = res;
        }

        /// <summary>
        /// Load math expression list from preferences
        /// </summary>
        private void LoadMathExpList()
        {
            // Any failure is swallowed by the empty catch, leaving MathExpList as it was before
            // the call.
            try
            {
                // Load from preferences
                var values = Preferences.Get("KeywordsMatrixMathExpressions", string.Empty);
                // A blank Preferences value, an unknown account or an unknown group ID all end
                // with a new empty collection.
                var dictionary = new Dictionary<long, ObservableCollection<KeyValueItem>>();

                // Load from preferences and deserialize to dictionary
                if (!string.IsNullOrWhiteSpace(values))
                {
                    var all_dictionary = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<long, ObservableCollection<KeyValueItem>>>>(values);
                    var account_key = Common.GetAccountKey();

                    if (all_dictionary.ContainsKey(account_key))
                    {
                        dictionary = all_dictionary[account_key];
                    }
                }

                // Load from dictionary
                if (dictionary.ContainsKey(SearchKeyGroup.ID))
                {
                    // The deserialized collection itself becomes MathExpList, so every reload
                    // yields a new instance and discards edits not yet saved.
                    MathExpList = dictionary[SearchKeyGroup.ID];
                }
                else
                {
                    MathExpList = new ObservableCollection<KeyValueItem>();
                }
            }
            catch { }
        }

        /// <summary>
        /// Load math operator list
        /// </summary>
        private void LoadMathOpList()
        {
            // Each operator's displayed value is a full sample expression using x1 and x2. The
            // dictionary entries added below hold only the operator token that Copy puts on the
            // clipboard.
            var math_op_basic_group = new KeyValueItemGroup(AppResources.Math_Basic)
            {
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Addition, "x1 + x2")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Substraction, "x1 - x2")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Multiplication, "x1 * x2 * 3.5")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Division, "x1 / x2 / 2")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Exponentiation, "(x1^2 + x2^2) / 2")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Factorial, "x1! + 3!")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Modulo, "x1 # 10")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Percentage, "x1 * 50%")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Tetration, "x1^^5")),
            };

            var math_op_bool_group = new KeyValueItemGroup(AppResources.Math_Boolean)
            {
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Equality, "x1 = 10")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Inequation, " x1 != 10")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_LowerThan, "x1 < 10")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_GreaterThan, "x1 > 10")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_LowerEqual, "x1 <= 10")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_GreaterEqual, "x1 >= 10")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_AND, "x1 = 10 & x2 > 5")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_OR, "x1 <= 0 | x2 >= 100")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_NOR, "x1 <= 0 ~| x2 >= 100")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_XOR, "x1 <= 0 (+) x2 >= 100")),
            };

            var res = new List<KeyValueItemGroup>()
            {
                math_op_basic_group,
                math_op_bool_group,
            };

            MathOpList = res;

            // Dictionary.Add throws if the key is already present, so every operator's localized
            // name must be distinct.
            _math_copy_dictionary.Add(AppResources.MathExp_Addition, " +");
            _math_copy_dictionary.Add(AppResources.MathExp_Substraction, " -");
            _math_copy_dictionary.Add(AppResources.MathExp_Multiplication, " *");
            _math_copy_dictionary.Add(AppResources.MathExp_Division, " /");
            _math_copy_dictionary.Add(AppResources.MathExp_Exponentiation, " ^");
            // Some tokens begin with a space (" +", " *") and some do not ("!", "<"); Copy puts
            // exactly these strings on the clipboard, so copying Addition yields " +".
            _math_copy_dictionary.Add(AppResources.MathExp_Factorial, "!");
            _math_copy_dictionary.Add(AppResources.MathExp_Modulo, "#");
            _math_copy_dictionary.Add(AppResources.MathExp_Percentage, " %");
            _math_copy_dictionary.Add(AppResources.MathExp_Tetration, " ^^");

            _math_copy_dictionary.Add(AppResources.MathExp_Equality, " =");
            _math_copy_dictionary.Add(AppResources.MathExp_Inequation, " !=");
            _math_copy_dictionary.Add(AppResources.MathExp_LowerThan, "<");
            _math_copy_dictionary.Add(AppResources.MathExp_GreaterThan, ">");
            _math_copy_dictionary.Add(AppResources.MathExp_LowerEqual, "<=");
            _math_copy_dictionary.Add(AppResources.MathExp_GreaterEqual, ">=");
            _math_copy_dictionary.Add(AppResources.MathExp_AND, " &");
            _math_copy_dictionary.Add(AppResources.MathExp_OR, " |");
            _math_copy_dictionary.Add(AppResources.MathExp_NOR, "~|");
            _math_copy_dictionary.Add(AppResources.MathExp_XOR, "(+)");
        }

        /// <summary>
        /// Load math function list
        /// </summary>
        private void LoadMathFuncList()
        {
            var math_func_common_group = new KeyValueItemGroup(AppResources.Math_Common)
            {
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_SquareRoot, "sqrt(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_NaturalLogarithm, "ln(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_BinaryLogarithm, "log2(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_CommonLogarithm, "log10(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Exponential, "exp(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_AbsoluteValue, "abs(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Negation, "not(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Signum, "sgn(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Floor, "floor(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Ceiling, "ceil(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_DegreetoRadian, "rad(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_RadiantoDegree, "deg(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_IsPrimeNumber, "ispr(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_IsNumber, "isNaN(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Maximum, "max(x1, x2, x3, ...)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Minimum, "min(x1, x2, x3, ...)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_ConditionalIf, "if(x1 > 0, x2 + x3, max(x2, x3))")),
            };

            var math_func_iteration_group = new KeyValueItemGroup(AppResources.Math_Iteration)
            {
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Summation, "sum(i, 1, 10, x1+i)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Product, "prod(i, 1, 10, x1+i)")),
            };

            var math_func_calculus_group = new KeyValueItemGroup(AppResources.Math_Calculus)
            {
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Differentiation, "der(x1^2 + sin(x1), x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Integration, "int(x1^2 + 2, x1, -1, 1)")),
            };

            var math_func_trigono_group = new KeyValueItemGroup(AppResources.Math_Trigonometry)
            {
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Sine, "sin(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Cosine, "cos(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Tangent, "tan(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Cotangent, "cot(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Secant, "sec(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_Cosecant, "csc(x1)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_InverseSine, "asin(x2)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_InverseCosine, "acos(x2)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_InverseTangent, "atan(x2)")),
                new Selectable<KeyValueItem>(new KeyValueItem(AppResources.MathExp_InverseCotangent, "acot(x2)")),
            };

            var res = new List<KeyValueItemGroup>()
            {
                math_func_common_group,
                math_func_iteration_group,
                math_func_calculus_group,
                math_func_trigono_group,
            };

            MathFuncList = res;

            // Functions copy their sample value unchanged, so the nested loop maps each name to
            // its own value. A function whose localized name matches an operator's would make Add
            // throw here.
            foreach (var outer in MathFuncList)
            {
                foreach (var inner in outer)
                {
                    _math_copy_dictionary.Add(inner.Data.Key, inner.Data.Value);
                }
            }

            // Extraordinary
            _math_copy_dictionary[AppResources.MathExp_Maximum] = "max(x1,x2)";
            // Overwriting through the indexer after the loop replaces the "x1, x2, x3, ..."
            // samples, so copying Maximum gives "max(x1,x2)" and Minimum gives "min(x1,x2)".
            _math_copy_dictionary[AppResources.MathExp_Minimum] = "min(x1,x2)";
        }

        #endregion -- Public methods --

        #region -- Overrides --

        /// <summary>
        /// Before navigated from page, record and release and stop events
        /// </summary>
        /// <param name="parameters"></param>
        async void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            _isNavigatedTo = false;

            try
            {
                // The flag goes into the parameters of the navigation away from this page, which
                // Prism hands to the destination's OnNavigatedTo. Any exception from adding it is
                // ignored.
                parameters.Add("BackFromMathExpressionBuilder", true);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Navigated to page, load lists
        /// </summary>
        /// <param name="parameters"></param>
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            // Re-enables Cancel on every arrival, whatever state the previous visit left it in.
            CanNavigate = true;
            _isNavigatedTo = true;

            // On a Back navigation the parameter is not read, and the SearchKeyGroup from the
            // earlier forward navigation is kept. In other modes it is replaced only when the key
            // is present.
            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                if (parameters.ContainsKey("SearchKeyGroup"))
                {
                    SearchKeyGroup = parameters.GetValue<SearchKeyGroup>("SearchKeyGroup");
                }
            }

            // The order below is important
            // Must load math var list first for reference
            // Then load math expression for displaying
            LoadMathVarList();
            // Runs on every arrival, including a return by Back, so the expression list is
            // reloaded from Preferences each time and unsaved edits are replaced.
            LoadMathExpList();

            // Clearing IsLoading ends the window in which Update ignores calls. IsChanged is reset
            // so the freshly loaded list counts as unchanged.
            IsLoading = false;
            IsChanged = false;
        }

        #endregion -- Overrides --

        #region -- Recycle --
        /// <summary>
        /// Destroy details about releasable instance in class
        /// </summary>
        public void Destroy()
        {
        }

        /// <summary>
        /// Desc. the project when class release from memory
        /// </summary>
        ~KeywordsMatrixMathExpressionPageViewModel()
        {
        }
        #endregion
    }
}
