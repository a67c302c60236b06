/*
 * Declares a single parameterless method returning a text-to-speech locale string.
 */
namespace ChatPointX.Services
{
    public interface ITextToSpeechLocaleService
    {
        string GetTextToSpeechLocaleByLang();
    }
}
