using System;
using Xamarin.Forms;

namespace ChatPointX.Helpers
{
    /// <summary>
    /// A label of a chat message whose web addresses are links: its text is shown as spans, each
    /// address one that opens in the browser when tapped.
    /// </summary>
    public class HyperlinkLabel : Label
    {
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName != TextProperty.PropertyName || Text == null) return;
            var text = Text;
            var formatted = new FormattedString();
            foreach (var link in Common.ParseHyperlinks(text))
            {
                var at = text.IndexOf(link, StringComparison.Ordinal);
                if (at < 0) continue;
                if (at > 0) formatted.Spans.Add(new Span { Text = text.Substring(0, at) });
                var address = link.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? link : "http://" + link;
                var span = new Span { Text = link, TextColor = Color.Blue, TextDecorations = TextDecorations.Underline };
                span.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await Xamarin.Essentials.Browser.OpenAsync(address)) });
                formatted.Spans.Add(span);
                text = text.Substring(at + link.Length);
            }
            if (text.Length > 0) formatted.Spans.Add(new Span { Text = text });
            FormattedText = formatted;
        }
    }
}
