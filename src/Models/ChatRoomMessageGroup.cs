namespace ChatPointX.Models
{
    /// <summary>
    /// The messages of one day (GroupName is the date), or the messages being sent (GroupName
    /// "Sending"), as one group of the chat's list.
    /// </summary>
    public class ChatRoomMessageGroup : ObservableRangeCollection<ChatRoomMessage>
    {
        public string GroupName { get; set; }
        public bool IsDateGroup { get; set; }

        public ChatRoomMessageGroup(string group_name, bool is_date_group)
        {
            GroupName = group_name;
            IsDateGroup = is_date_group;
        }
    }
}
