using ChatPointX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminSearchKeyDetailPage : ContentPage, Prism.Navigation.IDestructible
    {
    }
}
