/*
 * Sends a document or the selected items to the group's chat, opens a message search for one
 * document, and marks the page as left when it is navigated away from. Both navigating methods
 * check CanNavigate and then clear it before doing anything else, so a repeated tap while the
 * first navigation is pending does nothing. Items to send are queued in the shared
 * Common.ForwardMessageList before navigating. The ChatRoomPro page then receives the room details
 * as an ExpandoObject under the ChatRoomInfo parameter.
 */
using ChatPointX.Events;
using ChatPointX.Helpers;
using System.Collections.Generic;
using ChatPointX.i18n;
using ChatPointX.Models;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System.Timers;
using ChatPointX;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
	public partial class GroupMainPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        /// <summary>
        /// send_to_conference chooses between the plain chat room and the conference chat. Both
        /// branches navigate to the same ChatRoomPro page but pass different Type and FileType
        /// values.
        /// </summary>
        async void SendFileToGroupChat(bool send_to_conference=false)
        {
            if(CanNavigate)
            {
                CanNavigate = false;


                // A single SelectedDocument takes priority, and SelectedItems are queued only when
                // it is null. With an empty selection nothing is queued, yet the navigation still
                // happens.
                if (SelectedDocument != null)
                {
                    ForwardMessage forward = new ForwardMessage(SelectedDocument, GroupID);
                    Common.ForwardMessageList.Add(forward);
                }
                else
                {
                    foreach (var item in SelectedItems)
                    {

                        ForwardMessage forward = new ForwardMessage(item.Data, GroupID);
                        Common.ForwardMessageList.Add(forward);

                    }
                }
                if (!send_to_conference)
                {
                    var NavigationParams = new NavigationParameters();
                    dynamic ChatRoomInfo = new System.Dynamic.ExpandoObject();
                    // A connected conference target shows its quick-chat name instead of
                    // GroupName.
                    ChatRoomInfo.ChatRoomName = (Group.Target.IsConnectedConference) ? Group.QuickChatGroupName : GroupName;
                    ChatRoomInfo.Type = "chat";
                    ChatRoomInfo.ChatID = GroupID;
                    ChatRoomInfo.FolderID = GroupID;
                    ChatRoomInfo.IsDownloadable = false; // True if Download Button Click, False if Forward Button Click
                    ChatRoomInfo.IsScrollWaitRequired = false;
                    ChatRoomInfo.FileType = "#chat#";
                    ChatRoomInfo.FolderUserID = Group.OwnerUserID;
                    // The icon is chosen in order: a contact target uses the contact's icon, else
                    // a connected conference uses the quick-chat icon, else the group icon. For
                    // example, IsContact true wins even when IsConnectedConference is also true.
                    ChatRoomInfo.PhysicalFileName = (Group.Target.IsContact) ? Group.Target.ContactIconFilename : (Group.Target.IsConnectedConference) ? Group.QuickChatIconFileName : Group.IconFileName;



                    ChatRoomInfo.ContactTarget = Group.Target;
                    // sets chat room name as parameter (e.g., Planning Office or a person)

                    NavigationParams.Add("ChatRoomInfo", ChatRoomInfo);

                    await _navigationService.NavigateAsync(new System.Uri("ChatRoomPro", System.UriKind.Relative), NavigationParams, false);
                }
                else
                {
                    var NavigationParams = new NavigationParameters();
                    dynamic ChatRoomInfo = new System.Dynamic.ExpandoObject();

                    ChatRoomInfo.ChatRoomName = GroupName;
                    ChatRoomInfo.Type = "conf.chat";
                    ChatRoomInfo.ChatID = GroupID;
                    ChatRoomInfo.FolderID = GroupID;

                    ChatRoomInfo.IsDownloadable = false; // True if Download Button Click, False if Forward Button Click
                    ChatRoomInfo.IsScrollWaitRequired = false;
                    ChatRoomInfo.FileType = "#conf.chat#";

                    ChatRoomInfo.FolderUserID = Group.OwnerUserID;

                    // Unlike the plain chat branch, this branch never uses the quick-chat name or
                    // icon.
                    ChatRoomInfo.PhysicalFileName = (Group.Target.IsContact) ? Group.Target.ContactIconFilename : Group.IconFileName;



                    ChatRoomInfo.ContactTarget = Group.Target;
                    // sets chat room name as parameter (e.g., Planning Office or a person)

                    NavigationParams.Add("ChatRoomInfo", ChatRoomInfo);

                    await _navigationService.NavigateAsync(new System.Uri("ChatRoomPro", System.UriKind.Relative), NavigationParams, false);

                }
                
            }
        }
        private async void SearchRelatedMessages(Document s)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                SearchMessageCriteria searchMessageCriteria = new SearchMessageCriteria();
                // The search is narrowed to messages that comment on this one file, matched by its
                // ID.
                searchMessageCriteria.comment_file_ids = new List<long> { s.ID };
                var NavigationParams = new NavigationParameters();
                NavigationParams.Add("SearchMessageCriteria", searchMessageCriteria);
                // The query string passes IsSearchFromChat=false to the result page along with the
                // criteria.
                await _navigationService.NavigateAsync(new System.Uri("SearchMessageResultPage?IsSearchFromChat=false", System.UriKind.Relative), NavigationParams, false);
            }
        }
        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            // Cleared when leaving, so the page no longer counts as navigated to, and false is
            // published on UpdateNavBarEvent.
            IsNavigatedTo = false;
            _eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(false);
        }
    }
}
