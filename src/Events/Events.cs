using Prism.Events;

namespace ChatPointX.Events
{
    /// <summary>Shows (true) or hides (false) the navigation bar.</summary>
    public class UpdateNavBarEvent : PubSubEvent<bool>
    {
    }

    /// <summary>Shows or hides the filter bar of the tab page.</summary>
    public class ShowNavBarFilterEvent : PubSubEvent<bool>
    {
    }

    /// <summary>The filter text typed in the tab page's filter bar.</summary>
    public class ApplyFilterEvent : PubSubEvent<string>
    {
    }

    /// <summary>The app's language changed.</summary>
    public class ChangeLanguageEvent : PubSubEvent<bool>
    {
    }

    /// <summary>A group's icon changed; the payload is the API's answer.</summary>
    public class ChangeChatGroupIconEvent : PubSubEvent<object>
    {
    }

    /// <summary>A group was renamed; the payload is the API's answer.</summary>
    public class RenameChatGroupEvent : PubSubEvent<object>
    {
    }

    /// <summary>A group's members changed; the payload is the API's answer.</summary>
    public class ChatRoomUpdateContactListEvent : PubSubEvent<object>
    {
    }

    /// <summary>A queued message's upload finished; the payload is the chat room's document ID.</summary>
    public class ChatRoomUploadCompleteEvent : PubSubEvent<long>
    {
    }

    /// <summary>An upload to a group's folder finished; the payload is the folder ID.</summary>
    public class GroupMainUploadCompleteEvent : PubSubEvent<long>
    {
    }
}
