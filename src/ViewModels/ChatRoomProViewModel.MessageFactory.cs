/*
 * Loads the chat text templates, builds display-specific chat message objects, polls for new
 * messages and tears the page down. GetChatTemplateList sends the cached and then the server
 * template JSON through UpdateChatTemplateItemList, which replaces the shared
 * Common.Chat_Text_Template_List. CreateChatRoomMessage (from a raw dictionary) and
 * ConvertChatRoomMessage (from an existing message) pick the same subclass from Type and the
 * ShowReplyTo, ShowImage, ShowFile and ShowLink flags. CreateChatRoomMessage also attaches the
 * selection callback and carries selection over by message ID. StartRefreshTimer runs while the
 * page is navigated to, and Destroy detaches the handlers and clears temporary upload folders once
 * uploads finish.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Prism.Navigation;
using Prism;
using Prism.Mvvm;
using Prism.Commands;
using Prism.Services;
using Prism.Events;
using ChatPointX.Models;
using ChatPointX.Events;
using ChatPointX.Services;
using ChatPointX.Helpers;
using ChatPointX.Views;
using System.Linq;
using SkiaSharp;
using FFImageLoading;
using NeoSmart.Unicode;
using Plugin.AudioRecorder;
using Plugin.Settings;
using System.IO;
using AutoMapper;
using Newtonsoft.Json;
using System.Reflection;
using FFImageLoading.Cache;

namespace ChatPointX.ViewModels
{
    public partial class ChatRoomProViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        /// <summary>
        /// Strong reference to the selection delegate. Each message holds only a WeakReference to
        /// it, so this field keeps the delegate reachable for as long as the view model lives;
        /// otherwise it could be collected and the messages' weak references would resolve to
        /// nothing.
        /// </summary>
        private Action<ChatRoomMessage> selectCallBackHolder;
        /// <summary>
        /// Applies the cached template list first and then overwrites it with the server result. A
        /// null cache result is skipped, but a null server result logs the user out even when the
        /// cache succeeded. Any exception, including a malformed payload thrown from
        /// UpdateChatTemplateItemList, is passed to Common.HandleCommonException.
        /// </summary>
        private async Task GetChatTemplateList()
        {
            try
            {
                var cacheResp = await this.cache_service.GetChatTextTemplateList(false);
                if (cacheResp != null)
                {
                    UpdateChatTemplateItemList(cacheResp);
                }

                var apiResp = await this.api_service.GetChatTextTemplateList(false);
                if (apiResp != null)
                {
                    UpdateChatTemplateItemList(apiResp);
                }
                else
                {
                    Common.Logout(_navigationService, "", false);
                }
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }


        }
        /// <summary>
        /// data_src must be a JSON string shaped as {"Result":{"Table":[{...},...]}}; each row
        /// dictionary becomes one ChatTextTemplate. A missing "Result" or "Table" key throws
        /// KeyNotFoundException to the caller. The global list is replaced, not merged, and
        /// IsLoading is cleared on every call, so the cached load already clears it.
        /// </summary>
        private void UpdateChatTemplateItemList(dynamic data_src)
        {
            Dictionary<string, Dictionary<string, List<Dictionary<string, dynamic>>>> data_root = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, dynamic>>>>>(data_src);
            ObservableCollection<ChatTextTemplate> chat_templates = new ObservableCollection<ChatTextTemplate>();
            foreach (Dictionary<string, dynamic> _d in data_root["Result"]["Table"])
            {
                ChatTextTemplate ct = new ChatTextTemplate(_d);
                chat_templates.Add(ct);
            }
            Common.Chat_Text_Template_List = chat_templates;
            IsLoading = false;
        }


        /// <summary>
        /// A plain ChatRoomMessage is built only to read Type and the four flags, then the
        /// dictionary is parsed again into the chosen subclass. Any Type other than "me" counts as
        /// incoming. The branches are ordered: no flags gives Simple, reply alone gives Reply, and
        /// image without file or link gives Image regardless of reply. File or link alone also
        /// ignores reply, and any other mix falls to the generic class. Example: ShowReplyTo and
        /// ShowImage true, the rest false, skips the Reply branch and yields the Image subclass.
        /// </summary>
        private ChatRoomMessage CreateChatRoomMessage(Dictionary<string, dynamic> d)
        {
            ChatRoomMessage cm = new ChatRoomMessage(d);
            if (cm.Type == "me")
            {
                if ((!cm.ShowReplyTo) && (!cm.ShowImage) && (!cm.ShowFile) && (!cm.ShowLink))
                {
                    cm = new ChatRoomOutgoingMessageSimple(d);
                }
                else if ((cm.ShowReplyTo) && (!cm.ShowImage) && (!cm.ShowFile) && (!cm.ShowLink))
                {
                    cm = new ChatRoomOutgoingMessageReply(d);
                }
                else if ((cm.ShowImage) && (!cm.ShowFile) && (!cm.ShowLink))
                {
                    cm = new ChatRoomOutgoingMessageImage(d);
                }
                else if ((!cm.ShowImage) && (cm.ShowFile) && (!cm.ShowLink))
                {
                    cm = new ChatRoomOutgoingMessageFile(d);
                }
                else if ((!cm.ShowImage) && (!cm.ShowFile) && (cm.ShowLink))
                {
                    cm = new ChatRoomOutgoingMessageLink(d);
                }
                else
                {
                    cm = new ChatRoomOutgoingMessage(d);
                }
            }
            else
            {
                if ((!cm.ShowReplyTo) && (!cm.ShowImage) && (!cm.ShowFile) && (!cm.ShowLink))
                {
                    cm = new ChatRoomIncomingMessageSimple(d);
                }
                else if ((cm.ShowReplyTo) && (!cm.ShowImage) && (!cm.ShowFile) && (!cm.ShowLink))
                {
                    cm = new ChatRoomIncomingMessageReply(d);
                }
                else if ((cm.ShowImage) && (!cm.ShowFile) && (!cm.ShowLink))
                {
                    cm = new ChatRoomIncomingMessageImage(d);
                }
                else if ((!cm.ShowImage) && (cm.ShowFile) && (!cm.ShowLink))
                {
                    cm = new ChatRoomIncomingMessageFile(d);
                }
                else if ((!cm.ShowImage) && (!cm.ShowFile) && (cm.ShowLink))
                {
                    cm = new ChatRoomIncomingMessageLink(d);
                }
                else
                {
                    cm = new ChatRoomIncomingMessage(d);
                }
            }
            // The delegate is created once and reused, so every message points at the same
            // instance kept alive by the field.
            if (selectCallBackHolder == null)
            {
                selectCallBackHolder = this.UpdateSelectedItems;
            }
            cm.onSelectCallBack = new WeakReference<Action<ChatRoomMessage>>(selectCallBackHolder);
            // Keeps selection across a rebuild of the list. If SelectedItems holds older instances
            // with this ID, they are unmarked and the new instance is marked selected. The old
            // instances are left in SelectedItems.
            List<ChatRoomMessage> mm = this.SelectedItems.Where(x => x.ID == cm.ID).ToList();
            if (mm.Count > 0)
            {
                mm.ForEach(x => x.IsSelected = false);
                cm.IsSelected = true;
            }
            return cm;
        }
        /// <summary>
        /// Uses the same branch order as CreateChatRoomMessage but copies member values from an
        /// existing message with AutoMapper instead of reparsing a dictionary. A new
        /// MapperConfiguration and mapper are built on every call. Unlike CreateChatRoomMessage, it
        /// neither assigns onSelectCallBack nor looks at SelectedItems.
        /// </summary>
        private ChatRoomMessage ConvertChatRoomMessage(ChatRoomMessage cm)
        {
            ChatRoomMessage out_m;
            if (cm.Type == "me")
            {
                if ((!cm.ShowReplyTo) && (!cm.ShowImage) && (!cm.ShowFile) && (!cm.ShowLink))
                {
                    out_m = new MapperConfiguration(cfg => cfg.CreateMap<ChatRoomMessage, ChatRoomOutgoingMessageSimple>()).CreateMapper().Map<ChatRoomMessage, ChatRoomOutgoingMessageSimple>(cm);
                }
                else if ((cm.ShowReplyTo) && (!cm.ShowImage) && (!cm.ShowFile) && (!cm.ShowLink))
                {
                    out_m = new MapperConfiguration(cfg => cfg.CreateMap<ChatRoomMessage, ChatRoomOutgoingMessageReply>()).CreateMapper().Map<ChatRoomMessage, ChatRoomOutgoingMessageReply>(cm);
                }
                else if ((cm.ShowImage) && (!cm.ShowFile) && (!cm.ShowLink))
                {
                    out_m = new MapperConfiguration(cfg => cfg.CreateMap<ChatRoomMessage, ChatRoomOutgoingMessageImage>()).CreateMapper().Map<ChatRoomMessage, ChatRoomOutgoingMessageImage>(cm);
                }
                else if ((!cm.ShowImage) && (cm.ShowFile) && (!cm.ShowLink))
                {
                    out_m = new MapperConfiguration(cfg => cfg.CreateMap<ChatRoomMessage, ChatRoomOutgoingMessageFile>()).CreateMapper().Map<ChatRoomMessage, ChatRoomOutgoingMessageFile>(cm);
                }
                else if ((!cm.ShowImage) && (!cm.ShowFile) && (cm.ShowLink))
                {
                    out_m = new MapperConfiguration(cfg => cfg.CreateMap<ChatRoomMessage, ChatRoomOutgoingMessageLink>()).CreateMapper().Map<ChatRoomMessage, ChatRoomOutgoingMessageLink>(cm);
                }
                else
                {
                    out_m = new MapperConfiguration(cfg => cfg.CreateMap<ChatRoomMessage, ChatRoomOutgoingMessage>()).CreateMapper().Map<ChatRoomMessage, ChatRoomOutgoingMessage>(cm);
                }
            }
            else
            {
                if ((!cm.ShowReplyTo) && (!cm.ShowImage) && (!cm.ShowFile) && (!cm.ShowLink))
                {
                    out_m = new MapperConfiguration(cfg => cfg.CreateMap<ChatRoomMessage, ChatRoomIncomingMessageSimple>()).CreateMapper().Map<ChatRoomMessage, ChatRoomIncomingMessageSimple>(cm);
                }
                else if ((cm.ShowReplyTo) && (!cm.ShowImage) && (!cm.ShowFile) && (!cm.ShowLink))
                {
                    out_m = new MapperConfiguration(cfg => cfg.CreateMap<ChatRoomMessage, ChatRoomIncomingMessageReply>()).CreateMapper().Map<ChatRoomMessage, ChatRoomIncomingMessageReply>(cm);
                }
                else if ((cm.ShowImage) && (!cm.ShowFile) && (!cm.ShowLink))
                {
                    out_m = new MapperConfiguration(cfg => cfg.CreateMap<ChatRoomMessage, ChatRoomIncomingMessageImage>()).CreateMapper().Map<ChatRoomMessage, ChatRoomIncomingMessageImage>(cm);
                }
                else if ((!cm.ShowImage) && (cm.ShowFile) && (!cm.ShowLink))
                {
                    out_m = new MapperConfiguration(cfg => cfg.CreateMap<ChatRoomMessage, ChatRoomIncomingMessageFile>()).CreateMapper().Map<ChatRoomMessage, ChatRoomIncomingMessageFile>(cm);
                }
                else if ((!cm.ShowImage) && (!cm.ShowFile) && (cm.ShowLink))
                {
                    out_m = new MapperConfiguration(cfg => cfg.CreateMap<ChatRoomMessage, ChatRoomIncomingMessageLink>()).CreateMapper().Map<ChatRoomMessage, ChatRoomIncomingMessageLink>(cm);
                }
                else
                {
                    out_m = new MapperConfiguration(cfg => cfg.CreateMap<ChatRoomMessage, ChatRoomIncomingMessage>()).CreateMapper().Map<ChatRoomMessage, ChatRoomIncomingMessage>(cm);
                }
            }
            return out_m;
        }
        /// <summary>
        /// IsTimerRunning stops a second timer from starting. The callback fires every 20 seconds.
        /// Returning false ends the timer once the page is no longer navigated to, and the flag is
        /// cleared so a later call can restart it. A tick fetches only when MessageID is 0, history
        /// mode is off and no uploads are in progress; otherwise it is skipped and the timer keeps
        /// running.
        /// </summary>
        private void StartRefreshTimer()
        {
            if (!IsTimerRunning)
            {
                IsTimerRunning = true;
                Device.StartTimer(TimeSpan.FromSeconds(20), () =>
                {
                    if (!IsNavigatedTo)
                    {
                        IsTimerRunning = false;
                        return false;
                    }
                    if (MessageID == 0 && !IsHistoryMode && uploading_group.Count == 0)
                    {
                        GetLatestChatMessageList(force_update_ui: false);
                    }
                    return true;
                });
            }
        }
        /// <summary>
        /// Puts a ChatRoomDummyMessage at the very start of the first group. It does nothing when
        /// there are no groups.
        /// </summary>
        private void CastReleaseMemoryMagic()
        {
            if (this.GroupItems.Count > 0)
            {
                ChatRoomMessage m = new ChatRoomDummyMessage();
                this.GroupItems[0].Insert(0, m);
            }
        }
        /// <summary>
        /// Appends a dummy message to the last group and scrolls to it. ScrollToPosition is set to
        /// Start before the call because the property value is passed as the alignment.
        /// </summary>
        private void CastScrollToBottomMagic()
        {
            if (this.GroupItems.Count > 0)
            {
                ChatRoomMessage m = new ChatRoomDummyMessage();
                this.GroupItems[this.GroupItems.Count-1].Add(m);
                ScrollToPosition = ScrollToPosition.Start;
                ScrollToMessageAction(m, ScrollToPosition);
            }
        }
        /// <summary>
        /// Order matters: a throw in any step skips every later step, including detaching the audio
        /// handler, because the catch ignores the exception. On iOS and Android, if temporary
        /// upload folders exist, a background task checks every 5 seconds until uploading_group is
        /// empty, then deletes each folder recursively. It has no time limit, and its exceptions
        /// are not caught by this try block because it runs as a separate task.
        /// </summary>
        public void Destroy()
        {
            // Destroys Subscriptions while Page is destroyed
            try
            {
                this._eventAggregator.GetEvent<RenameChatGroupEvent>().Unsubscribe(RenameChatGroup);
                this._eventAggregator.GetEvent<ChangeChatGroupIconEvent>().Unsubscribe(ChangeChatGroupIcon);
                this._eventAggregator.GetEvent<ChatRoomUploadCompleteEvent>().Unsubscribe(UploadComplete);
                this._eventAggregator.GetEvent<ChatRoomUpdateContactListEvent>().Unsubscribe(UpdateContactList);


                this._downloadService.OnFileDownloaded -= OnFileDownloaded;
                this._downloadService.OnFileDownloadProgressChanged -= OnFileDownloadProgressChanged;

                this.OutgoingMessageList.CollectionChanged -= OutgoingMessageList_CollectionChanged;

                if ((Device.RuntimePlatform == Device.iOS) || (Device.RuntimePlatform == Device.Android))
                {
                    if (this.upload_tmp_folders.Count > 0)
                    {
                        // Delete tmp folders once uploading_group is empty
                        Task.Run(async () =>
                        {
                            while (true)
                            {
                                if (this.uploading_group.Count == 0)
                                {
                                    foreach (string path in this.upload_tmp_folders)
                                    {
                                        if (Directory.Exists(path))
                                        {
                                            Directory.Delete(path, true);
                                        }
                                    }
                                    break;
                                }
                                await Task.Delay(5000);
                            }
                        });
                    }
                    
                }
                this.audio_player_service.FinishedPlaying -= Audio_player_service_FinishedPlaying;
            }
            catch (Exception)
            {

            }
        }
        ~ChatRoomProViewModel()
        {
        }
    }
}
