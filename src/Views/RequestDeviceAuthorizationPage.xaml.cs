/*
 * Code-behind for a XAML-compiled page, with all compiler warnings suppressed in this file.
 */
#pragma warning disable
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestDeviceAuthorizationPage : global::Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Builds the page from its XAML markup.
        /// </summary>
        public RequestDeviceAuthorizationPage() => InitializeComponent();
    }
}
