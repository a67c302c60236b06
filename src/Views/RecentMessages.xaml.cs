/*
 * Shows or hides the page's first toolbar item based on two settings: whether the account is
 * external and whether group creation is allowed. The constructor keeps a reference to that item
 * before removing it, so OnAppearing can put it back at the front when the settings allow it.
 */
using ChatPointX.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecentMessages : ContentPage
    {
        private ToolbarItem _add_group_toolbar_item;
        public RecentMessages()
        {
            InitializeComponent();

            // Must run before any removal, and throws if the XAML declares no toolbar items.
            _add_group_toolbar_item = this.ToolbarItems[0];

            //remove add group button if it is CP external account
            if (Settings.IsExternal || !Settings.AllowCreateCpGroup)
            {
                this.ToolbarItems.Remove(_add_group_toolbar_item);
            }
        }

        /// <summary>
        /// Checks the settings again each time the page is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            //remove add group button if it is CP external account
            if (Settings.IsExternal || !Settings.AllowCreateCpGroup)
            {
                if (this.ToolbarItems.Contains(_add_group_toolbar_item))
                {
                    this.ToolbarItems.Remove(_add_group_toolbar_item);

                }
            }
            else
            {
                // The Contains checks keep the item from being added twice or removed when it is
                // absent.
                if (!this.ToolbarItems.Contains(_add_group_toolbar_item))
                {
                    this.ToolbarItems.Insert(0, _add_group_toolbar_item);

                }
            }
        }

    }
}
