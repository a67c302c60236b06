using Xamarin.Forms;

namespace ChatPointX.Views.Templates
{
    // The cells of the message kinds that have no template of their own: a message with only an
    // image, only a file, or plain text from someone else, and a reply or a file of one's own,
    // show in the full cell of their side, whose parts each show when the message has them.
    public class ChatRoomProIncomingMessageSimpleViewCell : ChatRoomProIncomingMessageViewCell { }
    public class ChatRoomProIncomingMessageImageViewCell : ChatRoomProIncomingMessageViewCell { }
    public class ChatRoomProIncomingMessageFileViewCell : ChatRoomProIncomingMessageViewCell { }
    public class ChatRoomProOutgoingMessageReplyViewCell : ChatRoomProOutgoingMessageViewCell { }
    public class ChatRoomProOutgoingMessageFileViewCell : ChatRoomProOutgoingMessageViewCell { }

    /// <summary>The empty row the list scrolls to.</summary>
    public class ChatRoomProDummyMessageViewCell : ViewCell
    {
        public static readonly BindableProperty ParentContextProperty =
            BindableProperty.Create("ParentContext", typeof(object), typeof(ChatRoomProDummyMessageViewCell));

        public ChatRoomProDummyMessageViewCell()
        {
            View = new BoxView { HeightRequest = 1, Color = Color.Transparent };
        }
    }

    /// <summary>The row above the first unread message.</summary>
    public class ChatRoomProUnreadLabelMessageViewCell : ViewCell
    {
        public static readonly BindableProperty ParentContextProperty =
            BindableProperty.Create("ParentContext", typeof(object), typeof(ChatRoomProUnreadLabelMessageViewCell));

        public ChatRoomProUnreadLabelMessageViewCell()
        {
            View = new Label { Text = i18n.AppResources.Unread, HorizontalOptions = LayoutOptions.Center, FontSize = 12 };
        }
    }
}
