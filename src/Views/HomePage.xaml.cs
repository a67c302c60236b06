/*
 * Code-behind for a Xamarin.Forms page whose content is defined in compiled XAML.
 */
using Xamarin.Forms;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        public HomePage()
        {
            // Builds the controls declared in XAML; named elements are null until this runs.
            InitializeComponent();
        }

        ~HomePage()
        {
        }
    }
}
