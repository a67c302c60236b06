/*
 * Account page whose hardware back button closes whichever overlay the bound view model reports as
 * open, and navigates back only when none is.
 */
#pragma warning disable 1591

namespace ChatPointX.Views {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AccountPage : global::Xamarin.Forms.ContentPage {
        private global::Xamarin.Forms.Entry chatpoint_id_hidden_entry;
        private global::ZXing.Net.Mobile.Forms.ZXingBarcodeImageView chatpoint_id_barcode_img_view;

        public AccountPage() {
            InitializeComponent ();
        }
        
        /// <summary>
        /// Overlays are checked in fixed order: change-password, then QR code, then icon view. Each
        /// press closes only the first visible one, and returning true consumes the press.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            // The cast assumes BindingContext is an AccountPageViewModel; any other type throws.
            var viewModel = (ViewModels.AccountPageViewModel)this.BindingContext;
            if (viewModel.IsChangePasswordVisible) {
                viewModel.CancelChangePassword ();
                return true;
            }
            if (viewModel.IsChatPointIDQRVisible) {
                viewModel.HideChatPointIDQR ();
                return true;
            }
            if (viewModel.IsIconViewVisible) {
                viewModel.HideIconView ();
                return true;
            }
            return base.OnBackButtonPressed ();
        }

        ~AccountPage() {
        }
    }
}
