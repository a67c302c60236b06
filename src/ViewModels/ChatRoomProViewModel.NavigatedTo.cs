/*
 * Sets up the chat room page each time Prism navigation lands on it. Coming back from a pushed
 * page restores the selected outgoing draft and the text templates. A fresh arrival reads the room
 * description from the parameters, picks the room icon, loads settings and messages, then fills
 * the outgoing draft from Android share data, forwarded messages or stored drafts, in that order
 * of priority. Common.ForwardMessageList, the Android intent fields of Settings and
 * Common.ChatRoom_Outgoing_Messages are shared with other pages. Both paths end by starting the
 * refresh timer.
 */
using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using FFImageLoading.Forms;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.AudioRecorder;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Prism.Events;
using Prism;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Common;

namespace ChatPointX.ViewModels
{
    public partial class ChatRoomProViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        /// <summary>
        /// Being async void, Prism cannot await this method, so everything after the first await
        /// runs after the navigation call has already returned.
        /// </summary>
        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            // Both flags are set before any await, so they are already true when the navigation
            // call returns.
            CanNavigate = true;
            IsNavigatedTo = true;

            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                if (!IsSearchPermitted)
                {
                    _eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(true);
                }

                // The shared forward list is emptied on return, so the forwarding branch of a
                // later fresh arrival does not reuse old entries.
                Common.ForwardMessageList.Clear();
                RaiseOutgoingMessageListChanged();

                if (parameters.ContainsKey("CurrentOutgoingMessageIndex"))
                {
                    // The returned index must lie inside OutgoingMessageList, or the indexer on
                    // the next line throws.
                    CurrentOutgoingMessageIndex = parameters.GetValue<int>("CurrentOutgoingMessageIndex");
                    CurrentOutgoingMessage = OutgoingMessageList[CurrentOutgoingMessageIndex];
                }
                else
                {
                    // Clamps a stale index after drafts were removed, e.g. Count 2 and index 3
                    // gives index 1. This assumes at least one draft exists; with none the index
                    // becomes -1.
                    if (CurrentOutgoingMessageIndex > (OutgoingMessageList.Count - 1))
                    {
                        CurrentOutgoingMessageIndex = OutgoingMessageList.Count - 1;
                    }

                    CurrentOutgoingMessage = OutgoingMessageList[CurrentOutgoingMessageIndex];
                }

