using ChatPointX;
using ChatPointX.Views;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
namespace ChatPointX.Views
{
    public partial class SearchDocumentPage : global::Xamarin.Forms.ContentPage
    {
    }
}
