/*
 * A StackLayout whose content is built from its compiled XAML, adding one bindable ParentContext
 * property of type object that markup can set or bind.
 */
using ChatPointX.Helpers;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRoomProOutgoingMessageReplyStackLayout : StackLayout
    {
        /// <summary>
        /// No default value or change callback is given, so ParentContext starts as null and
        /// assigning it only stores the value for bindings to read.
        /// </summary>
        public static readonly BindableProperty ParentContextProperty = BindableProperty.Create(
            nameof(ParentContext),
            typeof(object),
            typeof(ChatRoomProOutgoingMessageReplyStackLayout));

        public object ParentContext
        {
            get => GetValue(ParentContextProperty);
            set => SetValue(ParentContextProperty, value);
        }

        public ChatRoomProOutgoingMessageReplyStackLayout()
        {
            InitializeComponent();
        }
    }
}
