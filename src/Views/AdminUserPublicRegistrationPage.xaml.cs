/*
 * Intercepts the hardware back button so an open help display in the bound view model closes
 * first, and clears the navigation bar title view when Prism destroys the page.
 */
using ChatPointX.ViewModels;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminUserPublicRegistrationPage : ContentPage, IDestructible
    {
        public AdminUserPublicRegistrationPage() { InitializeComponent(); }
        protected override bool OnBackButtonPressed()
        {
			// Casts directly, so any other BindingContext type throws here rather than falling
			// back to default back handling.
			var viewModel = (AdminUserPublicRegistrationPageViewModel)BindingContext;
			if (viewModel.IsHelpVisible)
			{
				viewModel.HideHelp();
				// Returning true consumes the press, so the page stays open after hiding help.
				return true;
			}
			return base.OnBackButtonPressed();
        }
        void IDestructible.Destroy()
        {
            try
            {
                // Any exception from clearing the title view is caught and discarded.
                NavigationPage.SetTitleView(this, null);
            }
            catch { }
        }
        ~AdminUserPublicRegistrationPage()
        {
        }
    }
}
