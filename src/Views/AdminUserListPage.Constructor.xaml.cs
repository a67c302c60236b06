/*
 * Sets up the admin user list page: the XAML loads, the list's rows get a template built in code,
 * and Prism's destroy call clears the navigation title view, ignoring any exception.
 */
using System;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminUserListPage : ContentPage, IDestructible
    {
        public AdminUserListPage()
        {
            // Must run first, since it creates lstView, which the next line uses.
            InitializeComponent();
            // The rows are built in code (CreateUserItemTemplate), with the list's resources in reach.
            lstView.ItemTemplate = CreateUserItemTemplate();
        }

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
    }
}
