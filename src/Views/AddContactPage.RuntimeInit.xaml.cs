/*
 * Loads the page's XAML markup at runtime, then binds the scanner view field to its named element;
 * warning 1591, about missing XML doc comments, is silenced for this code.
 */
#pragma warning disable 1591

namespace ChatPointX.Views {
    public partial class AddContactPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(AddContactPage));
            // This lookup must follow LoadFromXaml, because the named element exists only after
            // the markup has been loaded.
            chatpoint_id_scan_view = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::ZXing.Net.Mobile.Forms.ZXingScannerView>(this, "chatpoint_id_scan_view");
        }
    }
}

#pragma warning restore 1591
