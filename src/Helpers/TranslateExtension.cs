using System;
using ChatPointX.i18n;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Helpers
{
    /// <summary>
    /// {i18n:Translate Key} in XAML: the text of AppResources' key in the app's culture, or the key
    /// itself when there is none. It needs no service provider, so C# calls ProvideValue(null).
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null) return string.Empty;
            return AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? Text;
        }
    }
}
