#pragma warning disable 1591

namespace ChatPointX.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\ChatRoomPro.xaml")]
    public partial class ChatRoomPro : global::ChatPointX.Helpers.KeyboardInputContentPage, global::Prism.Navigation.IDestructible {
        
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ChatRoomPro));
        }
    }
}

#pragma warning restore 1591
