// Stand-in for HighlightMarker.Forms: TextHighlightBehavior's attached properties on a Label. The
// label shows FullText as spans, each occurrence of HighlightedText (any case) in the Foreground
// and Background colours, the rest plain.
using System;
using Xamarin.Forms;

namespace HighlightMarker.Forms
{
    public static class TextHighlightBehavior
    {
        public static readonly BindableProperty FullTextProperty = Create("FullText", typeof(string), null);
        public static readonly BindableProperty HighlightedTextProperty = Create("HighlightedText", typeof(string), null);
        public static readonly BindableProperty ForegroundProperty = Create("Foreground", typeof(Color), Color.Default);
        public static readonly BindableProperty BackgroundProperty = Create("Background", typeof(Color), Color.Default);

        static BindableProperty Create(string name, Type type, object defaultValue) =>
            BindableProperty.CreateAttached(name, type, typeof(TextHighlightBehavior), defaultValue, propertyChanged: (b, o, n) => Apply(b as Label));

        public static string GetFullText(BindableObject view) => (string)view.GetValue(FullTextProperty);
        public static void SetFullText(BindableObject view, string value) => view.SetValue(FullTextProperty, value);
        public static string GetHighlightedText(BindableObject view) => (string)view.GetValue(HighlightedTextProperty);
        public static void SetHighlightedText(BindableObject view, string value) => view.SetValue(HighlightedTextProperty, value);
        public static Color GetForeground(BindableObject view) => (Color)view.GetValue(ForegroundProperty);
        public static void SetForeground(BindableObject view, Color value) => view.SetValue(ForegroundProperty, value);
        public static Color GetBackground(BindableObject view) => (Color)view.GetValue(BackgroundProperty);
        public static void SetBackground(BindableObject view, Color value) => view.SetValue(BackgroundProperty, value);

        static void Apply(Label label)
        {
            if (label == null) return;
            var text = GetFullText(label) ?? string.Empty;
            var marked = GetHighlightedText(label);
            var formatted = new FormattedString();
            var at = 0;
            while (!string.IsNullOrEmpty(marked) && at < text.Length)
            {
                var found = text.IndexOf(marked, at, StringComparison.OrdinalIgnoreCase);
                if (found < 0) break;
                if (found > at) formatted.Spans.Add(new Span { Text = text.Substring(at, found - at) });
                formatted.Spans.Add(new Span { Text = text.Substring(found, marked.Length), TextColor = GetForeground(label), BackgroundColor = GetBackground(label) });
                at = found + marked.Length;
            }
            if (at < text.Length) formatted.Spans.Add(new Span { Text = text.Substring(at) });
            label.FormattedText = formatted;
        }
    }
}
