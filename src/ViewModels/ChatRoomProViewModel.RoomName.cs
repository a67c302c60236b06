/*
 * Updates the room's displayed name when a rename event targets this room's group, with the
 * event's source deciding which room types accept it.
 */
using Prism;
using Prism.Mvvm;
using Prism.Navigation;

namespace ChatPointX.ViewModels
{
    public partial class ChatRoomProViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {  
        /// <summary>
        /// Members are resolved at runtime, so a group object without these members throws when
        /// accessed.
        /// </summary>
        private void RenameChatGroup(object group)
        {
            dynamic groups = group;
            if (groups.EventTrigger == "group_detail")
            {
				// Group-detail renames apply to plain chats, or to conferences only while
				// disconnected.
				if ((_file_type == "#chat#" && FolderID == groups.GroupID)
					|| (_file_type == "#conf.chat#"
					&& FolderID == groups.GroupID
					&& _contact_target.IsDisconnectedConference))
				{
					ChatRoomName = groups.GroupName;
				}
            }
            else if (groups.EventTrigger == "conference_management")
            {
                // Conference-management renames apply only to connected conferences.
                if (_file_type == "#conf.chat#"
                    && FolderID == groups.GroupID
                    && _contact_target.IsConnectedConference)
                {
                    ChatRoomName = groups.GroupName;
                }
            }
        }
    }
}
