/*
 * Hosts a page built from compiled XAML: the constructor loads the markup, back presses use the
 * default handling, and Prism's Destroy hook clears the navigation title view.
 */
using ChatPointX.ViewModels;
using ChatPointX.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ChatPointX.Models;
using Xamarin.Essentials;
using System;
using Prism.Navigation;
using Xamarin.Forms.StyleSheets;
using System.Runtime.CompilerServices;
using ChatPointX.Helpers;
using Xamarin.Forms.Internals;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DomainSelectionPage : ContentPage, IDestructible
	{
		public DomainSelectionPage()
		{
            InitializeComponent();
		}

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        void IDestructible.Destroy()
        {
            try
            {
                // Clears the custom title view when the page is torn down; any exception is caught
                // and ignored, so Destroy never throws.
                NavigationPage.SetTitleView(this, null);
            }
            catch (Exception ex)
            {
            }
        }

        ~DomainSelectionPage()
        {
        }
    }
}
