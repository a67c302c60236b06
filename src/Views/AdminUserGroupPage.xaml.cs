/*
 * Loads the page's XAML markup at runtime and assigns the named entry and two list views to the
 * partial class's fields.
 */
namespace @ChatPointX.Views
{
    using global::System;
    using global::System.CodeDom.Compiler;
    using global::System.Collections;
    using global::System.Runtime.CompilerServices;
    using global::Xamarin.Forms;
    using global::Xamarin.Forms.Xaml;
    
    
    public partial class AdminUserGroupPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible
    {
        
        private void __InitComponentRuntime()
        {
            // This must run before the lookups below, because the named elements exist in the
            // page's name scope only after the markup is parsed.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::ChatPointX.Views.AdminUserGroupPage));
            // Each lookup string must match an x:Name in the page's XAML exactly.
            filter_bar = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "filter_bar");
            lstView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "lstView");
            lstViewContact = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "lstViewContact");
        }
    }
}
