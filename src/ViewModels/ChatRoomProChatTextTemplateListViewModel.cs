/*
 * Backs a page that lists chat text templates (a TextKey and a TextValue), letting the user
 * filter, select, edit, add, save and delete them. On first navigation GetChatTemplateList reads
 * the list from a cache-backed service and then from the API. Each result goes through
 * UpdateItemList, which rebuilds the Selectable wrappers, restores the selection by ID and counts
 * editable templates. Select and Add fill EditingChatTextTemplate, which the edit panel binds to,
 * and ShowEdit opens that panel. Save sends the edited copy, reloads the list with cache renewal
 * and asks the view to scroll to the saved row. The view must assign ScrollToChatTemplateAction
 * and UnfocusMessageEditor; their defaults do nothing.
 */
using System;
using System.Dynamic;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ChatPointX.i18n;
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using Xamarin.Essentials;

namespace ChatPointX.ViewModels
{
	public class ChatRoomProChatTextTemplateListViewModel : BindableBase, INavigatedAware, IDestructible
    {
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// Both services are built here, cache_service with true and api_service with false.
        /// GetChatTemplateList awaits cache_service first, so cached rows are rendered before the
        /// api_service result replaces them.
        /// </summary>
        protected ValnoDorAPIService api_service;
        protected ValnoDorAPIService cache_service;

        #region Bind Data
        private bool _isLoading;
        private bool _showFilter;
        private bool _isNotFound;
        private bool _showEdit;
        private bool _is_text_key_help_visible;
        /// <summary>
        /// The collection the list view shows; ApplyFilter replaces it with a filtered copy or with
        /// _all_chat_text_template_list itself.
        /// </summary>
        private ObservableCollection<Selectable<ChatTextTemplate>> _chat_text_template_list;
        /// <summary>
        /// The full unfiltered list from the last load. UpdateItemList and an empty-term
        /// ApplyFilter make it the same instance as the displayed list.
        /// </summary>
        private ObservableCollection<Selectable<ChatTextTemplate>> _all_chat_text_template_list;
        private Selectable<ChatTextTemplate> _selected_chat_text_template;
        /// <summary>
        /// A field-by-field copy of the selected template, so typing in the editor does not change
        /// the list row until a save and reload.
        /// </summary>
        private ChatTextTemplate _editing_chat_text_template;
        /// <summary>
        /// Set by UpdateItemList to the rebuilt row whose ID matches the selection; Save passes it
        /// to ScrollToChatTemplateAction after reloading.
        /// </summary>
        public Selectable<ChatTextTemplate> ScrollToChatTemplate;
        private bool _canNavigate = true;
        public DelegateCommand<object> ShowFilterCommand { get; set; }
        public DelegateCommand<object> HideFilterCommand { get; set; }
        private string _filter_term = string.Empty;
        public DelegateCommand ApplyFilterCommand { get; set; }
        public DelegateCommand<Selectable<ChatTextTemplate>> SelectCommand { get; set; }
        public DelegateCommand<Selectable<ChatTextTemplate>> RemoveCommand { get; set; }
        public DelegateCommand AddCommand { get; set; }
        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand SaveAndAddNextCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }
        public DelegateCommand ShowTextKeyHelpCommand { get; set; }
        public DelegateCommand HideTextKeyHelpCommand { get; set; }
        public DelegateCommand MessageEditorFocusCommand { get; set; }
        /// <summary>
        /// Header height of the template list: 230 while the edit panel is shown, 1 otherwise, set
        /// by RaiseShowEditChanged.
        /// </summary>
        private int _template_ist_header_height = 1;
        public ScrollToPosition ScrollToPosition = ScrollToPosition.Center;
        public Action<Selectable<ChatTextTemplate>, ScrollToPosition> ScrollToChatTemplateAction = (ScrollToChatTemplate, ScrollToPosition) => { };
        public Action UnfocusMessageEditor = () => { };
        /// <summary>
        /// Add compares this cap with _user_chat_message_template_count, which counts only editable
        /// templates.
        /// </summary>
        private int _max_chat_message_template_limit = 50;

        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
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

        public bool IsNotFound
        {
            get { return _isNotFound; }
            set { SetProperty(ref _isNotFound, value); }
        }

