using ChatPointX.ViewModels;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    public partial class ChatRoomPro : ChatPointX.Helpers.KeyboardInputContentPage,IDestructible
    {

    }
}
