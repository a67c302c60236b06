/*
 * Hosts the add-contact screen, sending the back button to the view model so an open QR scanner
 * closes before the page is left, and clearing the navigation title view when Prism destroys the
 * page.
 */
using ChatPointX.Helpers;
using ChatPointX.ViewModels;
using Prism.Navigation;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddContactPage : ContentPage, IDestructible
    {
        private ZXing.Net.Mobile.Forms.ZXingScannerView chatpoint_id_scan_view;

        public AddContactPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // The cast expects the binding context to be an AddContactPageViewModel; any other
            // type or null throws here.
            AddContactPageViewModel vm = (AddContactPageViewModel)BindingContext;
            if (vm.IsScanQRVisible)
            {
                vm.HideScanQR();
                // Returning true consumes the back press, so the page stays and only the scanner
                // closes.
                return true;
            }

            return base.OnBackButtonPressed();
        }

        void IDestructible.Destroy()
        {
            try
            {
                // Any exception is swallowed so that page teardown still finishes.
                NavigationPage.SetTitleView(this, null);
            }
            catch (Exception)
            {
                /* do nothing */
            }
        }

        ~AddContactPage()
        {
        }

    }
}
