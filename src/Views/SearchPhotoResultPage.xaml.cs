/*
 * Builds a search-results page whose list, hint list and carousel get their item templates in
 * code, and whose rows each bind to a List<Selectable<Document>> holding up to three documents.
 * Cached-image handlers for positions 0, 1 and 2 either retry a failed load or size a loaded image
 * from its aspect ratio. The back button closes open overlays through the view model one at a time
 * before ordinary navigation. When the page is destroyed, its navigation title view is cleared.
 */
using ChatPointX.Models;
using ChatPointX.ViewModels;
using FFImageLoading.Forms;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPhotoResultPage : ContentPage, IDestructible
    {
        /// <summary>
        /// Screen width in device-independent units minus a 50-unit margin: a 1080-pixel screen at
        /// density 3 gives 1080 / 3 - 50 = 310.
        /// </summary>
        protected double defaultPhotoWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density - 50;
        public SearchPhotoResultPage()
        {
            InitializeComponent();
            // Templates are assigned after InitializeComponent because cView, lstViewSearchHint
            // and carouselView only exist once the XAML is loaded.
            cView.ItemTemplate = new DataTemplate(LoadDataTemplate);
            lstViewSearchHint.ItemTemplate = new DataTemplate(CreateTextItem);
            carouselView.ItemTemplate = new DataTemplate(CreatePhotoItem);
        }

        /// <summary>
        /// Handles a failed load for the first document of a row. It waits 800 ms and then sets
        /// ImageSource to empty and back to the same value, so the image is given a changed source
        /// to load again. The counter goes up after each attempt, so a document gets at most five
        /// retries: counts 0 through 4 pass the check, and 5 stops it.
        /// </summary>
        private async void Document0ImageSource_Error(object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e)
        {
            var image = (CachedImage)sender;
            var itemDataa = (List<Selectable<Document>>)image.BindingContext;
            var documentObj = itemDataa[0].Data;
            if (documentObj.ImageSourceRetry < 5)
            {
                await Task.Delay(800);
                var imgsrc = documentObj.ImageSource;
                // Clearing first means the next assignment is a real change of value; assigning
                // the same string on its own would not be.
                documentObj.ImageSource = string.Empty;
                documentObj.ImageSource = imgsrc;
                documentObj.ImageSourceRetry++;
            }
        }

        /// <summary>
        /// Same retry rule as the first-document handler, applied to the row's second document.
        /// </summary>
        private async void Document1ImageSource_Error(object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e)
        {
            var image = (CachedImage)sender;
            var itemDataa = (List<Selectable<Document>>)image.BindingContext;
            var documentObj = itemDataa[1].Data;
            if (documentObj.ImageSourceRetry < 5)
            {
                await Task.Delay(800);
                var imgsrc = documentObj.ImageSource;
                documentObj.ImageSource = string.Empty;
                documentObj.ImageSource = imgsrc;
                documentObj.ImageSourceRetry++;
            }
        }

        /// <summary>
        /// Same retry rule, applied to the row's third document.
        /// </summary>
        private async void Document2ImageSource_Error(object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e)
        {
            var image = (CachedImage)sender;
            var itemDataa = (List<Selectable<Document>>)image.BindingContext;
            var documentObj = itemDataa[2].Data;
            if (documentObj.ImageSourceRetry < 5)
            {
                await Task.Delay(800);
                var imgsrc = documentObj.ImageSource;
                documentObj.ImageSource = string.Empty;
                documentObj.ImageSource = imgsrc;
                documentObj.ImageSourceRetry++;
            }
        }

        /// <summary>
        /// Fixes the first document's display width to defaultPhotoWidth and derives its height
        /// from the original height/width ratio. For an 800 x 600 original, the ratio is 0.75, and
        /// a width of 310 gives a height of 232.5. Any exception, such as a failed cast or a row
        /// with too few items, is swallowed and the size is left as it was.
        /// </summary>
        private void Document0ImageSource_Success(object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
        {
            try
            {
                var image = (CachedImage)sender;
                var imageDataList = (List<Selectable<Document>>)image.BindingContext;
                var imageData = imageDataList[0].Data;
                var imageHeight = e.ImageInformation.OriginalHeight;
                var imageWidth = e.ImageInformation.OriginalWidth;
                // Multiplying by 1.0d makes this a floating-point division, so a zero width yields
                // Infinity or NaN instead of throwing.
                var relative = (imageHeight * 1.0d / imageWidth * 1.0d);
                imageData.ImageSource_Width = defaultPhotoWidth;
                imageData.ImageSource_Height = imageData.ImageSource_Width * relative;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same sizing rule, applied to the row's second document.
        /// </summary>
        private void Document1ImageSource_Success(object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
        {
            try
            {
                var image = (CachedImage)sender;
                var imageDataList = (List<Selectable<Document>>)image.BindingContext;
                var imageData = imageDataList[1].Data;
                var imageHeight = e.ImageInformation.OriginalHeight;
                var imageWidth = e.ImageInformation.OriginalWidth;
                var relative = (imageHeight * 1.0d / imageWidth * 1.0d);
                imageData.ImageSource_Width = defaultPhotoWidth;
                imageData.ImageSource_Height = imageData.ImageSource_Width * relative;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same sizing rule, applied to the row's third document.
        /// </summary>
        private void Document2ImageSource_Success(object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
        {
            try
            {
                var image = (CachedImage)sender;
                var imageDataList = (List<Selectable<Document>>)image.BindingContext;
                var imageData = imageDataList[2].Data;
                var imageHeight = e.ImageInformation.OriginalHeight;
                var imageWidth = e.ImageInformation.OriginalWidth;
                var relative = (imageHeight * 1.0d / imageWidth * 1.0d);
                imageData.ImageSource_Width = defaultPhotoWidth;
                imageData.ImageSource_Height = imageData.ImageSource_Width * relative;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes one layer per press, checking the carousel, face list, opened photo and advanced
        /// filter in that order. Returning true consumes the press, and base navigation runs only
        /// when none of them is open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            var vm = (SearchPhotoResultPageViewModel)BindingContext;
            if (vm.IsCarouselViewVisible)
            {
                vm.CloseCarouselView();
                return true;
            }

            if (vm.IsPhotoFaceListVisible)
            {
                vm.ClosePhotoFaceList();
                return true;
            }

            if (vm.IsPhotoOpened)
            {
                vm.ClosePhoto();
                return true;
            }

            if (vm.IsAdvanceFilterVisible)
            {
                vm.HideAdvanceFilter();
                return true;
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Clears the title view when the page is destroyed; any failure is written to debug output
        /// and not rethrown.
        /// </summary>
        void IDestructible.Destroy()
        {
            try
            {
                NavigationPage.SetTitleView(this, null);
            }
            catch (Exception exc)
            {
                System.Diagnostics.Debug.WriteLine("in page's disappear..." + exc);
            }
        }

        ~SearchPhotoResultPage()
        {
        }
    }
}
