using Prism.Events;

namespace ChatPointX.Events
{
    /// <summary>
    /// A queued message's upload finished; the payload is the chat room's document ID.
    /// </summary>
    public class ChatRoomUploadCompleteEvent : PubSubEvent<long>
    {
    }
}
