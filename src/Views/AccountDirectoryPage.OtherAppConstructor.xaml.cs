/*
 * Creates the page's view model and uses it as the binding context. Two-way binds the filter
 * entry's text to its FilterText. Calls ResolveScreenOrientation on the AbsoluteLayout whenever
 * that layout's size changes.
 */
using ChatPointX.Controls;
using ChatPointX.Services;
using Prism.Navigation;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountDirectoryPage : ContentPage, IDestructible
    {
        private AccountDirectoryViewModel viewModel;

        public AccountDirectoryPage()
        {
            InitializeComponent();
            this.viewModel = new AccountDirectoryViewModel();
            this.BindingContext = this.viewModel;

            // TwoWay keeps the entry and FilterText in step in both directions.
            filter_bar.SetBinding(
              Entry.TextProperty,
              new Binding("FilterText", BindingMode.TwoWay,
              source: viewModel
              ));

            this.AbsoluteLayout.SizeChanged += AccountDirectoryPage_SizeChanged;
        }


        private void AccountDirectoryPage_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                // Any sender that isn't an AbsoluteLayout casts to null and is skipped. Any
                // exception is caught and ignored.
                var layout = sender as AbsoluteLayout;
                if (layout != null)
                    layout.ResolveScreenOrientation();
            }
            catch { }

        }

    }
}
