using System.Collections.Generic;

namespace ChatPointX.Models
{
    // The kinds of chat message, one a cell template: the chat's CreateChatRoomMessage picks the
    // kind from what the message shows (a reply, an image, a file, a link, or none of them), and
    // ChatRoomProListViewDataTemplateSelector picks the cell by the kind.
    public class ChatRoomIncomingMessage : ChatRoomMessage { public ChatRoomIncomingMessage() { } public ChatRoomIncomingMessage(Dictionary<string, dynamic> d) : base(d) { } }
    public class ChatRoomIncomingMessageSimple : ChatRoomMessage { public ChatRoomIncomingMessageSimple() { } public ChatRoomIncomingMessageSimple(Dictionary<string, dynamic> d) : base(d) { } }
    public class ChatRoomIncomingMessageReply : ChatRoomMessage { public ChatRoomIncomingMessageReply() { } public ChatRoomIncomingMessageReply(Dictionary<string, dynamic> d) : base(d) { } }
    public class ChatRoomIncomingMessageImage : ChatRoomMessage { public ChatRoomIncomingMessageImage() { } public ChatRoomIncomingMessageImage(Dictionary<string, dynamic> d) : base(d) { } }
    public class ChatRoomIncomingMessageFile : ChatRoomMessage { public ChatRoomIncomingMessageFile() { } public ChatRoomIncomingMessageFile(Dictionary<string, dynamic> d) : base(d) { } }
    public class ChatRoomIncomingMessageLink : ChatRoomMessage { public ChatRoomIncomingMessageLink() { } public ChatRoomIncomingMessageLink(Dictionary<string, dynamic> d) : base(d) { } }

    public class ChatRoomOutgoingMessage : ChatRoomMessage
    {
        public ChatRoomOutgoingMessage() { }
        public ChatRoomOutgoingMessage(Dictionary<string, dynamic> d) : base(d) { }
        /// <summary>A message still being sent.</summary>
        public ChatRoomOutgoingMessage(OutgoingMessage m) : base(m) { }
    }
    public class ChatRoomOutgoingMessageSimple : ChatRoomMessage { public ChatRoomOutgoingMessageSimple() { } public ChatRoomOutgoingMessageSimple(Dictionary<string, dynamic> d) : base(d) { } }
    public class ChatRoomOutgoingMessageReply : ChatRoomMessage { public ChatRoomOutgoingMessageReply() { } public ChatRoomOutgoingMessageReply(Dictionary<string, dynamic> d) : base(d) { } }
    public class ChatRoomOutgoingMessageImage : ChatRoomMessage { public ChatRoomOutgoingMessageImage() { } public ChatRoomOutgoingMessageImage(Dictionary<string, dynamic> d) : base(d) { } }
    public class ChatRoomOutgoingMessageFile : ChatRoomMessage { public ChatRoomOutgoingMessageFile() { } public ChatRoomOutgoingMessageFile(Dictionary<string, dynamic> d) : base(d) { } }
    public class ChatRoomOutgoingMessageLink : ChatRoomMessage { public ChatRoomOutgoingMessageLink() { } public ChatRoomOutgoingMessageLink(Dictionary<string, dynamic> d) : base(d) { } }

    /// <summary>An empty row the list scrolls to; it is never selected.</summary>
    public class ChatRoomDummyMessage : ChatRoomMessage { }

    /// <summary>The row that marks where the unread messages begin.</summary>
    public class ChatRoomUnreadLabelMessage : ChatRoomMessage { }
}
