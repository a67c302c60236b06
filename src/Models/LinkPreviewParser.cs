/*
 * Gets a chat link's page with a five-second HTTP client and parses the HTML with HtmlAgilityPack.
 * It fills a LinkPreviewResult field by field: Open Graph tags first, then the plain fallbacks for
 * whatever is still empty. A failure to fetch, parse or resolve an address is caught and gives
 * null, so callers need only a null check.
 */
using System;
using System.Linq;
using System.Net.Http;
using HtmlAgilityPack;

namespace ChatPointX.Models
{
    /// <summary>
    /// Reads a web page for the chat's link preview: its title, description and picture from the
    /// page's Open Graph tags, else its &lt;title&gt;, description meta tag and icon (IsLogo). A page that
    /// can't be read gives null.
    /// </summary>
    public class LinkPreviewParser
    {
        public class LinkPreviewResult
        {
            public string Title { get; set; } = string.Empty;
            public string Description { get; set; } = string.Empty;
            public string Image { get; set; } = string.Empty;
            public bool IsLogo { get; set; }
        }

        public LinkPreviewResult Parse(string url)
        {
            try
            {
                var address = url.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? url : "http://" + url;
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
                {
                    // Blocks the calling thread until the page arrives or the timeout throws. The
                    // catch below turns that timeout into null.
                    var html = client.GetStringAsync(address).GetAwaiter().GetResult();
                    var doc = new HtmlDocument();
                    doc.LoadHtml(html);
                    // Matches a meta tag by its property attribute, or by name when property is
                    // absent, ignoring case, and returns its content. A page with no meta tags, or
                    // none that match, gives an empty string rather than null.
                    string Meta(string key) => doc.DocumentNode.SelectNodes("//meta")?
                        .FirstOrDefault(n => n.GetAttributeValue("property", n.GetAttributeValue("name", "")).Equals(key, StringComparison.OrdinalIgnoreCase))?
                        .GetAttributeValue("content", "") ?? string.Empty;

                    var result = new LinkPreviewResult
                    {
                        Title = Meta("og:title"),
                        Description = Meta("og:description"),
                        Image = Meta("og:image"),
                    };
                    // The title element's text is entity-decoded, so &amp; becomes &, and is
                    // trimmed of surrounding whitespace.
                    if (string.IsNullOrEmpty(result.Title)) result.Title = HtmlEntity.DeEntitize(doc.DocumentNode.SelectSingleNode("//title")?.InnerText ?? string.Empty).Trim();
                    if (string.IsNullOrEmpty(result.Description)) result.Description = Meta("description");
                    if (string.IsNullOrEmpty(result.Image))
                    {
                        // Takes the first link whose rel contains icon. This also matches
                        // "shortcut icon" and "apple-touch-icon", and its href may be relative.
                        var icon = doc.DocumentNode.SelectNodes("//link")?.FirstOrDefault(n => n.GetAttributeValue("rel", "").Contains("icon"))?.GetAttributeValue("href", "");
                        if (!string.IsNullOrEmpty(icon))
                        {
                            result.Image = new Uri(new Uri(address), icon).ToString();
                            result.IsLogo = true;
                        }
                    }
                    // Without a title there is nothing to preview, so the whole result is dropped
                    // even if a description or picture was found.
                    return string.IsNullOrEmpty(result.Title) ? null : result;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
