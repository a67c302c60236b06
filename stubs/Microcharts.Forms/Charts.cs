// Stand-in for Microcharts: the charts hold their entries and settings; drawing is the phone's part,
// so a chart is shown as its kind and its entries (label and value label).
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    public enum Orientation { Horizontal, Vertical }
    public enum ValueLabelOption { None, TopOfChart, TopOfElement, OverElement }
    public enum LabelMode { None, LeftAndRight, RightOnly }
    public enum PointMode { None, Circle, Square }

    public class ChartEntry
    {
        public ChartEntry(float value) { Value = value; }
        public float Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor Color { get; set; } = SKColors.Black;
        public SKColor TextColor { get; set; } = SKColors.Gray;
        public SKColor ValueLabelColor { get; set; } = SKColors.Gray;
    }

    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; } = Array.Empty<ChartEntry>();
        public float LabelTextSize { get; set; } = 16;
        public float Margin { get; set; } = 20;
        public SKColor BackgroundColor { get; set; } = SKColors.White;
        public SKColor LabelColor { get; set; } = SKColors.Gray;
        public SKTypeface Typeface { get; set; }
        public bool IsAnimated { get; set; } = true;
        public TimeSpan AnimationDuration { get; set; } = TimeSpan.FromSeconds(1);

        float? minValue, maxValue;
        /// <summary>The bottom of the scale: the given value, else the lowest entry (or 0).</summary>
        public float MinValue
        {
            get => minValue ?? Math.Min(0, Entries.Select(e => e.Value).DefaultIfEmpty(0).Min());
            set => minValue = value;
        }
        /// <summary>The top of the scale: the given value, else the highest entry (or 0).</summary>
        public float MaxValue
        {
            get => maxValue ?? Math.Max(0, Entries.Select(e => e.Value).DefaultIfEmpty(0).Max());
            set => maxValue = value;
        }

        public override string ToString() =>
            GetType().Name + ": " + string.Join(", ", Entries.Select(e => $"{e.Label} {e.ValueLabel ?? e.Value.ToString()}"));
    }

    public abstract class PointChart : Chart
    {
        public PointMode PointMode { get; set; } = PointMode.Circle;
        public Orientation LabelOrientation { get; set; } = Orientation.Vertical;
        public Orientation ValueLabelOrientation { get; set; } = Orientation.Vertical;
    }

    public class BarChart : PointChart
    {
        public ValueLabelOption ValueLabelOption { get; set; } = ValueLabelOption.TopOfElement;
    }

    public class LineChart : PointChart { }

    public class RadarChart : Chart
    {
        public PointMode PointMode { get; set; } = PointMode.Circle;
        public SKColor BorderLineColor { get; set; } = SKColors.LightGray;
    }

    public class DonutChart : Chart
    {
        public LabelMode LabelMode { get; set; } = LabelMode.LeftAndRight;
    }
}

namespace Microcharts.Forms
{
    using Xamarin.Forms;

    /// <summary>Shows its chart; here as one line of text (the chart's kind and entries). With no chart it
    /// draws nothing, and is not shown.</summary>
    public class ChartView : ContentView
    {
        public static readonly BindableProperty ChartProperty = BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(ChartView), null,
            propertyChanged: (b, o, n) =>
            {
                var view = (ChartView)b;
                view.Content = n == null ? null : new Label { Text = n.ToString() };
                view.IsVisible = n != null;
            });

        public ChartView()
        {
            IsVisible = false;
        }

        public Chart Chart { get => (Chart)GetValue(ChartProperty); set => SetValue(ChartProperty, value); }
    }
}
