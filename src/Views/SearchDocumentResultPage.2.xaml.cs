using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http.Headers;
using Prism.Navigation;
using Prism.Services;
using Plugin.Multilingual;
using ChatPointX.Classes;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchDocumentResultPage : ContentPage, IDestructible
    {
    }
}
