/*
 * Holds a list of chat groups that can be bound and observed, along with a display name and an
 * icon image source for the whole list.
 */
using System.Collections.ObjectModel;
namespace ChatPointX.Models
{
    public class ChatGroupGroup : ObservableCollection<ChatGroup>
    {
        public string GroupName { get; set; }
        public string GroupIconImageSource { get; set; }
        public ChatGroupGroup(string groupName, string groupIconImageSource)
        {
            GroupName = groupName;
            GroupIconImageSource = groupIconImageSource;
        }
    }
}
