using ChatPointX.Resources;
using ChatPointX.ViewModels;
using ChatPointX.Views.Common;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRoomPro : ChatPointX.Helpers.KeyboardInputContentPage,IDestructible
    {

    }
}
