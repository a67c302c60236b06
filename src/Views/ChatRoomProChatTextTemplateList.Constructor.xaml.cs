/*
 * Constructs a Xamarin.Forms content page whose class implements Prism's IDestructible.
 */
using System.Net.Http.Headers;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRoomProChatTextTemplateList : ContentPage, IDestructible
    {
        public ChatRoomProChatTextTemplateList()
        {
            // Loads the compiled XAML layout, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