        public bool ShowEdit
        {
            get { return _showEdit; }
            // SetProperty calls RaiseShowEditChanged only when the value actually changes, so the
            // header height follows ShowEdit.
            set { SetProperty(ref _showEdit, value, RaiseShowEditChanged); }
        }

        protected void RaiseShowEditChanged()
        {
            TemplateListHeaderHeight = ShowEdit ? 230 : 1;
        }

        public int TemplateListHeaderHeight
        {
            get { return _template_ist_header_height; }
            set { SetProperty(ref _template_ist_header_height, value); }
        }

        public bool IsTextKeyHelpVisible
        {
            get { return _is_text_key_help_visible; }
            set { SetProperty(ref _is_text_key_help_visible, value); }
        }

        public ObservableCollection<Selectable<ChatTextTemplate>> ChatTextTemplateList
        {
            get { return _chat_text_template_list; }
            set { SetProperty(ref _chat_text_template_list, value); }
        }

        public Selectable<ChatTextTemplate> SelectedChatTextTemplate
        {
            get { return _selected_chat_text_template; }
            set { SetProperty(ref _selected_chat_text_template, value); }
        }

        public ChatTextTemplate EditingChatTextTemplate
        {
            get { return _editing_chat_text_template; }
            set { SetProperty(ref _editing_chat_text_template, value); }
        }

        /// <summary>
        /// Recomputed from zero on every UpdateItemList call, so it reflects the last loaded list
        /// only.
        /// </summary>
        private int _user_chat_message_template_count;
        #endregion



        public ChatRoomProChatTextTemplateListViewModel(INavigationService navigationService,
                                                        IPageDialogService pageDialogService,
                                                        IEventAggregator eventAggregator)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _eventAggregator = eventAggregator;

            #region Initialize Service
            api_service = new ValnoDorAPIService(false);
            cache_service = new ValnoDorAPIService(true);
            #endregion

            // Stays true until UpdateItemList completes a first load.
            IsLoading = true;

