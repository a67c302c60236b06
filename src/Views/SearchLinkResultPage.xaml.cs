/*
 * Code-behind for a Xamarin.Forms page that loads its compiled XAML and, when Prism tears the page
 * down, detaches the custom title view from the navigation bar.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ChatPointX.Helpers;
using XamEffects;
using FFImageLoading.Forms;
using Prism.Mvvm;
using Prism.Navigation;
using ChatPointX.Models;
using ChatPointX.Views;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)] //XamlC
    public partial class SearchLinkResultPage : ContentPage, IDestructible
    {
        public SearchLinkResultPage ()
        {
            InitializeComponent ();
        }

        /// <summary>
        /// Setting the title view to null releases it from the navigation bar; any exception is
        /// caught and ignored so teardown does not fail.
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

        ~SearchLinkResultPage()
        {
        }
    }
}
