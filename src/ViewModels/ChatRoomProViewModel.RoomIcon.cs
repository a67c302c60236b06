/*
 * Swaps the chat room's icon image in response to a group event. It chooses the icon filename and
 * owning user id from either the event payload or the conference contact, based on the event
 * trigger and the room kind.
 */
using ChatPointX.Models;
using Prism;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;

namespace ChatPointX.ViewModels
{
    public partial class ChatRoomProViewModel : BindableBase, IActiveAware, INavigatedAware, IDestructible
    {
        #region - - -  - - Event  - - - -

        void ChangeChatGroupIcon(dynamic group)
        {
            // Resets the icon retry counter before loading a new image.
            _chatroomIconImageSource_retry = 0;
            // A group_detail event applies to a plain chat room or to a disconnected conference
            // chat, each only when FolderID matches the event's GroupID.
            if (group.EventTrigger == "group_detail" &&
                (_file_type == "#chat#" && (this.FolderID == group.GroupID) ||
                (_file_type == "#conf.chat#" && (this.FolderID == group.GroupID) && _contact_target.IsDisconnectedConference)))
            {

                string group_icon_uri = group.IconFileName;

                _physical_filename = group_icon_uri;

                // The icon path is resolved against the folder owner's user id.
                ChatRoomImageSource = Helpers.Common.GetChatGroupImageSource(this._folder_user_id.ToString(), _physical_filename);

            }
            else if (group.EventTrigger == "conference_management" && _file_type == "#conf.chat#" && (this.FolderID == group.GroupID && _contact_target.IsConnectedConference))
            {
                // For a connected conference, the event's filename is ignored and the contact's
                // own conference icon is used.
                this._physical_filename = _contact_target.ConferenceIconFilename;
                ChatRoomImageSource = Helpers.Common.GetChatGroupImageSource(_contact_target.ConferenceUserID.ToString(), _contact_target.ConferenceIconFilename);
            }
        }

        #endregion

    }
}
