/*
 * Handles the chat room's navigation and page lifecycle. Group and conference events reload the
 * contact list when their group ID matches this room's FolderID. The room's file type and the kind
 * of its contact target decide which detail page opens. Leaving the page stops message speech,
 * caches the draft, and stores the outgoing message list in a shared dictionary keyed by account
 * and DocumentID.
 */
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;

namespace ChatPointX.ViewModels
{
    public partial class ChatRoomProViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        /// <summary>
        /// The payload is read through dynamic, so at runtime it must expose EventTrigger and
        /// GroupID. A missing member throws inside this async void method. A reload happens only
        /// when the event's GroupID equals FolderID.
        /// </summary>
        private async void UpdateContactList(object group)
        {
            if (((dynamic)group).EventTrigger == "group_detail")
            {
                if ((_file_type == "#chat#" || _file_type == "#conf.chat#")
                    && FolderID == ((dynamic)group).GroupID)
                {
                    await GetContactList(true);
                }
            }
            else if (((dynamic)group).EventTrigger == "conference_management")
            {
                // Conference management events refresh only a connected conference chat; plain
                // "#chat#" rooms ignore them.
                if (_file_type == "#conf.chat#"
                    && FolderID == ((dynamic)group).GroupID
                    && _contact_target.IsConnectedConference)
                {
                    await GetContactList(true);
                }
            }
        }

        /// <summary>
        /// The branches are checked in order. For example, a "#chat#" room whose target is not a
        /// contact opens GroupDetailPage with FolderID as the GroupID. Any file type other than the
        /// two chat kinds falls through to FileDetailPage.
        /// </summary>
        private async void GoToChatRoomInfo()
        {
            if (_file_type == "#chat#" && !_contact_target.IsContact)
            {
                await _navigationService.NavigateAsync(new Uri(
                    $"GroupDetailPage?GroupID={FolderID}&ShowGroupMainPageLink=true",
                    UriKind.Relative));
            }
            else if (_file_type == "#chat#" && _contact_target.IsContact)
            {
                var navParams = new NavigationParameters();
                navParams.Add("ContactTarget", _contact_target);

                await _navigationService.NavigateAsync(
                    new Uri("UserDetailPage", UriKind.Relative),
                    navParams);
            }
            else if (_file_type == "#conf.chat#" && _contact_target.IsConnectedConference)
            {
                var navParams = new NavigationParameters();

                // The conference page receives both the folder's group ID and the target object
                // itself.
                navParams.Add("GroupID", FolderID);
                navParams.Add("ContactTarget", _contact_target);

                await _navigationService.NavigateAsync(
                    new Uri("ConferenceManagementPage", UriKind.Relative),
                    navParams);
            }
            else if (_file_type == "#conf.chat#" && _contact_target.IsDisconnectedConference)
            {
                // A disconnected conference opens the same group detail page as a group chat.
                await _navigationService.NavigateAsync(new Uri(
                    $"GroupDetailPage?GroupID={FolderID}&ShowGroupMainPageLink=true",
                    UriKind.Relative));
            }
            else
            {
                await _navigationService.NavigateAsync(new Uri(
                    $"FileDetailPage?FolderID={FolderID}&DocumentID={DocumentID}",
                    UriKind.Relative));
            }
        }

        private async void GoToTextTemplateList()
        {
            await _navigationService.NavigateAsync(new Uri(
                $"ChatRoomProChatTextTemplateList",
                UriKind.Relative));
        }

        private async void StartVideoConferenceCall()
        {
            bool is_completed = await video_conference_service.StartConferenceCall();

            // A failed start only shows an alert; the call is not retried.
            if (!is_completed)
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_FailedToConnectToChatPoint, AppResources.OK);
            }
        }
        
        private async void SearchMessage()
        {
            await _navigationService.NavigateAsync(new Uri(
                $"SearchMessagePage?DocumentID={DocumentID}",
                UriKind.Relative));
        }

        public INavigationService GetNavigationService()
        {
            return _navigationService;
        }

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                CancelMessageSpeech();
                
                // (*) 將目前畫到一半的訊息，存起來吧...
                UpdateRecentMessageCache();

                // (*) 記得關閉 Event 的註冊...
                string account_key = Common.GetAccountKey();
                
                // The account's entry is created on first use, so the indexed assignment below
                // finds it.
                if (!Common.ChatRoom_Outgoing_Messages.ContainsKey(account_key))
                {
                    Common.ChatRoom_Outgoing_Messages.Add(account_key, new Dictionary<long, ObservableCollection<OutgoingMessage>>());
                }

                // The handler is detached before the list is handed to the shared cache, so later
                // changes to that cached collection no longer call back into this view model.
                OutgoingMessageList.CollectionChanged -= OutgoingMessageList_CollectionChanged;
                // The list is stored per document and replaces any earlier list kept for the same
                // DocumentID.
                Common.ChatRoom_Outgoing_Messages[account_key][DocumentID] = OutgoingMessageList;
            }
            catch (Exception)
            {
            }

            // These steps sit outside the try, so the nav bar update and the IsNavigatedTo reset
            // still happen when saving the messages throws.
            _eventAggregator.GetEvent<Events.UpdateNavBarEvent>().Publish(false);
            IsNavigatedTo = false;
        }
    }
}
