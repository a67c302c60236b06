using ChatPointX;
using ChatPointX.Controls;
using ChatPointX.CustomsRenderers;
using ChatPointX.Views;
using FFImageLoading.Forms;
using Forms9Patch;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
namespace ChatPointX.Views
{
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views/SearchDocumentPage.xaml")]
    public partial class SearchDocumentPage : global::Xamarin.Forms.ContentPage
    {
    }
}
