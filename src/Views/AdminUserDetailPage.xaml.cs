using System;
using ChatPointX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminUserDetailPage : ContentPage, Prism.Navigation.IDestructible
    {
        public AdminUserDetailPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // The cast assumes BindingContext is an AdminUserDetailPageViewModel; anything else
            // throws here.
            var viewModel = (AdminUserDetailPageViewModel)BindingContext;

            // If change password is visible, close it
            if (viewModel.IsChangePasswordVisible)
            {
                viewModel.CancelChangePassword();
                // Returning true consumes the press, so each press closes only one overlay,
                // checked in this order, and the page stays.
                return true;
            }

            // If login name help is visible, close it
            if (viewModel.IsLoginNameHelpVisible)
            {
                viewModel.HideLoginNameHelp();
                return true;
            }

            // If icon view is visible, close it
            if (viewModel.IsIconViewVisible)
            {
                viewModel.HideIconView();
                return true;
            }

            // Reached only when no overlay is open, so the page navigates back.
            return base.OnBackButtonPressed();
        }

        // When the page is destroyed, remove the title view from the NavigationBar
        void Prism.Navigation.IDestructible.Destroy()
        {
            // Any exception is swallowed, so Destroy never throws.
            try
            {
                NavigationPage.SetTitleView(this, null);
            }
            catch (Exception)
            {
            }

        }

    }
}
