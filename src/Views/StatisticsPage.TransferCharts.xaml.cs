/*
 * Builds Microcharts charts for the statistics page from view-model data sources and puts them
 * into four chart views. Each method turns key/value pairs into ChartEntry items that share the
 * page's skColor and sKTypeface, then replaces its view's Chart outright. Two methods take a type
 * key that picks one series and do nothing when that key is absent. Animation is turned off
 * whenever the view model reports the domain selector as visible.
 */
using System;
using Xamarin.Forms.Xaml;
using Prism.Navigation;
using Microcharts;
using Microcharts.Forms;
using SkiaSharp;
using System.Collections.Generic;
using ChatPointX.i18n;

namespace ChatPointX.Views
{
    public partial class StatisticsPage : Xamarin.Forms.ContentPage, IDestructible
    {
        #region Private Methods
        /// <summary>
        /// Draws the series chosen by type from DT_Data_Source, as a bar chart normally and as a
        /// line chart when vm.IsPeriodicity is true.
        /// </summary>
        private void drawDTChart(string type)
        {
            var entries = new List<ChartEntry>();

            // An unknown key returns before any assignment, so dtChartView keeps whatever chart it
            // showed before.
            if (!vm.DT_Data_Source.ContainsKey(type)) {
                return;
            }

            // Items are bound at runtime: each must expose Key and Value, and Value must convert
            // implicitly to float, or the assignment throws when it is reached.
            foreach (dynamic item in vm.DT_Data_Source[type])
            {
                string label = TrimChartLabel(item.Key);
                float value = item.Value;

                // Download_Usage values are labelled with FormatRatioLabel and every other type
                // with FormatFileSizeLabel. Bars, value labels and text all use the one skColor.
                var entry = new ChartEntry(value)
                {
                    Label = label,
                    ValueLabel = type == "Download_Usage" ? FormatRatioLabel(value) : FormatFileSizeLabel(value),
                    Color = skColor,
                    ValueLabelColor = skColor,
                    TextColor = skColor
                };
                entries.Add(entry);
            }
            if(!vm.IsPeriodicity){
                // Both branches use the same settings apart from the chart type. Setting
                // IsAnimated to false and the duration to zero makes redraws instant while the
                // selector is open.
                dtChartView.Chart = new BarChart()
                {
                    Entries = entries,
                    BackgroundColor = SKColors.Empty,
                    LabelColor = skColor,
                    LabelTextSize = 25,
                    Margin = 30,
                    ValueLabelOrientation = Orientation.Horizontal,
                    LabelOrientation = Orientation.Vertical,
                    Typeface = sKTypeface,
                    IsAnimated = !vm.IsDomainSelectorVisible,	// stop animation when user is operating.
                    AnimationDuration = vm.IsDomainSelectorVisible ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1)
                };
            } else {
                dtChartView.Chart = new LineChart()
                {
                    Entries = entries,
                    BackgroundColor = SKColors.Empty,
                    LabelColor = skColor,
                    LabelTextSize = 25,
                    Margin = 30,
                    ValueLabelOrientation = Orientation.Horizontal,
                    LabelOrientation = Orientation.Vertical,
                    Typeface = sKTypeface,
                    IsAnimated = !vm.IsDomainSelectorVisible,	// stop animation when user is operating.
                    AnimationDuration = vm.IsDomainSelectorVisible ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1)
                };
            }
            // This is set after either chart is built, so the Download_Usage axis is fixed at 100
            // instead of following the series maximum. For example, an entry of 40 fills 40% of
            // the height even if it is the largest value.
            if(type == "Download_Usage") {
                dtChartView.Chart.MaxValue = 100;
            }
        }

        /// <summary>
        /// Draws a radar chart from the whole S_Data_Source. Unlike the other methods, it does no
        /// key lookup and uses the labels as they are, without TrimChartLabel.
        /// </summary>
        private void drawSChart()
        {
            var entries = new List<ChartEntry>();
            foreach (dynamic item in vm.S_Data_Source)
            {
                string label = item.Key;
                float value = item.Value;

                // The value label is the plain float text, so 2.5 shows as "2.5" with no unit
                // formatting.
                var entry = new ChartEntry(value)
                {
                    Label = label,
                    ValueLabel = Convert.ToString(value),
                    Color = skColor,
                    ValueLabelColor = skColor,
                    TextColor = skColor
                };
                entries.Add(entry);
            }

            sChartView.Chart = new RadarChart()
            {
                Entries = entries,
                BackgroundColor = SKColors.Empty,
                LabelColor = skColor,
                LabelTextSize = 25,
                Margin = 30,
                Typeface = sKTypeface,
                IsAnimated = !vm.IsDomainSelectorVisible,	// stop animation when user is operating.
                AnimationDuration = vm.IsDomainSelectorVisible ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1)
            };
        }

        /// <summary>
        /// Draws one series from ST_Data_Source. Like drawDTChart, it returns early on an unknown
        /// key, but it always uses a bar chart and sets no fixed maximum.
        /// </summary>
        private void drawSTChart(string type)
        {
            var entries = new List<ChartEntry>();

            if (!vm.ST_Data_Source.ContainsKey(type)) {
                return;
            }

            // The same runtime binding rules apply as in drawDTChart: each item needs Key and a
            // Value that converts to float.
            foreach (dynamic item in vm.ST_Data_Source[type])
            {
                string label = TrimChartLabel(item.Key);
                float value = item.Value;

                var entry = new ChartEntry(value)
                {
                    Label = label,
                    ValueLabel = Convert.ToString(value),
                    Color = skColor,
                    ValueLabelColor = skColor,
                    TextColor = skColor
                };
                entries.Add(entry);
            }

            stChartView.Chart = new BarChart()
            {
                Entries = entries,
                BackgroundColor = SKColors.Empty,
                LabelColor = skColor,
                LabelTextSize = 25,
                Margin = 30,
                ValueLabelOrientation = Orientation.Horizontal,
                LabelOrientation = Orientation.Vertical,
                Typeface = sKTypeface,
                IsAnimated = !vm.IsDomainSelectorVisible,	// stop animation when user is operating.
                AnimationDuration = vm.IsDomainSelectorVisible ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1)
            };
        }

        /// <summary>
        /// Draws a bar chart from the whole SK_Data_Source, with trimmed labels and raw numeric
        /// value labels. It has no key lookup, so every item in the source becomes a bar.
        /// </summary>
        private void drawSKChart()
        {
            var entries = new List<ChartEntry>();
            foreach (dynamic item in vm.SK_Data_Source)
            {
                string label = TrimChartLabel(item.Key);
                float value = item.Value;

                var entry = new ChartEntry(value)
                {
                    Label = label,
                    ValueLabel = Convert.ToString(value),
                    Color = skColor,
                    ValueLabelColor = skColor,
                    TextColor = skColor
                };
                entries.Add(entry);
            }

            skChartView.Chart = new BarChart()
            {
                Entries = entries,
                BackgroundColor = SKColors.Empty,
                LabelColor = skColor,
                LabelTextSize = 25,
                Margin = 30,
                ValueLabelOrientation = Orientation.Horizontal,
                LabelOrientation = Orientation.Vertical,
                Typeface = sKTypeface,
                IsAnimated = !vm.IsDomainSelectorVisible,	// stop animation when user is operating.
                AnimationDuration = vm.IsDomainSelectorVisible ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1)
            };
        }
        #endregion
    }
}
