/*
 * A compiled-XAML Xamarin.Forms page that clears its navigation title view when Prism destroys it
 * through IDestructible.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Navigation;
namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DomainPage : ContentPage,IDestructible
    {
        public DomainPage()
        {
            InitializeComponent();
        }
        void IDestructible.Destroy()
        {
            // Passing null removes any title view attached to this page.
            NavigationPage.SetTitleView(this, null);
        }
        ~DomainPage()
        {
        }
    }
}
