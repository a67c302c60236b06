/*
 * Loads the page's XAML at runtime, then looks up the list view named lstView and stores it in its
 * field.
 */
namespace ChatPointX.Views
{
    public partial class ChatRoomProOutgoingMessageList : Xamarin.Forms.ContentPage, Prism.Navigation.IDestructible
    {
        private void __InitComponentRuntime() {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ChatRoomProOutgoingMessageList));
            // Only works after LoadFromXaml, which creates the named element.
            this.lstView = (Xamarin.Forms.ListView)this.FindByName("lstView");
        }
        
        private sealed partial class hm
        {
            
            internal object[] parentValues;
            
            internal ChatRoomProOutgoingMessageList root;
        }
    }
}
