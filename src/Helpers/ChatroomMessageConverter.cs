/*
 * Builds a FormattedString for a message label in one pass over the text. An optional bold mention
 * comes first, then plain and link spans cut from the front of the remaining text, then whatever
 * is left. CM and VM are bindable properties, so the row's data can be bound onto the converter.
 */
using System;
using System.Globalization;
using System.Linq;
using ChatPointX.Models;
using Xamarin.Forms;

namespace ChatPointX.Helpers
{
    /// <summary>
    /// Turns a chat message's text into the spans its label shows: the mentioned member's tag in
    /// bold, each web address as a link that opens in the browser, the rest as it is. CM is the
    /// message, VM the chat's view model.
    /// </summary>
    public class ChatroomMessageConverter : BindableObject, IValueConverter
    {
        public static readonly BindableProperty VMProperty = BindableProperty.Create(nameof(VM), typeof(object), typeof(ChatroomMessageConverter));
        public static readonly BindableProperty CMProperty = BindableProperty.Create(nameof(CM), typeof(object), typeof(ChatroomMessageConverter));

        public object VM
        {
            get => GetValue(VMProperty);
            set => SetValue(VMProperty, value);
        }

        public object CM
        {
            get => GetValue(CMProperty);
            set => SetValue(CMProperty, value);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string ?? string.Empty;
            var formatted = new FormattedString();
            var message = CM as ChatRoomMessage;
            // The mention is bold only when the text starts with it and the message is not marked
            // deleted; otherwise it stays in the plain text.
            if (message != null && !message.MarkDeleted && !string.IsNullOrEmpty(message.MentionUserTag) && text.StartsWith(message.MentionUserTag))
            {
                formatted.Spans.Add(new Span { Text = message.MentionUserTag, FontAttributes = FontAttributes.Bold });
                text = text.Substring(message.MentionUserTag.Length);
            }
            // Links are taken in the order ParseHyperlinks returns them, each searched in the text
            // left after the previous one; one not found there stays plain. With duplicates
            // dropped, only the first occurrence of a repeated link becomes a span.
            foreach (var link in Common.ParseHyperlinks(text).Distinct())
            {
                var at = text.IndexOf(link, StringComparison.Ordinal);
                if (at < 0) continue;
                if (at > 0) formatted.Spans.Add(new Span { Text = text.Substring(0, at) });
                var span = new Span { Text = link, TextColor = Color.Blue, TextDecorations = TextDecorations.Underline };
                var address = link.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? link : "http://" + link;
                span.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await Xamarin.Essentials.Browser.OpenAsync(address)) });
                formatted.Spans.Add(span);
                text = text.Substring(at + link.Length);
            }
            // Text after the last link, or the whole text when there is none.
            if (text.Length > 0) formatted.Spans.Add(new Span { Text = text });
            return formatted;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
