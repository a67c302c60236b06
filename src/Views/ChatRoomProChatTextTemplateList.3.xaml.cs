using System.Net.Http.Headers;
using ChatPointX.CustomRender;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Logics;
using ChatPointX.Models;
using ChatPointX.Reuse;
using ChatPointX.Reuse.Messages;
using ChatPointX.Services;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRoomProChatTextTemplateList : ContentPage, IDestructible
    {
        /// <summary>
        /// Page code-behind for the template list; it declares IDestructible, so Prism calls
        /// Destroy when navigation removes the page.
        /// </summary>
        public ChatRoomProChatTextTemplateList()
        {
            // Must run before the next line, since MessageEditor exists only after
            // InitializeComponent builds the XAML tree.
            InitializeComponent();

            MessageEditor.MyEditor.MyCall = "1";
        }
    }
}
