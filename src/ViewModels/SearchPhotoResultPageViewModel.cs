/*
 * Runs a photo search page. It takes search criteria from navigation parameters, turns class names
 * and search text into class keys through Common.Photo_Class_Dictionary, calls
 * api_service.SearchPhoto, and splits the JSON reply into photo rows, held-back HRD rows,
 * related-class labels and face records. UpdatePhotoItemList turns the photo rows into three-wide
 * grid rows plus a flat carousel list in the same order. The filter commands rebuild the
 * criteria's three class-name lists from original_class_list, the colour choice and the filter
 * term, then search again. Tapping a face or a related class pushes a new instance of the same
 * page with fresh criteria, and CanNavigate blocks a second push until OnNavigatedTo runs again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using System.Windows.Input;
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using Newtonsoft.Json;
using ChatPointX.Events;
using ChatPointX.i18n;
using Xamarin.Essentials;
using FFImageLoading;
using Plugin.ImageEdit;
using Plugin.ImageEdit.Abstractions;
using ChatPointX.Views;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// Prism calls OnNavigatedTo and OnNavigatedFrom through INavigatedAware, sets IsActive through
    /// IActiveAware, and calls Destroy through IDestructible when the page is removed.
    /// </summary>
    public class SearchPhotoResultPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;
        private IDownloadService _downloadService;

        /// <summary>
        /// Both are built in the constructor, with true only for cache_service. ReloadSearchHint
        /// queries cache_service first and api_service second, and the second reply replaces the
        /// hints from the first.
        /// </summary>
        protected ValnoDorAPIService api_service;
        protected ValnoDorAPIService cache_service;

        /// <summary>
        /// These sizes are in device-independent units and are computed once, at construction. For
        /// example, a 1080 x 2400 pixel screen with Density 3 gives ItemWidth 1080/3/3 = 120, one
        /// third of the width to fit the three photos per row that UpdatePhotoItemList builds.
        /// </summary>
        public double ItemWidth { get; set; } = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density / 3;
        /// <summary>
        /// Using the same screen, this is 360 - 50 = 310.
        /// </summary>
        public double ScrollViewWidth { get; set; } = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density - 50;
        /// <summary>
        /// This is half the screen height, 2400/3/2 = 400 in the example. OpenPhoto uses it as the
        /// upper bound for ScrollViewHeight.
        /// </summary>
        public double ScrollViewMaxHeight { get; set; } = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density / 2;
        /// <summary>
        /// ScrollViewHeight starts at the same half-height value as ScrollViewMaxHeight, and
        /// OpenPhoto resets it for each opened photo.
        /// </summary>
        private double _scrollViewHeight = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density / 2;

        /// <summary>
        /// Holds the class keys the page was opened with, captured at the end of OnNavigatedTo.
        /// ApplyFilter builds every criteria list from a copy of this list, so repeated filtering
        /// starts from the same base and filters do not pile up.
        /// </summary>
        private List<string> original_class_list = new List<string>();

        public event EventHandler IsActiveChanged;

        public DelegateCommand<object> ShowFilterCommand { get; set; }
        public DelegateCommand<object> HideFilterCommand { get; set; }
        public DelegateCommand ApplyFilterCommand { get; set; }
        public DelegateCommand ShowAdvanceFilterCommand { get; set; }
        public DelegateCommand HideAdvanceFilterCommand { get; set; }
        public DelegateCommand ResetAdvanceFilterCommand { get; set; }
        public DelegateCommand ShowGroupContactFilterCommand { get; set; }
        public DelegateCommand ShowHRDPhotoCommand { get; set; }
        public DelegateCommand SearchTextEntryFocusedCommand { get; set; }
        public DelegateCommand SearchTextEntryUnfocusedCommand { get; set; }
        public DelegateCommand SearchTextEntryTextChangedCommand { get; set; }
        public DelegateCommand<string> SearchHintItemTappedCommand { get; set; }
        public DelegateCommand<Selectable<Document>> ItemTappedCommand { get; set; }
        public DelegateCommand<Selectable<Document>> FileDownloadCommand { get; set; }
        public DelegateCommand<Selectable<Document>> GoToFileDetailCommand { get; set; }
        public DelegateCommand<Selectable<Document>> OpenPhotoCommand { get; set; }
        public DelegateCommand ClosePhotoCommand { get; set; }
        public DelegateCommand OpenCarouselViewCommand { get; set; }
        public DelegateCommand CloseCarouselViewCommand { get; set; }
        public DelegateCommand OpenPhotoFaceListCommand { get; set; }
        public DelegateCommand ClosePhotoFaceListCommand { get; set; }
        public DelegateCommand GoToPhotoAnalysisCommand { get; set; }
        public DelegateCommand<string> SearchRelatedCommand { get; set; }
        public DelegateCommand<PhotoFace> PhotoFaceItemTappedCommand { get; set; }

        /// <summary>
        /// photo_list holds the rows of the reply's "Table". hrd_photo_list holds "Table_HRD",
        /// which is kept out of the grid until ShowHRDPhoto or IsHRDPhotoVisible adds it.
        /// </summary>
        protected List<Dictionary<string, object>> photo_list = new List<Dictionary<string, Object>>();
        protected List<Dictionary<string, object>> hrd_photo_list = new List<Dictionary<string, Object>>();
        /// <summary>
        /// Maps a file ID to the faces that "Table_FR" lists for that file. SearchPhoto clears and
        /// refills it on every search, so the cropped FaceData that OpenPhoto caches on each face
        /// lasts only until the next search.
        /// </summary>
        protected Dictionary<Int64, List<PhotoFace>> photo_face_dict = new Dictionary<Int64, List<PhotoFace>>();
        /// <summary>
        /// Holds the same Selectable objects as the grid, in the same order but without padding.
        /// OpenCarouselView looks up SelectedPhoto in it and only then moves it into CarouselItems.
        /// </summary>
        protected ObservableCollection<Selectable<Document>> new_carousel_collection = new ObservableCollection<Selectable<Document>>();
        /// <summary>
        /// Maps a file ID to the distinct localized class names from "Table_RS".
        /// UpdatePhotoItemList appends them to each Document's ImageClasses.
        /// </summary>
        protected Dictionary<Int64, List<string>> photo_related_search_mappings = new Dictionary<Int64, List<string>>();

        #region -- Public properties --
        /// <summary>
        /// Each navigation command checks this flag, sets it false and then pushes a page.
        /// OnNavigatedTo sets it back to true on every arrival, including a return with Back, so a
        /// double tap during a push navigates only once.
        /// </summary>
        private bool _canNavigate = true;
        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        /// <summary>
        /// The constructor sets this to true. SearchPhoto clears it once a reply arrives or when no
        /// class list can be built, and ApplyFilter clears it when the filter term matches no
        /// class.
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
            // The callback runs only when SetProperty actually changes the value, so
            // IsActiveChanged fires once per real change.
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }

        protected virtual void RaiseIsActiveChanged()
        {
            this.IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        private bool _showFilter = false;
        public bool ShowFilter
        {
            get { return _showFilter; }
            set { SetProperty(ref _showFilter, value); }
        }

        private string _filter_term = string.Empty;
        public string FilterTerm
        {
            get { return _filter_term; }
            set { SetProperty(ref _filter_term, value); }
        }

        private bool _isAdvanceFilterVisible;
        public bool IsAdvanceFilterVisible
        {
            get { return _isAdvanceFilterVisible; }
            set { SetProperty(ref _isAdvanceFilterVisible, value); }
        }

        private bool _isPersonFilterVisible;
        public bool IsPersonFilterVisible
        {
            get { return _isPersonFilterVisible; }
            set { SetProperty(ref _isPersonFilterVisible, value); }
        }

        private GroupContactFilter _group_contact_filter = new GroupContactFilter();
        public GroupContactFilter GroupContactFilter
        {
            get { return _group_contact_filter; }
            set { SetProperty(ref _group_contact_filter, value); }
        }

        private SearchPhotoColorSelector _color_selector = new SearchPhotoColorSelector();
        public SearchPhotoColorSelector ColorSelector
        {
            get { return _color_selector; }
            set { SetProperty(ref _color_selector, value); }
        }

        private SearchPhotoPersonFilter _person_filter = new SearchPhotoPersonFilter();
        public SearchPhotoPersonFilter PersonFilter
        {
            get { return _person_filter; }
            set { SetProperty(ref _person_filter, value); }
        }

        private SearchPhotoBasicSorter _basic_sorter = new SearchPhotoBasicSorter();
        public SearchPhotoBasicSorter BasicSorter
        {
            get { return _basic_sorter; }
            set { SetProperty(ref _basic_sorter, value); }
        }

        private Selectable<Document> _selected_photo;
        public Selectable<Document> SelectedPhoto
        {
            get { return _selected_photo; }
            set { SetProperty(ref _selected_photo, value); }
        }

        private bool _isPhotoOpened;
        public bool IsPhotoOpened
        {
            get { return _isPhotoOpened; }
            set { SetProperty(ref _isPhotoOpened, value); }
        }

        private bool _isPhotoNotFound;
        public bool IsPhotoNotFound
        {
            get { return _isPhotoNotFound; }
            set { SetProperty(ref _isPhotoNotFound, value); }
        }

        private bool _isHRDPhotoExist;
        public bool IsHRDPhotoExist
        {
            get { return _isHRDPhotoExist; }
            set { SetProperty(ref _isHRDPhotoExist, value); }
        }

        private bool _isHRDPhotoVisible;
        public bool IsHRDPhotoVisible
        {
            get { return _isHRDPhotoVisible; }
            set { SetProperty(ref _isHRDPhotoVisible, value); }
        }

        private SearchPhotoCriteria _search_photo_criteria;
        public SearchPhotoCriteria SearchPhotoCriteria
        {
            get { return _search_photo_criteria; }
            set { SetProperty(ref _search_photo_criteria, value); }
        }

        /// <summary>
        /// This starts as true. OnNavigatedTo sets it to false after the first search, and
        /// OpenCarouselView sets it back to true.
        /// </summary>
        private bool _isCarouselViewVisible = true;
        public bool IsCarouselViewVisible
        {
            get { return _isCarouselViewVisible; }
            set { SetProperty(ref _isCarouselViewVisible, value); }
        }

        private int _carouselViewPosition;
        public int CarouselViewPosition
        {
            get { return _carouselViewPosition; }
            set { SetProperty(ref _carouselViewPosition, value); }
        }

        private int _carouselViewOpacity;
        public int CarouselViewOpacity
        {
            get { return _carouselViewOpacity; }
            set { SetProperty(ref _carouselViewOpacity, value); }
        }

        private bool _isPhotoFaceListVisible;
        public bool IsPhotoFaceListVisible
        {
            get { return _isPhotoFaceListVisible; }
            set { SetProperty(ref _isPhotoFaceListVisible, value); }
        }

        private bool _isPhotoFaceExist;
        public bool IsPhotoFaceExist
        {
            get { return _isPhotoFaceExist; }
            set { SetProperty(ref _isPhotoFaceExist, value); }
        }

        private string _searchResultTitle = string.Empty;
        public string SearchResultTitle
        {
            get { return _searchResultTitle; }
            set { SetProperty(ref _searchResultTitle, value); }
        }

        private string _moreInfoText = string.Empty;
        public string MoreInfoText
        {
            get { return _moreInfoText; }
            set { SetProperty(ref _moreInfoText, value); }
        }

        private bool _showSearchHint = false;
        public bool ShowSearchHint
        {
            get { return _showSearchHint; }
            set { SetProperty(ref _showSearchHint, value); }
        }

        /// <summary>
        /// OnSearchTextEntryFocused and OnSearchTextEntryTextChanged set this to 40 per hint,
        /// capped at 250.
        /// </summary>
        private int _searchHintListHeight = 250;
        public int SearchHintListHeight
        {
            get { return _searchHintListHeight; }
            set { SetProperty(ref _searchHintListHeight, value); }
        }

        private ObservableCollection<string> _search_hint_items;
        public ObservableCollection<string> SearchHintItems
        {
            get { return _search_hint_items; }
            set { SetProperty(ref _search_hint_items, value); }
        }

        private PhotoFace _searching_photo_face;
        public PhotoFace SearchingPhotoFace
        {
            get { return _searching_photo_face; }
            set { SetProperty(ref _searching_photo_face, value); }
        }

        private ObservableCollection<List<Selectable<Document>>> _items;
        public ObservableCollection<List<Selectable<Document>>> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        private ObservableCollection<Selectable<Document>> _carousel_items;
        public ObservableCollection<Selectable<Document>> CarouselItems
        {
            get { return _carousel_items; }
            set { SetProperty(ref _carousel_items, value); }
        }

        private ObservableCollection<PhotoFace> _photo_face_items;
        public ObservableCollection<PhotoFace> PhotoFaceItems
        {
            get { return _photo_face_items; }
            set { SetProperty(ref _photo_face_items, value); }
        }

        /// <summary>
        /// Holds the full hint list, with English names followed by their localized forms. It is
        /// either passed in through "SearchPhotoHintList" by the page that pushed this one, or
        /// loaded by ReloadSearchHint. The focus and text-change handlers narrow it by prefix.
        /// </summary>
        protected List<string> search_hints_full_list = new List<string>();
        #endregion

        public double ScrollViewHeight
        {
            get { return _scrollViewHeight; }
            set { SetProperty(ref _scrollViewHeight, value); }
        }

        /// <summary>
        /// Subscribes to the download service's events, which Destroy removes again. The page
        /// starts with IsLoading set, and the first search runs only from OnNavigatedTo.
        /// </summary>
        public SearchPhotoResultPageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDownloadService downloadService)
        {
            this._navigationService = navigationService;
            this._pageDialogService = pageDialogService;
            this._downloadService = downloadService;

            this._downloadService.OnFileDownloaded += OnFileDownloaded;
            this._downloadService.OnFileDownloadProgressChanged += OnFileDownloadProgressChanged;

            this.api_service = new ValnoDorAPIService(false, "");
            this.cache_service = new ValnoDorAPIService(true, "");

            ShowFilterCommand = new DelegateCommand<object>(ShowFilterBar);
            HideFilterCommand = new DelegateCommand<object>(HideFilterBar);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);
            ShowAdvanceFilterCommand = new DelegateCommand(ShowAdvanceFilter);
            HideAdvanceFilterCommand = new DelegateCommand(HideAdvanceFilter);
            ResetAdvanceFilterCommand = new DelegateCommand(ResetAdvanceFilter);
            ShowGroupContactFilterCommand = new DelegateCommand(ShowGroupContactFilter);
            ShowHRDPhotoCommand = new DelegateCommand(ShowHRDPhoto);

            SearchTextEntryFocusedCommand = new DelegateCommand(OnSearchTextEntryFocused);
            SearchTextEntryUnfocusedCommand = new DelegateCommand(OnSearchTextEntryUnfocused);
            SearchTextEntryTextChangedCommand = new DelegateCommand(OnSearchTextEntryTextChanged);
            SearchHintItemTappedCommand = new DelegateCommand<string>(OnSearchHintItemTapped);

            FileDownloadCommand = new DelegateCommand<Selectable<Document>>(DownloadFile);
            GoToFileDetailCommand = new DelegateCommand<Selectable<Document>>(GoToFileDetail);
            OpenPhotoCommand = new DelegateCommand<Selectable<Document>>(OpenPhoto);
            ClosePhotoCommand = new DelegateCommand(ClosePhoto);

            SearchRelatedCommand = new DelegateCommand<string>(SearchRelated);
            PhotoFaceItemTappedCommand = new DelegateCommand<PhotoFace>(SearchPhotoFace);

            OpenCarouselViewCommand = new DelegateCommand(OpenCarouselView);
            CloseCarouselViewCommand = new DelegateCommand(CloseCarouselView);

            OpenPhotoFaceListCommand = new DelegateCommand(OpenPhotoFaceList);
            ClosePhotoFaceListCommand = new DelegateCommand(ClosePhotoFaceList);

            GoToPhotoAnalysisCommand = new DelegateCommand(GoToPhotoAnalysis);

            Items = new ObservableCollection<List<Selectable<Document>>>();

            IsLoading = true;
            MoreInfoText = $"ⓘ {AppResources.More}";
        }

        /// <summary>
        /// The command parameter must be an Entry, or the cast throws. The entry is kept in
        /// filter_entry so that OnSearchHintItemTapped can refocus it and move its cursor on
        /// Android.
        /// </summary>
        private void ShowFilterBar(object obj)
        {
            ShowFilter = true;
            Entry entry = (Entry)obj;
            entry.Focus();
            filter_entry = entry;
        }

        /// <summary>
        /// Clears the term and then reapplies the filter. Results therefore go back to what the
        /// colour, person and sort settings alone select, instead of keeping the old term's
        /// results.
        /// </summary>
        private void HideFilterBar(object obj)
        {
            ShowFilter = false;
            FilterTerm = string.Empty;
            ShowSearchHint = false;
            ApplyFilter();
        }

        private void ShowAdvanceFilter()
        {
            IsAdvanceFilterVisible = true;
        }

        public void HideAdvanceFilter()
        {
            IsAdvanceFilterVisible = false;
        }

        /// <summary>
        /// Resets the three filter objects and searches again at once, so the grid matches the
        /// reset settings.
        /// </summary>
        private void ResetAdvanceFilter()
        {
            this.ColorSelector.Reset();
            this.PersonFilter.Reset();
            this.BasicSorter.Reset();
            this.ApplyFilter();
        }

        /// <summary>
        /// Builds the class-name lists of SearchPhotoCriteria from the filter term, the selected
        /// colour and the person or sort settings, then runs SearchPhoto. As an async void command
        /// handler it is not awaited by the caller, but SearchPhoto catches and reports its own
        /// errors.
        /// </summary>
        private async void ApplyFilter()
        {
            List<string> filtered_class_name_list_2 = new List<string>();
            // The term is matched as a case-insensitive substring against both the current
            // language's class name and the English name. For example, the term "ca" would match
            // every class whose English or local name contains "ca", and the result keeps their
            // keys.
            if (!string.IsNullOrWhiteSpace(this.FilterTerm))
            {
                var lang_code = Common.GetCurrentLanguageCode();
                filtered_class_name_list_2 = Common.Photo_Class_Dictionary
                    .Where(d => (d.Value.ContainsKey(lang_code) && d.Value[lang_code].Contains(this.FilterTerm, StringComparison.OrdinalIgnoreCase)) || d.Value["en"].Contains(this.FilterTerm, StringComparison.OrdinalIgnoreCase))
                    .Select(d => d.Key).ToList();

                // When a term is given and it matches no class, the page shows "not found" and
                // empties the grid and carousel without calling the server.
                if (!filtered_class_name_list_2.Any())
                {
                    IsLoading = false;
                    IsPhotoNotFound = true;
                    Items = new ObservableCollection<List<Selectable<Document>>>();
                    this.new_carousel_collection = new ObservableCollection<Selectable<Document>>();
                    return;
                }
            }

            var selected_class = this.ColorSelector.GetCurrentSelectedColorID();
            List<string> selected_class_list = new List<string>();
            if (!string.IsNullOrWhiteSpace(selected_class))
            {
                selected_class_list.Add(selected_class);
            }

            // The person filter's values replace gender, age, beauty, charisma and sort in the
            // criteria. For a face search (face_id > 0), descending order is kept only when a sort
            // field is chosen. Otherwise FSortDesc is passed as is.
            if (this.IsPersonFilterVisible)
            {
                this.PersonFilter.Apply();
                this.SearchPhotoCriteria.gender = this.PersonFilter.Gender;
                this.SearchPhotoCriteria.age = this.PersonFilter.Age;
                this.SearchPhotoCriteria.beauty = this.PersonFilter.Beauty;
                this.SearchPhotoCriteria.charisma = this.PersonFilter.Charisma;
                this.SearchPhotoCriteria.f_sort = this.PersonFilter.FSort;
                this.SearchPhotoCriteria.f_sort_desc = this.PersonFilter.FSortDesc && (SearchPhotoCriteria.face_id > 0 ? this.PersonFilter.FSort > 0 : true);
            }
            else
            {
                // Without the person panel only the basic sort is used. Descending needs a sort
                // field, so FSort 0 with FSortDesc true still sends f_sort_desc = false.
                this.BasicSorter.Apply();
                this.SearchPhotoCriteria.f_sort = this.BasicSorter.FSort;
                this.SearchPhotoCriteria.f_sort_desc = this.BasicSorter.FSortDesc && this.BasicSorter.FSort > 0;
            }

            // With an active person filter or a face search, the original classes stay in
            // class_name_list, the colour goes to class_name_list_2 and the term's matches go to
            // class_name_list_3. The two lists are cleared first, so an empty colour or term
            // leaves them empty instead of stale.
            if (this.PersonFilter.IsPersonFilterActive() || this.SearchPhotoCriteria.face_id > 0)
            {
                this.SearchPhotoCriteria.class_name_list = new List<string>(this.original_class_list);
                this.SearchPhotoCriteria.class_name_list_2.Clear();
                this.SearchPhotoCriteria.class_name_list_3.Clear();
                if (selected_class_list.Count > 0)
                {
                    this.SearchPhotoCriteria.class_name_list_2 = selected_class_list;
                }
                if (filtered_class_name_list_2.Count > 0)
                {
                    this.SearchPhotoCriteria.class_name_list_3 = filtered_class_name_list_2;
                }
            }
            else if (selected_class_list.Count > 0)
            {
                this.SearchPhotoCriteria.class_name_list = selected_class_list;
                this.SearchPhotoCriteria.class_name_list_3 = new List<string>(this.original_class_list);
                this.SearchPhotoCriteria.class_name_list_2.Clear();
                if (filtered_class_name_list_2.Count > 0)
                {
                    this.SearchPhotoCriteria.class_name_list_2 = filtered_class_name_list_2;
                }
            }
            else if (filtered_class_name_list_2.Count > 0)
            {
                this.SearchPhotoCriteria.class_name_list = filtered_class_name_list_2;
                this.SearchPhotoCriteria.class_name_list_3 = new List<string>(this.original_class_list);
                this.SearchPhotoCriteria.class_name_list_2.Clear();
            }
            else
            {
                this.SearchPhotoCriteria.class_name_list = new List<string>(this.original_class_list);
                this.SearchPhotoCriteria.class_name_list_2.Clear();
                this.SearchPhotoCriteria.class_name_list_3.Clear();
            }

            await SearchPhoto();
        }

        /// <summary>
        /// Opens the group and contact picker modally and passes the GroupContactFilter instance
        /// itself, not a copy. When the page returns with Back, OnNavigatedTo reads that same
        /// object's IsConfirmed and GroupIDs.
        /// </summary>
        private async void ShowGroupContactFilter()
        {
            NavigationParameters navigation_params = new NavigationParameters();
            navigation_params.Add("GroupContactFilter", this.GroupContactFilter);
            await this._navigationService.NavigateAsync(new Uri("CustomNavigationPage/GroupContactSelectionPage", UriKind.Relative), navigation_params, useModalNavigation: true, animated: true);
        }

        /// <summary>
        /// Adds the held-back HRD rows to the current results and rebuilds the grid. Setting
        /// IsHRDPhotoVisible makes later calls to SearchPhoto append "Table_HRD" directly, and
        /// IsHRDPhotoExist is cleared because there is nothing left to reveal.
        /// </summary>
        private void ShowHRDPhoto()
        {
            this.photo_list.AddRange(this.hrd_photo_list);
            UpdatePhotoItemList();

            this.IsHRDPhotoVisible = true;
            this.IsHRDPhotoExist = false;
        }

        /// <summary>
        /// With an empty term, every hint is shown. Otherwise only hints that start with the term,
        /// ignoring case, are shown. The list height is 40 per hint up to 250: 3 hints give 120 and
        /// 10 hints give 250. The list is hidden when nothing matches.
        /// </summary>
        private void OnSearchTextEntryFocused()
        {
            List<string> hint_list = search_hints_full_list;
            if (!string.IsNullOrWhiteSpace(this.FilterTerm))
            {
                hint_list = search_hints_full_list.FindAll(s => s.StartsWith(this.FilterTerm, StringComparison.OrdinalIgnoreCase));
            }
            var hint_collection = new ObservableCollection<string>(hint_list);
            this.SearchHintItems = hint_collection;
            this.ShowSearchHint = this.SearchHintItems.Count > 0;
            this.SearchHintListHeight = Math.Min(40 * this.SearchHintItems.Count, 250);
        }

        /// <summary>
        /// Only hides the hint list. The hint items themselves are kept until the next focus or
        /// text change.
        /// </summary>
        private void OnSearchTextEntryUnfocused()
        {
            this.ShowSearchHint = false;
        }

        /// <summary>
        /// Uses the same prefix filtering and height rule as OnSearchTextEntryFocused, so the hints
        /// follow each keystroke.
        /// </summary>
        private void OnSearchTextEntryTextChanged()
        {
            List<string> hint_list = search_hints_full_list;
            if (!string.IsNullOrWhiteSpace(this.FilterTerm))
            {
                hint_list = search_hints_full_list.FindAll(s => s.StartsWith(this.FilterTerm, StringComparison.OrdinalIgnoreCase));
            }
            var hint_collection = new ObservableCollection<string>(hint_list);
            this.SearchHintItems = hint_collection;
            this.ShowSearchHint = this.SearchHintItems.Count > 0;
            this.SearchHintListHeight = Math.Min(40 * this.SearchHintItems.Count, 250);
        }

        /// <summary>
        /// Putting the hint into FilterTerm updates the bound entry. On Android the entry saved by
        /// ShowFilterBar is also refocused and its cursor is placed after the last character of the
        /// hint.
        /// </summary>
        private void OnSearchHintItemTapped(string s)
        {
            this.FilterTerm = s;
            if (Device.RuntimePlatform == Device.Android)
            {
                this.filter_entry.Focus();
                this.filter_entry.CursorPosition = s.Length;
            }
        }

        /// <summary>
        /// ShowProgressBar doubles as an in-progress flag, so a second tap on a document that is
        /// already downloading does nothing. OnFileDownloaded clears the flag again. FileSize is
        /// converted to Int64 here, and a conversion or service error is reported through
        /// HandleCommonException.
        /// </summary>
        private void DownloadFile(Selectable<Document> ss)
        {
            Document document = ss.Data;
            try
            {
                if (!document.ShowProgressBar)
                {
                    document.ShowProgressBar = true;
                    _downloadService.DownloadFile(document.ID, document.Name, Convert.ToInt64(document.FileSize), document, true, "", "");
                }
            }
            catch (Exception exc)
            {
                Common.HandleCommonException(exc, this._pageDialogService);
            }
        }

        /// <summary>
        /// e.ModelObject is typed as Document here and receives the reported progress. A null
        /// object is ignored, and any exception is swallowed so a progress event never breaks the
        /// download.
        /// </summary>
        private void OnFileDownloadProgressChanged(object sender, DownloadEventArgs e)
        {
            try
            {
                Document document_obj = e.ModelObject;
                if (document_obj != null)
                {
                    document_obj.Progress = e.Progress;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// When the file was saved, its progress display is reset and the file is opened with
        /// LaunchApp. The finally block resets ShowProgressBar and Progress in every case,
        /// including an unsaved file or an exception, so DownloadFile accepts the document again.
        /// </summary>
        private void OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            Document document_obj = null;
            try
            {
                document_obj = e.ModelObject;
                if (e.FileSaved)
                {
                    if (document_obj != null)
                    {
                        document_obj.ShowProgressBar = false;
                        document_obj.Progress = 0;
                    }
                    _downloadService.LaunchApp(e.FilePath);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (document_obj != null)
                {
                    document_obj.ShowProgressBar = false;
                    document_obj.Progress = 0;
                }
            }
        }

        /// <summary>
        /// Sets the viewer height to the image height capped at ScrollViewMaxHeight. For example,
        /// an image height of 600 with a cap of 400 gives 400, and 250 stays 250. It then prepares
        /// face thumbnails before marking the photo as open.
        /// </summary>
        private async void OpenPhoto(Selectable<Document> ss)
        {
            this.ScrollViewHeight = Math.Min(ss.Data.ImageSource_Height, this.ScrollViewMaxHeight);

            this.SelectedPhoto = ss;
            // Only files with entries in "Table_FR" get thumbnails. The large image is loaded once
            // as a JPEG stream at quality 80 and turned into a byte array, and each face still
            // missing FaceData gets its own crop taken from those bytes.
            if (this.photo_face_dict.ContainsKey(ss.Data.ID))
            {
                try
                {
                using (var photo_stream = await ImageService.Instance.LoadUrl(ss.Data.ImageSourceL).AsJPGStreamAsync(80))
                {
                    var photo_data = photo_stream.ToByteArray();
                    foreach (var f in this.photo_face_dict[ss.Data.ID])
                    {
                        // A crop is stored on the PhotoFace, so reopening the same photo skips
                        // faces already cropped until SearchPhoto rebuilds photo_face_dict. The
                        // crop and JPEG encoding run through Task.Run, away from the calling
                        // thread.
                        if (f.FaceData == null)
                        {
                            using (IEditableImage image = await CrossImageEdit.Current.CreateImageAsync(photo_data))
                            {
                                byte[] data = await Task.Run(() =>
                                {
                                    return image.Crop(f.X, f.Y, f.Width, f.Height).ToJpeg(80);
                                });
                                f.FaceData = data;
                            }
                        }
                    }
                }
                }
                catch (Exception exc)
                {
                    Common.HandleCommonException(exc, this._pageDialogService);
                }
                this.PhotoFaceItems = new ObservableCollection<PhotoFace>(this.photo_face_dict[ss.Data.ID]);
            }
            else
            {
                this.PhotoFaceItems = new ObservableCollection<PhotoFace>();
            }

            this.IsPhotoOpened = true;
            this.IsPhotoFaceExist = this.PhotoFaceItems.Count > 0;
        }

        /// <summary>
        /// Also hides the face list and clears SelectedPhoto. Because of this, OpenCarouselView
        /// reads SelectedPhoto before it calls this method.
        /// </summary>
        public void ClosePhoto()
        {
            IsPhotoOpened = false;
            IsPhotoFaceListVisible = false;
            this.SelectedPhoto = null;
        }

        /// <summary>
        /// Opens the carousel at the position of SelectedPhoto in new_carousel_collection. If the
        /// collection is empty, no photo is selected, or the photo is not found (IndexOf returns
        /// -1), nothing happens.
        /// </summary>
        private async void OpenCarouselView()
        {
            if (this.new_carousel_collection.Count > 0 && this.SelectedPhoto != null)
            {
                int pos = this.new_carousel_collection.IndexOf(this.SelectedPhoto);
                if (pos >= 0)
                {
                    // CarouselItems is replaced only after a search or filter has built a new
                    // collection. In that case a 100 ms pause comes between the item change and
                    // the position change, so the position is set on the new items rather than in
                    // the same pass.
                    if (this.CarouselItems != this.new_carousel_collection)
                    {
                        this.CarouselItems = this.new_carousel_collection;
                        await Task.Delay(100);
                    }

                    this.CarouselViewPosition = pos;
                    this.CarouselViewOpacity = 1;
                    this.IsCarouselViewVisible = true;
                    ClosePhoto();
                }
            }
        }

        public void CloseCarouselView()
        {
            this.IsCarouselViewVisible = false;
        }

        /// <summary>
        /// The face list opens only while a photo is open and has at least one face.
        /// </summary>
        private void OpenPhotoFaceList()
        {
            if (this.PhotoFaceItems.Count > 0 && this.SelectedPhoto != null)
            {
                this.IsPhotoFaceListVisible = true;
            }
        }

        public void ClosePhotoFaceList()
        {
            this.IsPhotoFaceListVisible = false;
        }

        /// <summary>
        /// Pushes a new result page that searches for exact matches of the tapped class name in the
        /// same groups. The group filter's ID list is copied with ToList, and the hint list is
        /// passed as a copy, so the new page can change its own lists without touching this page's.
        /// </summary>
        private async void SearchRelated(string s)
        {
            if (!string.IsNullOrWhiteSpace(s))
            {
                SearchPhotoCriteria search_photo_criteria = new SearchPhotoCriteria();
                search_photo_criteria.group_ids = this.SearchPhotoCriteria.group_ids;
                search_photo_criteria.face_id = 0;
                search_photo_criteria.class_name = string.Empty;
                search_photo_criteria.search_text = s;
                search_photo_criteria.search_text_exact_match = true;

                var group_contact_filter = new GroupContactFilter();
                group_contact_filter.GroupIDs = this.GroupContactFilter.GroupIDs.ToList();
                group_contact_filter.Description = this.GroupContactFilter.Description;

                if (this.CanNavigate)
                {
                    CanNavigate = false;
                    NavigationParameters param = new NavigationParameters();
                    param.Add("SearchPhotoCriteria", search_photo_criteria);
                    param.Add("SearchPhotoHintList", search_hints_full_list.ToList());
                    param.Add("GroupContactFilter", group_contact_filter);
                    await this._navigationService.NavigateAsync(new Uri(@"SearchPhotoResultPage", UriKind.Relative), param, useModalNavigation: false, animated: true);
                }
            }
        }

        /// <summary>
        /// Pushes a new result page for one face. face_id is set, and the text "person" is resolved
        /// by SearchPhoto on that page into class keys. The tapped face is passed as
        /// "SearchingPhotoFace". On that page ApplyFilter treats face_id &gt; 0 like an active
        /// person filter.
        /// </summary>
        private async void SearchPhotoFace(PhotoFace s)
        {
            SearchPhotoCriteria search_photo_criteria = new SearchPhotoCriteria();
            search_photo_criteria.group_ids = this.SearchPhotoCriteria.group_ids;
            search_photo_criteria.face_id = s.ID;
            search_photo_criteria.class_name = string.Empty;
            search_photo_criteria.search_text = "person";

            var group_contact_filter = new GroupContactFilter();
            group_contact_filter.GroupIDs = this.GroupContactFilter.GroupIDs.ToList();
            group_contact_filter.Description = this.GroupContactFilter.Description;

            if (this.CanNavigate)
            {
                CanNavigate = false;
                NavigationParameters param = new NavigationParameters();
                param.Add("SearchPhotoCriteria", search_photo_criteria);
                param.Add("SearchPhotoHintList", search_hints_full_list.ToList());
                param.Add("SearchingPhotoFace", s);
                param.Add("GroupContactFilter", group_contact_filter);
                await this._navigationService.NavigateAsync(new Uri(@"SearchPhotoResultPage", UriKind.Relative), param, useModalNavigation: false, animated: true);
            }
        }

        /// <summary>
        /// Opens the file details for the tapped document. CanNavigate blocks a repeated tap until
        /// this page is navigated to again.
        /// </summary>
        private async void GoToFileDetail(Selectable<Document> ss)
        {
            if (this.CanNavigate)
            {
                CanNavigate = false;
                NavigationParameters param = new NavigationParameters();
                param.Add("Document", ss.Data);
                await this._navigationService.NavigateAsync(new Uri(@"FileDetailPage", UriKind.Relative), param, useModalNavigation: false, animated: true);
            }
        }

        /// <summary>
        /// Needs an open photo. Its Document and its IsWritePermitted value are passed as separate
        /// parameters.
        /// </summary>
        private async void GoToPhotoAnalysis()
        {
            if (this.CanNavigate && this.SelectedPhoto != null)
            {
                CanNavigate = false;
                NavigationParameters navigation_params = new NavigationParameters();
                navigation_params.Add("Photo", this.SelectedPhoto.Data);
                navigation_params.Add("IsWritePermitted", this.SelectedPhoto.Data.IsWritePermitted);
                await this._navigationService.NavigateAsync(new Uri(@"PhotoAnalysisPage", UriKind.Relative), navigation_params, useModalNavigation: false, animated: true);
            }
        }

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// CanNavigate is restored on every arrival. A return with Back from the group picker
        /// searches again only when the picker was confirmed and the group set really changed. A
        /// forward arrival loads the criteria, searches, and then captures original_class_list from
        /// the criteria that SearchPhoto has resolved.
        /// </summary>
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            this.CanNavigate = true;
            try
            {
                if (parameters.GetNavigationMode() == NavigationMode.Back)
                {
                    if (parameters.ContainsKey("BackFromGroupContactFilter") && parameters.GetValue<bool>("BackFromGroupContactFilter"))
                    {
                        // The sets count as changed when their sizes differ, or when the old IDs
                        // include one that is missing from the new IDs. For example, [1, 2]
                        // against [2, 3] has equal counts but Except gives [1], so the search runs
                        // again. [1, 2] against [2, 1] does not.
                        if (this.GroupContactFilter.IsConfirmed && (this.SearchPhotoCriteria.group_ids.Count != this.GroupContactFilter.GroupIDs.Count || this.SearchPhotoCriteria.group_ids.Except(this.GroupContactFilter.GroupIDs).ToList().Count > 0))
                        {
                            this.SearchPhotoCriteria.group_ids = this.GroupContactFilter.GroupIDs.ToList();
                            await SearchPhoto();
                            await ReloadSearchHint(this.SearchPhotoCriteria.group_ids);
                        }
                    }
                }
                else
                {
                    if (parameters.ContainsKey("SearchPhotoCriteria"))
                    {
                        this.SearchPhotoCriteria = parameters.GetValue<SearchPhotoCriteria>("SearchPhotoCriteria");
                        // The title shows class_name when one is given, otherwise search_text. It
                        // is read before SearchPhoto, because SearchPhoto clears search_text.
                        var search_kw = !string.IsNullOrWhiteSpace(this.SearchPhotoCriteria.class_name) ? this.SearchPhotoCriteria.class_name : this.SearchPhotoCriteria.search_text;
                        this.SearchResultTitle = AppResources.SearchResult + $"({search_kw})";
                        await SearchPhoto();
                        // The person panel is offered when the search targets the "person" class,
                        // either as class_name or as the only entry of the resolved class list.
                        if (this.SearchPhotoCriteria.class_name == "person" || (this.SearchPhotoCriteria.class_name_list.Count == 1 && this.SearchPhotoCriteria.class_name_list[0] == "person"))
                        {
                            this.IsPersonFilterVisible = true;
                        }
                        this.IsCarouselViewVisible = false;
                    }
                    // A hint list passed in by a previous page is used as it is. Without one,
                    // hints are loaded for the criteria's groups.
                    if (parameters.ContainsKey("SearchPhotoHintList"))
                    {
                        this.search_hints_full_list = parameters.GetValue<List<string>>("SearchPhotoHintList");
                    }
                    else
                    {
                        await ReloadSearchHint(this.SearchPhotoCriteria.group_ids);
                    }

                    if (parameters.ContainsKey("SearchingPhotoFace"))
                    {
                        this.SearchingPhotoFace = parameters.GetValue<PhotoFace>("SearchingPhotoFace");
                    }

                    if (parameters.ContainsKey("GroupContactFilter"))
                    {
                        this.GroupContactFilter = parameters.GetValue<GroupContactFilter>("GroupContactFilter");
                    }

                    // This runs after SearchPhoto, so class_name already holds the dictionary key.
                    // The key is moved into class_name_list and cleared, which makes later
                    // searches started from ApplyFilter rely only on the lists. When there is no
                    // class_name, the list resolved from search_text becomes the base.
                    if (!string.IsNullOrWhiteSpace(this.SearchPhotoCriteria.class_name))
                    {
                        this.original_class_list = new List<string>() { this.SearchPhotoCriteria.class_name };
                        this.SearchPhotoCriteria.class_name = string.Empty;
                        this.SearchPhotoCriteria.class_name_list = new List<string>(this.original_class_list);
                    }
                    else
                    {
                        this.original_class_list = new List<string>(this.SearchPhotoCriteria.class_name_list);
                    }
                }
            }
            catch (Exception exc)
            {
                Common.HandleCommonException(exc, _pageDialogService);
            }
        }

        /// <summary>
        /// Resolves the criteria into class keys, calls the server and fills photo_list,
        /// hrd_photo_list, photo_related_search_mappings and photo_face_dict from the reply, then
        /// rebuilds the grid. Any exception is reported through HandleCommonException.
        /// </summary>
        private async Task SearchPhoto()
        {
            var lang_code = string.Empty;

            try
            {
                lang_code = Common.GetCurrentLanguageCode();
                // class_name becomes the key of the first class whose local or English name equals
                // it, ignoring case.
                if (!string.IsNullOrWhiteSpace(this.SearchPhotoCriteria.class_name))
                {
                    this.SearchPhotoCriteria.class_name = Common.Photo_Class_Dictionary
                        .Where(d => (d.Value.ContainsKey(lang_code) && d.Value[lang_code].Equals(this.SearchPhotoCriteria.class_name, StringComparison.OrdinalIgnoreCase)) || d.Value["en"].Equals(this.SearchPhotoCriteria.class_name, StringComparison.OrdinalIgnoreCase))
                        .Select(d => d.Key).ToList()[0];
                }
                // Search text becomes a list of class keys, matched exactly when
                // search_text_exact_match is set and by substring otherwise. The text is then
                // cleared, so later calls from ApplyFilter do not overwrite the lists it builds.
                if (!string.IsNullOrWhiteSpace(this.SearchPhotoCriteria.search_text))
                {
                    if (this.SearchPhotoCriteria.search_text_exact_match)
                    {
                        this.SearchPhotoCriteria.class_name_list = Common.Photo_Class_Dictionary
                            .Where(d => (d.Value.ContainsKey(lang_code) && d.Value[lang_code].Equals(this.SearchPhotoCriteria.search_text, StringComparison.OrdinalIgnoreCase)) || d.Value["en"].Equals(this.SearchPhotoCriteria.search_text, StringComparison.OrdinalIgnoreCase))
                            .Select(d => d.Key).ToList();
                    }
                    else
                    {
                        this.SearchPhotoCriteria.class_name_list = Common.Photo_Class_Dictionary
                            .Where(d => (d.Value.ContainsKey(lang_code) && d.Value[lang_code].Contains(this.SearchPhotoCriteria.search_text, StringComparison.OrdinalIgnoreCase)) || d.Value["en"].Contains(this.SearchPhotoCriteria.search_text, StringComparison.OrdinalIgnoreCase))
                            .Select(d => d.Key).ToList();
                    }
                    this.SearchPhotoCriteria.search_text = string.Empty;
                }
                // With neither a class nor any class keys, the page shows "not found" without
                // calling the server.
                if (string.IsNullOrWhiteSpace(this.SearchPhotoCriteria.class_name) && this.SearchPhotoCriteria.class_name_list.Count == 0)
                {
                    IsLoading = false;
                    IsPhotoNotFound = true;
                    return;
                }

                this.SearchPhotoCriteria.search_mode = 1;
                var search_result_src = await this.api_service.SearchPhoto(this.SearchPhotoCriteria, 1, 500, false);
                // A null reply leads to Common.Logout and skips everything below, so IsLoading
                // stays set.
                if (search_result_src == null)
                {
                    Common.Logout(_navigationService, "", false);
                    return;
                }
                IsLoading = false;
                // The reply's "Result" object holds named tables. Each table is serialized and
                // deserialized again, so Newtonsoft's generic JSON values become plain lists of
                // dictionaries. "Table", "Table_RS" and "Table_FR" are read with the indexer and
                // must be present. "Table_HRD" is optional unless HRD photos are already shown.
                Dictionary<string, object> search_photo_result_dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>((string)search_result_src)["Result"];
                this.photo_list = JsonConvert.DeserializeObject<List<Dictionary<String, Object>>>(JsonConvert.SerializeObject(search_photo_result_dict["Table"]));

                // Once ShowHRDPhoto has run, HRD rows are merged into the results right away.
                // Before that they are only kept, and IsHRDPhotoExist reports whether any exist.
                if (IsHRDPhotoVisible)
                {
                    this.hrd_photo_list = JsonConvert.DeserializeObject<List<Dictionary<String, Object>>>(JsonConvert.SerializeObject(search_photo_result_dict["Table_HRD"]));
                    this.photo_list.AddRange(this.hrd_photo_list);
                }
                else if (search_photo_result_dict.ContainsKey("Table_HRD"))
                {
                    this.hrd_photo_list = JsonConvert.DeserializeObject<List<Dictionary<String, Object>>>(JsonConvert.SerializeObject(search_photo_result_dict["Table_HRD"]));
                    IsHRDPhotoExist = this.hrd_photo_list.Count > 0;
                }

                // The mapping is rebuilt for each search, and blank class names are skipped. Each
                // file keeps distinct localized names, so rows (5, "dog"), (5, "dog") and (5,
                // "cat") give file 5 the local forms of dog and cat once each.
                var mapping_list = JsonConvert.DeserializeObject<List<Dictionary<String, Object>>>(JsonConvert.SerializeObject(search_photo_result_dict["Table_RS"]));
                this.photo_related_search_mappings = new Dictionary<long, List<string>>();
                if (mapping_list.Count > 0)
                {
                    foreach (var d in mapping_list)
                    {
                        var file_id = Convert.ToInt64(d["file_id"]);
                        var class_name = Convert.ToString(d["class_name"]);
                        if (!string.IsNullOrWhiteSpace(class_name))
                        {
                            class_name = Common.GetLocalizedPhotoClass(Convert.ToString(d["class_name"]), lang_code);
                            if (!this.photo_related_search_mappings.ContainsKey(file_id))
                            {
                                this.photo_related_search_mappings.Add(file_id, new List<string> { class_name });
                            }
                            else if (!this.photo_related_search_mappings[file_id].Contains(class_name))
                            {
                                this.photo_related_search_mappings[file_id].Add(class_name);
                            }
                        }
                    }
                }

                // Faces are grouped by FileID and built with the "en" argument. Clearing the
                // dictionary first drops the previous search's faces and any cached crops.
                var photo_face_list = JsonConvert.DeserializeObject<List<Dictionary<String, Object>>>(JsonConvert.SerializeObject(search_photo_result_dict["Table_FR"]));
                this.photo_face_dict.Clear();
                if (photo_face_list.Count > 0)
                {
                    foreach (var d in photo_face_list)
                    {
                        var photo_face = new PhotoFace(d, "en");
                        if (!this.photo_face_dict.ContainsKey(photo_face.FileID))
                        {
                            this.photo_face_dict.Add(photo_face.FileID, new List<PhotoFace> { photo_face });
                        }
                        else
                        {
                            this.photo_face_dict[photo_face.FileID].Add(photo_face);
                        }
                    }
                }

                UpdatePhotoItemList();
            }
            catch (Exception exc)
            {
                Common.HandleCommonException(exc, _pageDialogService);
            }
        }

        /// <summary>
        /// Replaces Items with a new collection of three-photo rows and rebuilds
        /// new_carousel_collection with the same photos unpadded. For example, 7 photos give rows
        /// of 3, 3 and 1, and the last row is padded with two dummy Documents with ID -1, while the
        /// carousel holds all 7. Replacing Items as a whole, rather than editing it, gives the
        /// binding one change.
        /// </summary>
        private void UpdatePhotoItemList()
        {
            var ss = new ObservableCollection<List<Selectable<Document>>>();
            this.new_carousel_collection = new ObservableCollection<Selectable<Document>>();

            if (photo_list.Count > 0)
            {
                IsPhotoNotFound = false;
                List<Selectable<Document>> temp = new List<Selectable<Document>>();
                Selectable<Document> s_photo = null;
                foreach (var dct in photo_list)
                {
                    // Each row becomes a new Document, so appending the related class names to
                    // ImageClasses does not add duplicates when the grid is rebuilt.
                    s_photo = new Selectable<Document>(new Document("file", dct));
                    if (this.photo_related_search_mappings.ContainsKey(s_photo.Data.ID))
                    {
                        s_photo.Data.ImageClasses.AddRange(this.photo_related_search_mappings[s_photo.Data.ID]);
                    }
                    temp.Add(s_photo);
                    if (temp.Count == 3)
                    {
                        ss.Add(temp);
                        temp = new List<Selectable<Document>>();
                    }
                    this.new_carousel_collection.Add(s_photo);
                }
                if (temp.Count > 0)
                {
                    // The dummy Documents are added only to the grid rows, never to the carousel,
                    // so carousel positions match the real photos.
                    if (temp.Count == 1)
                    {
                        temp.Add(new Selectable<Document>(new Document(-1, -1, "dummy", "", "", "", "0")));
                        temp.Add(new Selectable<Document>(new Document(-1, -1, "dummy", "", "", "", "0")));
                    }
                    else if (temp.Count == 2)
                    {
                        temp.Add(new Selectable<Document>(new Document(-1, -1, "dummy", "", "", "", "0")));
                    }
                    ss.Add(temp);
                }
            }
            else
            {
                IsPhotoNotFound = true;
            }

            Items = ss;
        }

        /// <summary>
        /// Loads hints from cache_service first, ignoring any failure, and then from api_service,
        /// whose reply replaces the cached list. A null reply from api_service leads to
        /// Common.Logout, and other errors are reported.
        /// </summary>
        private async Task ReloadSearchHint(List<Int64> group_ids)
        {
            var lang_code = Common.GetCurrentLanguageCode();

            try
            {
                var hint_list_src = await cache_service.ListPhotoSearchHint(group_ids, false);
                UpdateSearchHintList(hint_list_src, lang_code);
            }
            catch (Exception)
            {

            }

            try
            {
                var hint_list_src = await api_service.ListPhotoSearchHint(group_ids, false);
                if (hint_list_src == null)
                {
                    Common.Logout(_navigationService, "", false);
                    return;
                }
                UpdateSearchHintList(hint_list_src, lang_code);
            }
            catch (Exception exc)
            {
                Common.HandleCommonException(exc, this._pageDialogService);
            }
        }

        /// <summary>
        /// Builds search_hints_full_list from the "Table" of a hint reply, sorted by English class
        /// name, with each English name followed by its localized form. Distinct removes the
        /// localized form when it equals the English one. For example, cat/Katze and dog/Hund give
        /// [cat, Katze, dog, Hund], while under English alone the list is [cat, dog]. A null source
        /// leaves the list unchanged.
        /// </summary>
        private void UpdateSearchHintList(string list_photo_search_hint_src, string lang_code)
        {
            if (list_photo_search_hint_src != null)
            {
                Dictionary<string, List<Dictionary<string, object>>> list_photo_search_hint_dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(list_photo_search_hint_src)["Result"];

                this.search_hints_full_list.Clear();
                var hint_mapping_dict = new SortedDictionary<string, List<string>>();
                foreach (var d in list_photo_search_hint_dict["Table"])
                {
                    var class_name_en = Common.GetLocalizedPhotoClass(Convert.ToString(d["class_name"]), "en");
                    var class_name_local = Common.GetLocalizedPhotoClass(Convert.ToString(d["class_name"]), lang_code);
                    hint_mapping_dict.Add(class_name_en, new List<string> { class_name_en, class_name_local });
                }

                this.search_hints_full_list = hint_mapping_dict.SelectMany(d => d.Value).Distinct().ToList();
            }
        }

        /// <summary>
        /// Set by ShowFilterBar and used by OnSearchHintItemTapped on Android.
        /// </summary>
        Entry filter_entry = null;

        /// <summary>
        /// Removes the download event handlers, so the download service no longer calls into this
        /// page after it is gone. It also drops the collections and criteria.
        /// </summary>
        void IDestructible.Destroy()
        {
            this._downloadService.OnFileDownloaded -= OnFileDownloaded;
            this._downloadService.OnFileDownloadProgressChanged -= OnFileDownloadProgressChanged;

            this.Items = null;
            this.CarouselItems = null;
            this.photo_list = null;
            this.SearchPhotoCriteria = null;
        }

        ~SearchPhotoResultPageViewModel()
        {
        }
    }
}
