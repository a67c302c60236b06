/*
 * Code-behind for a compiled XAML page that makes the back button close an open delete or
 * edit-group panel on its view model instead of leaving. When Prism destroys the page, it clears
 * the navigation title view.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminSearchKeyPage : ContentPage, Prism.Navigation.IDestructible
    {
        public AdminSearchKeyPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // The cast throws if the binding context is missing or of another type.
            ViewModels.AdminSearchKeyPageViewModel model = (ViewModels.AdminSearchKeyPageViewModel)this.BindingContext;

            // Delete is checked first, so when both panels show, one press closes only delete;
            // returning true keeps the page open.
            if (model.IsDeleteSearchKeyVisible == true)
            {
                model.CancelDeleteSearchKey();
                return true;
            }
            else if (model.IsEditSearchKeyGroupVisible == true)
            {
                model.CancelEditSearchKeyGroup();
                return true;
            }

            return base.OnBackButtonPressed();
        }

        void Prism.Navigation.IDestructible.Destroy()
        {
            try
            {
                // Any exception from clearing the title view is swallowed so destruction
                // continues.
                NavigationPage.SetTitleView(this, null);
            }
            catch (Exception) { }
        }

        ~AdminSearchKeyPage()
        {
        }
    }
}
