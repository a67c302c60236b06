using ChatPointX.Models;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace ChatPointX.Views
{
    public partial class GroupMainPage : ContentPage, IDestructible
    {
    }
}
