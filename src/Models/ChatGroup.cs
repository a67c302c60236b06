namespace ChatPointX.Models
{
    public class ChatGroup
    {
    }
}
