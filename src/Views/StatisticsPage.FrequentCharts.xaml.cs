/*
 * Builds four bar charts on this statistics page from view-model dictionaries that map a label to
 * a float value, and supplies helpers that format numbers as size, time and percentage labels.
 * Each draw method turns one dictionary into a list of chart entries and assigns a new BarChart to
 * its view. All four charts take their colour and typeface from the shared skColor and sKTypeface
 * fields. The view model's data must be filled before a draw method runs, because each method
 * reads it only once, at the time it is called. The page also handles the back button and clears
 * its title view when Prism destroys it.
 */
using ChatPointX.ViewModels;
using Microcharts;
using Microcharts.Forms;
using SkiaSharp;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace ChatPointX.Views
{
    public partial class StatisticsPage : ContentPage, Prism.Navigation.IDestructible
    {
        /// <summary>
        /// Adds one bar per key in TDL_Data_Source, in the dictionary's enumeration order, and
        /// replaces the whole Chart on each call. An empty source yields a chart with no bars.
        /// </summary>
        private void drawTDLChart()
        {
            //TDLChart
            List<ChartEntry> tdlEntries = new List<ChartEntry>();
            foreach (var eachData in vm.TDL_Data_Source)
            {
                // Keys longer than 30 characters are cut, so a 45-character key shows only its
                // first 30 characters.
                string type = TrimChartLabel(eachData.Key);
                float value = eachData.Value;
                ChartEntry barItem = new ChartEntry(value)
                {
                    Label = type,
                    ValueLabel = Convert.ToString(value),
                    Color = skColor,
                    ValueLabelColor = skColor,
                    TextColor = skColor
                };
                tdlEntries.Add(barItem);
            }
            // While the domain selector is visible, animation is off and its duration is zero.
            // Otherwise the bars animate over one second. The other three charts follow the same
            // rule.
            tdlChartView.Chart = new BarChart
            {
                Entries = tdlEntries,
                BackgroundColor = SKColor.Empty,
                LabelColor = skColor,
                LabelTextSize = 25,
                Margin = 30,
                ValueLabelOrientation = Orientation.Horizontal,
                LabelOrientation = Orientation.Vertical,
                Typeface = sKTypeface,
                IsAnimated = vm.IsDomainSelectorVisible ? false : true,
                AnimationDuration = vm.IsDomainSelectorVisible ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1),
            };
        }
        /// <summary>
        /// Reads the inner dictionary stored under type in TSH_Data_Source, so one chart view can
        /// show different groups.
        /// </summary>
        private void drawTSHChart(string type)
        {
            //tshChartView
            List<ChartEntry> TSH_entries = new List<ChartEntry>();
            // For an unknown type the method returns early without assigning a Chart, so whatever
            // chart was shown before stays on screen.
            if (!vm.TSH_Data_Source.ContainsKey(type))
            {
                return;
            }
            foreach (var eachData in vm.TSH_Data_Source[type])
            {
                string key = TrimChartLabel(eachData.Key);
                float value = eachData.Value;
                ChartEntry barItem = new ChartEntry(value)
                {
                    Label = key,
                    ValueLabel = Convert.ToString(value),
                    Color = skColor,
                    ValueLabelColor = skColor,
                    TextColor = skColor
                };
                TSH_entries.Add(barItem);
            }
            tshChartView.Chart = new BarChart
            {
                Entries = TSH_entries,
                BackgroundColor = SKColor.Empty,
                LabelColor = skColor,
                LabelTextSize = 25,
                Margin = 30,
                ValueLabelOrientation = Orientation.Horizontal,
                LabelOrientation = Orientation.Vertical,
                Typeface = sKTypeface,
                IsAnimated = vm.IsDomainSelectorVisible ? false : true,
                AnimationDuration = vm.IsDomainSelectorVisible ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1),
            };
        }
        /// <summary>
        /// Builds bars with the same settings as the other charts, except that no numeric value
        /// text appears above the bars.
        /// </summary>
        private void drawFCChart()
        {
            //fcChartView
            List<ChartEntry> fcEntries = new List<ChartEntry>();
            foreach (var eachData in vm.FC_Data_Source)
            {
                string name = TrimChartLabel(eachData.Key);
                float value = eachData.Value;

                // ValueLabel is a single space rather than the number, so the bar height still
                // comes from value but no value text is drawn.
                ChartEntry barItem = new ChartEntry(value)
                {
                    Label = name,
                    ValueLabel = " ",
                    Color = skColor,
                    ValueLabelColor = skColor,
                    TextColor = skColor
                };
                fcEntries.Add(barItem);
            }
            fcChartView.Chart = new BarChart
            {
                Entries = fcEntries,
                BackgroundColor = SKColor.Empty,
                LabelColor = skColor,
                LabelTextSize = 25,
                Margin = 30,
                ValueLabelOrientation = Orientation.Horizontal,
                LabelOrientation = Orientation.Vertical,
                Typeface = sKTypeface,
                IsAnimated = vm.IsDomainSelectorVisible ? false : true,
                AnimationDuration = vm.IsDomainSelectorVisible ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1),
            };
        }
        /// <summary>
        /// Same construction as the TDL chart, fed from TPC_Data_Source.
        /// </summary>
        private void drawTPCChart()
        {
            //tpcChartView
            List<ChartEntry> TPC_entries = new List<ChartEntry>();
            foreach (var eachData in vm.TPC_Data_Source)
            {
                string key = TrimChartLabel(eachData.Key);
                float value = eachData.Value;
                ChartEntry barItem = new ChartEntry(value)
                {
                    Label = key,
                    ValueLabel = Convert.ToString(value),
                    Color = skColor,
                    ValueLabelColor = skColor,
                    TextColor = skColor
                };
                TPC_entries.Add(barItem);
            }
            tpcChartView.Chart = new BarChart
            {
                Entries = TPC_entries,
                BackgroundColor = SKColor.Empty,
                LabelColor = skColor,
                LabelTextSize = 25,
                Margin = 30,
                ValueLabelOrientation = Orientation.Horizontal,
                LabelOrientation = Orientation.Vertical,
                Typeface = sKTypeface,
                IsAnimated = vm.IsDomainSelectorVisible ? false : true,
                AnimationDuration = vm.IsDomainSelectorVisible ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1),
            };
        }
        /// <summary>
        /// Strings of 30 characters or fewer are returned unchanged, and longer ones become their
        /// first 30 characters. Passing null throws, because the method reads s.Length.
        /// </summary>
        private string TrimChartLabel(string s)
        {
            return s.Length > 30 ? s.Substring(0, 30) : s;
        }
        /// <summary>
        /// Treats value as a count of M units and scales it up with thresholds at 1000 and 1000000.
        /// For example, 2500 gives "2.5G", 1500000 gives "1.5T" and 999 gives "999M", each rounded
        /// to two decimals.
        /// </summary>
        private string FormatFileSizeLabel(float value)
        {
            if (value >= 1000000)
            {
                return Convert.ToString(Math.Round(value / 1000000d, 2)) + @"T";
            }
            else if (value >= 1000)
            {
                return Convert.ToString(Math.Round(value / 1000d, 2)) + @"G";
            }
            else
            {
                return Convert.ToString(value) + "M";
            }
        }
        /// <summary>
        /// Values of 720 or more are shown in hours, so 750 gives "12.5h". Smaller values stay in
        /// minutes, so 719 gives "719m".
        /// </summary>
        private string FormatTimeLabel(float value)
        {
            if (value >= 720)
            {
                return Convert.ToString(Math.Round(value/60, 2)) + @"h";
            }
            return Convert.ToString(value) + "m";
        }
        /// <summary>
        /// Appends a percent sign without scaling, so 42.5 gives "42.5%".
        /// </summary>
        private string FormatRatioLabel(float value)
        {
            return Convert.ToString(value) + "%";
        }
        protected override bool OnBackButtonPressed()
        {
            // The cast throws if BindingContext holds any type other than StatisticsPageViewModel.
            var stateViewModle = (StatisticsPageViewModel)BindingContext;
            // Returning the base result keeps the default back-navigation behaviour.
            return base.OnBackButtonPressed();
        }
        /// <summary>
        /// Prism calls this when it tears down the page. Clearing the title view releases it from
        /// the navigation bar.
        /// </summary>
        void Prism.Navigation.IDestructible.Destroy()
        {
            // Any exception from clearing the title view is swallowed, so teardown carries on even
            // if the page is no longer attached.
            try
            {
                Xamarin.Forms.NavigationPage.SetTitleView(this, null);
            }
            catch (Exception)
            {
            }
        }
        ~StatisticsPage()
        {
        }
    }
}
