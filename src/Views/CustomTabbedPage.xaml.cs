/*
 * Tabbed page that loads its XAML on construction and clears its navigation-bar title view when
 * Prism destroys it.
 */
using ChatPointX.Helpers;
using Prism.Navigation;
using System;
using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class CustomTabbedPage : TabbedPage, IDestructible
    {
        public CustomTabbedPage()
        {
            InitializeComponent();
        }
        void IDestructible.Destroy()
        {
            try
            {
                // Passing null removes the title view; any exception is swallowed so destruction
                // continues.
                NavigationPage.SetTitleView(this, null);
            }
            catch (Exception)
            {
            }
        }
        ~CustomTabbedPage()
        {
        }
    }
}
