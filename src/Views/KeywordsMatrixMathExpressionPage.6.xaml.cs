using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KeywordsMatrixMathExpressionPage : ContentPage, IDestructible
    {
        public KeywordsMatrixMathExpressionPage()
        {
            // Builds the XAML tree; bindings resolve once Prism's autowired view model becomes
            // BindingContext.
            InitializeComponent();
        }
    }
}
