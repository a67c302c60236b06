/*
 * Code-behind for a photo analysis page. When the page appears it gives its view model a callback
 * that turns a list of dynamic color items into a donut chart, which is built only once. When the
 * photo finishes loading, it sizes the photo to the screen width minus a margin, keeping the
 * image's aspect ratio. When Prism destroys the page, it clears the navigation title view.
 */
using System;
using System.Collections.Generic;
using Microcharts;
using Prism.Navigation;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ChatPointX.Models;
using ChatPointX.ViewModels;

using ChatPointX.Helpers;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoAnalysisPage : KeyboardInputContentPage, IDestructible
    {
        /// <summary>
        /// Screen width in device-independent units (pixel width divided by density), less 50; for
        /// example, 1080 px at density 3 gives 360 - 50 = 310.
        /// </summary>
        protected double defaultPhotoWidth = (Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Width / Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density) - 50.0;

        public PhotoAnalysisPage()
        {
            InitializeComponent();
            // The class list's row template is built in code rather than declared in XAML.
            classListView.ItemTemplate = CreatePhotoClassTemplate();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // The cast needs BindingContext to be a PhotoAnalysisPageViewModel; otherwise the
                // catch below leaves no chart action assigned.
                var viewModel = (PhotoAnalysisPageViewModel)BindingContext;
                viewModel.ShowPhotoColorChartViewAction = (photo_color_items) =>
                {
                    // Once a chart exists, later calls return early, so the first set of entries
                    // stays on screen.
                    if (colorChartView.Chart != null)
                        return;

                    var entries = new List<Microcharts.ChartEntry>();
                    // Each item is read dynamically and must expose class_name, rate and a
                    // Xamarin.Forms color; that one color, converted through its hex string, tints
                    // the slice and both labels.
                    foreach (dynamic item in photo_color_items)
                    {
                        string name = item.class_name;
                        float rate = Convert.ToSingle(item.rate);
                        Xamarin.Forms.Color color = item.color;

                        Microcharts.ChartEntry entry = new Microcharts.ChartEntry(rate)
                        {
                            Label = name,
                            ValueLabel = Convert.ToString(rate),
                            Color = SKColor.Parse(color.ToHex()),
                            ValueLabelColor = SKColor.Parse(color.ToHex()),
                            TextColor = SKColor.Parse(color.ToHex())
                        };
                        entries.Add(entry);
                    }

                    colorChartView.Chart = new Microcharts.DonutChart
                    {
                        Entries = entries,
                        BackgroundColor = SKColor.Empty,
                        LabelMode = LabelMode.None,
                        Margin = 80f
                    };
                };
            }
            catch
            {
            }
        }

        private void PhotoImageSource_Success(object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
        {
            try
            {
                var photo = ((PhotoAnalysisPageViewModel)((FFImageLoading.Forms.CachedImage)sender).BindingContext)?.Photo;
                var height = e.ImageInformation.OriginalHeight;
                var width = e.ImageInformation.OriginalWidth;

                // Height over width; an 800 by 600 original gives 0.75, so at width 310 the height
                // becomes 232.5.
                var ratio = (height * 1.0) / (width * 1.0);

                photo.ImageSource_Width = defaultPhotoWidth;
                photo.ImageSource_Height = photo.ImageSource_Width * ratio;
            }
            catch (Exception)
            {
            }
        }

        protected override bool OnBackButtonPressed()
        {
            PhotoAnalysisPageViewModel viewModel = (PhotoAnalysisPageViewModel)BindingContext;
            return base.OnBackButtonPressed();
        }

        void IDestructible.Destroy()
        {
            try
            {
                // Removes the custom title view from this page when the page is torn down.
                NavigationPage.SetTitleView(this, null);
            }
            catch (Exception)
            {
            }
        }

        ~PhotoAnalysisPage()
        {
        }
    }
}
