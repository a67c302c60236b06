/*
 * Builds the Microcharts charts for two statistics panels of the page from dictionaries held by
 * the view model vm. drawUSRChart turns the series stored under one key into chart entries, then
 * draws a line chart when vm.IsPeriodicity is set and a bar chart otherwise. drawUTChart turns
 * vm.UT_Data_Source into a radar chart. Both use the shared skColor and sKTypeface fields, and
 * both skip animation while the domain selector is visible.
 */
using ChatPointX.ViewModels;
using ChatPointX.Views;
using Microcharts;
using SkiaSharp;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Navigation;
using XamEffects;
using ChatPointX.Helpers;

namespace ChatPointX.Views
{
    public partial class StatisticsPage : ContentPage, IDestructible
    {
        void drawUSRChart(string type)
        {
            List<ChartEntry> entries = new List<ChartEntry>();

            // Min and max start at opposite extremes so that the first value replaces both.
            float minValue = int.MaxValue, maxValue = int.MinValue;

            // An unknown type returns early and leaves whatever chart usrChartView already shows.
            if (!vm.USR_Data_Source.ContainsKey(type))
            {
                return;
            }

            foreach (var item in vm.USR_Data_Source[type])
            {
                // Only the axis label is trimmed; ValueLabel below still shows the full value.
                var label = TrimChartLabel(item.Key);
                var value = item.Value;
                minValue = Math.Min(minValue, item.Value);
                maxValue = Math.Max(maxValue, item.Value);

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

            if (vm.IsPeriodicity)
            {
                // The floor drops below the smallest value by the data's spread and is clamped at
                // zero. For values 80 to 100 it is 80 - 20 = 60, and for values 40 to 100 it is
                // max(0, -20) = 0. Equal values, or no entries (min still above max), give 0.
                usrChartView.Chart = new LineChart()
                {
                    Entries = entries,
                    BackgroundColor = SKColor.Empty,
                    LabelColor = skColor,
                    LabelTextSize = 25,
                    Margin = 30,
                    MinValue = (minValue >= maxValue) ? 0 : Math.Max(0,minValue - (maxValue - minValue)),
                    ValueLabelOrientation = Orientation.Horizontal,
                    LabelOrientation = Orientation.Vertical,
                    Typeface = sKTypeface,
                    IsAnimated = !vm.IsDomainSelectorVisible,
                    AnimationDuration = vm.IsDomainSelectorVisible ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1)
                };
            }
            else
            {
                // The bar chart sets no MinValue, so the lowered floor applies only to the line
                // chart.
                usrChartView.Chart = new BarChart()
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

        void drawUTChart()
        {
            List<ChartEntry> entries = new List<ChartEntry>();

            foreach (var item in vm.UT_Data_Source)
            {
                // Keys are used as labels unchanged here, unlike the trimmed labels in
                // drawUSRChart.
                var label = item.Key;
                var value = item.Value;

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

            // The radar chart gets no MinValue or orientation settings, only the shared colour,
            // text size and animation choices.
            utChartView.Chart = new RadarChart()
            {
                Entries = entries,
                BackgroundColor = SKColor.Empty,
                LabelColor = skColor,
                LabelTextSize = 25,
                Margin = 30,
                Typeface = sKTypeface,
                IsAnimated = !vm.IsDomainSelectorVisible,
                AnimationDuration = vm.IsDomainSelectorVisible ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1)
            };
        }
    }
}
