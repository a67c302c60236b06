/*
 * Turns the stored Settings.Language code into a speech locale tag. It maps "1" through "5" to
 * specific languages and every other value to English.
 */
using ChatPointX.Services;
using ChatPointX.Helpers;

using Xamarin.Forms;

namespace ChatPointX.Droid.Services
{
    public class TextToSpeechLocaleService : ITextToSpeechLocaleService
    {
        public string GetTextToSpeechLocaleByLang()
        {
            // Default for any unmatched code, including null.
            string locale = "en";

            var lang = Settings.Language;

            if (lang == "1")
            {
                locale = "yue"; // Cantonese
            }
            else if (lang == "2")
            {
                locale = "zh"; // ChineseSimple
            }
            else if (lang == "3")
            {
                locale = "ja"; // Japanese
            }
            else if (lang == "4")
            {
                locale = "ko"; // Korean
            }
            else if (lang == "5")
            {
                locale = "fr"; // French
            }

            return locale;
        }
    }
}
