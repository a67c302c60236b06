/*
 * Controls the contacts page: the first toolbar item is shown only when the settings are not
 * external and allow contact invites, and the hardware back button first closes an open invitation
 * in the view model.
 */
using System.Collections.Generic;
using ChatPointX.Helpers;
using ChatPointX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Contacts : ContentPage {

        ToolbarItem _invite_contact_toolbar_item;

        public Contacts() {
            InitializeComponent();

            // Keeps the first toolbar item so it can be put back after removal; this needs at
            // least one item declared in the XAML.
            _invite_contact_toolbar_item = ToolbarItems[0];

            if (Settings.IsExternal || !Settings.AllowInviteCpContact) {
                ToolbarItems.Remove(_invite_contact_toolbar_item);
            }
        }


        /// <summary>
        /// Checks the settings again on each appearance and restores the item at index 0.
        /// </summary>
        protected override void OnAppearing() {

            if (Settings.IsExternal || !Settings.AllowInviteCpContact) {
                if (ToolbarItems.Contains(_invite_contact_toolbar_item)) {
                    ToolbarItems.Remove(_invite_contact_toolbar_item);
                }
            }
            else {
                if (!ToolbarItems.Contains(_invite_contact_toolbar_item)) {
                    ToolbarItems.Insert(0, _invite_contact_toolbar_item);
                }
            }
        }

        protected override bool OnBackButtonPressed() {
            var viewModel = (ContactsViewModel)BindingContext;
            if (viewModel.IsInvitationModalOpened) {
                viewModel.CloseInvitation();
                // Returning true consumes the back press, so the page stays open.
                return true;
            }

            return base.OnBackButtonPressed();
        }

        ~Contacts() {
        }
    }
}