            #region Bind Data
            ShowFilterCommand = new DelegateCommand<object>(ShowFilterBar);
            HideFilterCommand = new DelegateCommand<object>(HideFilterBar);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);
            SelectCommand = new DelegateCommand<Selectable<ChatTextTemplate>>(Select);
            RemoveCommand = new DelegateCommand<Selectable<ChatTextTemplate>>(Remove);
            AddCommand = new DelegateCommand(Add);
            SaveCommand = new DelegateCommand(Save);
            SaveAndAddNextCommand = new DelegateCommand(SaveAndAddNext);
            CancelCommand = new DelegateCommand(Cancel);
            ShowTextKeyHelpCommand = new DelegateCommand(ShowTextKeyHelp);
            HideTextKeyHelpCommand = new DelegateCommand(HideTextKeyHelp);
            MessageEditorFocusCommand = new DelegateCommand(OnMessageEditorFocused);
            #endregion
        }

        /// <summary>
        /// The command parameter must be an Entry; any other object makes the cast throw.
        /// </summary>
        void ShowFilterBar(object obj)
        {
            ShowFilter = true;

            ((Entry)obj).Focus();
        }

        /// <summary>
        /// Clearing the term before ApplyFilter sends it down the empty-term branch, which also
        /// hides the filter bar.
        /// </summary>
        void HideFilterBar(object obj)
        {
            FilterTerm = string.Empty;
            ApplyFilter();
        }

        /// <summary>
        /// Expects UpdateItemList to have run, since both branches use
        /// _all_chat_text_template_list. The term is trimmed and compared case-insensitively: " Hi
        /// " matches a TextKey of "HiThere" or a TextValue containing "hi", and a blank term
        /// restores the full list.
        /// </summary>
        void ApplyFilter()
        {
            List<Dictionary<string, object>> temp = new List<Dictionary<string, object>>();

            if (FilterTerm.Trim() == string.Empty)
            {
                ShowFilter = false;
                ChatTextTemplateList = _all_chat_text_template_list;
            }
            else
            {
                ChatTextTemplateList = new ObservableCollection<Selectable<ChatTextTemplate>>(
                                                    _all_chat_text_template_list.ToList().FindAll(st => {
                                                        var itm = st.Data;
                                                        //大小寫不分，找TextKey 或 TextValue 有包含 IsFiter 的
                                                        return (itm.TextKey.ToLower().Contains(FilterTerm.Trim().ToLower()) ||
                                                                itm.TextValue.ToLower().ToLower().Contains(FilterTerm.Trim().ToLower()));
                                                    }));
            }

            // Drives the not-found message for both the filtered and the unfiltered result.
            IsNotFound = ChatTextTemplateList.Count == 0;
        }

        void ShowTextKeyHelp()
        {
            IsTextKeyHelpVisible = true;
        }

        void HideTextKeyHelp()
        {
            IsTextKeyHelpVisible = false;
        }

        /// <summary>
        /// The editor is unfocused first, and only one row is marked Selected at a time: the
        /// previous row is cleared before the new one is set.
        /// </summary>
        void Select(Selectable<ChatTextTemplate> s)
        {
            UnfocusMessageEditor();

            if (SelectedChatTextTemplate != null) SelectedChatTextTemplate.Selected = false;
            SelectedChatTextTemplate = s;
            SelectedChatTextTemplate.Selected = true;

            // Copying into a new instance lets Cancel discard edits simply by replacing
            // EditingChatTextTemplate.
            EditingChatTextTemplate = new ChatTextTemplate()
            {
                ID = s.Data.ID,
                CompanyID = s.Data.CompanyID,
                UserID = s.Data.UserID,
                Type = s.Data.Type,
                TextKey = s.Data.TextKey,
                TextValue = s.Data.TextValue,
                CreatedDate = s.Data.CreatedDate,
                ModifiedDate = s.Data.ModifiedDate,
                IsEditable = s.Data.IsEditable
            };

            ShowEdit = true;
        }

        /// <summary>
        /// Asks for confirmation, deletes the single ID through DeleteChatTemplates and only then
        /// removes the row locally. On a declined prompt or a failed delete the lists stay
        /// unchanged.
        /// </summary>
        async void Remove(Selectable<ChatTextTemplate> s)
        {
            string title = AppResources.Delete + " " + s.Data.TextKey;
            string msg = AppResources.ConfirmMsg_RemoveItems;
            bool response = await _pageDialogService.DisplayAlertAsync(title, msg, AppResources.OK, AppResources.Cancel);

            if (response == true)
            {
                var result = await DeleteChatTemplates(new List<long> { s.Data.ID });

                if (result)
                {
                    // The row is removed from both collections; when they are the same instance,
                    // the second Remove finds nothing.
                    ChatTextTemplateList.Remove(s);
                    _all_chat_text_template_list.Remove(s);

                    // A reference comparison is enough here because the selection holds the same
                    // Selectable instance as the list row.
                    if (s == SelectedChatTextTemplate)
                    {
                        SelectedChatTextTemplate.Selected = false;
                        SelectedChatTextTemplate = null;
                    }

                    // Compared by ID because the editor holds a copy, not the list item; the edit
                    // panel closes only if it was showing the deleted template.
                    if (EditingChatTextTemplate != null && s.Data.ID == EditingChatTextTemplate.ID)
                    {
                        ShowEdit = false;
                        EditingChatTextTemplate = new ChatTextTemplate();
                    }
                }
            }
        }

        /// <summary>
        /// With the cap at 50 and 50 editable templates loaded, the error message is formatted with
        /// 50 and no editor opens. Otherwise a blank template with ID 0 is edited and any selection
        /// is cleared.
        /// </summary>
        async void Add()
        {
            if (_user_chat_message_template_count >= _max_chat_message_template_limit)
            {
                string s = string.Format(AppResources.ErrorMsg_ExceedMaxChatTextTemplate, _max_chat_message_template_limit);

                await _pageDialogService.DisplayAlertAsync(AppResources.Error, s, AppResources.OK);
            }
            else
            {
                EditingChatTextTemplate = new ChatTextTemplate();

                if (SelectedChatTextTemplate != null) SelectedChatTextTemplate.Selected = false;
                SelectedChatTextTemplate = null;

                ShowEdit = true;
            }
        }

        /// <summary>
        /// ID 0 marks a new template (from Add or a reset editor); any other ID updates an existing
        /// one. The server's answer decides which rows appear, because the list is reloaded
        /// afterwards rather than patched locally.
        /// </summary>
        async void Save()
        {
            var s = EditingChatTextTemplate;

            if (s.IsTextKeyValid)
            {
                //判斷是 新增 OR 修改
                dynamic save_result;
                List<dynamic> new_template_list = new List<dynamic>();
                new_template_list.Add(s.PersistentDynamicObject());

                save_result = await SetChatTemplates(new_template_list);

                // For an existing template (ID not 0) the && stops before added_template_list is
                // read.
                if (save_result.result)
                {
                    // The server's copy carries the new ID, so later saves from the same editor
                    // update it instead of adding again. The new Selectable lets UpdateItemList
                    // reselect the matching row by ID.
                    if (s.ID == 0 && save_result.added_template_list.Count > 0)
                    {
                        List<Dictionary<string, object>> temp = save_result.added_template_list;
                        EditingChatTextTemplate = new ChatTextTemplate(temp[0]);
                        SelectedChatTextTemplate = new Selectable<ChatTextTemplate>(EditingChatTextTemplate, true);
                    }

                    // The reload must finish before the scroll, because UpdateItemList is what
                    // sets ScrollToChatTemplate to the rebuilt row.
                    await GetChatTemplateList(true);
                    ScrollToChatTemplateAction(ScrollToChatTemplate, ScrollToPosition);
                }
            }
            else
            {
                string msg = AppResources.ErrorMsg_ChatTextTemplateTextKeyNotAllowed;
                await _pageDialogService.DisplayAlertAsync(AppResources.Error, msg, AppResources.OK);
            }
        }

        /// <summary>
        /// Acts only on new templates (ID 0); for an existing one it does nothing. After a
        /// successful save it reloads, scrolls, and then swaps in a blank template while the edit
        /// panel stays open for the next entry.
        /// </summary>
        async void SaveAndAddNext()
        {
            var s = EditingChatTextTemplate;

            if (s.IsTextKeyValid)
            {
                if (s.ID == 0)
                {
                    //判斷是 新增 OR 修改
                    dynamic save_result;
                    List<dynamic> new_template_list = new List<dynamic>();
                    new_template_list.Add(s.PersistentDynamicObject());

                    save_result = await SetChatTemplates(new_template_list);

                    if (save_result.result)
                    {
                        if (save_result.added_template_list.Count > 0)
                        {
                            List<Dictionary<string, object>> temp = save_result.added_template_list;
                            EditingChatTextTemplate = new ChatTextTemplate(temp[0]);
                            SelectedChatTextTemplate = new Selectable<ChatTextTemplate>(EditingChatTextTemplate, true);
                        }

                        await GetChatTemplateList(true);
                        ScrollToChatTemplateAction(ScrollToChatTemplate, ScrollToPosition);

                        EditingChatTextTemplate = new ChatTextTemplate();
                    }
                }
            }
            else
            {
                string msg = AppResources.ErrorMsg_ChatTextTemplateTextKeyNotAllowed;
                await _pageDialogService.DisplayAlertAsync(AppResources.Error, msg, AppResources.OK);
            }
        }

        /// <summary>
        /// Discards the edit copy, clears the selection and closes the panel; nothing is sent to
        /// the server.
        /// </summary>
        void Cancel()
        {
            EditingChatTextTemplate = new ChatTextTemplate();
            if (SelectedChatTextTemplate != null) SelectedChatTextTemplate.Selected = false;
            SelectedChatTextTemplate = null;

            ShowEdit = false;
        }

        void OnMessageEditorFocused()
        {
            //Have trouble on iOS , fixed by hack
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Setting TextValue to empty and back to the same text assigns the value twice, so
                // any binding to it gets the value again. Other platforms skip this.
                var text = EditingChatTextTemplate.TextValue;
                EditingChatTextTemplate.TextValue = string.Empty;
                EditingChatTextTemplate.TextValue = text;
            }
        }

        #region INavigatedAware
        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Back navigation skips the reload, so the list, filter and selection from before stay as
        /// they were.
        /// </summary>
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;

            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                await GetChatTemplateList();
            }
        }
        #endregion
        
        /// <summary>
        /// Runs in two phases: cached data first if present, then the API data. cache_renew is
        /// passed only to the API call. A null API result logs out and returns; exceptions go to
        /// Common.HandleCommonException and leave the current list in place.
        /// </summary>
        async Task GetChatTemplateList(bool cache_renew = false)
		{
			try
			{
                dynamic cached_result = await cache_service.GetChatTextTemplateList();

                if (cached_result != null)
                {
                    UpdateItemList(cached_result);
                }

                dynamic obj = await api_service.GetChatTextTemplateList(cache_renew);

                if (obj != null)
                {
                    UpdateItemList(obj);
                }
                else
                {
                    Common.Logout(_navigationService);
                    return;
                }
            }
			catch (Exception ex)
			{
                Common.HandleCommonException(ex, _pageDialogService);
            }
		}

		/// <summary>
		/// data_src must be a JSON string shaped like {"Result":{"Table":[{...},...]}}. Every row
		/// is wrapped anew, so the selection is restored by ID rather than by reference.
		/// </summary>
		void UpdateItemList(dynamic data_src)
        {
            dynamic obj = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(data_src);

            ObservableCollection<ChatTextTemplate> organized_list = new ObservableCollection<ChatTextTemplate>();
            ObservableCollection<Selectable<ChatTextTemplate>> temp_list = new ObservableCollection<Selectable<ChatTextTemplate>>();

            _user_chat_message_template_count = 0;
            foreach (var s in obj["Result"]["Table"])
            {
                var new_template = new ChatTextTemplate(s);

                // Example: if the selected template has ID 7, only the row with ID 7 gets Selected
                // true and becomes both ScrollToChatTemplate and SelectedChatTextTemplate. If no
                // row matches, both keep their old values.
                bool selected = SelectedChatTextTemplate != null ? (SelectedChatTextTemplate.Data.ID == new_template.ID) : false;

                var new_selectable = new Selectable<ChatTextTemplate>(new_template, selected);

                organized_list.Add(new_template);
                temp_list.Add(new_selectable);
                if (selected)
                {
                    ScrollToChatTemplate = new_selectable;
                    SelectedChatTextTemplate = new_selectable;
                }
                if (new_template.IsEditable)
                {
                    _user_chat_message_template_count++;
                }
            }

            // Both fields get the same new collection, so the displayed list is unfiltered after
            // each load. The plain templates are also published to Common.Chat_Text_Template_List.
            ChatTextTemplateList = temp_list;
            _all_chat_text_template_list = temp_list;
            Common.Chat_Text_Template_List = organized_list;

            IsLoading = false;
        }

        /// <summary>
        /// Returns an ExpandoObject whose result flag is set on every path. added_template_list is
        /// added only when the response's Result object has an "added_templates" entry. The
        /// expected response shape is {"Result":{"success":...,"added_templates":[...]}}, and a
        /// null reply logs out.
        /// </summary>
        async Task<dynamic> SetChatTemplates(List<dynamic> template_list) 
        {
            dynamic ret = new ExpandoObject();

            try
            {
                dynamic obj = await api_service.SetChatTextTemplates(template_list);

                if (obj != null)
                {
                    dynamic response = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(obj);

                    if (Convert.ToBoolean(response["Result"]["success"]))
                    {
                        ret.result = true;

                        if (response["Result"].ContainsKey("added_templates"))
                        {
                            // 取得新增的模板 id, 若為修改則 added_template_list 是0
                            var added_templates = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(JsonConvert.SerializeObject(response["Result"]["added_templates"]));
                            ret.added_template_list = added_templates;
                        }
                    }
                    else
                    {
                        ret.result = false;
                    }
                }
                else
                {
                    Common.Logout(_navigationService);
                    ret.result = false;
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
                ret.result = false;
            }

            return ret;
        }

        /// <summary>
        /// Returns true only when the response's Result.success converts to true. A null reply logs
        /// out and returns false, and an exception is handled by Common.HandleCommonException and
        /// also returns false.
        /// </summary>
        async Task<bool> DeleteChatTemplates(List<long> deleted_template_ids)
        {
            try
            {
                dynamic obj = await api_service.DeleteChatTextTemplates(deleted_template_ids);
                if (obj != null)
                {
                    dynamic response = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(obj);

                    if (Convert.ToBoolean(response["Result"]["success"]))
                        return true;
                    else
                        return false;
                }
                else
                {
                    Common.Logout(_navigationService);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
                return false;
            }
        }

        #region IDestructible
		void IDestructible.Destroy()
		{
		}
		#endregion

        ~ChatRoomProChatTextTemplateListViewModel()
        {
        }
	}
}
