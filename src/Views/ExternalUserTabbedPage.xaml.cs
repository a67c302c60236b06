/*
 * Defines a compiled-XAML tabbed page that, when Prism destroys it, removes any custom navigation
 * title view and ignores any exception this raises.
 */
using System;
using ChatPointX.Helpers;
using ChatPointX.ViewModels;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExternalUserTabbedPage : TabbedPage, IDestructible
    {
        public ExternalUserTabbedPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Implemented explicitly, so it can be called only through IDestructible, as Prism does
        /// when removing the page.
        /// </summary>
        void IDestructible.Destroy()
        {
            try
            {
                NavigationPage.SetTitleView(this, null);
            }
            catch (Exception)
            {
            }
        }

        ~ExternalUserTabbedPage()
        {
        }
    }
}
