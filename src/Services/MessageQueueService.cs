/*
 * Keeps a saved queue of outgoing chat messages, grouped by account key and then by document id,
 * and sends them one at a time while the device is online. Init stores the upload and download
 * services and the event aggregator, subscribes to their events and calls Load, which restores the
 * queues and rebuilds the "Sending" groups in Common.ChatRoom_Uploading_Groups that the chat rooms
 * display. AddMessage enqueues and saves, and Run drains every queue through SendMessage, putting
 * a failed message back until MAX_RETRY is reached. A message with a local file is finished later:
 * the upload-completed handler posts the chat message. A file forwarded from another host is first
 * downloaded, then uploaded, then posted.
 */
using System.Collections.Generic;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using System.Dynamic;
using Xamarin.Forms;
using MonkeyCache.SQLite;
using Prism.Events;
using ChatPointX.Events;
using ChatPointX.Models;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using Newtonsoft.Json;
using Plugin.Connectivity;

namespace ChatPointX.Services
{
    /// <summary>
    /// Singleton reached through Instance(); the constructor is private.
    /// </summary>
    public class MessageQueueService
    {
        /// <summary>
        /// One constant with three roles: the barrel key for the saved queues, a part of every
        /// upload tag, and the download tag that the download handlers accept.
        /// </summary>
        private const string CACHE_KEY = "ChatPointMessageQueue2020";
        /// <summary>
        /// Days a saved copy stays valid. Every Save resets the expiry, and Load ignores an expired
        /// entry, so a queue not saved for 7 days is not restored.
        /// </summary>
        private const double CACHE_DURATION = 7;
        /// <summary>
        /// A failed message is put back only while RetryTimes is below this value. One that starts
        /// at 0 is tried at RetryTimes 0, 1, 2 and 3, then dropped from the queue.
        /// </summary>
        private const int MAX_RETRY = 3;
        private ValnoDorAPIService api_service;
        /// <summary>
        /// Account key, then document id, then a FIFO queue for that chat room. This whole
        /// structure is what Save writes and Load reads.
        /// </summary>
        private Dictionary<string, Dictionary<long, Queue<OutgoingMessage>>> message_queues = new Dictionary<string, Dictionary<long, Queue<OutgoingMessage>>>();
        /// <summary>
        /// Links each upload tag to the account that started the upload. The upload handlers
        /// receive only the tag, and they need the account to find the right Sending group.
        /// </summary>
        private Dictionary<string, string> upload_tag_account_key_mapping = new Dictionary<string, string>();
        private IUploadService upload_service;
        private IDownloadService download_service;
        private IEventAggregator event_aggregator;
        private static MessageQueueService instance;
        /// <summary>
        /// Set while Run is draining the queues, so a second Run call during the awaits returns at
        /// once instead of sending the same queues twice.
        /// </summary>
        private bool isRunning; 

