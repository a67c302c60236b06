namespace ChatPointX.Models
{
    public class ChatRoomMessageGroup
    {
    }
}
