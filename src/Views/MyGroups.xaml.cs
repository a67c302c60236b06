/*
 * Shows the group list page and keeps its add-group toolbar item only when Settings marks the user
 * as not external and allowed to create groups. The item is taken from the toolbar once, right
 * after InitializeComponent. It is removed at construction when not allowed, and on every
 * appearance it is removed again or put back at the front to match the current settings.
 */
using ChatPointX.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyGroups : ContentPage
    {
        private ToolbarItem _add_group_toolbar_item;
        public MyGroups()
        {
            InitializeComponent();

            // The XAML declares the add-group item first; the reference is kept so it can be
            // reinserted after removal.
            _add_group_toolbar_item = ToolbarItems[0];

            if (Settings.IsExternal || !Settings.AllowCreateCpGroup)
            {
                ToolbarItems.Remove(_add_group_toolbar_item);
            }
        }

        protected override void OnAppearing()
        {
            if (Settings.IsExternal || !Settings.AllowCreateCpGroup)
            {
                // Checking Contains first means repeated appearances never remove the item twice
                // or insert a second copy.
                if (ToolbarItems.Contains(_add_group_toolbar_item))
                {
                    ToolbarItems.Remove(_add_group_toolbar_item);
                }
            }
            else if (!ToolbarItems.Contains(_add_group_toolbar_item))
            {
                ToolbarItems.Insert(0, _add_group_toolbar_item);
            }
        }
    }
}