        private MessageQueueService()
        {
            // MonkeyCache needs Barrel.ApplicationId before Barrel.Current is first used, so it is
            // set here, ahead of any Load or Save.
            Barrel.ApplicationId = "ChatPoint";
            api_service = new ValnoDorAPIService();
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static MessageQueueService Instance()
        {
            if (instance == null)
            {
                instance = new MessageQueueService();
            }
            return instance;
        }

        /// <summary>
        /// Only the first call has effect, because upload_service is non-null afterwards. This
        /// means the handlers are subscribed once, and services passed on later calls are ignored.
        /// The saved queue and its Sending groups exist only after this Load.
        /// </summary>
        public void Init(IEventAggregator eventAggregator, IUploadService uploadService, IDownloadService downloadService)
        {
            if (upload_service == null)
            {
                upload_service = uploadService;
                download_service = downloadService;
                event_aggregator = eventAggregator;

                upload_service.OnFileUploaded += OnFileUploaded;
                upload_service.OnFileUploadProgressChanged += OnFileUploadProgressChanged;

                download_service.OnFileDownloaded += OnFileDownloaded;
                download_service.OnFileDownloadProgressChanged += OnFileDownloadProgressChanged;

                Load();
            }
        }

        /// <summary>
        /// Runs only when connected and not already running. It walks snapshots of the account and
        /// room dictionaries, so an AddMessage that adds a new account or room during an await does
        /// not break the enumeration. Such new rooms wait for the next Run. A message added to a
        /// room's existing queue is still picked up by that room's while loop.
        /// </summary>
        public async void Run()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected && !isRunning )
                {
                    isRunning = true;
                    foreach (KeyValuePair<string, Dictionary<long, Queue<OutgoingMessage>>> accounts in message_queues.ToList())
                    {
                        string account_key = accounts.Key;
                        foreach (KeyValuePair<long, Queue<OutgoingMessage>> rooms in accounts.Value.ToList())
                        {
                            long document_id = rooms.Key;
                            Queue<OutgoingMessage> outgoing_message_queues = rooms.Value;
                            OutgoingMessage outgoing_message = null;
                            // Loops until the room's queue is empty, including messages put back
                            // after a failure. For a queue [A, B] where A fails, the queue becomes
                            // [B, A], so A is retried after B.
                            while (outgoing_message_queues.Count > 0)
                            {
                                if (outgoing_message_queues.TryDequeue(out outgoing_message))
                                {
                                    // A true result also covers uploads that were only started,
                                    // whose chat post happens in OnFileUploaded.
                                    bool success = await SendMessage(account_key, document_id, outgoing_message);
                                    if (!success)
                                    {
                                        if (outgoing_message.RetryTimes < MAX_RETRY)
                                        {
                                            //1. Add back message which sent failed
                                            outgoing_message.RetryTimes = outgoing_message.RetryTimes + 1;
                                            outgoing_message_queues.Enqueue(outgoing_message);
                                        }
                                    }
                                    // Saves after every attempt, so a sent or finally dropped
                                    // message is no longer stored. If the app stops mid-drain,
                                    // only the unsent messages are restored by Load.
                                    Save();
                                }
                                //2. Prevent from consuming 100% CPU usage
                                await Task.Delay(1000);
                            }
                            outgoing_message = null;
                        }
                    }
                    isRunning = false;
                }
            }
            catch(Exception ex)
            {
                // Clears the flag so a later Run can start again after an exception.
                isRunning = false;
            }
        }

        /// <summary>
        /// Creates the account and room levels on demand, enqueues the message and saves at once,
        /// so the message survives a restart before it is sent. It does not call Run itself.
        /// </summary>
        public void AddMessage(string account_key, long document_id, OutgoingMessage outgoing_message)
        {
            if (!message_queues.ContainsKey(account_key))
            {
                message_queues.Add(account_key, new Dictionary<long, Queue<OutgoingMessage>>());
            }
            if (!message_queues[account_key].ContainsKey(document_id))
            {
                message_queues[account_key].Add(document_id, new Queue<OutgoingMessage>());
            }
            message_queues[account_key][document_id].Enqueue(outgoing_message);
            Save();
        }

        /// <summary>
        /// Returns true when the chat message was posted, or when its file was handed to the upload
        /// or download service, whose events finish the job. False makes Run retry the message. A
        /// message with neither text nor a file name is not sent and counts as a failure.
        /// </summary>
        private async Task<bool> SendMessage(string account_key, long document_id, OutgoingMessage outgoing_message)
        {
            bool success = false;
            try
            {
                if (!string.IsNullOrWhiteSpace(outgoing_message.OutGoingText) || !string.IsNullOrWhiteSpace(outgoing_message.OutgoingUploadFileName))
                {
                    long document_id_forReply = 0;
                    string message = outgoing_message.OutGoingText;
                    long folder_id = outgoing_message.OutGoingFolderID;

                    dynamic mention_user = new ExpandoObject();
                    mention_user.mention_user_id = 0;
                    mention_user.mention_user_tag = string.Empty;
                    // The mention is sent only when the text begins with MentioningContact. For
                    // example, text "@Ann hi" with MentioningContact "@Ann" carries the mention id
                    // and tag. Otherwise the mention id is 0 and the tag is empty.
                    if (outgoing_message.OutGoingText.StartsWith(outgoing_message.MentioningContact))
                    {
                        mention_user.mention_user_id = outgoing_message.OutGoingMentionUserID;
                        mention_user.mention_user_tag = outgoing_message.OutGoingMentionUserTag;
                    }

                    long reply_to_id = outgoing_message.OutgoingReplyToID;

                    //1. Upload file if a file is there
                    long folder_id_for_uploading_file = outgoing_message.OutgoingUploadFileFromFolderID;
                    long file_id = outgoing_message.OutgoingUploadFileID;
                    string file_name = outgoing_message.OutgoingUploadFileName;
                    string file_path = outgoing_message.OutgoingUploadFilePath;


                    dynamic link = new ExpandoObject();
                    link.link_title = outgoing_message.OutGoingLinkTitle;
                    link.link_desc = outgoing_message.OutGoingLinkDesc;
                    link.link_image = outgoing_message.OutGoingLinkImage;
                    link.link_image_is_logo = outgoing_message.OutGoingLinkImageIsLogo;
                    link.link = outgoing_message.OutGoingLink;

                    // Gets or registers the room's Sending group. Removing
                    // outgoing_message.SendingChatRoomMessage from it is how a message stops
                    // showing as pending.
                    var message_sendingchatmessagegroup = GetUploadingGroup(account_key, document_id);
                    // The file path is chosen only when there is a file name plus either a local
                    // path or a positive file id. Within it there are three ways forward: upload a
                    // local file, forward across hosts, or copy or reuse on the same host.
                    if (file_name != "" && ((file_path != "") || file_id > 0))
                    {
                        if (file_path != "")
                        {
                            // The tag has the form "documentId#fileName#" + CACHE_KEY + ticks, for
                            // example "42#a.pdf#ChatPointMessageQueue2020" followed by the tick
                            // count. The upload handlers split it on '#' to recover the document
                            // id and the file name. The ticks make each tag a new key for the
                            // mapping dictionary.
                            string file_tag = document_id + "#" + file_name + "#" + CACHE_KEY + DateTime.Now.Ticks;
                            upload_tag_account_key_mapping.Add(file_tag, account_key);

                            var results = await upload_service.UploadFile(folder_id, file_name, file_path, file_tag, account_key);

                            // If the upload cannot start, the pending entry is removed and
                            // completion is checked. success becomes true either way, so no chat
                            // post follows here and Run does not requeue the message.
                            if (!results)
                            {
                                message_sendingchatmessagegroup.Remove(outgoing_message.SendingChatRoomMessage);

                                PublishUploadCompleteEvent(message_sendingchatmessagegroup, document_id);
                            }
                            success = true;
                        }
                        else if (file_id > 0)
                        {
                            // A file forwarded from a different host cannot be referenced
                            // directly. A note is recreated under this account, and any other file
                            // is downloaded and then uploaded again.
                            if (outgoing_message.ForwardFromHost != Settings.CompanyHost)
                            {
                                if (Common.IsNote(outgoing_message.OutgoingUploadFileType))
                                {
                                    // success stays false on this path, so the chat post below
                                    // attaches the new note id. That id is 0 if recreating the
                                    // note failed.
                                    long new_file_id = await CrossForwardNote(account_key, folder_id, outgoing_message);
                                    document_id_forReply = new_file_id;

                                    message_sendingchatmessagegroup.Remove(outgoing_message.SendingChatRoomMessage);
                                }
                                else
                                {
                                    // Not awaited. The download continues in OnFileDownloaded, so
                                    // success is set to true to skip the chat post here.
                                    DownloadMessageFileForCrossForward(account_key, document_id, folder_id, file_id, file_name, outgoing_message, message_sendingchatmessagegroup, outgoing_message.SendingChatRoomMessage);
                                    success = true;
                                }
                            }
                            else
                            {
                                // Same host but a different folder, so the file is copied into the
                                // target folder first. A token is passed only when the message was
                                // forwarded from another account. A failed copy returns false, so
                                // Run retries.
                                if (folder_id_for_uploading_file != folder_id)
                                {
                                    var account_token = outgoing_message.ForwardFromAccount != account_key ? outgoing_message.ForwardFromToken : String.Empty;
                                    var copy_results = await api_service.CopyFile(file_id, file_name, folder_id, account_token);

                                    dynamic dyn = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(copy_results);

                                    if (Convert.ToBoolean(dyn["Result"]["success"]))
                                    {
                                        document_id_forReply = Convert.ToInt64(dyn["Result"]["ret_val"]["new_file_id"]);

                                        message_sendingchatmessagegroup.Remove(outgoing_message.SendingChatRoomMessage);
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    // Same folder, so the existing file is attached as it is.
                                    document_id_forReply = file_id;

                                    message_sendingchatmessagegroup.Remove(outgoing_message.SendingChatRoomMessage);
                                }
                            }
                        }
                    }

                    //2. add chat
                    if (!success)
                    {
                        // Reached for text-only messages and for the copy, reuse and note paths,
                        // which set document_id_forReply. The pending entry is removed only when
                        // the reply reports success.
                        var json_results = await api_service.AddChatMessage(document_id, message, false, reply_to_id, document_id_forReply, mention_user, link, account_key);

                        // The reply is expected to look like {"Result": {"success": ...}}. A
                        // missing key throws, and the catch below turns that into a failure.
                        dynamic dyn = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(json_results);

                        if (Convert.ToBoolean(dyn["Result"]["success"]))
                        {
                            success = true;
                            message_sendingchatmessagegroup.Remove(outgoing_message.SendingChatRoomMessage);
                         
                            PublishUploadCompleteEvent(message_sendingchatmessagegroup, document_id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Returns the room's registered group, or registers a new empty "Sending" group. Later
        /// lookups, including those in the upload handlers, then get this same instance.
        /// </summary>
        private ChatRoomMessageGroup GetUploadingGroup(string account_key, long document_id)
        {
            var uploading_group = new ChatRoomMessageGroup(AppResources.Sending, false);
            if (Common.ChatRoom_Uploading_Groups.ContainsKey(account_key) && Common.ChatRoom_Uploading_Groups[account_key].ContainsKey(document_id))
            {
                uploading_group = Common.ChatRoom_Uploading_Groups[account_key][document_id];
            }
            else
            {
                if (!Common.ChatRoom_Uploading_Groups.ContainsKey(account_key))
                {
                    Common.ChatRoom_Uploading_Groups[account_key] = new Dictionary<long, ChatRoomMessageGroup>();
                }
                Common.ChatRoom_Uploading_Groups[account_key][document_id] = uploading_group;
            }
            return uploading_group;
        }

        /// <summary>
        /// Restores the saved queues if the barrel entry exists and has not expired. For each
        /// non-empty room it builds a fresh Sending group and wraps each message in a
        /// ChatRoomOutgoingMessage. Empty rooms and accounts are pruned. Any exception is
        /// swallowed, leaving the queues as far as they got.
        /// </summary>
        private void Load()
        {
            try
            {
                if (Barrel.Current.Exists(CACHE_KEY) && !Barrel.Current.IsExpired(CACHE_KEY))
                {
                    message_queues = Barrel.Current.Get<Dictionary<string, Dictionary<long, Queue<OutgoingMessage>>>>(CACHE_KEY);
                    List<string> account_keys_to_be_removed = new List<string>();
                    foreach (KeyValuePair<string, Dictionary<long, Queue<OutgoingMessage>>> accounts in message_queues)
                    {
                        string account_key = accounts.Key;

                        if (accounts.Value.Count > 0)
                        {
                            // Removals are collected first, because a Dictionary cannot be changed
                            // while it is being enumerated.
                            List<long> document_ids_to_be_removed = new List<long>();
                            foreach (KeyValuePair<long, Queue<OutgoingMessage>> rooms in accounts.Value)
                            {
                                long document_id = rooms.Key;
                                Queue<OutgoingMessage> outgoing_message_queues = rooms.Value;
                                if (outgoing_message_queues.Count > 0)
                                {
                                    if (!Common.ChatRoom_Uploading_Groups.ContainsKey(account_key))
                                    {
                                        Common.ChatRoom_Uploading_Groups.Add(account_key, new Dictionary<long, ChatRoomMessageGroup>());
                                    }

                                    var message_sendingchatmessagegroup = new ChatRoomMessageGroup(AppResources.Sending, false);
                                    // Replaces any group already registered for this room with the
                                    // rebuilt one.
                                    Common.ChatRoom_Uploading_Groups[account_key][document_id] = message_sendingchatmessagegroup;

                                    foreach (OutgoingMessage outgoing_message in outgoing_message_queues)
                                    {
                                        var chat_room_outgoing_message = new ChatRoomOutgoingMessage(outgoing_message);
                                        // Links the message to its displayed entry, so SendMessage
                                        // can later remove that exact object from the group.
                                        outgoing_message.SendingChatRoomMessage = chat_room_outgoing_message;
                                        message_sendingchatmessagegroup.Add(chat_room_outgoing_message);
                                    }
                                }
                                else
                                {
                                    document_ids_to_be_removed.Add(document_id);
                                }
                            }
                            foreach (long document_id in document_ids_to_be_removed)
                            {
                                accounts.Value.Remove(document_id);
                            }
                        }
                        
                        // An account is dropped whether it had no rooms when loaded or lost all of
                        // them in the pruning above.
                        if (accounts.Value.Count == 0)
                        {
                            account_keys_to_be_removed.Add(account_key);
                        }
                    }
                    foreach (string account_key in account_keys_to_be_removed)
                    {
                        message_queues.Remove(account_key);
                    }

                    // The temporary upload folder is cleared only when no queued message remains
                    // after loading.
                    if(message_queues.Count == 0)
                    {
                        RemoveUploadTmpFolderRemnant();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Writes the whole structure under one key and resets the 7-day expiry. A failed write is
        /// ignored, and the earlier stored copy remains.
        /// </summary>
        private void Save()
        {
            try
            {
                Barrel.Current.Add(CACHE_KEY, message_queues, TimeSpan.FromDays(CACHE_DURATION));
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Tags not in the mapping are ignored. Progress goes to every entry in the room whose
        /// DisplayMessage contains the file name. Percentage is scaled by 100, so 0.35 shows as 35.
        /// Math.Max keeps the bar from moving backwards when events arrive out of order.
        /// </summary>
        private void OnFileUploadProgressChanged(object sender, UploadEventArgs e)
        {
            try
            {
                string tag = Convert.ToString(e.FileUploadProgress.Tag);
                string[] tags = tag.Split("#");
                long document_id = Convert.ToInt64(tags[0]);
                string file_name = Convert.ToString(tags[1]);
                string key = Convert.ToString(tags[2]);
                if (upload_tag_account_key_mapping.ContainsKey(tag))
                {
                    string account_key = upload_tag_account_key_mapping[tag];
                    if (Common.ChatRoom_Uploading_Groups.ContainsKey(account_key) && Common.ChatRoom_Uploading_Groups[account_key].ContainsKey(document_id))
                    {
                        foreach (ChatRoomMessage cm in Common.ChatRoom_Uploading_Groups[account_key][document_id])
                        {
                            if (cm.DisplayMessage.Contains(file_name))
                            {
                                cm.ShowProgressBar = true;
                                cm.Progress = Math.Max(cm.Progress, (e.FileUploadProgress.Percentage * 100));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Finds the first entry in the room's group whose DisplayMessage contains the uploaded
        /// file name. If the file was saved with a positive FileID, it posts the chat message with
        /// that file id, taking the mention, reply and link data from the entry. Otherwise it reads
        /// the server status from the response and shows the matching error. In both cases the
        /// entry leaves the group, and completion is checked.
        /// </summary>
        private async void OnFileUploaded(object sender, UploadEventArgs e)
        {
            ChatRoomMessage cm = null;
            ChatRoomMessageGroup cmg = null;
            long uploading_document_id = 0;
            try
            {
                string upload_tag = e.FileUploadResponse.Tag;
                string[] fileUploadTags = upload_tag.Split("#");
                uploading_document_id = Convert.ToInt64(fileUploadTags[0]);
                string file_name = Convert.ToString(fileUploadTags[1]);
                string key = Convert.ToString(fileUploadTags[2]);
                if (upload_tag_account_key_mapping.ContainsKey(upload_tag))
                {
                    string account_key = upload_tag_account_key_mapping[upload_tag];


                    if (Common.ChatRoom_Uploading_Groups.ContainsKey(account_key) && Common.ChatRoom_Uploading_Groups[account_key].ContainsKey(uploading_document_id))
                    {
                        cmg = Common.ChatRoom_Uploading_Groups[account_key][uploading_document_id];

                        // The group is modified inside this loop only right before the break, so
                        // enumeration stops as soon as the collection changes.
                        foreach (ChatRoomMessage chat_message in Common.ChatRoom_Uploading_Groups[account_key][uploading_document_id])
                        {
                            cm = chat_message;
                            if (chat_message.DisplayMessage.Contains(file_name))
                            {
                                if (e.FileSaved && e.FileID > 0)
                                {
                                    dynamic mention_user = new ExpandoObject();
                                    mention_user.mention_user_id = chat_message.MentionUserID;
                                    mention_user.mention_user_tag = chat_message.MentionUserTag;


                                    dynamic link = new ExpandoObject();
                                    link.link_title = chat_message.LinkTitle;
                                    link.link_desc = chat_message.LinkDesc;
                                    link.link_image = chat_message.LinkImage;
                                    link.link_image_is_logo = chat_message.LinkImageIsLogo;
                                    link.link = chat_message.Link;

                                    var json_results = await api_service.AddChatMessage(uploading_document_id, chat_message.Message, false, chat_message.ReplyToID, e.FileID, mention_user, link, account_key);

                                    dynamic dynamic_object = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(json_results);
                                    cmg.Remove(chat_message);
                                    chat_message.Progress = 0;
                                    chat_message.ShowProgressBar = false;
                                }
                                else
                                {
                                    var results = JsonConvert.DeserializeObject<Dictionary<string, object>>((string)e.FileUploadResponse.Message);
                                    if (Convert.ToInt32(results["status"]) == -402) //0 bytes available
                                    {
                                        Common.HandleNotEnoughSpaceError(chat_message.DisplayMessage);
                                    }
                                    else if (Convert.ToInt32(results["status"]) == -405) //uploaded file exceeds max file size limit
                                    {
                                        Common.HandleMaxUploadLimitError(file_name, Convert.ToInt32(results["max_file_size_mb"]));
                                    }
                                    cmg.Remove(chat_message);
                                    chat_message.Progress = 0;
                                    chat_message.ShowProgressBar = false;
                                }
                                // Only one matching entry is handled per upload event. Two pending
                                // entries with the same file name in one room are finished by
                                // separate events.
                                break;
                            }
                        }

                        PublishUploadCompleteEvent(cmg, uploading_document_id);
                    }
                }
            }
            catch (Exception ex)
            {
                // cm is the last entry looked at before the failure. Removing it keeps a failing
                // entry from staying in Sending.
                if (cmg != null && cm != null)
                {
                    cmg.Remove(cm);
                    PublishUploadCompleteEvent(cmg, uploading_document_id);

                    cm.Progress = 0;
                    cm.ShowProgressBar = false;
                }
            }
        }

        /// <summary>
        /// The "Downloading" text is what OnFileDownloaded checks with StartsWith to continue this
        /// flow. The anonymous object travels as the download's model object and is read back
        /// dynamically, so its property names must match those used in both download handlers.
        /// </summary>
        private void DownloadMessageFileForCrossForward(string account_key, long document_id, long folder_id, long file_id, string file_name, OutgoingMessage outgoing_message, ChatRoomMessageGroup cmg, ChatRoomMessage cm = null)
        {
            try
            {
                string type = "CrossForward"; //for updating entry's file display message

                cm.DisplayMessage = AppResources.Downloading + " " + file_name + " ... ";
                download_service.DownloadFile(outgoing_message.ForwardFromHost, outgoing_message.ForwardFromToken, file_id, file_name, Convert.ToInt64(cm.CommentFileSize), new { type, account_key, document_id, folder_id, file_id, file_name, cmg, cm }, true, CACHE_KEY);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Accepts events tagged with CACHE_KEY or with no tag, and only updates entries marked as
        /// CrossForward.
        /// </summary>
        private void OnFileDownloadProgressChanged(object sender, DownloadEventArgs e)
        {
            try
            {
                if (String.IsNullOrEmpty(e.Tag) || (e.Tag == CACHE_KEY))
                {
                    if (e.ModelObject.type == "CrossForward")
                    {
                        e.ModelObject.cm.Progress = e.Progress;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// After a cross-forward download is saved, the entry switches to "Uploading". The file is
        /// then uploaded into the target folder with a tag of the same form as in SendMessage, and
        /// OnFileUploaded posts the chat message. The Downloading prefix check keeps an entry that
        /// has already moved on from being processed again.
        /// </summary>
        private async void OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            ChatRoomMessage cm = null;
            try
            {
                if (String.IsNullOrEmpty(e.Tag) || (e.Tag == CACHE_KEY))
                {
                    if (e.ModelObject.type == "CrossForward" && e.FileSaved && e.ModelObject.cm.DisplayMessage.StartsWith(AppResources.Downloading))
                    {

                        cm = e.ModelObject.cm;
                        cm.DisplayMessage = AppResources.Uploading + " " + e.ModelObject.file_name + " ... ";
                        cm.Progress = 0;

                        string tag = e.ModelObject.document_id + "#" + e.ModelObject.file_name + "#" + CACHE_KEY + DateTime.Now.Ticks;
                        upload_tag_account_key_mapping.Add(tag, e.ModelObject.account_key);

                        var results = await upload_service.UploadFile(e.ModelObject.folder_id, e.ModelObject.file_name, e.FilePath, tag, e.ModelObject.account_key);

                        if (!results)
                        {
                            e.ModelObject.cmg.Remove(cm);

                            PublishUploadCompleteEvent(e.ModelObject.cmg, e.ModelObject.document_id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Always hides the progress bar of an entry that reached the upload step, whether
                // the upload started or failed.
                if(cm != null)
                {
                    cm.ShowProgressBar = false;
                    cm.Progress = 0;
                }
            }
        }

        /// <summary>
        /// A document id of 0 or less publishes nothing. Completion is published when the group is
        /// empty, or when it holds only ChatRoomDummyMessage entries. In that second case the
        /// entries are also cleared.
        /// </summary>
        private void PublishUploadCompleteEvent(ChatRoomMessageGroup uploading_group, long document_id)
        {
            if (document_id > 0)
            {
                if (uploading_group.Count <= 0)
                {
                    event_aggregator.GetEvent<ChatRoomUploadCompleteEvent>().Publish(document_id);
                }
                else if (uploading_group.Count > 0)
                {
                    if (uploading_group.All(cm => cm is ChatRoomDummyMessage))
                    {
                        // Clearing is posted to the main thread because the group is the
                        // collection the chat room displays.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            uploading_group.Clear();
                        });
                        event_aggregator.GetEvent<ChatRoomUploadCompleteEvent>().Publish(document_id);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the temporary upload folder and its contents. On iOS it lives under
        /// InternetCache, on Android under Personal, and other platforms are skipped. Errors are
        /// ignored.
        /// </summary>
        private void RemoveUploadTmpFolderRemnant()
        {
            try
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    string tmpFolder = Common.upload_tmp_folder;
                    tmpFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), tmpFolder);
                    
                    if (System.IO.Directory.Exists(tmpFolder))
                    {
                        Directory.Delete(tmpFolder, true);
                        
                    }
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    string tmpFolder = Common.upload_tmp_folder;
                    tmpFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), tmpFolder);
                    
                    if (System.IO.Directory.Exists(tmpFolder))
                    {
                        Directory.Delete(tmpFolder, true);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reads the note from the account it was forwarded from and recreates it in folder_id
        /// under account_key. The first row's filename, content and type are used. The result is
        /// the new note id from Result.id, or 0 when any reply is null, has no Table, has no rows
        /// or reports failure.
        /// </summary>
        private async Task<long> CrossForwardNote(string account_key, long folder_id, OutgoingMessage outgoing_message)
        {
            long new_file_id = 0;
            dynamic results = await api_service.GetChatGroupNote(outgoing_message.OutgoingUploadFileID, outgoing_message.ForwardFromAccount);
            if (results != null)
            {
                dynamic dyn = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(results);
                if (dyn["Result"].ContainsKey("Table"))
                {
                    List<Dictionary<string, object>> note = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(JsonConvert.SerializeObject(dyn["Result"]["Table"]));
                    if (note.Count > 0)
                    {
                        dynamic jsonObject = new ExpandoObject();
                        jsonObject.name = Convert.ToString(note[0]["filename"]);
                        jsonObject.folder_id = folder_id;
                        jsonObject.content = Convert.ToString(note[0]["content"]);
                        jsonObject.type = Convert.ToString(note[0]["type"]);
                        dynamic create_note_result = await api_service.CreateChatGroupNote(jsonObject, account_key);
                        if (create_note_result != null)
                        {
                            dynamic create_note_dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(create_note_result);
                            if (Convert.ToBoolean(create_note_dict["Result"]["success"]))
                            {
                                new_file_id = Convert.ToInt64(create_note_dict["Result"]["id"]);
                            }
                        }                            
                    }
                }
            }

            return new_file_id;
        }

        /// <summary>
        /// Unsubscribes all four handlers that Init subscribed. Exceptions are ignored, including
        /// those when Init was never called and the services are null.
        /// </summary>
        public void Destroy()
        {
            try
            {
                download_service.OnFileDownloaded -= OnFileDownloaded;
                download_service.OnFileDownloadProgressChanged -= OnFileDownloadProgressChanged;

                upload_service.OnFileUploaded -= OnFileUploaded;
                upload_service.OnFileUploadProgressChanged -= OnFileUploadProgressChanged;
            }
            catch (Exception ex)
            {
            }
        }
    }
}
