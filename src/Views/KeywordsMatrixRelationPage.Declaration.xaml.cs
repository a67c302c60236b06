using ChatPointX.Helpers;
using ChatPointX.Models;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    public partial class KeywordsMatrixRelationPage : ContentPage, IDestructible
    {
        
    }
}
