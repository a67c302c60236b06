/*
 * Builds the statistics screen's charts from data held by the bound StatisticsPageViewModel, and
 * highlights pickers and date pickers while they have focus. OnAppearing gives the view model
 * callbacks: one picks a set of charts based on whether a user, domain, group or host is selected
 * and whether the view is periodic, and the others redraw a single chart for a given data key.
 * Each draw method reads a key from the view model's data dictionaries and builds Microcharts
 * entries. It shows a bar chart for non-periodic data and a line chart for periodic data. All
 * charts share the typeface and theme color chosen in the constructor.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Navigation;
using Microcharts;
using System.Linq;
using System.Globalization;
using ChatPointX.ViewModels;
using ChatPointX.i18n;
using SkiaSharp;
using Microcharts.Forms;
using ChatPointX.Helpers;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticsPage : ContentPage, IDestructible
    {
        /// <summary>
        /// Set in OnAppearing and read by every draw method, so no draw method can run before the
        /// page has appeared with a StatisticsPageViewModel as its binding context.
        /// </summary>
        ChatPointX.ViewModels.StatisticsPageViewModel vm;
        private const string ResourceId = "ChatPointX.i18n.AppResources";
        /// <summary>
        /// Lazy and static, so one ResourceManager is created on first use and shared by every page
        /// instance.
        /// </summary>
        static readonly Lazy<System.Resources.ResourceManager> resmgr = new Lazy<System.Resources.ResourceManager>(() => new System.Resources.ResourceManager(ResourceId, typeof(StatisticsPage).Assembly));
        /// <summary>
        /// Saved colors for restoring a focused control. There is one pair for pickers and one pair
        /// for date pickers, so if another control of the same kind gains focus before the first
        /// loses it, the saved values are overwritten.
        /// </summary>
        Color prev_picker_background_color;
        Color prev_picker_text_color;
        Color prev_datepicker_background_color;
        Color prev_datepicker_text_color;
        /// <summary>
        /// Typeface passed to every chart so that chart labels render characters from the zh-Hant
        /// resources.
        /// </summary>
        SKTypeface sKTypeface;
        /// <summary>
        /// Single color used for bars, lines, value labels and label text in every chart, fixed
        /// when the page is constructed.
        /// </summary>
        SKColor skColor;
        public StatisticsPage()
        {
            InitializeComponent();

            var fontManager = SKFontManager.Default;
            // Asks the font manager for a typeface that can draw the first character of the
            // zh-Hant "Age" resource string, so a font able to show those characters is used even
            // where the requested family is absent.
            this.sKTypeface = fontManager.MatchCharacter(
                "San Francisco",
                resmgr.Value.GetString("Age", new CultureInfo("zh-Hant"))[0]
            );
            // Theme setting "2" gets one fixed chart color and any other value gets the other. A
            // theme change therefore only affects pages built after it.
            this.skColor = Settings.Theme == "2" ? SKColor.Parse("#BBBB22") : SKColor.Parse("#2264BB");
        }

        #region Picker 選取時 背景色，文字色改變
        /// <summary>
        /// Focused must run before Unfocused for the same picker. Otherwise Unfocused restores
        /// whatever colors were saved last, or default Color values if nothing was saved yet.
        /// </summary>
        private void Picker_Focused(object sender, FocusEventArgs e)
        {
            Picker s = (Picker)sender;
            this.prev_picker_text_color = s.TextColor;
            this.prev_picker_background_color = s.BackgroundColor;
            s.BackgroundColor = Xamarin.Forms.Color.FromHex("#ffff11");
            s.TextColor = Color.Black;
        }
        /// <summary>
        /// Puts back the colors saved by Picker_Focused, undoing the highlight.
        /// </summary>
        private void Picker_Unfocused(object sender, FocusEventArgs e)
        {
            Picker s = (Picker)sender;
            s.BackgroundColor = this.prev_picker_background_color;
            s.TextColor = this.prev_picker_text_color;
        }
        #endregion
        #region DatePicker 選取時 背景色，文字色改變
        /// <summary>
        /// Same highlight as Picker_Focused, but it keeps its own saved colors so that pickers and
        /// date pickers do not overwrite each other's.
        /// </summary>
        private void DatePicker_Focused(object sender, FocusEventArgs e)
        {
            DatePicker s = (DatePicker)sender;
            this.prev_datepicker_text_color = s.TextColor;
            this.prev_datepicker_background_color = s.BackgroundColor;
            s.BackgroundColor = Xamarin.Forms.Color.FromHex("#ffff11");
            s.TextColor = Color.Black;
        }
        private void DatePicker_Unfocused(object sender, FocusEventArgs e)
        {
            DatePicker s = (DatePicker)sender;
            s.BackgroundColor = this.prev_datepicker_background_color;
            s.TextColor = this.prev_datepicker_text_color;
        }
        #endregion
        /// <summary>
        /// Runs on each appearance and reassigns every view model callback, replacing the ones set
        /// earlier. Any exception while wiring them is swallowed, leaving the callbacks unset.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            try
            {
                // If the binding context is not a StatisticsPageViewModel, vm becomes null and the
                // next line throws into the empty catch.
                vm = BindingContext as ChatPointX.ViewModels.StatisticsPageViewModel;
                // Chooses which charts to draw. A selected user takes precedence over a domain,
                // and a domain over a group. Periodic views draw a smaller or different set than
                // non-periodic ones.
                vm.ShowChartViewAction = () =>
                {
                    if (vm.User != null)
                    {
                        if (vm.IsPeriodicity == true)// 週期用戶
                        {
                            this.drawUAMChart();
                            this.drawGIChart("user_file_count");
                            this.drawDTChart("Upload");
                            this.drawSTChart("file");
                            this.drawSKChart();
                        }
                        else
                        {
                            this.drawUAMChart();
                            this.drawTODChart();
                            this.drawGIChart("user_file_count");
                            this.drawGRPChart("group_member_count");
                            this.drawSTChart("file");
                            this.drawSKChart();
                            this.drawFCChart();
                        }
                    }
                    else if (vm.Domain != null)
                    {

                        if (vm.IsPeriodicity == true)// 週期網域
                        {
                            this.drawUAMChart();
                            this.drawUSRChart("user_count");
                            this.drawGIChart("user_file_count");
                            this.drawDTChart("Upload");
                            this.drawSChart();
                            this.drawSTChart("file");
                            this.drawSKChart();
                        }
                        else
                        {
                            this.drawUAMChart();
                            this.drawTODChart();
                            this.drawUTChart();
                            this.drawGIChart("user_file_count");
                            this.drawGRPChart("group_recycle_bin_file_count");
                            this.drawDTChart("Upload");
                            this.drawSChart();
                            this.drawSTChart("file");
                            this.drawSKChart();
                            this.drawTPCChart();
                        }
                    }
                    else if (vm.Group != null)
                    {
                        if (vm.IsPeriodicity == true)// 週期群組
                        {
                            this.drawGIChart("user_file_count");
                            this.drawGRPChart("group_recycle_bin_file_count");
                            this.drawTDLChart();
                        }
                        else
                        {
                            this.drawGIChart("user_file_count");
                            this.drawTDLChart();
                            this.drawTSHChart("file");
                        }
                    }
                    else
                    {
                        // With no user, domain or group selected, charts are drawn only for a
                        // non-blank host. Otherwise this callback draws nothing.
                        if (!string.IsNullOrWhiteSpace(vm.ChatPointHost))
                        {
                            if (vm.IsPeriodicity == true)// 週期host
                            {
                                // A periodic host view reads the DP data under the free plan code
                                // key, while the non-periodic view uses the "Overview" key.
                                this.drawDPChart(Common.PlanCode_Free);
                                this.drawDQChart("internal_user");
                                this.drawUSRChart("user_count");
                                this.drawGIChart("user_file_count");
                                this.drawDTChart("Upload");
                                this.drawSChart();
                                this.drawSTChart("file");
                            }
                            else
                            {
                                this.drawDPChart("Overview");
                                this.drawDQChart("internal_user");
                                this.drawUSRChart("user_count");
                                this.drawGIChart("user_file_count");
                                this.drawGRPChart("group_recycle_bin_file_count");
                                this.drawDTChart("Upload");
                                this.drawSChart();
                                this.drawSTChart("file");
                                this.drawTPCChart();
                            }
                        }
                    }
                };
                #region 圖表
                // These per-chart callbacks let the view model redraw one chart with a different
                // data key, for example after the user switches a category, without redrawing the
                // whole page.
                vm.ShowDPChartViewAction = (s) =>
                {
                    drawDPChart(s);
                };
                vm.ShowDQChartViewAction = (s) =>
                {
                    drawDQChart(s);
                };
                vm.ShowUSRChartViewAction = (s) =>
                {
                    drawUSRChart(s);
                };
                vm.ShowGIChartViewAction = (s) =>
                {
                    drawGIChart(s);
                };
                vm.ShowGRPChartViewAction = (s) =>
                {
                    drawGRPChart(s);
                };
                vm.ShowDTChartViewAction = (s) =>
                {
                    drawDTChart(s);
                };
                vm.ShowSTChartViewAction = (s) =>
                {
                    drawSTChart(s);
                };
                vm.ShowTSHChartViewAction = (s) =>
                {
                    drawTSHChart(s);
                };
                #endregion
            }
            catch
            {

            }
        }

        /// <summary>
        /// Fills dpChartView from vm.DP_Data_Source[type]. Each key/value pair becomes one entry,
        /// in the order the inner collection enumerates, with a trimmed key as its label and the
        /// value as its value label.
        /// </summary>
        private void drawDPChart(string type)
        {
            List<ChartEntry> entries = new List<ChartEntry>();
            // A missing key leaves whatever chart dpChartView already shows unchanged, instead of
            // clearing it.
            if (!vm.DP_Data_Source.Keys.Contains(type))
            {
                return;
            }
            foreach (var item in vm.DP_Data_Source[type])
            {
                string label = this.TrimChartLabel(item.Key);
                // The value label comes from Convert.ToString, which uses the current culture, so
                // 2.5 can appear as "2,5" in cultures that use a comma as the decimal separator.
                float ff = item.Value;
                ChartEntry chart = new ChartEntry(ff)
                {
                    Label = label,
                    ValueLabel = Convert.ToString(ff),
                    Color = skColor,
                    ValueLabelColor = skColor,
                    TextColor = skColor
                };
                entries.Add(chart);
            }
            // Non-periodic data is a set of separate categories and gets bars. Periodic data is a
            // series over time and gets a line.
            if (vm.IsPeriodicity == false)
            {
                // Animation is tied to the domain selector: when it is visible, IsAnimated is
                // false and the duration is 0 seconds, so the chart appears at once. Otherwise it
                // animates over 1 second.
                dpChartView.Chart = new BarChart()
                {
                    Entries = entries,
                    BackgroundColor = SKColor.Empty,
                    LabelColor = skColor,
                    LabelTextSize = 25f,
                    Margin = 30f,
                    ValueLabelOrientation = Orientation.Horizontal,
                    LabelOrientation = Orientation.Vertical,
                    Typeface = sKTypeface,
                    IsAnimated = !vm.IsDomainSelectorVisible,
                    AnimationDuration = vm.IsDomainSelectorVisible ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1),
                };
            }
            else
            {
                dpChartView.Chart = new LineChart()
                {
                    Entries = entries,
                    BackgroundColor = SKColor.Empty,
                    LabelColor = skColor,
                    LabelTextSize = 25f,
                    Margin = 30f,
                    ValueLabelOrientation = Orientation.Horizontal,
                    LabelOrientation = Orientation.Vertical,
                    Typeface = sKTypeface,
                    IsAnimated = !vm.IsDomainSelectorVisible,
                    AnimationDuration = vm.IsDomainSelectorVisible ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1),
                };
            }
        }

        /// <summary>
        /// Same flow as drawDPChart, but it reads vm.DQ_Data_Source and fills dqChartView.
        /// </summary>
        private void drawDQChart(string type)
        {
            List<ChartEntry> entries = new List<ChartEntry>();
            // As in drawDPChart, an unknown key returns before touching dqChartView, so the
            // previous chart stays.
            if (!vm.DQ_Data_Source.Keys.Contains(type)) return;
            foreach (var item in vm.DQ_Data_Source[type])
            {
                string label = this.TrimChartLabel(item.Key);
                float ff = item.Value;
                ChartEntry chart = new ChartEntry(ff)
                {
                    Label = label,
                    ValueLabel = type == "disk_storage" ? this.FormatFileSizeLabel(ff) : Convert.ToString(ff),
                    Color = skColor,
                    ValueLabelColor = skColor,
                    TextColor = skColor
                };
                entries.Add(chart);
            }
            // The same periodicity rule as drawDPChart decides between a bar chart and a line
            // chart.
            if(vm.IsPeriodicity == false)
            {
                dqChartView.Chart = new BarChart()
                {
                    Entries = entries,
                    BackgroundColor = SKColor.Empty,
                    LabelColor = skColor,
                    LabelTextSize = 25f,
                    Margin = 30f,
                    ValueLabelOrientation = Orientation.Horizontal,
                    LabelOrientation = Orientation.Vertical,
                    Typeface = sKTypeface,
                    IsAnimated = !vm.IsDomainSelectorVisible,
                    AnimationDuration = vm.IsDomainSelectorVisible ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1),
                };
            }
            else
            {
                dqChartView.Chart = new LineChart()
                {
                    Entries = entries,
                    BackgroundColor = SKColor.Empty,
                    LabelColor = skColor,
                    LabelTextSize = 25f,
                    Margin = 30f,
                    ValueLabelOrientation = Orientation.Horizontal,
                    LabelOrientation = Orientation.Vertical,
                    Typeface = sKTypeface,
                    IsAnimated = !vm.IsDomainSelectorVisible,
                    AnimationDuration = vm.IsDomainSelectorVisible ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1),
                };
            }
        }
    }
}
