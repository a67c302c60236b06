/*
 * Loads this page's XAML markup at runtime and stores the element named user_detail_page in a
 * field for the rest of the partial class.
 */
#pragma warning disable
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ChatPointX.Views {
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("D:\\Works\\Example\\XamarinProjects\\ChatPointX\\ChatPointX\\ChatPointX\\Views\\AdminUserDetailPage.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AdminUserDetailPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ContentPage user_detail_page;
        
        /// <summary>
        /// Until this runs, user_detail_page keeps its default null.
        /// </summary>
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(AdminUserDetailPage));
            // The name lookup only finds elements in the markup that LoadFromXaml has just loaded,
            // so these two calls must stay in this order.
            user_detail_page = this.FindByName<global::Xamarin.Forms.ContentPage>("user_detail_page");
        }
    }
}
