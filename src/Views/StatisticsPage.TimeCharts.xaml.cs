/*
 * Builds two Microcharts line charts from view model data, both drawn with the shared skColor and
 * sKTypeface fields. The UAM chart plots raw values, while the TOD chart plots each value as a
 * percentage of its source's total. Both charts skip animation when vm.IsDomainSelectorVisible is
 * true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microcharts;
using SkiaSharp;

namespace ChatPointX.Views
{
	public partial class StatisticsPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible
	{
		/// <summary>
		/// Adds one point per UAM_Data_Source pair, in enumeration order, labeled by key with
		/// FormatTimeLabel text, then replaces the chart on uamChartView.
		/// </summary>
		private void drawUAMChart()
		{
		var entries = new List<ChartEntry>();

		foreach (var item in vm.UAM_Data_Source)
		{
			var label = item.Key;
			var value = item.Value;
			
			// create the chart entry
			var entry = new ChartEntry(value)
			{
				Label = label,
				ValueLabel = this.FormatTimeLabel(value),
				Color = skColor,
				ValueLabelColor = skColor,
				TextColor = skColor,
			};
			entries.Add(entry);
		}

		// Set up the chart
		uamChartView.Chart = new LineChart 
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
			AnimationDuration = (vm.IsDomainSelectorVisible)? TimeSpan.FromSeconds(0):TimeSpan.FromSeconds(1),
		};
		}
		private void drawTODChart()
		{
		var entries = new List<ChartEntry>();

		// Computes the total once before the loop, so every entry's ratio uses the same
		// denominator.
		float sum = vm.TOD_Data_Source.Select(x => x.Value).Sum();

		foreach (var item in vm.TOD_Data_Source)
		{
			var label = item.Key;
			var value = item.Value;
			
			// For values 1 and 3, the sum is 4, giving 25 and 75. A value of 1 out of 3 rounds to
			// 33.33. A zero sum yields 0 for every entry instead of dividing by zero.
			float value_ratio = (sum == 0) ? 0f : (float)Math.Round((float)(value / sum) * 100d, 2, MidpointRounding.AwayFromZero);

			// create the chart entry
			var entry = new ChartEntry(value_ratio)
			{
				Label = label,
				ValueLabel = this.FormatRatioLabel(value_ratio),
				Color = skColor,
				ValueLabelColor = skColor,
				TextColor = skColor,
			};
			entries.Add(entry);
		}

		// Set up the chart
		todChartView.Chart = new LineChart 
		{
			Entries = entries,
			BackgroundColor = SKColor.Empty,
			LabelColor = skColor,
			LabelTextSize = 25,
			Margin = 30,
			ValueLabelOrientation = Orientation.Horizontal,
			LabelOrientation = Orientation.Horizontal,
			Typeface = sKTypeface,
			IsAnimated = !vm.IsDomainSelectorVisible,
			AnimationDuration = (vm.IsDomainSelectorVisible)? TimeSpan.FromSeconds(0):TimeSpan.FromSeconds(1),
		};
		}
	}
}
