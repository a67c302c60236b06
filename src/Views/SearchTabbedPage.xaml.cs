/*
 * A Xamarin.Forms tabbed page built from its XAML that, when Prism destroys it, removes any title
 * view from its navigation bar.
 */
using ChatPointX.Helpers;
using Prism.Navigation;
using System;
using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class SearchTabbedPage : TabbedPage, IDestructible
    {
        #region -----Constructor-----

        public SearchTabbedPage()
        {
            InitializeComponent();
        }

        ~SearchTabbedPage()
        {
        }

        #endregion


        #region -----IDestructible implementation-----

        void IDestructible.Destroy()
        {
            try
            {
                // Passing null detaches the page's title view, and the empty catch keeps any
                // exception from reaching Prism's teardown.
                NavigationPage.SetTitleView(this, null);
            }
            catch (Exception)
            {

            }
        }

        #endregion
    }
}
