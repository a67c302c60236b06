/*
 * Turns the view model's per-type series into Microcharts charts on the statistics page, one
 * method for the GI chart view and one for the GRP chart view. Each method looks up the series for
 * the requested type, builds one entry per key/value pair, and assigns a line chart when the view
 * model is in periodicity mode or a bar chart otherwise. Both share the page's colour and
 * typeface, and they switch animation off while the domain selector is visible.
 */
namespace ChatPointX.Views
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using ChatPointX.ViewModels;
    using Microcharts;
    using Microcharts.Forms;
    using Prism.Navigation;
    using SkiaSharp;

    public partial class StatisticsPage : IDestructible
    {
        /// <summary>
        /// Rebuilds the GI chart for one data type, also tracking the series' smallest and largest
        /// values to set the line chart's lower bound.
        /// </summary>
        private void drawGIChart(string type)
        {
            var entries = new List<ChartEntry>();
            // The bounds start at the int extremes so the first value replaces both. With an empty
            // series they stay crossed, so maxValue <= minValue and the line chart's floor falls
            // back to 0.
            float minValue = int.MaxValue;
            float maxValue = int.MinValue;
            // An unknown type returns early and leaves whatever chart the view already shows.
            if (!vm.GI_Data_Source.ContainsKey(type))
            {
                return;
            }
            foreach (var add in vm.GI_Data_Source[type])
            {
                string chartLabel = TrimChartLabel(add.Key);
                float value = add.Value;
                minValue = System.Math.Min(minValue, value);
                maxValue = System.Math.Max(maxValue, value);
                var entry = new ChartEntry(value)
                {
                    Label = chartLabel,
                    ValueLabel = type == "user_file_size_sum" ? FormatFileSizeLabel(value) : System.Convert.ToString(value),
                    Color = skColor,
                    ValueLabelColor = skColor,
                    TextColor = skColor
                };
                entries.Add(entry);
            }
            if (vm.IsPeriodicity)
            {
                giChartView.Chart = new LineChart
                {
                    Entries = entries,
                    BackgroundColor = SKColor.Empty,
                    LabelColor = skColor,
                    LabelTextSize = 25,
                    Margin = 30,
                    MinValue = maxValue <= minValue ? 0 : System.Math.Max(0, minValue - (maxValue - minValue)),
                    ValueLabelOrientation = Orientation.Horizontal,
                    LabelOrientation = Orientation.Vertical,
                    Typeface = sKTypeface,
                    IsAnimated = !vm.IsDomainSelectorVisible,
                    AnimationDuration = vm.IsDomainSelectorVisible ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1)
                };
            }
            else
            {
                // Bar charts get no computed MinValue; the tracked bounds only affect the line
                // chart.
                giChartView.Chart = new BarChart
                {
                    Entries = entries,
                    BackgroundColor = SKColor.Empty,
                    LabelColor = skColor,
                    LabelTextSize = 25,
                    Margin = 30,
                    ValueLabelOrientation = Orientation.Horizontal,
                    LabelOrientation = Orientation.Vertical,
                    Typeface = sKTypeface,
                    IsAnimated = !vm.IsDomainSelectorVisible,
                    AnimationDuration = vm.IsDomainSelectorVisible ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1)
                };
            }
        }

        /// <summary>
        /// Rebuilds the GRP chart the same way as the GI chart, but without a computed lower bound
        /// or file-size formatting.
        /// </summary>
        private void drawGRPChart(string type)
        {
            var entries = new List<ChartEntry>();
            // A missing type leaves the current GRP chart in place.
            if (!vm.GRP_Data_Source.ContainsKey(type))
            {
                return;
            }
            foreach (var add in vm.GRP_Data_Source[type])
            {
                string chartLabel = TrimChartLabel(add.Key);
                float value = add.Value;
                var entry = new ChartEntry(value)
                {
                    Label = chartLabel,
                    ValueLabel = System.Convert.ToString(value),
                    Color = skColor,
                    ValueLabelColor = skColor,
                    TextColor = skColor
                };
                entries.Add(entry);
            }
            if (vm.IsPeriodicity)
            {
                grpChartView.Chart = new LineChart
                {
                    Entries = entries,
                    BackgroundColor = SKColor.Empty,
                    LabelColor = skColor,
                    LabelTextSize = 25,
                    Margin = 30,
                    ValueLabelOrientation = Orientation.Horizontal,
                    LabelOrientation = Orientation.Vertical,
                    Typeface = sKTypeface,
                    IsAnimated = !vm.IsDomainSelectorVisible,
                    AnimationDuration = vm.IsDomainSelectorVisible ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1)
                };
            }
            else
            {
                grpChartView.Chart = new BarChart
                {
                    Entries = entries,
                    BackgroundColor = SKColor.Empty,
                    LabelColor = skColor,
                    LabelTextSize = 25,
                    Margin = 30,
                    ValueLabelOrientation = Orientation.Horizontal,
                    LabelOrientation = Orientation.Vertical,
                    Typeface = sKTypeface,
                    IsAnimated = !vm.IsDomainSelectorVisible,
                    AnimationDuration = vm.IsDomainSelectorVisible ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1)
                };
            }
        }
    }
}
