/*
 * Strips a note's HTML down to plain label text while keeping its line breaks.
 */
using System;
using System.Globalization;
using HtmlAgilityPack;
using Xamarin.Forms;

namespace ChatPointX.Helpers
{
    /// <summary>HTML (a note's text) as the plain text a label shows.</summary>
    public class HtmlLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string html)) return string.Empty;
            var doc = new HtmlDocument();
            // InnerText drops tags, so breaks and paragraph ends become newlines first, or the
            // lines would run together.
            doc.LoadHtml(html.Replace("<br>", "\n").Replace("</p>", "</p>\n"));
            // Entities become characters, and Trim drops the newline added after a final
            // paragraph.
            return HtmlEntity.DeEntitize(doc.DocumentNode.InnerText).Trim();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
