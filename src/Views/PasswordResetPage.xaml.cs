/*
 * Page code-behind that loads its compiled XAML; the Prism IDestructible cleanup hook and the
 * finalizer both have empty bodies.
 */
using ChatPointX.i18n;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordResetPage : ContentPage, IDestructible
    {
        public PasswordResetPage()
        {
            // Builds the elements defined in the page's XAML.
            InitializeComponent();
        }

        void IDestructible.Destroy()
        {
        }

        ~PasswordResetPage()
        {
        }
    }
}
