/*
 * Code-behind for a page that highlights pickers and date pickers while they have focus, draws a
 * bar chart when its view model hands it items, and turns the back button into a chart close while
 * a chart is showing. OnAppearing installs a chart-drawing callback on the view model, which later
 * invokes it with items whose Name and Count become bars. Each focus handler saves colors into
 * fields that the matching unfocus handler restores.
 */
using ChatPointX.ViewModels;
using Microcharts;
using Prism.Navigation;
using SkiaSharp;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KeywordsMatrixRelationPage : ContentPage, IDestructible
    {
        /// <summary>
        /// These saved colors belong to whichever picker was focused last, so each restore relies
        /// on the same control's focus having come just before.
        /// </summary>
        Color prev_picker_background_color;
        Color prev_picker_text_color;
        Color prev_datepicker_background_color;
        Color prev_datepicker_text_color;

        public KeywordsMatrixRelationPage()
        {
            InitializeComponent();
        }

        private void Picker_Focused(object sender, FocusEventArgs e)
        {
            var picker = (Picker)sender;
            prev_picker_text_color = picker.TextColor;
            prev_picker_background_color = picker.BackgroundColor;
            picker.BackgroundColor = Color.FromHex("#ffff11");
            picker.TextColor = Color.Black;
        }
        private void Picker_Unfocused(object sender, FocusEventArgs e)
        {
            var picker = (Picker)sender;
            picker.BackgroundColor = prev_picker_background_color;
            picker.TextColor = prev_picker_text_color;
        }

        private void DatePicker_Focused(object sender, FocusEventArgs e)
        {
            var datepicker = (DatePicker)sender;
            prev_datepicker_text_color = datepicker.TextColor;
            prev_datepicker_background_color = datepicker.BackgroundColor;
            datepicker.BackgroundColor = Color.FromHex("#ffff11");
            datepicker.TextColor = Color.Black;
        }
        private void DatePicker_Unfocused(object sender, FocusEventArgs e)
        {
            var datepicker = (DatePicker)sender;
            datepicker.BackgroundColor = prev_datepicker_background_color;
            datepicker.TextColor = prev_datepicker_text_color;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // If BindingContext is null or another type, the cast or assignment throws, the
                // empty catch swallows it, and no chart callback is installed.
                var vm = (KeywordsMatrixRelationPageViewModel)this.BindingContext;
                // Reassigned on every appearance, replacing any earlier callback; exceptions
                // inside it are not covered by this try because it runs later.
                vm.ShowChartViewAction = (items) =>
                {
                    //根據資料動態顯示圖表
                    List<ChartEntry> entries = new List<ChartEntry>();
                    // Theme "2" picks yellow and any other value blue; that one color is used for
                    // bars, labels and value labels.
                    var color = Helpers.Settings.Theme == "2" ? SKColor.Parse("#BBBB22") : SKColor.Parse("#2264BB");
                    // The typeface is matched to the first character of the localized Age text so
                    // labels in that script can render.
                    var typeface = SKFontManager.Default.MatchCharacter("San Francisco", i18n.AppResources.Age[0]);
                    foreach (dynamic item in items)
                    {
                        string name = item.Name;
                        // Each item must expose Name and Count, which must convert to float; for
                        // example, Count 12 becomes bar value 12f with value label "12".
                        float v = Convert.ToSingle(item.Count);
                        var entry = new ChartEntry(v)
                        {
                            Label = name,
                            ValueLabel = Convert.ToString(v),
                            Color = color,
                            ValueLabelColor = color,
                            TextColor = color,
                        };
                        entries.Add(entry);
                    }

                    // Each call replaces the whole chart, and an empty item list yields a chart
                    // with no bars.
                    chartView.Chart = new BarChart()
                    {
                        Entries = entries,
                        BackgroundColor = SKColor.Empty,
                        LabelColor = color,
                        LabelTextSize = 35,
                        Margin = 30,
                        ValueLabelOrientation = Orientation.Vertical,
                        Typeface = typeface,
                    };
                };
            }
            catch { }
        }

        protected override bool OnBackButtonPressed()
        {
            var vm = (KeywordsMatrixRelationPageViewModel)this.BindingContext;
            // Returning true consumes the back press and keeps the page open while the chart is
            // hidden.
            if (vm.IsChartVisible)
            {
                vm.HideChart();
                return true;
            }
            return base.OnBackButtonPressed();
        }

        void IDestructible.Destroy()
        {
            try
            {
                NavigationPage.SetTitleView(this, null);
            }
            catch (Exception)
            {
            }
        }

        ~KeywordsMatrixRelationPage()
        {
        }
    }
}
