/*
 * Code-behind for a Xamarin.Forms content page whose layout comes from XAML compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserSelectionPage : ContentPage
    {
        public UserSelectionPage()
        {
            // Builds the controls declared in XAML; named elements are unset until this runs.
            InitializeComponent();
        }
    }
}
