/*
 * Content page whose layout comes entirely from its XAML.
 */
using Xamarin.Forms;

namespace ChatPointX
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