                ChatTextTemplateList = Common.Chat_Text_Template_List;
            }
            else
            {
                if (parameters.ContainsKey("ChatRoomInfo"))
                {
                    // Members read directly must be present on the object; only ContactTarget,
                    // IsScrollWaitRequired and MessageID are checked through the dictionary cast
                    // first.
                    var info = parameters.GetValue<dynamic>("ChatRoomInfo");
                    ChatRoomName = info.ChatRoomName;
                    Type = info.Type;
                    ChatID = info.ChatID;
                    FolderID = info.FolderID;
                    IsDownloadable = info.IsDownloadable;
                    // DocumentID is the ChatID only for rooms of type "doc" and 0 otherwise; it is
                    // the key for stored drafts further down.
                    DocumentID = Type == "doc" ? info.ChatID : 0;
                    _file_type = info.FileType;
                    _folder_user_id = info.FolderUserID;
                    _physical_filename = info.PhysicalFileName;

                    if (((IDictionary<string, object>)info).ContainsKey("ContactTarget"))
                    {
                        ContactTarget = info.ContactTarget;
                        // A disconnected contact counts as over for any file type, but a
                        // disconnected conference only when the type is "#conf.chat#".
                        IsContactAlreadyOver = ContactTarget.IsDisconnectedContact || (ContactTarget.IsDisconnectedConference && _file_type == "#conf.chat#");
                        IsConferenceInProgress = ContactTarget.IsConnectedConference && _file_type == "#conf.chat#";
                    }

                    if (((IDictionary<string, object>)info).ContainsKey("IsScrollWaitRequired"))
                    {
                        IsScrollWaitRequired = info.IsScrollWaitRequired;
                    }

                    if (((IDictionary<string, object>)info).ContainsKey("MessageID"))
                    {
                        MessageID = info.MessageID;
                    }

                    // The first matching branch sets the icon. For example, "#chat#" with folder
                    // user 5 and no contact gives the group image. A "#conf.chat#" that is neither
                    // connected nor disconnected falls through to the file icon when the folder
                    // user is above 0, else to the default image. These tests read
                    // _contact_target, not the ContactTarget value assigned above.
                    if (_file_type.Trim() == "#chat#" && _folder_user_id > 0 && !_contact_target.IsContact) //If "BrineTo Chat", and NOT from Contact
                    {
                        //Group Chat....
                        ChatRoomImageSource = Common.GetChatGroupImageSource(_folder_user_id.ToString(), _physical_filename);
                    }
                    else if (_file_type.Trim() == "#chat#" && _folder_user_id > 0 && _contact_target.IsContact) //If "BrineTo Chat", and From Contact
                    {
                        //Personal Chat....
                        ChatRoomImageSource = Common.GetCompanyUserImageSource(_contact_target.ContactUserID.ToString(), _physical_filename);
                    }
                    else if (_file_type.Trim() == "#conf.chat#" && _contact_target.IsConnectedConference) //If "Connected Conference Chat"
                    {
                        //Connected Conference Chat....
                        ChatRoomImageSource = Common.GetChatGroupImageSource(_contact_target.ConferenceUserID.ToString(), _contact_target.ConferenceIconFilename);
                    }
                    else if (_file_type.Trim() == "#conf.chat#" && _contact_target.IsDisconnectedConference) //If "Disconnected Conference Chat"
                    {
                        //Disconnected Conference Chat....
                        ChatRoomImageSource = Common.GetChatGroupImageSource(_folder_user_id.ToString(), _physical_filename);
                    }
                    else if (_file_type.Trim() != string.Empty && _folder_user_id > 0) //If File Type & FolderUserID exists
                    {
                        //File Folder Chat....
                        ChatRoomImageSource = Common.GetFileImageSource(_file_type, _folder_user_id.ToString(), _physical_filename);
                    }
                    else
                    {
                        //Standard Chat....
                        ChatRoomImageSource = "doc_type_others.png";
                    }

                    // IsVideoConferenceCallAllowed is computed only after this call completes.
                    await GetChatGroupSettings();

                    //Jitsi Video Conference Service
                    video_conference_service = new JitsiVideoConferenceService(info, _pageDialogService);
                    // Video calls need all four conditions: write permission, a valid conference
                    // room, a non-external user and a high enough domain level.
                    IsVideoConferenceCallAllowed = IsWritePermitted && video_conference_service.IsConferenceRoomValid() && !Settings.IsExternal && Common.GetDomainLevel() >= Common.RequiredDomainLevel_VideoConference;
                }

                if (!IsSearchPermitted)
                {
                    _eventAggregator.GetEvent<UpdateNavBarEvent>().Publish(true);
                }

                // A positive MessageID opens the history around that message; otherwise the most
                // recent messages are loaded.
                if (MessageID > 0)
                {
                    await GetChatMessagesListByMessageID();
                }
                else
                {
                    await GetRecentChatMessagesList(true);
                }


                // Stays true only if no share text, shared file or forwarded message filled the
                // draft, and only then are stored drafts loaded.
                bool IsOutgoingMessageInitializeNeeded = true;

                // Shared text and a shared file can both land in the same current draft. Each
                // field is cleared after copying, so a later visit does not insert it again.
                if (!string.IsNullOrEmpty(Settings.AndroidIntentFilterText))
                {
                    CurrentOutgoingMessage.OutGoingText = Settings.AndroidIntentFilterText;
                    Settings.AndroidIntentFilterText = string.Empty;

                    IsOutgoingMessageInitializeNeeded = false;
                }

                if (!string.IsNullOrEmpty(Settings.AndroidIntentFilterFileURI))
                {
                    CurrentOutgoingMessage.OutgoingUploadFileName = Settings.AndroidIntentFilterFileName;
                    CurrentOutgoingMessage.OutgoingUploadFilePath = Settings.AndroidIntentFilterFileURI;

                    Settings.AndroidIntentFilterFileName = string.Empty;
                    Settings.AndroidIntentFilterFileURI = string.Empty;

                    IsOutgoingMessageInitializeNeeded = false;
                }

                if (Common.ForwardMessageList.Count > 0)
                {
                    // Entries are appended to the view model's own list without clearing it first,
                    // and every entry in that list becomes one outgoing message.
                    _forwardMessageList.AddRange(Common.ForwardMessageList); //Init
                    OutgoingMessageList.Clear(); //Init

                    foreach (var OriginalMessage in _forwardMessageList)
                    {
                        OutgoingMessage message = new OutgoingMessage();
                        message.ForwardFromHost = OriginalMessage.FromHost;
                        message.ForwardFromAccount = OriginalMessage.FromAccount;
                        message.ForwardFromToken = OriginalMessage.FromToken;

                        // An original with both ID and FileID above 0 yields a draft carrying both
                        // its text and its file.
                        if (OriginalMessage.ID > 0)
                        {
                            //it is not file attachment
                            message.OutGoingText = OriginalMessage.Text;
                        }

                        if (OriginalMessage.FileID > 0)
                        {
                            //it is file attachment
                            message.OutgoingUploadFileID = OriginalMessage.FileID;
                            message.OutgoingUploadFileName = OriginalMessage.FileName;
                            message.OutgoingUploadFileType = OriginalMessage.FileType;
                            message.PickedFileImageSource = OriginalMessage.FileImageSource;

                            var file_type = OriginalMessage.FileType;
                            // A preview is flagged for image, video, PDF and MS document types.
                            message.IsImageFilePicked = Common.IsImageFile(file_type) || Common.IsVideoFile(file_type) || Common.IsPdfFile(file_type) || Common.IsMSDocFile(file_type);

                            // A file path is kept only for originals stored locally; other
                            // originals keep an empty path.
                            message.OutgoingUploadFilePath = OriginalMessage.FromLocal ? OriginalMessage.FileLocalPath : string.Empty;
                        }

                        if (OriginalMessage.FromFolderID > 0)
                        {
                            message.OutgoingUploadFileFromFolderID = OriginalMessage.FromFolderID;
                        }

                        OutgoingMessageList.Add(message);
                    }

                    // The first forwarded message becomes the current draft. Clearing the shared
                    // list afterwards stops the same messages from being forwarded twice.
                    CurrentOutgoingMessage = OutgoingMessageList[0];
                    ParseMessageEditorText();
                    Common.ForwardMessageList.Clear();

                    IsOutgoingMessageInitializeNeeded = false;
                }
                

                if (IsOutgoingMessageInitializeNeeded)
                {
                    string app_key = Common.GetAccountKey();
                    // Drafts are stored per account key, then per DocumentID. The stored
                    // collection itself is assigned, so later edits change the dictionary's entry.
                    // The handler is attached so this page reacts to changes in it, and the list
                    // must hold at least one draft for index 0.
                    if (Common.ChatRoom_Outgoing_Messages.ContainsKey(app_key) && Common.ChatRoom_Outgoing_Messages[app_key].ContainsKey(DocumentID))
                    {
                        OutgoingMessageList = Common.ChatRoom_Outgoing_Messages[app_key][DocumentID];
                        OutgoingMessageList.CollectionChanged += OutgoingMessageList_CollectionChanged;
                        CurrentOutgoingMessage = OutgoingMessageList[0];
                    }
                }

                // The index is reset to 0 on every fresh arrival, whichever source filled the
                // drafts.
                CurrentOutgoingMessageIndex = 0;
                await GetChatTemplateList();
            }

            // The timer is started on both paths, and only after all earlier awaits have
            // completed.
            StartRefreshTimer();
        }
    }
}
