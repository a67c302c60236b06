/*
 * Loads this page's XAML at runtime, then looks up the named controls and stores them in fields
 * for later use.
 */
using Xamarin.Forms;

namespace ChatPointX.Views {
    public partial class GroupRecycleBinPage : ContentPage, Prism.Navigation.IDestructible {

        void __InitComponentRuntime() {
            // Has to run first, because the named lookups below only find elements after the XAML
            // tree is built.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(GroupRecycleBinPage));
            filter_bar = this.FindByName<Entry>("filter_bar");
            lstView = this.FindByName<ListView>("lstView");
            actionListContentView = this.FindByName<ContentView>("actionListContentView");
            lstViewAction = this.FindByName<ListView>("lstViewAction");
        }
    }
}
