/*
 * Backs the chat group detail page: it loads one group's settings, its members and the company's
 * users, shows them as selectable rows, and lets the user rename the group, edit its description,
 * set or remove its icon, change the write policy and past-message visibility, and choose members
 * and admins. OnNavigatedTo takes the group from the navigation parameters and calls GetDetail,
 * which fills the page through ReloadGroupDetail. It then starts a five-second timer and clears
 * IsLoading. Member edits only raise the UpdateMember flag, and the timer or OnNavigatedFrom turns
 * that flag into one UpdateGroupMembers call. Changes then renew the affected reads, and all but
 * the description edit publish an event-aggregator message tagged "group_detail" so other screens
 * can refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;

using Xamarin.Forms;
using Xamarin.Essentials;

using Plugin.Media;
using Plugin.Media.Abstractions;
using Stormlion.ImageCropper;

using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// Prism calls the INavigatedAware hooks when the page is entered and left; IActiveAware
    /// exposes IsActive and IsActiveChanged for Prism's active-view tracking.
    /// </summary>
    public class GroupDetailPageViewModel : BindableBase, INavigatedAware, IActiveAware
    {
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;
        private IUploadService _uploadService;
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// Both fields hold the same service class, built with false and true. GetDetail reads
        /// first through cache_service for a quick first paint and then through api_service. Every
        /// write on this page goes through api_service.
        /// </summary>
        protected ValnoDorAPIService api_service;
        protected ValnoDorAPIService cache_service;
        /// <summary>
        /// Handed to every Selectable built in ReloadGroupDetail, so a row can report a change in
        /// its selection back to this view model.
        /// </summary>
        public Action<Selectable<GroupMember>> ToggleUpdateMember;

        /// <summary>
        /// Guards the navigation commands against double taps: each navigation clears it before
        /// navigating, and OnNavigatedTo sets it back to true when the page is shown again.
        /// </summary>
        private bool _canNavigate = true;
        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        /// <summary>
        /// The navigation hooks write the backing field directly, so no change notification is
        /// raised. The update timer reads it to decide whether to keep running.
        /// </summary>
        private bool _isNavigatedTo;
        public bool IsNavigatedTo
        {
            get { return _isNavigatedTo; }
            set { SetProperty(ref _isNavigatedTo, value); }
        }

        /// <summary>
        /// True from the constructor until the end of OnNavigatedTo. ChangeWritePolicy also checks
        /// it, so a write policy selected by ReloadGroupDetail during loading is not sent back to
        /// the server.
        /// </summary>
        private bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        private bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            // Prism's SetProperty runs RaiseIsActiveChanged only when the value actually changes,
            // so assigning the same value fires no IsActiveChanged.
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }

        public event EventHandler IsActiveChanged;

        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        private bool _showGroupMainPageLink;
        public bool ShowGroupMainPageLink
        {
            get { return _showGroupMainPageLink; }
            set { SetProperty(ref _showGroupMainPageLink, value); }
        }

        private bool _showGroupDescription;
        public bool ShowGroupDescription
        {
            get { return _showGroupDescription; }
            set { SetProperty(ref _showGroupDescription, value); }
        }

        /// <summary>
        /// Set once in the constructor, and true only for the Pro and Enterprise plan codes.
        /// </summary>
        private bool _isGroupWritePolicySettingAllowed;
        public bool IsGroupWritePolicySettingAllowed
        {
            get { return _isGroupWritePolicySettingAllowed; }
            set { SetProperty(ref _isGroupWritePolicySettingAllowed, value); }
        }

        private bool _isStatisticsVisible;
        public bool IsStatisticsVisible
        {
            get { return _isStatisticsVisible; }
            set { SetProperty(ref _isStatisticsVisible, value); }
        }

        /// <summary>
        /// Shows or hides the filter bar. HideFilterBar also clears the term and reapplies the
        /// filter, so hiding always brings back the full list.
        /// </summary>
        private bool _showFilter;
        public bool ShowFilter
        {
            get { return _showFilter; }
            set { SetProperty(ref _showFilter, value); }
        }

        /// <summary>
        /// Starts empty rather than null, because ApplyFilter calls Trim on it without a null
        /// check.
        /// </summary>
        private string _filter_term = string.Empty;
        public string FilterTerm
        {
            get { return _filter_term; }
            set { SetProperty(ref _filter_term, value); }
        }

        /// <summary>
        /// Written only by ApplyFilter, so it keeps its previous value while no filter has been
        /// applied.
        /// </summary>
        private bool _isRecordNotFound;
        public bool IsRecordNotFound
        {
            get { return _isRecordNotFound; }
            set { SetProperty(ref _isRecordNotFound, value); }
        }

        private bool _isIconViewVisible;
        public bool IsIconViewVisible
        {
            get { return _isIconViewVisible; }
            set { SetProperty(ref _isIconViewVisible, value); }
        }

        private ChatGroup _group;
        public ChatGroup Group
        {
            get { return _group; }
            set { SetProperty(ref _group, value); }
        }

        private long _groupID;
        public long GroupID
        {
            get { return _groupID; }
            set { SetProperty(ref _groupID, value); }
        }

        private string _groupName;
        public string GroupName
        {
            get { return _groupName; }
            set { SetProperty(ref _groupName, value); }
        }

        private string _groupDescription;
        public string GroupDescription
        {
            get { return _groupDescription; }
            set { SetProperty(ref _groupDescription, value); }
        }

        private string _groupMemberCountDescription;
        public string GroupMemberCountDescription
        {
            get { return _groupMemberCountDescription; }
            set { SetProperty(ref _groupMemberCountDescription, value); }
        }

        /// <summary>
        /// Bound two-way to a switch. By the time ToggleHidePastMessagesCommand runs, the new value
        /// is already stored here, and that stored value is what gets sent.
        /// </summary>
        private bool _hide_past_messages;
        public bool HidePastMessages
        {
            get {
                return _hide_past_messages;
            }
            set {
                SetProperty(ref _hide_past_messages, value);
            }
        }

        /// <summary>
        /// Selected entry of WritePolicyList. ReloadGroupDetail sets it from the group's level, and
        /// ChangeWritePolicy sends its Key.
        /// </summary>
        private KeyValueItem _writePolicySelectedItem;
        public KeyValueItem WritePolicySelectedItem
        {
            get { return _writePolicySelectedItem; }
            set { SetProperty(ref _writePolicySelectedItem, value); }
        }

        /// <summary>
        /// Reset to false on forward navigation and set from the group again only after the second,
        /// api_service pass of GetDetail.
        /// </summary>
        private bool _isOwner;
        public bool IsOwner
        {
            get { return _isOwner; }
            set { SetProperty(ref _isOwner, value); }
        }

        private bool _isOwnerOrAdmin;
        public bool IsOwnerOrAdmin
        {
            get { return _isOwnerOrAdmin; }
            set { SetProperty(ref _isOwnerOrAdmin, value); }
        }
        public DelegateCommand<object> ShowFilterCommand { get; set; }
        public DelegateCommand<object> HideFilterCommand { get; set; }
        public DelegateCommand ApplyFilterCommand { get; set; }
        public DelegateCommand<Selectable<GroupMember>> ItemTappedCommand { get; set; }
        public DelegateCommand<Selectable<GroupMember>> ListGroupMemberMoreActionCommand { get; set; }
        public DelegateCommand SetIconCommand { get; set; }
        public DelegateCommand UnsetIconCommand { get; set; }
        public DelegateCommand ReloadIconCommand { get; set; }
        public DelegateCommand ShowIconViewCommand { get; set; }
        public DelegateCommand HideIconViewCommand { get; set; }
        public DelegateCommand RenameCommand { get; set; }
        public DelegateCommand GoUpdateGroupDescriptionCommand { get; set; }
        public DelegateCommand UpdateGroupDescriptionCommand { get; set; }
        public DelegateCommand CancelUpdateGroupDescriptionCommand { get; set; }
        public DelegateCommand GoToGroupMainPageCommand { get; set; }
        public DelegateCommand GoToStatisticsCommand { get; set; }
        public DelegateCommand GoToOwnerUserDetailCommand { get; set; }
        public DelegateCommand ToggleUpdateMemberCommand { get; set; }
        public DelegateCommand ToggleHidePastMessagesCommand { get; set; }
        public DelegateCommand SelectedWritePolicyChanged { get; set; }

        /// <summary>
        /// Holds the icon as a string produced by Common.GetChatGroupImageSource, not as an
        /// ImageSource object. ReloadChatGroupIcon relies on reassigning this string.
        /// </summary>
        private string _groupIconImageSource = string.Empty;
        public string GroupIconImageSource
        {
            get { return _groupIconImageSource; }
            set { SetProperty(ref _groupIconImageSource, value); }
        }

        /// <summary>
        /// Dirty flag for member selection and admin changes. The timer and OnNavigatedFrom each
        /// clear it before sending, so one change leads to one UpdateGroupMembers call.
        /// </summary>
        private bool _updateMember;
        public bool UpdateMember
        {
            get { return _updateMember; }
            set { SetProperty(ref _updateMember, value); }
        }

        /// <summary>
        /// Counts ReloadChatGroupIcon attempts, capped at five. Only SetChatGroupIcon resets it to
        /// zero.
        /// </summary>
        private int _groupIconImageSource_retry = 0;

        /// <summary>
        /// The full list and the view on screen hold the same Selectable instances, so a toggle
        /// made in a filtered view is also seen in the full list that UpdateGroupMembers walks.
        /// </summary>
        private ObservableCollection<Selectable<GroupMember>> _group_member_items;
        private ObservableCollection<Selectable<GroupMember>> _all_group_member_items;

        public ObservableCollection<Selectable<GroupMember>> GroupMemberItems

        {
            get
            {
                return _group_member_items;
            }
            set
            {
                SetProperty(ref _group_member_items, value);
            }
        }

        /// <summary>
        /// Raw rows from the last ReloadGroupDetail: the owner's company-user row, the group's
        /// member rows and all company-user rows.
        /// </summary>
        protected Dictionary<string, object> group_owner = new Dictionary<string, object>();
        protected List<Dictionary<string, object>> group_member_list = new List<Dictionary<string, object>>();
        protected List<Dictionary<string, object>> company_user_list = new List<Dictionary<string, object>>();

        /// <summary>
        /// The order of entries matters: ReloadGroupDetail falls back to index 3, the all-users
        /// entry, when nothing is selected yet.
        /// </summary>
        public ObservableCollection<KeyValueItem> WritePolicyList { get; set; }

        public GroupDetailPageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IUploadService uploadService,
            IEventAggregator eventAggregator)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _uploadService = uploadService;
            _eventAggregator = eventAggregator;
            // Each service is built once per view model. ReloadGroupDetail's background preload
            // builds its own separate instance.
            api_service = new ValnoDorAPIService(false);
            cache_service = new ValnoDorAPIService(true);
           
            ShowFilterCommand = new DelegateCommand<object>(ShowFilterBar);
            HideFilterCommand = new DelegateCommand<object>(HideFilterBar);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);
            SetIconCommand = new DelegateCommand(ListSetIconOptions);
            UnsetIconCommand = new DelegateCommand(UnsetChatGroupIcon);
            // Wrapped in a lambda because ReloadChatGroupIcon returns a Task, which a plain
            // DelegateCommand action cannot take.
            ReloadIconCommand = new DelegateCommand(async ()=> await ReloadChatGroupIcon());
            ShowIconViewCommand = new DelegateCommand(ShowIconView);
            HideIconViewCommand = new DelegateCommand(HideIconView);
            GoToGroupMainPageCommand = new DelegateCommand(GoToGroupMainPage);
            GoToStatisticsCommand = new DelegateCommand(GoToStatistics);
            GoToOwnerUserDetailCommand = new DelegateCommand(GoToOwnerUserDetail);
            RenameCommand = new DelegateCommand(RenameChatGroup);
            GoUpdateGroupDescriptionCommand = new DelegateCommand(GoUpdateGroupDescription);
            UpdateGroupDescriptionCommand = new DelegateCommand(UpdateGroupDescription);
            CancelUpdateGroupDescriptionCommand = new DelegateCommand(CancelUpdateGroupDescription);
            ToggleHidePastMessagesCommand = new DelegateCommand(ToggleHidePastMessage);
            SelectedWritePolicyChanged = new DelegateCommand(ChangeWritePolicy);
            ItemTappedCommand = new DelegateCommand<Selectable<GroupMember>>(GoToUserDetail);
            ListGroupMemberMoreActionCommand = new DelegateCommand<Selectable<GroupMember>>(ListGroupMemberMoreActionAsync);

            GroupMemberItems = new ObservableCollection<Selectable<GroupMember>>();            

            WritePolicyList = new ObservableCollection<KeyValueItem>();
            InitWritePolicyList();

            // When a row is deselected, its admin flag is cleared as well, so a removed member is
            // never saved as an admin. A row that is selected keeps its flag. The recount runs on
            // a background task.
            ToggleUpdateMember += (selectable) => {
                selectable.Data.GroupAdmin = selectable.Selected ? selectable.Data.GroupAdmin : false;
                UpdateMember = true;
                Task.Run(() =>
                {
                    RefreshGroupMemberCountDescription();
                });
            };

            // Plan codes are read once here, so a plan change takes effect only for a newly built
            // view model.
            IsGroupWritePolicySettingAllowed = Settings.PlanCode == Common.PlanCode_Pro || Settings.PlanCode == Common.PlanCode_Enterprise;

            // Set last in the constructor so that the IsLoading guards in the setting handlers are
            // in place before bindings can fire.
            IsLoading = true;
        }

        async private void ToggleHidePastMessage()
        {
            // While the page loads, the switch only follows the loaded value and nothing is sent;
            // IsLoading is cleared at the end of OnNavigatedTo, as for ChangeWritePolicy.
            if (IsLoading)
            {
                return;
            }

            // The settings call takes a list of per-folder dictionaries; only this folder's id and
            // the new flag are sent.
            try {
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("folder_id", GroupID);
                param.Add("hide_past_messages", HidePastMessages);
                dynamic res = await this.api_service.SetChatGroupSettings(new List<object>() { param });
                if (res != null)
                {
                    // The reply is JSON of the form {"Result": {"success": ...}}. Any other shape
                    // throws, and the catch block below handles it.
                    dynamic jsonResDict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(res);
                    if (Convert.ToBoolean(jsonResDict["Result"]["success"]))
                    {                        
                        // 更新 cache
                        await this.api_service.GetChatGroupSettings(new List<long>() { GroupID }, true, true);

                        // 更新聊天室列表
                        dynamic e = new ExpandoObject();
                        // The ExpandoObject carries only the group id and the trigger tag, which
                        // subscribers of ChatRoomUpdateContactListEvent use to refresh the chat
                        // list.
                        e.GroupID = GroupID;
                        e.EventTrigger = "group_detail";
                        this._eventAggregator.GetEvent<ChatRoomUpdateContactListEvent>().Publish(e);
                    }
                }
                else
                {
                    // go back to login page
                    Common.Logout(this._navigationService);
                }
            } catch (Exception ex)
            {
                Common.HandleCommonException(ex, this._pageDialogService);
            }
        }

        /// <summary>
        /// Keys are the level constants turned into strings, so ChangeWritePolicy and
        /// ReloadGroupDetail convert them back with Convert.ToInt32 when comparing or sending.
        /// </summary>
        private void InitWritePolicyList()
        {
            WritePolicyList.Clear();
            WritePolicyList.Add(new KeyValueItem(Convert.ToString(Common.GroupWritePolicyLevel_BusinessOwner), AppResources.WritePermissionPolicy_BusinessOwner));
            WritePolicyList.Add(new KeyValueItem(Convert.ToString(Common.GroupWritePolicyLevel_BusinessOwnerAndAdministrator), AppResources.WritePermissionPolicy_BusinessOwnerAndAdmin));
            WritePolicyList.Add(new KeyValueItem(Convert.ToString(Common.GroupWritePolicyLevel_InternalUsers), AppResources.WritePermissionPolicy_InternalUsers));
            WritePolicyList.Add(new KeyValueItem(Convert.ToString(Common.GroupWritePolicyLevel_AllUsers), AppResources.WritePermissionPolicy_AllUsers));
        }

        async private void ChangeWritePolicy()
        {
            // A null selection or a change made while loading is ignored, so nothing is sent.
            if (WritePolicySelectedItem == null || IsLoading)
            {
                return;
            }

            try
            {
                Dictionary<string, object> chatgroup_setting = new Dictionary<string, object>();
                chatgroup_setting.Add("folder_id", GroupID);
                // The string Key is converted back to the integer level the server stores.
                chatgroup_setting.Add("write_policy_level", Convert.ToInt32(WritePolicySelectedItem.Key));
                dynamic res = await this.api_service.SetChatGroupSettings(new List<object>() { chatgroup_setting });
                if (res != null)
                {
                    dynamic jsonResDict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(res);
                    if (Convert.ToBoolean(jsonResDict["Result"]["success"]))
                    {
                        // 更新 cache
                        await this.api_service.GetChatGroupSettings(new List<long>() { GroupID }, true, true);

                        // 更新聊天室列表
                        dynamic e = new ExpandoObject();
                        e.GroupID = GroupID;
                        e.EventTrigger = "group_detail";
                        // Publishing only after a successful reply means other screens never show
                        // a policy the server refused.
                        this._eventAggregator.GetEvent<ChatRoomUpdateContactListEvent>().Publish(e);
                    }
                }
                else
                {
                    // go back to login page
                    Common.Logout(this._navigationService);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, this._pageDialogService);
            }
        }

        /// <summary>
        /// Recounts the selected rows over the full list, ignoring any filter, and adds one to both
        /// counts. For example, 3 selected out of 7 listed gives "…: 4/8".
        /// </summary>
        private void RefreshGroupMemberCountDescription()
        {
            int selected_member_count = 0;
            foreach (Selectable<GroupMember> selectable in this._all_group_member_items)
            {
                if (selectable.Selected)
                {
                    selected_member_count += 1;
                }
            }

            GroupMemberCountDescription = string.Format("{0}: {1}/{2}", AppResources.NumberOfMembers, selected_member_count + 1, this._all_group_member_items.Count + 1);
        }

        /// <summary>
        /// The command parameter must be the Entry itself, because it is cast and focused so the
        /// keyboard opens at once.
        /// </summary>
        private void ShowFilterBar(object obj)
        {
            ShowFilter = true;
            ((Entry)obj).Focus();
        }

        /// <summary>
        /// Clears the term before calling ApplyFilter, so the empty term restores every row.
        /// </summary>
        private void HideFilterBar(object obj)
        {
            ShowFilter = false;
            FilterTerm = string.Empty;
            ApplyFilter();
        }

        /// <summary>
        /// An empty full list leaves both GroupMemberItems and IsRecordNotFound untouched.
        /// </summary>
        private void ApplyFilter()
        {
            if (this._all_group_member_items.Count > 0)
            {
                ObservableCollection<Selectable<GroupMember>> gm = new ObservableCollection<Selectable<GroupMember>>();
                foreach (Selectable<GroupMember> selectable in this._all_group_member_items)
                {
                    // This is a case-insensitive substring test on UserName with both sides
                    // trimmed. For example, the term " an " matches "Dan" and "ANNA".
                    if (FilterTerm.Trim() == string.Empty || selectable.Data.UserName.ToLower().Contains(FilterTerm.Trim().ToLower()))
                    {
                        gm.Add(selectable);
                    }
                }
                // Assigning a new collection, rather than clearing the old one, raises a single
                // property change for the whole list.
                GroupMemberItems = gm;
                IsRecordNotFound = GroupMemberItems.Count == 0;
            }
        }

        /// <summary>
        /// Offers Photo, Take photo, Remove and View. Remove and View return at once; both photo
        /// paths go on to the cropper, which uploads on success. Cancel leaves the path empty, so
        /// nothing happens, and the empty catch below ends the method quietly.
        /// </summary>
        private async void ListSetIconOptions()
        {
            try
            {
                string pickedImagePath = string.Empty;
                string actionSheetResult = string.Empty;
                actionSheetResult = await _pageDialogService.DisplayActionSheetAsync(AppResources.Upload, AppResources.Cancel, null, AppResources.Photo, AppResources.TakePhoto, AppResources.Remove, AppResources.View);
                if (actionSheetResult == AppResources.Photo)
                {
                    // MediaPicker's result is copied to a temporary file path by the Common
                    // helper, because the cropper takes a file path.
                    pickedImagePath = await Common.GetTempFilePathFromEssentialFileResult(await PickImage());
                }
                else if (actionSheetResult == AppResources.TakePhoto)
                {
                    // If TakePhotoAsMediaFile returns null, reading Path throws and the empty
                    // catch below ends the method.
                    pickedImagePath = (await TakePhotoAsMediaFile()).Path;
                }
                else if (actionSheetResult == AppResources.Remove)
                {
                    UnsetChatGroupIcon();
                    return;
                }
                else if (actionSheetResult == AppResources.View)
                {
                    ShowIconView();
                    return;
                }

                // 如果有选择照片就调用 cropper
                if (!string.IsNullOrWhiteSpace(pickedImagePath))
                {
                    // The cropper is built before showing it, so its Success callback is already
                    // wired when the crop completes.
                    ImageCropper imageCropper = PrepareImageCropper();
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await Task.Delay(1000);
                    }
                    // Give 1 sec for "GetFile" to complete/co-exist           
                    DependencyService.Get<IImageCropperWrapper>().ShowFromFile(imageCropper, pickedImagePath);
                }
            }
            catch (Exception)
            {
                //  User canceled or device does not support picking photo.
            }
        }

        /// <summary>
        /// The crop is a rectangle. Success runs the upload on the main thread, and an error while
        /// reading the cropped file is swallowed there.
        /// </summary>
        private ImageCropper PrepareImageCropper()
        {
            ImageSource image_source = null;
            return new ImageCropper()
            {
                CropShape = ImageCropper.CropShapeType.Rectangle,
                Success = (imageFile) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            image_source = ImageSource.FromFile(imageFile);
                            // The file name is the text after the last "/". For example,
                            // "/data/tmp/crop_1.jpg" gives "crop_1.jpg".
                            string file_name = imageFile.Substring(imageFile.LastIndexOf("/") + 1);
                            string file_path = imageFile;
                            SetChatGroupIcon(file_name, file_path);
                        }
                        catch (Exception)
                        {
                            // Image file doesn't exist/Image is unavailable.
                        }
                    });
                }
            };
        }

        /// <summary>
        /// Returns null when picking fails, after Common shows the error. The caller's empty catch
        /// absorbs whatever follows.
        /// </summary>
        private async Task<FileResult> PickImage()
        {
            FileResult file = null;
            try
            {
                file = await MediaPicker.PickPhotoAsync();
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, this._pageDialogService);
            }
            return file;
        }

        private async Task<FileResult> TakePhoto()
        {
            FileResult file = null;
            try
            {
                file = await MediaPicker.CapturePhotoAsync();
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, this._pageDialogService);
            }
            return file;
        }

        /// <summary>
        /// Captures at compression quality 92 and medium size, rotates by orientation, and saves
        /// nothing to the album; cropping is left to the ImageCropper step.
        /// </summary>
        private async Task<MediaFile> TakePhotoAsMediaFile()
        {
            MediaFile file = null;
            try
            {
                file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    CompressionQuality = 92,
                    AllowCropping = false,
                    SaveToAlbum = false,
                    RotateImage = true,
                    PhotoSize = PhotoSize.Medium
                });
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, this._pageDialogService);
            }
            return file;
        }

        /// <summary>
        /// Runs only when both strings are non-empty. It resets the retry counter, so the new icon
        /// gets five reload attempts. The upload's return value becomes the group's icon file name,
        /// the reads are renewed, and then the source and the ChangeChatGroupIconEvent are set from
        /// that name.
        /// </summary>
        private async void SetChatGroupIcon(string file_name, string file_path)
        {
            if (file_name != "" && file_path != "")
            {
                _groupIconImageSource_retry = 0;
                Group.IconFileName = await this._uploadService.UploadChatGroupIcon(GroupID, file_name, file_path);
                await RenewGroupReads();
                GroupIconImageSource = Common.GetChatGroupImageSource(Group.OwnerUserID.ToString(), Group.IconFileName);

                dynamic e = new ExpandoObject();
                e.GroupID = GroupID;
                e.IconFileName = Group.IconFileName;
                e.EventTrigger = "group_detail";
                this._eventAggregator.GetEvent<ChangeChatGroupIconEvent>().Publish(e);
            }
        }

        /// <summary>
        /// Clears the icon only after the server reports success. The empty file name is then used
        /// for both the image source and the published event.
        /// </summary>
        private async void UnsetChatGroupIcon()
        {
            try
            {
                dynamic res = await this.api_service.UnsetChatGroupIcon(GroupID);
                if (res != null)
                {
                    dynamic jsonResDict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(res);
                    if (Convert.ToBoolean(jsonResDict["Result"]["success"]))
                    {
                        this.Group.IconFileName = string.Empty;
                        await RenewGroupReads();
                        GroupIconImageSource = Common.GetChatGroupImageSource(Group.OwnerUserID.ToString(), Group.IconFileName);

                        // 更新聊天室列表
                        dynamic e = new ExpandoObject();
                        e.GroupID = GroupID;
                        e.IconFileName = Group.IconFileName;
                        e.EventTrigger = "group_detail";
                        this._eventAggregator.GetEvent<ChangeChatGroupIconEvent>().Publish(e);
                    }
                }
                else
                {
                    // go back to login page
                    Common.Logout(this._navigationService);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, this._pageDialogService);
            }
        }

        /// <summary>
        /// Each call waits 800 ms and sets the source to empty and back, so the bound image sees
        /// two changes and loads again. After five calls it does nothing until SetChatGroupIcon
        /// resets the counter.
        /// </summary>
        private async Task ReloadChatGroupIcon()
        {
            if (_groupIconImageSource_retry < 5)
            {
                await Task.Delay(800);
                var groupIconImageSource = this.GroupIconImageSource;
                this.GroupIconImageSource = string.Empty;
                this.GroupIconImageSource = groupIconImageSource;
                this._groupIconImageSource_retry += 1;
            }
        }

        private void ShowIconView()
        {
            this.IsIconViewVisible = true;
        }

        public void HideIconView()
        {
            this.IsIconViewVisible = false;
        }

        private void GoUpdateGroupDescription()
        {
            ShowGroupDescription = true;
        }

        /// <summary>
        /// UpdateChatGroupDesc is async void and is not awaited, so the editor closes before the
        /// server replies.
        /// </summary>
        private async void UpdateGroupDescription()
        {
            UpdateChatGroupDesc();
            ShowGroupDescription = false;
        }

        public void CancelUpdateGroupDescription()
        {            
            ShowGroupDescription = false;
        }

        /// <summary>
        /// External users get no options, so their sheet shows only Cancel. The choice changes
        /// GroupAdmin and raises UpdateMember. UpdateGroupMembers sends admin rights only for rows
        /// that are selected.
        /// </summary>
        private async void ListGroupMemberMoreActionAsync(Selectable<GroupMember> ss)
        {            
            var s = ss.Data;
            var actionSheetResult = string.Empty;
            List<string> groupMemberOptions = new List<string>();

            if (!s.ExternalUser)
            {
                if (!s.GroupAdmin)
                {
                    groupMemberOptions.Add(AppResources.SetGroupAdministrator);
                }
                else
                {
                    groupMemberOptions.Add(AppResources.UnsetGroupAdministrator);
                }
            }            

            actionSheetResult = await _pageDialogService.DisplayActionSheetAsync(s.UserName, AppResources.Cancel, null, groupMemberOptions.ToArray());
            if (actionSheetResult == AppResources.SetGroupAdministrator)
            {
                s.GroupAdmin = true;
                UpdateMember = true;
            }
            else if (actionSheetResult == AppResources.UnsetGroupAdministrator)
            {
                s.GroupAdmin = false;
                UpdateMember = true;
            }
        }

        /// <summary>
        /// Unless the group is a connected conference, the name and icon edited on this page are
        /// copied into Group before it is passed on.
        /// </summary>
        private async void GoToGroupMainPage()
        {
            if (this.CanNavigate && this.Group != null)
            {
                CanNavigate = false;
                NavigationParameters p = new NavigationParameters();
                if (!this.Group.Target.IsConnectedConference)
                {
                    this.Group.GroupName = this.GroupName;
                    this.Group.ImageSource = this.GroupIconImageSource;
                }
                p.Add("ChatGroup", this.Group);
                await this._navigationService.NavigateAsync("GroupMainPage", p, false);
            }
        }

        /// <summary>
        /// This page passes the group under the key "Group", unlike the "ChatGroup" key used for
        /// the main page.
        /// </summary>
        private async void GoToStatistics()
        {
            if (this.CanNavigate && this.Group != null)
            {
                CanNavigate = false;
                NavigationParameters p = new NavigationParameters();
                p.Add("Group", this.Group);
                await this._navigationService.NavigateAsync("StatisticsPage", p, false);
            }
        }

        /// <summary>
        /// group_owner is filled by ReloadGroupDetail. It is null when the owner is missing from
        /// the company-user list, and in that case this command does nothing.
        /// </summary>
        private async void GoToOwnerUserDetail()
        {
            if (this.CanNavigate && group_owner != null && group_owner.Count > 0)
            {
                CanNavigate = false;
                GroupMember gm = new GroupMember(group_owner);
                NavigationParameters p = new NavigationParameters();
                p.Add("GroupMember", gm);
                await this._navigationService.NavigateAsync("UserDetailPage", p, false);
            }
        }

        /// <summary>
        /// Passes the row's GroupMember as is, whether the row is a current member or a company
        /// user who has not been added.
        /// </summary>
        private async void GoToUserDetail(Selectable<GroupMember> s)
        {
            if (this.CanNavigate)
            {
                CanNavigate = false;
                GroupMember gm = s.Data;
                NavigationParameters p = new NavigationParameters();
                p.Add("GroupMember", gm);
                await this._navigationService.NavigateAsync("UserDetailPage", p, false);
            }
        }

        /// <summary>
        /// Sends pending member changes before leaving, then tells the navigation bar to return to
        /// its normal state by publishing false.
        /// </summary>
        async void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            this._isNavigatedTo = false;
            if (this.UpdateMember)
            {
                this.UpdateMember = false; // avoid sending duplicate SetChatGroupMember request
                await this.UpdateGroupMembers();
            }
            this._eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(false);
        }

        /// <summary>
        /// Back navigation keeps the Group it already has and reloads from the server. A forward
        /// navigation takes the group from a "ChatGroup" object, or takes only a "GroupID" and
        /// blanks the name and icon until GetDetail fills them.
        /// </summary>
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;
            this._isNavigatedTo = true;
            // On back navigation UpdateNavBarEvent(true) is published both before and after the
            // reload, so the bar is set for a group that cannot be searched even if the reload
            // replaces Group.
            if (parameters.GetNavigationMode() == Prism.Navigation.NavigationMode.Back)
            {
                if(this.Group != null && !this.Group.IsSearchPermitted)
                {
                    this._eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(true);
                }

                // Passing true skips the cache_service pass, so the page is refreshed only from
                // api_service.
                await GetDetail(true);

                if (this.Group != null && !this.Group.IsSearchPermitted)
                {
                    this._eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(true);
                }
            }
            else
            {
                if (parameters.ContainsKey("ChatGroup"))
                {
                    // The name, description, id and icon are shown from the passed object at once,
                    // before GetDetail replaces them with fetched values.
                    this.Group = parameters.GetValue<ChatGroup>("ChatGroup");
                    this.GroupName = Group.GroupName;
                    this.GroupDescription = Group.Description;
                    this.GroupID = Group.GroupID;
                    this.IsOwner = false;
                    this.GroupIconImageSource = Common.GetChatGroupImageSource(this.Group.OwnerUserID.ToString(), this.Group.IconFileName);

                    if (this.Group != null && !this.Group.IsSearchPermitted)
                    {
                        this._eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(true);
                    }
                }
                else if (parameters.ContainsKey("GroupID"))
                {
                    this.GroupName = string.Empty;
                    this.GroupID = parameters.GetValue<long>("GroupID");
                    this.IsOwner = false;
                    this.GroupIconImageSource = string.Empty;
                }
                if (parameters.ContainsKey("ShowGroupMainPageLink"))
                {
                    this.ShowGroupMainPageLink = parameters.GetValue<bool>("ShowGroupMainPageLink");
                }               
                // Forward navigation runs both passes: first the cache_service paint, then the
                // api_service reload.
                await GetDetail();
                if (this.Group != null)
                {
                    // Statistics need a high enough domain level and, in addition, owner or admin
                    // rights or a group that cannot be searched.
                    this.IsStatisticsVisible = (Common.GetDomainLevel() >= Common.RequiredDomainLevel_Statistics && (this.Group.IsOwner || this.Group.IsAdmin || !this.Group.IsSearchPermitted));
                }
                if (this.Group != null && !this.Group.IsSearchPermitted)
                {
                    this._eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(true);
                }
            }
            // A timer is started on every arrival, and it stops itself once _isNavigatedTo turns
            // false. IsLoading is cleared last, so handlers fired during loading send nothing.
            this.StartUpdateTimer();            
            this.IsLoading = false;
        }

        /// <summary>
        /// Both passes fetch settings, members and company users for GroupID. The cache_service
        /// pass is painted only if all three are non-null. After the api_service pass, a null in
        /// any of the three logs the user out; otherwise it repaints and updates the owner flags.
        /// </summary>
        private async Task GetDetail(bool is_back_navigation = false)
        {
            try
            {                
                // The full list is replaced before fetching, so ReloadGroupDetail always fills a
                // fresh collection.
                this._all_group_member_items = new ObservableCollection<Selectable<GroupMember>>();
                dynamic chatgroup_settings_data_src;
                dynamic group_member_data_src;
                dynamic company_user_data_src;
                if (!is_back_navigation)
                {
                    // init 高速 UI
                    chatgroup_settings_data_src = await cache_service.GetChatGroupSettings(new List<long> { this.GroupID }, true);
                    group_member_data_src = await cache_service.GetChatGroupMemberList(this.GroupID, false);
                    company_user_data_src = await cache_service.GetCompanyUserList();

                    // A partial cache result is skipped rather than painted, and the api_service
                    // pass below still runs.
                    if (chatgroup_settings_data_src != null && group_member_data_src != null && company_user_data_src != null)
                    {
                        ReloadGroupDetail(chatgroup_settings_data_src, group_member_data_src, company_user_data_src);
                    }
                }

                // reload detail
                chatgroup_settings_data_src = await api_service.GetChatGroupSettings(new List<long> { this.GroupID }, true);
                group_member_data_src = await api_service.GetChatGroupMemberList(this.GroupID, false);
                company_user_data_src = await api_service.GetCompanyUserList();

                if (chatgroup_settings_data_src != null && group_member_data_src != null && company_user_data_src != null)
                {
                    ReloadGroupDetail(chatgroup_settings_data_src, group_member_data_src, company_user_data_src);

                    // The owner flags come only from the api_service result, not from the
                    // cache_service paint.
                    this.IsOwner = this.Group.IsOwner;
                    this.IsOwnerOrAdmin = (this.Group.IsOwner || this.Group.IsAdmin);
                }
                else
                {
                    // Go back to login page
                    Common.Logout(this._navigationService);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, this._pageDialogService);
            }
        }

        /// <summary>
        /// All three strings have the form {"Result": {"Table": [rows]}}. Only the first settings
        /// row is used. Group, the name, description, icon and switches are set from it before the
        /// member rows are built, because that building reads Group's owner and admin flags.
        /// </summary>
        private void ReloadGroupDetail(string chatgroup_settings_data_src, string group_member_data_src, string company_user_data_src)
        {
            Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>> _json_res_dict;
            _json_res_dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(chatgroup_settings_data_src);

            if (_json_res_dict["Result"]["Table"].Count > 0)
            {
                var chatgroup = _json_res_dict["Result"]["Table"][0];
                ChatGroup group = new ChatGroup();
                group.InitFromChatGroupSettings(chatgroup);
                GroupName = chatgroup["folder_name"].ToString();
                GroupDescription = Convert.ToString(chatgroup["folder_desc"]);
                GroupIconImageSource = Common.GetChatGroupImageSource(Convert.ToString(chatgroup["user_id"]), Convert.ToString(chatgroup["icon_filename"]));
                this.HidePastMessages = group.HidePastMessages;

                // Prevent race condition
                this.Group = group;
                // Compares each entry's Key, as an integer, with the group's level. Exactly one
                // match selects that entry.
                List<KeyValueItem> writepolicylevel = WritePolicyList.Where(x => Convert.ToInt32(x.Key) == group.WritePolicyLevel).ToList();
                if (writepolicylevel.Count() == 1)
                {
                    WritePolicySelectedItem = writepolicylevel[0];
                }
                // With no match and no earlier selection, the all-users entry at index 3 is
                // chosen. An earlier selection is kept when the level matches nothing.
                WritePolicySelectedItem = WritePolicySelectedItem == null ? WritePolicyList[3] : WritePolicySelectedItem;
            }
            else
            {
                // With no settings row, the switch is turned off and Group keeps whatever it held
                // before.
                this.HidePastMessages = false;
            }
            Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>> _json_res_gm_dict;
            _json_res_gm_dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(group_member_data_src);
            this.group_member_list = _json_res_gm_dict["Result"]["Table"];

            Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>> _json_res_user_dict;
            _json_res_user_dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(company_user_data_src);
            this.company_user_list = _json_res_user_dict["Result"]["Table"];

            ObservableCollection<Selectable<GroupMember>> temp_group_member_items = new ObservableCollection<Selectable<GroupMember>>();
            _all_group_member_items.Clear();
            // Users who are neither owner nor admin see the current members as unselected rows.
            // The count shows just the member rows plus one, without a fraction.
            if (!this.Group.IsOwner && !this.Group.IsAdmin)
            {
                // 一般人只能 READ
                foreach (Dictionary<string,object> data in this.group_member_list)
                {
                    // Every row gets ToggleUpdateMember, so a toggle from any row marks the member
                    // list as changed.
                    var e = new Selectable<GroupMember>(new GroupMember(data), false, ToggleUpdateMember);
                    temp_group_member_items.Add(e);
                    this._all_group_member_items.Add(e);
                }
                // 取某個 user 用
                this.group_owner = this.company_user_list.Find(u => Convert.ToInt64(u["id"]) == this.Group.OwnerUserID);
                // For example, 6 member rows give "…: 7".
                this.GroupMemberCountDescription = string.Format("{0}: {1}", AppResources.NumberOfMembers, this.group_member_list.Count + 1);
            }
            else
            {
                foreach (Dictionary<string, object> data in this.group_member_list)
                {
                    // Owners and admins see current members preselected. Below them come company
                    // users who are not superusers, not the owner and not yet members, added
                    // unselected.
                    var e = new Selectable<GroupMember>(new GroupMember(data), true, ToggleUpdateMember);
                    temp_group_member_items.Add(e);
                    this._all_group_member_items.Add(e);
                }

                foreach (Dictionary<string, object> data in this.company_user_list)
                {
                    // Superuser rows are skipped entirely, and the owner row is only kept in
                    // group_owner, so neither appears in the selectable list.
                    if (!Convert.ToBoolean(data["superuser"]))
                    {
                        if (Convert.ToInt64(data["id"]) == this.Group.OwnerUserID)
                        {
                            this.group_owner = data;
                        }
                        else
                        {
                            // Matches member user_id against company id as strings, so numbers
                            // parsed as different numeric types still match.
                            int k = this.group_member_list.FindIndex((gm) =>
                            {
                                return Convert.ToString(gm["user_id"]) == Convert.ToString(data["id"]);
                            });
                            if (k < 0)
                            {
                                // not in member_list, add into user_list
                                var e = new Selectable<GroupMember>(new GroupMember(data), false, ToggleUpdateMember);
                                temp_group_member_items.Add(e);
                                this._all_group_member_items.Add(e);
                            }
                        }
                    }
                }

                // The first count is member rows plus one, the second is all listed rows plus one.
                // For example, 4 members and 5 other eligible users give "…: 5/10".
                this.GroupMemberCountDescription = string.Format("{0}: {1}/{2}", AppResources.NumberOfMembers, this.group_member_list.Count + 1, this._all_group_member_items.Count + 1);
            }
            // The new collection is published only after it is fully built, so the view never
            // shows a list that is still being filled.
            this.GroupMemberItems = temp_group_member_items;

            // Preloads every company user's detail on a background task with a service keyed by
            // the account. The task is not awaited, so the page does not wait for it.
            List<long> company_user_ids = new List<long>();
            company_user_list.ForEach(x => company_user_ids.Add(Convert.ToInt64(x["id"])));
            Task.Run(async () => {
                ValnoDorAPIService x = new ValnoDorAPIService(false, Common.GetAccountKey());
                await x.PreloadUserDetail(company_user_ids);
            });
        }

        /// <summary>
        /// Renews the cached reads that show the group's name, description and icon after a change:
        /// this page's settings and My groups' list.
        /// </summary>
        private async Task RenewGroupReads()
        {
            await this.api_service.GetChatGroupSettings(new List<long>() { GroupID }, true, true);
            await this.api_service.GetMyChatGroupList(false, true);
        }

        /// <summary>
        /// On success, only the local Group copy and the cached reads are updated. Unlike the other
        /// edits, no event is published.
        /// </summary>
        async private void UpdateChatGroupDesc()
        {
            try
            {
                dynamic res = await this.api_service.UpdateChatGroupDesc(this.GroupID, this.GroupDescription);
                if (res != null)
                {
                    dynamic jsonResDict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(res);
                    if (Convert.ToBoolean(jsonResDict["Result"]["success"]))
                    {
                        // GroupDescription is the two-way bound editor text, which is why it is
                        // copied into Group here.
                        this.Group.Description = this.GroupDescription;                        
                        await RenewGroupReads();
                    }
                }
                else
                {
                    // go back to login page
                    Common.Logout(this._navigationService);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, this._pageDialogService);
            }
        }

        /// <summary>
        /// Sends the bound GroupName as typed. On success it renews the reads and publishes
        /// RenameChatGroupEvent with the new name.
        /// </summary>
        async private void RenameChatGroup()
        {
            try
            {
                dynamic res = await this.api_service.RenameChatGroup(this.GroupID, GroupName);
                if (res != null)
                {
                    dynamic jsonResDict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(res);
                    if (Convert.ToBoolean(jsonResDict["Result"]["success"]))
                    {
                        await RenewGroupReads();
                        // 更新聊天室列表
                        dynamic e = new ExpandoObject();
                        e.GroupID = GroupID;
                        e.GroupName = GroupName;
                        e.EventTrigger = "group_detail";
                        this._eventAggregator.GetEvent<RenameChatGroupEvent>().Publish(e);
                    }
                }
                else
                {
                    // go back to login page
                    Common.Logout(this._navigationService);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, this._pageDialogService);
            }
        }

        /// <summary>
        /// Sends the whole member set: each selected row becomes an entry with write rights and its
        /// admin flag, and unselected rows are left out of the call. On success it refreshes the
        /// member list read and publishes the chat-list update.
        /// </summary>
        async private Task UpdateGroupMembers()
        {
            try
            {
                List<object> members = new List<object>();
                foreach (Selectable<GroupMember> s in this._all_group_member_items)
                {
                    if (s.Selected)
                    {
                        dynamic gm = new ExpandoObject();
                        gm.user_id = s.Data.ID;
                        gm.folder_id = GroupID;
                        // Every member sent gets write_privs true. Only admin_privs varies from
                        // member to member.
                        gm.write_privs = true;
                        gm.admin_privs = s.Data.GroupAdmin;
                        members.Add(gm);
                    }
                }
                // An empty list is still sent when no row is selected.
                dynamic res = await this.api_service.UpdateChatGroupMembers(GroupID, members);
                if (res == null)
                {
                    // go back to login page                    
                    Common.Logout(this._navigationService);
                }
                else
                {
                    Dictionary<string, Dictionary<string, object>> jsonResDict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(res);
                    if (Convert.ToBoolean(jsonResDict["Result"]["success"]))
                    {
                        // 更新 cache 並把 EventTrigger 設置為 group_detail 來更新聊天室列表
                        await api_service.GetChatGroupMemberList(GroupID, true);
                        // The refresh call above completes before this publish runs.
                        dynamic x = new ExpandoObject();
                        x.GroupID = GroupID;
                        x.EventTrigger = "group_detail";
                        this._eventAggregator.GetEvent<ChatRoomUpdateContactListEvent>().Publish(x);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, this._pageDialogService);
            }
        }

        /// <summary>
        /// Every five seconds this sends pending member changes in the background. The callback
        /// returns true to keep the timer running and false to stop it once the page has been left.
        /// </summary>
        private void StartUpdateTimer()
        {
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                if (!this._isNavigatedTo)
                {
                    // Returning false here tells Device.StartTimer not to schedule the callback
                    // again.
                    return false; 
                }
                if (this.UpdateMember == true)
                {
                    this.UpdateMember = false; // avoid sending duplicate SetChatGroupMember request
                    // The flag is cleared before the background send starts, so the next tick
                    // cannot send the same change again.
                    Task.Run(() => {
                        return this.UpdateGroupMembers();
                    });
                }
                return true;
            });
        }

        ~GroupDetailPageViewModel()
        {
        }
    }
}
