/*
 * Opened with a Photo and an optional Group. It reads the photo's analysis, splits the rows by
 * class_type into class items and colour items, and hands the colour items to the page's chart
 * action. Class labels join the localized class name with the rate. Colour rows keep their share
 * and a parsed colour. Saving the text calls SetImageText and, on success, reads the analysis
 * again with cache_renew true so the new text is shown; write permission comes only from the
 * Group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// A photo's analysis (AnalyzePhoto): the classes it falls in with their rates, its colours
    /// with their shares (drawn as a chart by the page), and the text kept with the photo, which
    /// a user who may write in the group can change (SetImageText).
    /// </summary>
    public class PhotoAnalysisPageViewModel : BindableBase, INavigatedAware
    {
        private INavigationService _navigationService;
        private IPageDialogService _pageDialogService;
        protected ValnoDorAPIService api_service;

        /// <summary>Set by the page: draws the colour chart from items with class_name, rate and color.</summary>
        public Action<IEnumerable<object>> ShowPhotoColorChartViewAction;

        public DelegateCommand SaveImageTextCommand { get; set; }

        private Document _photo;
        public Document Photo { get => _photo; set => SetProperty(ref _photo, value); }

        private ChatGroup _group;
        public ChatGroup Group { get => _group; set => SetProperty(ref _group, value); }

        private bool _isWritePermitted;
        public bool IsWritePermitted { get => _isWritePermitted; set => SetProperty(ref _isWritePermitted, value); }

        private bool _isLoading;
        public bool IsLoading { get => _isLoading; set => SetProperty(ref _isLoading, value); }

        private ObservableCollection<object> _photo_class_items = new ObservableCollection<object>();
        public ObservableCollection<object> PhotoClassItems { get => _photo_class_items; set => SetProperty(ref _photo_class_items, value); }

        private ObservableCollection<object> _photo_color_items = new ObservableCollection<object>();
        public ObservableCollection<object> PhotoColorItems { get => _photo_color_items; set => SetProperty(ref _photo_color_items, value); }

        private string _image_text = string.Empty;
        public string ImageText { get => _image_text; set => SetProperty(ref _image_text, value); }

        public PhotoAnalysisPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            api_service = new ValnoDorAPIService(false);
            SaveImageTextCommand = new DelegateCommand(SaveImageText);
        }

        /// <summary>
        /// The answer is {"Result":{"Table":[rows], "text": ...}}: rows of class_type "class"
        /// (class_name, rate) and "color" (class_name, rate, color as #RRGGBB).
        /// </summary>
        private async Task GetAnalysis(bool cache_renew)
        {
            try
            {
                IsLoading = true;
                // Only this photo's ID is sent. cache_renew is false when the page first opens and
                // true after a text save.
                var data_src = await api_service.AnalyzePhoto(new List<long> { Photo.ID }, cache_renew);
                if (data_src == null)
                {
                    Common.Logout(_navigationService, "");
                    return;
                }
                var result = JObject.Parse((string)data_src)["Result"];
                // A missing success key counts as success; only an explicit false shows the
                // server's error text.
                if (result["success"] != null && !(bool)result["success"])
                {
                    await _pageDialogService.DisplayAlertAsync(AppResources.PhotoAnalysis, (string)result["error"], AppResources.OK);
                    return;
                }
                // Rows whose class_type is neither "class" nor "color" are ignored.
                var rows = ((JArray)result["Table"]).Cast<JObject>().ToList();
                var classes = new ObservableCollection<object>();
                foreach (var row in rows.Where(r => (string)r["class_type"] == "class"))
                {
                    // The label is the localized class name, two spaces, the rate and " %"; the
                    // rate is also kept as a number.
                    classes.Add(new { image_source = Photo.ImageSource, class_name = $"{Common.GetLocalizedPhotoClass((string)row["class_name"], Settings.Language)}  {(decimal)row["rate"]} %", rate = (decimal)row["rate"] });
                }
                var colors = new ObservableCollection<object>();
                foreach (var row in rows.Where(r => (string)r["class_type"] == "color"))
                {
                    // FromHex turns the #RRGGBB string into the Color the chart draws.
                    colors.Add(new { class_name = (string)row["class_name"], rate = (decimal)row["rate"], color = Xamarin.Forms.Color.FromHex((string)row["color"]) });
                }
                // Both lists are replaced only after every row has been read, so a row that fails
                // to convert leaves the previous items on screen.
                PhotoClassItems = classes;
                PhotoColorItems = colors;
                // A missing or null text is shown as an empty string.
                ImageText = (string)result["text"] ?? string.Empty;
                // The chart receives the same colour items the list binds to.
                ShowPhotoColorChartViewAction?.Invoke(colors);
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

        private async void SaveImageText()
        {
            try
            {
                var data_src = await api_service.SetImageText(Photo.ID, ImageText);
                if (data_src == null)
                {
                    Common.Logout(_navigationService, "");
                    return;
                }
                var result = JObject.Parse((string)data_src)["Result"];
                // An answer without a success key throws at this cast and goes to the common
                // handler.
                if ((bool)result["success"])
                {
                    // The cached analysis holds the old text, so it is read again from the server.
                    await GetAnalysis(true);
                }
                else
                {
                    // On failure the typed text stays as it is and is not reverted.
                    await _pageDialogService.DisplayAlertAsync(AppResources.PhotoAnalysis, (string)result["error"], AppResources.OK);
                }
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            // Back navigation keeps the loaded analysis; only a forward arrival reads it.
            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                // Photo is required: GetAnalysis reads both its ID and its ImageSource.
                Photo = parameters.GetValue<Document>("Photo");
                if (parameters.ContainsKey("Group"))
                {
                    Group = parameters.GetValue<ChatGroup>("Group");
                    // Without a Group, IsWritePermitted keeps its value, which is false on a new
                    // instance.
                    IsWritePermitted = Group.IsWritePermitted;
                }
                // The first read may be answered from the cache.
                await GetAnalysis(false);
            }
        }
    }
}
