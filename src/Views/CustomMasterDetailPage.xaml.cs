/*
 * Wires the master-detail page to app-wide MessagingCenter messages while it is visible,
 * forwarding each one to its view model and unsubscribing when it hides.
 */
using System;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    public partial class CustomMasterDetailPage : MasterDetailPage, IMasterDetailPageOptions
    {

        public CustomMasterDetailPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning false tells Prism to close the master pane after each navigation.
        /// </summary>
        public bool IsPresentedAfterNavigation => false;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // BindingContext must be this view model type, or the cast throws when the page
            // appears.
            var vm = (ViewModels.CustomMasterDetailPageViewModel)BindingContext;

            // Unsubscribing first keeps one handler per message when OnAppearing runs again.
            MessagingCenter.Unsubscribe<App>(this, "GetAccountRecentMessages");
            MessagingCenter.Subscribe<App>(this, "GetAccountRecentMessages", vm.GetAccountRecentMessages);

            MessagingCenter.Unsubscribe<Services.ValnoDorAPIService, string>(this, "SyncShareDataLogin");
            // The lambda passes the string payload on as the account key.
            MessagingCenter.Subscribe<Services.ValnoDorAPIService, string>(this, "SyncShareDataLogin", (sender, account_key) => {
                vm.SyncShareDataLogin(account_key);
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Dropping both subscriptions stops a hidden page from handling messages.
            MessagingCenter.Unsubscribe<App>(this, "GetAccountRecentMessages");
            MessagingCenter.Unsubscribe<Services.ValnoDorAPIService, string>(this, "SyncShareDataLogin");
        }

    }
}
