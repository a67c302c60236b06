/*
 * Code-behind for a Xamarin.Forms page that loads its XAML content and, when Prism destroys the
 * page, removes its navigation title view.
 */
using Prism.Events;
using Prism.Navigation;
using System;
using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class PublicUserRegistrationPage : ContentPage, IDestructible
    {
        public PublicUserRegistrationPage(
            IEventAggregator eventAggregator)
        {
            InitializeComponent();
        }

        void IDestructible.Destroy()
        {
            // Any exception from clearing the title view is swallowed, so Destroy never throws.
            try
            {
                NavigationPage.SetTitleView(this, null);
            }
            catch (Exception)
            {

            }
        }

        ~PublicUserRegistrationPage()
        {
        }

    }
}
