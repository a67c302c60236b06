using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    public partial class SearchLinkPage : ContentPage
    {
    }
}
