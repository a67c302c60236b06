using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Essentials;
using Prism.Services;
using FFImageLoading.Forms;
using ChatPointX.Helpers;
using ChatPointX;

namespace ChatPointX.Views
{
    public partial class FileKeyPage : ContentPage, IDestructible
    {
		
    }
}
