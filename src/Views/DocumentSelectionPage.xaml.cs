/*
 * Page that loads its compiled XAML layout and, when destroyed through Prism, clears its
 * navigation title view.
 */
using System;

using ChatPointX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Prism.Navigation;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentSelectionPage : ContentPage, IDestructible
    {
        public DocumentSelectionPage()
        {
            InitializeComponent();
        }
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Explicit implementation: callable only through an IDestructible reference.
        /// </summary>
        void IDestructible.Destroy()
        {
            try
            {
                // Any exception here is swallowed, so teardown never fails on it.
                NavigationPage.SetTitleView(this, null);
            }
            catch (Exception)
            {
            }
        }

        ~DocumentSelectionPage()
        {
        }
    }
}
