using Android.Views;
using ChatPointX_i18n;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchLinkPage : ContentPage
    {
    }
}
