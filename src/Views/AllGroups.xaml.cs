using ChatPointX.Helpers;
using ChatPointX.TemplateSelectors;
using ChatPointX.ViewModels;
using ChatPointX.Views.Controls;
using ChatPointX.Views.Popups;
using FFImageLoading;
using FFImageLoading.Cache;
using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using PropertyChanged;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllGroups : ContentPage
    {
        private ToolbarItem _add_group_toolbar_item;
        public AllGroups()
        {
            InitializeComponent();
            // Keep a reference before any removal so OnAppearing can re-add the same item; this
            // assumes the add-group item is first in the XAML.
            _add_group_toolbar_item = ToolbarItems[0];

            if (Settings.IsExternal || !Settings.AllowCreateCpGroup)
            {
                ToolbarItems.Remove(_add_group_toolbar_item);
            }
        }

        /// <summary>
        /// Settings are re-read on each appearance; the Contains checks keep the item from being
        /// inserted twice.
        /// </summary>
        protected override void OnAppearing()
        {
            if (Settings.IsExternal || !Settings.AllowCreateCpGroup)
            {
                if (ToolbarItems.Contains(_add_group_toolbar_item))
                {
                    ToolbarItems.Remove(_add_group_toolbar_item);
                }
            }
            else if(!ToolbarItems.Contains(_add_group_toolbar_item))
            {
                // Index 0 puts it back in its original first position.
                ToolbarItems.Insert(0, _add_group_toolbar_item);
            }
        }

        ~AllGroups()
        {
        }
    }
}
