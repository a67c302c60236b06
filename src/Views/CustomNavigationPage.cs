using Xamarin.Forms;

namespace ChatPointX.Views
{
    /// <summary>
    /// The app's navigation page, the one the navigation URIs name.
    /// </summary>
    public class CustomNavigationPage : NavigationPage
    {
        public CustomNavigationPage() { }

        public CustomNavigationPage(Page root) : base(root) { }
    }
}
