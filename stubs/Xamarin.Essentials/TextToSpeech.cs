// Stand-in for Xamarin.Essentials' TextToSpeech: the phone's speech voices (one a language the app
// speaks in) and the speaker, which prints what it says and in which locale.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Locale
    {
        public string Language { get; }
        public string Country { get; }
        public string Name { get; }
        public string Id { get; }

        public Locale(string language, string country, string name, string id)
        {
            Language = language;
            Country = country;
            Name = name;
            Id = id;
        }
    }

    public class SpeechOptions
    {
        public Locale Locale { get; set; }
        public float? Pitch { get; set; }
        public float? Volume { get; set; }
    }

    public static class TextToSpeech
    {
        static readonly List<Locale> locales = new[] { ("en", "US"), ("yue", "HK"), ("zh", "CN"), ("ja", "JP"), ("ko", "KR"), ("fr", "FR") }
            .Select(l => new Locale(l.Item1, l.Item2, $"{l.Item1}-{l.Item2}", $"{l.Item1}-{l.Item2}")).ToList();

        public static Task<IEnumerable<Locale>> GetLocalesAsync() => Task.FromResult<IEnumerable<Locale>>(locales);

        public static Task SpeakAsync(string text, CancellationToken cancelToken = default) => SpeakAsync(text, null, cancelToken);

        /// <summary>
        /// Xamarin.Essentials rejects out-of-range Pitch or Volume and completes once speaking
        /// ends; here both are ignored and the task completes at once.
        /// </summary>
        public static Task SpeakAsync(string text, SpeechOptions options, CancellationToken cancelToken = default)
        {
            cancelToken.ThrowIfCancellationRequested();
            Console.WriteLine($"[speech {options?.Locale?.Name ?? "default"}] {text}");
            return Task.CompletedTask;
        }
    }
}
